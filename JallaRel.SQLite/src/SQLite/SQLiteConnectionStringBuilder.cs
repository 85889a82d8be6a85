/*
 * Keeps a SQLite connection's settings in two forms at once: as typed fields, and as keyword/value
 * text in the base DbConnectionStringBuilder. Every public setter first writes the canonical
 * keyword's text into the base store through AppendKeyValuePair and then updates its field, which
 * keeps the two forms in step. Names passed to the indexer, Remove, ShouldSerialize, TryGetValue
 * and ContainsKey are resolved through keywordCache, a case-insensitive map from each name and
 * alias to a ConnectionKeyword. That enum's number indexes validKeywords for the canonical name
 * and drives GetAt and Reset. Static Parse and ToString helpers convert text or enum values to the
 * mode enums and back, and a nested type converter lets designers rebuild a builder from its
 * ConnectionString.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;

using JallaRel.Common;

namespace JallaRel.SQLite
{
    /// <summary>
    /// Every setting always has a value: a keyword that was never set reads as its default, so the
    /// indexer, TryGetValue and Values never report a gap, while the base store holds only the text
    /// the setters wrote.
    /// </summary>
    public class SQLiteConnectionStringBuilder
        : DbConnectionStringBuilder
    {
        //
        // Default connection string values
        //
        private int version = 3;
        /// <summary>
        /// These initializers, starting with version above, are the values seen before any keyword
        /// is set. Reset writes the same literals back, so changing a default here needs the
        /// matching change in Reset, or Clear and Remove would restore a different value from the
        /// one a fresh builder starts with.
        /// </summary>
        private bool utf16 = false;
        private bool binaryGUID = true;
        /// <summary>
        /// Text settings start as empty strings rather than null, and Reset puts empty strings
        /// back, so a fresh or reset builder returns "" from DataSource, TempStoreDirectory and
        /// Attach.
        /// </summary>
        private string dataSource = "";
        private AutoVacuumMode autoVacuum = AutoVacuumMode.None;
        private int cacheSize = 2000;
        private bool caseSensitiveLike = false;
        private bool countChanges = false;
        private bool fullColumnNames = false;
        private bool fullFSync = false;
        private bool legacyFileFormat = true;
        private LockingMode locking = LockingMode.Normal;
        private int pageSize = 1024;
        private int maxPageCount = 0;
        private bool readUncommitted = false;
        private bool shortColumnNames = false;
        private SynchronizationMode synchronous = SynchronizationMode.Normal;
        private TempStoreMode tempStore = TempStoreMode.Default;
        private string tempStoreDirectory = "";
        private SQLiteDateFormats dateTimeFormat = SQLiteDateFormats.ISO8601;
        private bool failIfMissing = true;
        private string attachString = "";

        /// <summary>
        /// The int setters below store any value they receive, negatives included; Version is the
        /// only setting whose setter checks the value.
        /// </summary>
        private bool pooling = true;
        private int minPoolSize = 0;
        private int maxPoolSize = 100;
        private int connectionLifeTime = 0;
        private int connectionTimeout = 15;

        //
        // Keyword texts
        //
        private const string VERSION_KEYWORD = "Version";
        /// <summary>
        /// These are the canonical keyword texts: the setters write under these names,
        /// validKeywords lists them, and the DisplayName attributes reuse them. Renaming one
        /// therefore changes the emitted connection string and the property names that
        /// GetProperties publishes together.
        /// </summary>
        private const string UTF16_KEYWORD = "UTF16";
        private const string BINARYGUID_KEYWORD = "Binary GUID";
        private const string DATASOURCE_KEYWORD = "Data Source";
        private const string AUTOVACUUM_KEYWORD = "AutoVacuum";
        private const string CACHESIZE_KEYWORD = "Cache Size";
        private const string CASESENSITIVELIKE_KEYWORD = "Case Sensitive Like";
        private const string COUNTCHANGES_KEYWORD = "Count Changes";
        private const string FULLCOLUMNNAMES_KEYWORD = "Full Column Names";
        private const string FULLFSYNC_KEYWORD = "Full FSync";
        private const string LEGACYFILEFORMAT_KEYWORD = "Legacy File Format";
        private const string LOCKING_KEYWORD = "Locking";
        private const string PAGESIZE_KEYWORD = "Page Size";
        private const string MAXPAGECOUNT_KEYWORD = "Max Page Count";
        private const string READUNCOMMITTED_KEYWORD = "Read Uncommitted";
        private const string SHORTCOLUMNNAMES_KEYWORD = "Short Column Names";
        private const string SYNCHRONOUS_KEYWORD = "Synchronous";
        private const string TEMPSTORE_KEYWORD = "Temp Store";
        private const string TEMPSTOREDIR_KEYWORD = "Temp Store Directory";
        private const string DATETIMEFORMAT_KEYWORD = "DateTime Format";
        private const string FAILIFMISSING_KEYWORD = "FailIfMissing";
        private const string ATTACH_KEYWORD = "Attach";

        private const string POOLING_KEYWORD = "Pooling";
        private const string MINPOOLSIZE_KEYWORD = "Min Pool Size";
        private const string MAXPOOLSIZE_KEYWORD = "Max Pool Size";
        private const string CONNECTIONLIFETIME_KEYWORD = "Connection Lifetime";
        private const string CONNECTIONTIMEOUT_KEYWORD = "Connection Timeout";

        /// <summary>
        /// Alias spellings are accepted on input only. In keywordCache they map to existing
        /// ConnectionKeyword indexes, and nothing writes them back, because every setter writes
        /// under the canonical text.
        /// </summary>
        private const string DATASOURCE_PRETTY_KEYWORD = "data source";
        private const string DATASOURCE_PRETTY_KEYWORD_2 = "DataSource";
        private const string CONNECTION_TIMEOUT_PRETTY_KEYWORD = "connect timeout";
        const string SYNCMODE_KEYWORD = "Sync Mode";
        const string DATETIME_PRETTY_KEYWORD = "DateTimeFormat";

        //
        // Keyword indexes
        //
        private enum ConnectionKeyword
        {
            /// <summary>
            /// Member numbers run from 0 in declaration order and index validKeywords. Clear and
            /// Values walk 0 to Length-1 and cast back to this enum, so the array size in the
            /// static constructor must equal the member count, 27. A new member needs an array
            /// slot, a keywordCache entry, and cases in GetAt, Reset and the indexer setter.
            /// </summary>
            ConnectionTimeout,
            Pooling,
            MinPoolSize,
            MaxPoolSize,
            ConnectionLifetime,
            Version,
            UTF16,
            BinaryGUID,
            DataSource,
            AutoVacuum,
            CacheSize,
            CaseSensitiveLike,
            CountChanges,
            FullColumnNames,
            FullFSync,
            LegacyFileFormat,
            Locking,
            PageSize,
            MaxPageCount,
            ReadUncommitted,
            ShortColumnNames,
            Synchronous,
            TempStore,
            TempStoreDirectory,
            DateTimeFormat,
            FailIfMissing,
            Attach,
        }

        /// <summary>
        /// Holds the canonical keyword for each ConnectionKeyword number. Keys returns this array
        /// directly, so it also fixes the order of Keys and Values.
        /// </summary>
        private static readonly string[] validKeywords;
        /// <summary>
        /// Maps every accepted name, canonical or alias, to its boxed ConnectionKeyword, so callers
        /// can cast the looked-up object straight back to the enum.
        /// </summary>
        private static readonly Hashtable keywordCache;

        /// <summary>
        /// Builds both lookup tables once, before the class is first used. If anything here throws,
        /// such as a duplicate Hashtable key, every later use of the class fails with
        /// TypeInitializationException.
        /// </summary>
        static SQLiteConnectionStringBuilder()
        {
            // The size 27 matches the number of ConnectionKeyword members. If the array were
            // smaller, one of the indexed assignments below would throw IndexOutOfRangeException
            // and stop the type from loading.
            string[] array = new string[27];
            array[(int)ConnectionKeyword.ConnectionTimeout] = CONNECTIONTIMEOUT_KEYWORD;
            array[(int)ConnectionKeyword.Pooling] = POOLING_KEYWORD;
            array[(int)ConnectionKeyword.MinPoolSize] = MINPOOLSIZE_KEYWORD;
            array[(int)ConnectionKeyword.MaxPoolSize] = MAXPOOLSIZE_KEYWORD;
            array[(int)ConnectionKeyword.ConnectionLifetime] = CONNECTIONLIFETIME_KEYWORD;
            array[(int)ConnectionKeyword.Version] = VERSION_KEYWORD;
            array[(int)ConnectionKeyword.UTF16] = UTF16_KEYWORD;
            array[(int)ConnectionKeyword.BinaryGUID] = BINARYGUID_KEYWORD;
            array[(int)ConnectionKeyword.DataSource] = DATASOURCE_KEYWORD;
            array[(int)ConnectionKeyword.AutoVacuum] = AUTOVACUUM_KEYWORD;
            array[(int)ConnectionKeyword.CacheSize] = CACHESIZE_KEYWORD;
            array[(int)ConnectionKeyword.CaseSensitiveLike] = CASESENSITIVELIKE_KEYWORD;
            array[(int)ConnectionKeyword.CountChanges] = COUNTCHANGES_KEYWORD;
            array[(int)ConnectionKeyword.FullColumnNames] = FULLCOLUMNNAMES_KEYWORD;
            array[(int)ConnectionKeyword.FullFSync] = FULLFSYNC_KEYWORD;
            array[(int)ConnectionKeyword.LegacyFileFormat] = LEGACYFILEFORMAT_KEYWORD;
            array[(int)ConnectionKeyword.Locking] = LOCKING_KEYWORD;
            array[(int)ConnectionKeyword.PageSize] = PAGESIZE_KEYWORD;
            array[(int)ConnectionKeyword.MaxPageCount] = MAXPAGECOUNT_KEYWORD;
            array[(int)ConnectionKeyword.ReadUncommitted] = READUNCOMMITTED_KEYWORD;
            array[(int)ConnectionKeyword.ShortColumnNames] = SHORTCOLUMNNAMES_KEYWORD;
            array[(int)ConnectionKeyword.Synchronous] = SYNCHRONOUS_KEYWORD;
            array[(int)ConnectionKeyword.TempStore] = TEMPSTORE_KEYWORD;
            array[(int)ConnectionKeyword.TempStoreDirectory] = TEMPSTOREDIR_KEYWORD;
            array[(int)ConnectionKeyword.DateTimeFormat] = DATETIMEFORMAT_KEYWORD;
            array[(int)ConnectionKeyword.FailIfMissing] = FAILIFMISSING_KEYWORD;
            array[(int)ConnectionKeyword.Attach] = ATTACH_KEYWORD;

            validKeywords = array;

            // Lookups ignore case under the current culture, so "data source", "Data Source" and
            // "DATA SOURCE" all resolve to DataSource. Several aliases share one index, for
            // example "Sync Mode" and "Synchronous". Hashtable.Add throws on a duplicate key, and
            // this comparer treats keys that differ only in case as duplicates.
            Hashtable hashtable = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            hashtable.Add(CONNECTIONTIMEOUT_KEYWORD, ConnectionKeyword.ConnectionTimeout);
            hashtable.Add(POOLING_KEYWORD, ConnectionKeyword.Pooling);
            hashtable.Add(MINPOOLSIZE_KEYWORD, ConnectionKeyword.MinPoolSize);
            hashtable.Add(MAXPOOLSIZE_KEYWORD, ConnectionKeyword.MaxPoolSize);
            hashtable.Add(CONNECTIONLIFETIME_KEYWORD, ConnectionKeyword.ConnectionLifetime);
            // There is no separate entry for "Data Source": "data source" already matches it under
            // the case-insensitive comparer, and adding both would make Add throw.
            hashtable.Add(DATASOURCE_PRETTY_KEYWORD, ConnectionKeyword.DataSource);
            hashtable.Add(DATASOURCE_PRETTY_KEYWORD_2, ConnectionKeyword.DataSource);
            hashtable.Add(CONNECTION_TIMEOUT_PRETTY_KEYWORD, ConnectionKeyword.ConnectionTimeout);
            hashtable.Add(VERSION_KEYWORD, ConnectionKeyword.Version);
            hashtable.Add(UTF16_KEYWORD, ConnectionKeyword.UTF16);
            hashtable.Add(BINARYGUID_KEYWORD, ConnectionKeyword.BinaryGUID);
            // Accepts the unspaced spelling as a second name for BinaryGUID, alongside the spaced
            // canonical one.
            hashtable.Add("BinaryGUID", ConnectionKeyword.BinaryGUID);
            hashtable.Add(AUTOVACUUM_KEYWORD, ConnectionKeyword.AutoVacuum);
            hashtable.Add(CACHESIZE_KEYWORD, ConnectionKeyword.CacheSize);
            hashtable.Add(CASESENSITIVELIKE_KEYWORD, ConnectionKeyword.CaseSensitiveLike);
            hashtable.Add(COUNTCHANGES_KEYWORD, ConnectionKeyword.CountChanges);
            hashtable.Add(FULLCOLUMNNAMES_KEYWORD, ConnectionKeyword.FullColumnNames);
            hashtable.Add(FULLFSYNC_KEYWORD, ConnectionKeyword.FullFSync);
            hashtable.Add(LEGACYFILEFORMAT_KEYWORD, ConnectionKeyword.LegacyFileFormat);
            hashtable.Add(LOCKING_KEYWORD, ConnectionKeyword.Locking);
            hashtable.Add(PAGESIZE_KEYWORD, ConnectionKeyword.PageSize);
            hashtable.Add(MAXPAGECOUNT_KEYWORD, ConnectionKeyword.MaxPageCount);
            hashtable.Add(READUNCOMMITTED_KEYWORD, ConnectionKeyword.ReadUncommitted);
            hashtable.Add(SHORTCOLUMNNAMES_KEYWORD, ConnectionKeyword.ShortColumnNames);
            hashtable.Add(SYNCMODE_KEYWORD, ConnectionKeyword.Synchronous);
            hashtable.Add(SYNCHRONOUS_KEYWORD, ConnectionKeyword.Synchronous);
            hashtable.Add(TEMPSTORE_KEYWORD, ConnectionKeyword.TempStore);
            hashtable.Add(TEMPSTOREDIR_KEYWORD, ConnectionKeyword.TempStoreDirectory);
            hashtable.Add(DATETIME_PRETTY_KEYWORD, ConnectionKeyword.DateTimeFormat);
            hashtable.Add(DATETIMEFORMAT_KEYWORD, ConnectionKeyword.DateTimeFormat);
            hashtable.Add(FAILIFMISSING_KEYWORD, ConnectionKeyword.FailIfMissing);
            hashtable.Add(ATTACH_KEYWORD, ConnectionKeyword.Attach);

            keywordCache = hashtable;
        }

        /// <summary>
        /// Passes null to the other constructor, which treats it the same as an empty connection
        /// string.
        /// </summary>
        public SQLiteConnectionStringBuilder()
            : this(null)
        {
        }

        /// <summary>
        /// Null or empty input skips the ConnectionString assignment and leaves every field at its
        /// declared default. Any other text goes to the base class's ConnectionString setter.
        /// </summary>
        public SQLiteConnectionStringBuilder(string connectionString)
        {
            if (connectionString != null && connectionString != "")
                ConnectionString = connectionString;
        }

        /// <summary>
        /// Empties the base keyword store and then walks every ConnectionKeyword number through
        /// Reset, so the typed fields match the now-empty text store. Without the loop, the getters
        /// would keep returning the values set before Clear.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            for(int i = 0; i < validKeywords.Length; ++i)
                Reset((ConnectionKeyword)i);
        }

        /// <summary>
        /// Gives other code in this assembly a way to call base.ClearPropertyDescriptors.
        /// </summary>
        internal void ResetPropertyCache()
        {
            base.ClearPropertyDescriptors();
        }

        /// <summary>
        /// Answers from keywordCache alone. It returns true for any known name or alias, for
        /// example "connect timeout", whether or not that keyword was ever set, and false for
        /// unknown names.
        /// </summary>
        public override bool ContainsKey(string keyword)
        {
            Utils.CheckArgumentNull(keyword, "keyword");

            return keywordCache.ContainsKey(keyword);
        }

        /// <summary>
        /// Only an exact SQLiteConnectionStringBuilder qualifies; a derived builder has a different
        /// runtime type and yields false. With loginOnly, only DataSource is compared, through
        /// Utils.Compare. Otherwise the decision passes to the base one-argument EquivalentTo.
        /// </summary>
        public override bool EquivalentTo(DbConnectionStringBuilder connectionStringBuilder, bool loginOnly)
        {
            if (connectionStringBuilder.GetType() != typeof(SQLiteConnectionStringBuilder))
                return false;

            SQLiteConnectionStringBuilder sqlConnStrBuilder = (SQLiteConnectionStringBuilder)connectionStringBuilder;

            if (loginOnly)
                return Utils.Compare(DataSource, sqlConnStrBuilder.DataSource, true);

            return base.EquivalentTo(connectionStringBuilder);
        }

        /// <summary>
        /// Returns the current value through the public getter, boxed as an int, bool, string or
        /// one of the mode enums, not as the text kept in the base store. Keywords that were never
        /// set yield their defaults, so a valid index always produces a value.
        /// </summary>
        private object GetAt(ConnectionKeyword index)
        {
            switch (index)
            {
                case ConnectionKeyword.ConnectionTimeout:
                    return ConnectionTimeout;
                case ConnectionKeyword.Pooling:
                    return Pooling;
                case ConnectionKeyword.MinPoolSize:
                    return MinPoolSize;
                case ConnectionKeyword.MaxPoolSize:
                    return MaxPoolSize;
                case ConnectionKeyword.ConnectionLifetime:
                    return ConnectionLifetime;
                case ConnectionKeyword.Version:
                    return Version;
                case ConnectionKeyword.UTF16:
                    return UTF16;
                case ConnectionKeyword.BinaryGUID:
                    return BinaryGUID;
                case ConnectionKeyword.DataSource:
                    return DataSource;
                case ConnectionKeyword.AutoVacuum:
                    return AutoVacuum;
                case ConnectionKeyword.CacheSize:
                    return CacheSize;
                case ConnectionKeyword.CaseSensitiveLike:
                    return CaseSensitiveLike;
                case ConnectionKeyword.CountChanges:
                    return CountChanges;
                case ConnectionKeyword.FullColumnNames:
                    return FullColumnNames;
                case ConnectionKeyword.FullFSync:
                    return FullFSync;
                case ConnectionKeyword.LegacyFileFormat:
                    return LegacyFileFormat;
                case ConnectionKeyword.Locking:
                    return Locking;
                case ConnectionKeyword.PageSize:
                    return PageSize;
                case ConnectionKeyword.MaxPageCount:
                    return MaxPageCount;
                case ConnectionKeyword.ReadUncommitted:
                    return ReadUncommitted;
                case ConnectionKeyword.ShortColumnNames:
                    return ShortColumnNames;
                case ConnectionKeyword.Synchronous:
                    return Synchronous;
                case ConnectionKeyword.TempStore:
                    return TempStore;
                case ConnectionKeyword.TempStoreDirectory:
                    return TempStoreDirectory;
                case ConnectionKeyword.DateTimeFormat:
                    return DateTimeFormat;
                case ConnectionKeyword.FailIfMissing:
                    return FailIfMissing;
                case ConnectionKeyword.Attach:
                    return Attach;
                // Reached only for a number that has no case above, such as a ConnectionKeyword
                // member added without updating this switch.
                default:
                    throw new NotSupportedException(ResourceStrings.GetString("KeywordNotSupported", validKeywords[(int)index]));
            }
        }

        /// <summary>
        /// Copies the descriptor's attributes into a new array in the form the
        /// DbConnectionStringBuilderDescriptor constructor takes.
        /// </summary>
        private Attribute[] GetAttributesFromCollection(AttributeCollection collection)
        {
            Attribute[] attributes = new Attribute[collection.Count];
            collection.CopyTo(attributes, 0);
            return attributes;
        }

        /// <summary>
        /// Resolves a name or alias to its index through keywordCache. Unlike ContainsKey, Remove
        /// and TryGetValue, an unknown name here throws NotSupportedException instead of returning
        /// false, and this is how the indexer rejects unknown keywords.
        /// </summary>
        private ConnectionKeyword GetIndex(string keyword)
        {
            Utils.CheckArgumentNull(keyword, "keyword");

            object index = null;
            if (Utils.TryGetValue(keywordCache, keyword, ref index))
                return (ConnectionKeyword)index;

            throw new NotSupportedException(ResourceStrings.GetString("KeywordNotSupported", keyword));
        }

        /// <summary>
        /// Publishes one descriptor for each public property of this object, copying the original
        /// name, types and attributes. The true argument tells TypeDescriptor to ignore any custom
        /// type descriptor, so the list comes from the class's own properties. The base
        /// GetProperties runs last and receives the same table.
        /// </summary>
        protected override void GetProperties(Hashtable propertyDescriptors)
        {
            foreach (PropertyDescriptor originalDescriptor in TypeDescriptor.GetProperties(this, true))
            {
                bool browsable = false;
                bool refreshOnChange = false;

                string displayName = originalDescriptor.DisplayName;
                refreshOnChange = false;
                Attribute[] attributesFromCollection = GetAttributesFromCollection(originalDescriptor.Attributes);

                DbConnectionStringBuilderDescriptor descriptor = new DbConnectionStringBuilderDescriptor(
                        originalDescriptor.Name, originalDescriptor.ComponentType,
                        originalDescriptor.PropertyType, refreshOnChange, attributesFromCollection);
                descriptor.SetRefreshOnChange(browsable);

                // Entries are keyed by display name, which for the settings properties is the
                // canonical keyword from their DisplayName attribute, such as "Data Source" for
                // DataSource. A later descriptor with the same display name would replace an
                // earlier one.
                propertyDescriptors[displayName] = descriptor;
            }

            base.GetProperties(propertyDescriptors);
        }

        /// <summary>
        /// Resolves an alias first, then removes the base entry under the canonical name, because
        /// setters store only canonical names; Remove("DataSource") therefore deletes the "Data
        /// Source" entry. The field is then reset to its default. The result is true for any known
        /// keyword even if nothing was stored, and false only for unknown names.
        /// </summary>
        public override bool Remove(string keyword)
        {
            Utils.CheckArgumentNull(keyword, "keyword");

            object index = null;
            if (Utils.TryGetValue(keywordCache, keyword, ref index))
            {
                base.Remove(validKeywords[(int)index]);
                Reset((ConnectionKeyword)index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restores one field to the value of its declaration initializer without touching the base
        /// text store; Remove and Clear deal with the text themselves. Writing the fields directly,
        /// rather than through the properties, keeps Reset from adding the keyword text back
        /// through AppendKeyValuePair.
        /// </summary>
        private void Reset(ConnectionKeyword index)
        {
            switch (index)
            {
                case ConnectionKeyword.Pooling:
                    this.pooling = true;
                    break;
                case ConnectionKeyword.MinPoolSize:
                    this.minPoolSize = 0;
                    break;
                case ConnectionKeyword.MaxPoolSize:
                    this.maxPoolSize = 100;
                    break;
                case ConnectionKeyword.ConnectionLifetime:
                    this.connectionLifeTime = 0;
                    break;
                case ConnectionKeyword.ConnectionTimeout:
                    this.connectionTimeout = 15;
                    break;
                case ConnectionKeyword.Version:
                    this.version = 3;
                    break;
                case ConnectionKeyword.UTF16:
                    this.utf16 = false;
                    break;
                case ConnectionKeyword.BinaryGUID:
                    this.binaryGUID = true;
                    break;
                case ConnectionKeyword.DataSource:
                    this.dataSource = "";
                    break;
                case ConnectionKeyword.AutoVacuum:
                    this.autoVacuum = AutoVacuumMode.None;
                    break;
                case ConnectionKeyword.CacheSize:
                    this.cacheSize = 2000;
                    break;
                case ConnectionKeyword.CaseSensitiveLike:
                    this.caseSensitiveLike = false;
                    break;
                case ConnectionKeyword.CountChanges:
                    this.countChanges = false;
                    break;
                case ConnectionKeyword.FullColumnNames:
                    this.fullColumnNames = false;
                    break;
                case ConnectionKeyword.FullFSync:
                    this.fullFSync = false;
                    break;
                case ConnectionKeyword.LegacyFileFormat:
                    this.legacyFileFormat = true;
                    break;
                case ConnectionKeyword.Locking:
                    this.locking = LockingMode.Normal;
                    break;
                case ConnectionKeyword.PageSize:
                    this.pageSize = 1024;
                    break;
                case ConnectionKeyword.MaxPageCount:
                    this.maxPageCount = 0;
                    break;
                case ConnectionKeyword.ReadUncommitted:
                    this.readUncommitted = false;
                    break;
                case ConnectionKeyword.ShortColumnNames:
                    this.shortColumnNames = false;
                    break;
                case ConnectionKeyword.Synchronous:
                    this.synchronous = SynchronizationMode.Normal;
                    break;
                case ConnectionKeyword.TempStore:
                    this.tempStore = TempStoreMode.Default;
                    break;
                case ConnectionKeyword.TempStoreDirectory:
                    this.tempStoreDirectory = "";
                    break;
                case ConnectionKeyword.DateTimeFormat:
                    // ISO8601 is also what an empty string or "1" parses to.
                    this.dateTimeFormat = SQLiteDateFormats.ISO8601;
                    break;
                case ConnectionKeyword.FailIfMissing:
                    this.failIfMissing = true;
                    break;
                case ConnectionKeyword.Attach:
                    this.attachString = String.Empty;
                    break;
                default:
                    throw new NotSupportedException(ResourceStrings.GetString("KeywordNotSupported", validKeywords[(int)index]));
            }
        }

        /// <summary>
        /// The bool's ToString yields "True" or "False", which is the text stored under the
        /// keyword, for example "Pooling=True".
        /// </summary>
        private void AppendKeyValuePair(string keyword, bool value)
        {
            base[keyword] = value.ToString(null);
        }

        /// <summary>
        /// A null provider means the current culture's number format; for example, CacheSize = 2000
        /// stores "2000" under "Cache Size".
        /// </summary>
        private void AppendKeyValuePair(string keyword, int value)
        {
            base[keyword] = value.ToString((IFormatProvider)null);
        }

        /// <summary>
        /// Utils.CheckArgumentNull receives the value, with the keyword as its argument name,
        /// before the base store is written. A null passed through the indexer never gets here,
        /// because the indexer turns null into Remove.
        /// </summary>
        private void AppendKeyValuePair(string keyword, string value)
        {
            Utils.CheckArgumentNull(value, keyword);
            base[keyword] = value;
        }

        /// <summary>
        /// Resolves an alias to its canonical name before asking the base, since stored entries use
        /// canonical names. Unknown names give false instead of throwing.
        /// </summary>
        public override bool ShouldSerialize(string keyword)
        {
            Utils.CheckArgumentNull(keyword, "keyword");

            object index = null;
            return
                Utils.TryGetValue(keywordCache, keyword, ref index) &&
                base.ShouldSerialize(validKeywords[(int)index]);
        }

        /// <summary>
        /// Every known name or alias yields a typed value through GetAt, including defaults for
        /// keywords that were never set. Only unknown names return false, with value set to null.
        /// The lookup does not go through GetIndex, so an unknown name never throws here.
        /// </summary>
        public override bool TryGetValue(string keyword, out object value)
        {
            object index = null;
            if (Utils.TryGetValue(keywordCache, keyword, ref index))
            {
                value = GetAt((ConnectionKeyword)index);
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Always true, because the set of keywords cannot grow or shrink: Keys lists the same
        /// canonical names whatever has been set.
        /// </summary>
        [Browsable(false)]
        public override bool IsFixedSize
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the static validKeywords array itself, in ConnectionKeyword order, listing every
        /// keyword whether or not it has been set.
        /// </summary>
        public override ICollection Keys
        {
            get
            {
                return validKeywords;
            }
        }

        /// <summary>
        /// Builds a fresh array of the current typed values in the same order as Keys, so the two
        /// pair up index by index; entries for unset keywords hold their defaults.
        /// </summary>
        public override ICollection Values
        {
            get
            {
                object[] values = new object[validKeywords.Length];
                for (int i = 0; i < validKeywords.Length; ++i)
                    values[i] = GetAt((ConnectionKeyword)i);

                return values;
            }
        }

        public override object this[string keyword]
        {
            // Resolves the name, throwing NotSupportedException if it is unknown, and returns the
            // typed value, which is the default if the keyword was never set.
            get
            {
                ConnectionKeyword index = GetIndex(keyword);
                return GetAt(index);
            }
            // A non-null value is converted to the property's type and assigned through the public
            // property, which writes the text under the canonical keyword. For example, this["sync
            // mode"] = "FULL" finds Synchronous through keywordCache. ParseSynchronizationMode
            // lowercases the text to "full" and returns Full, and the setter stores its numeric
            // form under "Synchronous". A null value instead means Remove, which resets the field
            // to its default.
            set
            {
                if (value != null)
                {
                    switch (GetIndex(keyword))
                    {
                        case ConnectionKeyword.Pooling:
                            Pooling = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.MinPoolSize:
                            MinPoolSize = SQLiteInnerConnection.ToInt32(value);
                            break;
                        case ConnectionKeyword.MaxPoolSize:
                            MaxPoolSize = SQLiteInnerConnection.ToInt32(value);
                            break;
                        case ConnectionKeyword.ConnectionLifetime:
                            ConnectionLifetime = SQLiteInnerConnection.ToInt32(value);
                            break;
                        case ConnectionKeyword.ConnectionTimeout:
                            ConnectionTimeout = SQLiteInnerConnection.ToInt32(value);
                            break;
                        case ConnectionKeyword.Version:
                            Version = SQLiteInnerConnection.ToInt32(value);
                            break;
                        case ConnectionKeyword.UTF16:
                            UTF16 = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.BinaryGUID:
                            BinaryGUID = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.DataSource:
                            DataSource = SQLiteInnerConnection.ToText(value);
                            break;
                        case ConnectionKeyword.AutoVacuum:
                            // The mode enums go through this class's own Parse helpers, which
                            // accept an enum value, a lowercase-insensitive name or a digit. The
                            // other settings use SQLiteInnerConnection's ToBoolean, ToInt32 and
                            // ToText.
                            AutoVacuum = ParseAutoVacuumMode(value);
                            break;
                        case ConnectionKeyword.CacheSize:
                            CacheSize = SQLiteInnerConnection.ToInt32(value);
                            break;
                        case ConnectionKeyword.CaseSensitiveLike:
                            CaseSensitiveLike = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.CountChanges:
                            CountChanges = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.FullColumnNames:
                            FullColumnNames = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.FullFSync:
                            FullFSync = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.LegacyFileFormat:
                            LegacyFileFormat = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.Locking:
                            Locking = ParseLockingMode(value);
                            break;
                        case ConnectionKeyword.PageSize:
                            PageSize = SQLiteInnerConnection.ToInt32(value);
                            break;
                        case ConnectionKeyword.MaxPageCount:
                            MaxPageCount = SQLiteInnerConnection.ToInt32(value);
                            break;
                        case ConnectionKeyword.ReadUncommitted:
                            ReadUncommitted = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.ShortColumnNames:
                            ShortColumnNames = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.Synchronous:
                            Synchronous = ParseSynchronizationMode(value);
                            break;
                        case ConnectionKeyword.TempStore:
                            TempStore = ParseTempStoreMode(value);
                            break;
                        case ConnectionKeyword.TempStoreDirectory:
                            TempStoreDirectory = SQLiteInnerConnection.ToText(value);
                            break;
                        case ConnectionKeyword.DateTimeFormat:
                            DateTimeFormat = ParseDateFormat(value);
                            break;
                        case ConnectionKeyword.FailIfMissing:
                            FailIfMissing = SQLiteInnerConnection.ToBoolean(value);
                            break;
                        case ConnectionKeyword.Attach:
                            Attach = SQLiteInnerConnection.ToText(value);
                            break;
                        // Reached only if a ConnectionKeyword member is added without a case here;
                        // every current member has one.
                        default:
                            throw new NotSupportedException(ResourceStrings.GetString("KeywordNotSupported", keyword));
                    }
                }
                else
                    Remove(keyword);
            }
        }

        //
        // Connection properties
        //

        [RefreshProperties(RefreshProperties.All)]
        [Category("Pooling")]
        [DisplayName(POOLING_KEYWORD)]
        [ResourceDescription("DbConnectionString_Pooling")]
        public bool Pooling
        {
            get { return pooling; }
            // Every setter writes the text first and the field second, so if writing to the base
            // store throws, the field keeps its old value.
            set
            {
                AppendKeyValuePair(POOLING_KEYWORD, value);
                pooling = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(MINPOOLSIZE_KEYWORD)]
        [Category("Pooling")]
        [ResourceDescription("DbConnectionString_MinPoolSize")]
        public int MinPoolSize
        {
            get { return minPoolSize; }
            set
            {
                AppendKeyValuePair(MINPOOLSIZE_KEYWORD, value);
                minPoolSize = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(MAXPOOLSIZE_KEYWORD)]
        [Category("Pooling")]
        [ResourceDescription("DbConnectionString_MaxPoolSize")]
        public int MaxPoolSize
        {
            get { return maxPoolSize; }
            set
            {
                AppendKeyValuePair(MAXPOOLSIZE_KEYWORD, value);
                maxPoolSize = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(CONNECTIONLIFETIME_KEYWORD)]
        [Category("Pooling")]
        [ResourceDescription("DbConnectionString_ConnectionLifetime")]
        public int ConnectionLifetime
        {
            get { return connectionLifeTime; }
            set
            {
                AppendKeyValuePair(CONNECTIONLIFETIME_KEYWORD, value);
                connectionLifeTime = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(CONNECTIONTIMEOUT_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("DbConnectionString_ConnectionTimeout")]
        public int ConnectionTimeout
        {
            get { return connectionTimeout; }
            set
            {
                AppendKeyValuePair(CONNECTIONTIMEOUT_KEYWORD, value);
                connectionTimeout = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(VERSION_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_Version")]
        public int Version
        {
            get { return version; }
            set
            {
                // Only 3 is accepted. Any other value throws NotSupportedException before the text
                // or the field changes, so this["Version"] = 2 leaves both untouched.
                if (value != 3)
                    throw new NotSupportedException();

                AppendKeyValuePair(VERSION_KEYWORD, value);
                version = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(UTF16_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnection_UTF16")]
        public bool UTF16
        {
            get { return utf16; }
            set
            {
                AppendKeyValuePair(UTF16_KEYWORD, value);
                utf16 = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(BINARYGUID_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_BinaryGUID")]
        public bool BinaryGUID
        {
            get { return binaryGUID; }
            set
            {
                AppendKeyValuePair(BINARYGUID_KEYWORD, value);
                binaryGUID = value;
            }
        }

        /// <summary>
        /// The Editor attribute names the designer editor type by an assembly-qualified string, so
        /// that type is resolved by name only when an editor is requested.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(DATASOURCE_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnection_DataSource")]
        [Editor("JallaRel.SQLite.Design.SQLiteDataSourceEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public string DataSource
        {
            get { return dataSource; }
            set
            {
                AppendKeyValuePair(DATASOURCE_KEYWORD, value);
                dataSource = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(AUTOVACUUM_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_AutoVacuum")]
        public AutoVacuumMode AutoVacuum
        {
            get { return autoVacuum; }
            set
            {
                // Stores the enum's number, not its name. A connection string written this way is
                // read back through the digit cases of ParseAutoVacuumMode, so those digits have
                // to keep matching the enum's numbering.
                AppendKeyValuePair(AUTOVACUUM_KEYWORD, (int)value);
                autoVacuum = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(CACHESIZE_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("DbConnectionString_CacheSize")]
        public int CacheSize
        {
            get { return cacheSize; }
            set
            {
                AppendKeyValuePair(CACHESIZE_KEYWORD, value);
                cacheSize = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(CASESENSITIVELIKE_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("DbConnectionString_CaseSensitiveLike")]
        public bool CaseSensitiveLike
        {
            get { return caseSensitiveLike; }
            set
            {
                AppendKeyValuePair(CASESENSITIVELIKE_KEYWORD, value);
                caseSensitiveLike = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(COUNTCHANGES_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("DbConnectionString_CountChanges")]
        public bool CountChanges
        {
            get { return countChanges; }
            set
            {
                AppendKeyValuePair(COUNTCHANGES_KEYWORD, value);
                countChanges = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(FULLCOLUMNNAMES_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_FullColumnNames")]
        public bool FullColumnNames
        {
            get { return fullColumnNames; }
            set
            {
                AppendKeyValuePair(FULLCOLUMNNAMES_KEYWORD, value);
                fullColumnNames = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(FULLFSYNC_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_FullFSync")]
        public bool FullFSync
        {
            get { return fullFSync; }
            set
            {
                AppendKeyValuePair(FULLFSYNC_KEYWORD, value);
                fullFSync = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(LEGACYFILEFORMAT_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_LegacyFileFormat")]
        public bool LegacyFileFormat
        {
            get { return legacyFileFormat; }
            set
            {
                AppendKeyValuePair(LEGACYFILEFORMAT_KEYWORD, value);
                legacyFileFormat = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(LOCKING_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_Locking")]
        public LockingMode Locking
        {
            get { return locking; }
            set
            {
                // Stores the enum's number, so reading it back depends on the "0" and "1" cases in
                // ParseLockingMode matching LockingMode's numbering.
                AppendKeyValuePair(LOCKING_KEYWORD, (int)value);
                locking = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(PAGESIZE_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_PageSize")]
        public int PageSize
        {
            get { return pageSize; }
            set
            {
                AppendKeyValuePair(PAGESIZE_KEYWORD, value);
                pageSize = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(MAXPAGECOUNT_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_MaxPageCount")]
        public int MaxPageCount
        {
            get { return maxPageCount; }
            set
            {
                AppendKeyValuePair(MAXPAGECOUNT_KEYWORD, value);
                maxPageCount = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(READUNCOMMITTED_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_ReadUncommitted")]
        public bool ReadUncommitted
        {
            get { return readUncommitted; }
            set
            {
                AppendKeyValuePair(READUNCOMMITTED_KEYWORD, value);
                readUncommitted = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(SHORTCOLUMNNAMES_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_ShortColumnNames")]
        public bool ShortColumnNames
        {
            get { return shortColumnNames; }
            set
            {
                AppendKeyValuePair(SHORTCOLUMNNAMES_KEYWORD, value);
                shortColumnNames = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(SYNCHRONOUS_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_Synchronous")]
        public SynchronizationMode Synchronous
        {
            get { return synchronous; }
            set
            {
                // Stores the enum's number; ParseSynchronizationMode's digit cases must keep
                // matching it for the text to read back as the same mode.
                AppendKeyValuePair(SYNCHRONOUS_KEYWORD, (int)value);
                synchronous = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(TEMPSTORE_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_TempStore")]
        public TempStoreMode TempStore
        {
            get { return tempStore; }
            set
            {
                // Stores the enum's number; reading it back relies on the "0", "1" and "2" cases
                // in ParseTempStoreMode matching TempStoreMode's numbering.
                AppendKeyValuePair(TEMPSTORE_KEYWORD, (int)value);
                tempStore = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(TEMPSTOREDIR_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_TempStoreDirectory")]
        public string TempStoreDirectory
        {
            get { return tempStoreDirectory; }
            set
            {
                AppendKeyValuePair(TEMPSTOREDIR_KEYWORD, value);
                tempStoreDirectory = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(DATETIMEFORMAT_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_DateTimeFormat")]
        public SQLiteDateFormats DateTimeFormat
        {
            get { return dateTimeFormat; }
            set
            {
                // Stores the enum's number, so ParseDateFormat's "0" and "1" cases must keep
                // matching SQLiteDateFormats for the text to read back as the same format.
                AppendKeyValuePair(DATETIMEFORMAT_KEYWORD, (int)value);
                dateTimeFormat = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(FAILIFMISSING_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_FailIfMissing")]
        public bool FailIfMissing
        {
            get { return failIfMissing; }
            set
            {
                AppendKeyValuePair(FAILIFMISSING_KEYWORD, value);
                failIfMissing = value;
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        [DisplayName(ATTACH_KEYWORD)]
        [Category("Initialization")]
        [ResourceDescription("SQLiteConnectionString_Attach")]
        public string Attach
        {
            get { return attachString; }
            set
            {
                // The attach text is stored exactly as given; this class neither splits nor checks
                // it.
                AppendKeyValuePair(ATTACH_KEYWORD, value);
                attachString = value;
            }
        }

        //
        // Type converters
        //

        internal static SQLiteDateFormats ParseDateFormat(object value)
        {
            // An enum value is returned as is. Anything else is turned into text by
            // SQLiteInnerConnection.ToText, lowercased and matched, so "ISO8601", "Default", "1"
            // and "" all give ISO8601, while "Ticks" or "0" gives Ticks. Any other text throws
            // ArgumentException with the InvalidDateTimeFormat resource text.
            if (value is SQLiteDateFormats)
                return (SQLiteDateFormats)value;

            switch (SQLiteInnerConnection.ToText(value).ToLower())
            {
                case "":
                case "iso8601":
                case "default":
                case "1":
                    return SQLiteDateFormats.ISO8601;
                case "0":
                case "ticks":
                    return SQLiteDateFormats.Ticks;
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidDateTimeFormat"));
            }
        }

        internal static TempStoreMode ParseTempStoreMode(object value)
        {
            // Empty text and "0" both mean Default, so an empty Temp Store entry behaves the same
            // as leaving it out. "1" or "file" selects File, and "2" or "memory" selects Memory.
            if (value is TempStoreMode)
                return (TempStoreMode)value;

            switch (SQLiteInnerConnection.ToText(value).ToLower())
            {
                case "":
                case "0":
                case "default":
                    return TempStoreMode.Default;
                case "1":
                case "file":
                    return TempStoreMode.File;
                case "2":
                case "memory":
                    return TempStoreMode.Memory;
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidTempStore"));
            }
        }

        internal static SynchronizationMode ParseSynchronizationMode(object value)
        {
            // An enum value passes straight through, so the indexer can be given a
            // SynchronizationMode directly without a text round trip.
            if (value is SynchronizationMode)
                return (SynchronizationMode)value;

            // The digits follow the enum values that the Synchronous setter writes: "0" and the
            // empty string map to Normal, "1" to Full and "2" to Off.
            switch (SQLiteInnerConnection.ToText(value).ToLower())
            {
                case "":
                case "0":
                case "normal":
                    return SynchronizationMode.Normal;
                case "1":
                case "full":
                    return SynchronizationMode.Full;
                case "2":
                case "off":
                    return SynchronizationMode.Off;
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidSynchronous"));
            }
        }

        internal static LockingMode ParseLockingMode(object value)
        {
            // There are only two modes: "", "0" and "normal" give Normal, and "1" and "exclusive"
            // give Exclusive. "2" or any other text throws ArgumentException.
            if (value is LockingMode)
                return (LockingMode)value;

            switch (SQLiteInnerConnection.ToText(value).ToLower())
            {
                case "":
                case "0":
                case "normal":
                    return LockingMode.Normal;
                case "1":
                case "exclusive":
                    return LockingMode.Exclusive;
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidLocking"));
            }
        }

        internal static AutoVacuumMode ParseAutoVacuumMode(object value)
        {
            // For example, "Incremental" lowercases to "incremental" and gives Incremental, while
            // "3" matches no case and throws ArgumentException with the InvalidAutoVacuum text.
            if (value is AutoVacuumMode)
                return (AutoVacuumMode)value;

            switch (SQLiteInnerConnection.ToText(value).ToLower())
            {
                case "":
                case "0":
                case "none":
                    return AutoVacuumMode.None;
                case "1":
                case "full":
                    return AutoVacuumMode.Full;
                case "2":
                case "incremental":
                    return AutoVacuumMode.Incremental;
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidAutoVacuum"));
            }
        }

        //
        // Keyword-to-string converters
        //

        internal static string DateFormatToString(SQLiteDateFormats value)
        {
            // Produces names that ParseDateFormat accepts after lowercasing, so "Ticks" from here
            // reads back as Ticks. A value outside the named members, such as an arbitrary int
            // cast to the enum, throws ArgumentException.
            switch (value)
            {
                case SQLiteDateFormats.ISO8601:
                    return "ISO8601";
                case SQLiteDateFormats.Ticks:
                    return "Ticks";
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidDateTimeFormat"));
            }
        }

        internal static string TempStoreToString(TempStoreMode value)
        {
            // Each returned name lowercases to a case label in ParseTempStoreMode, so
            // TempStoreToString followed by ParseTempStoreMode gives back the same mode.
            switch (value)
            {
                case TempStoreMode.Default:
                    return "Default";
                case TempStoreMode.File:
                    return "File";
                case TempStoreMode.Memory:
                    return "Memory";
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidTempStore"));
            }
        }

        internal static string SynchronizationToString(SynchronizationMode value)
        {
            // "Full", "Normal" and "Off" each lowercase to a case in ParseSynchronizationMode, so
            // the name round-trips to the same mode.
            switch (value)
            {
                case SynchronizationMode.Full:
                    return "Full";
                case SynchronizationMode.Normal:
                    return "Normal";
                case SynchronizationMode.Off:
                    return "Off";
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidSynchronous"));
            }
        }

        internal static string LockingToString(LockingMode value)
        {
            // Both names lowercase to case labels in ParseLockingMode, so either one reads back as
            // the same mode.
            switch (value)
            {
                case LockingMode.Exclusive:
                    return "Exclusive";
                case LockingMode.Normal:
                    return "Normal";
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidLocking"));
            }
        }

        internal static string AutoVacuumToString(AutoVacuumMode value)
        {
            // "None", "Incremental" and "Full" lowercase to cases in ParseAutoVacuumMode, so each
            // name reads back as the same mode.
            switch (value)
            {
                case AutoVacuumMode.None:
                    return "None";
                case AutoVacuumMode.Incremental:
                    return "Incremental";
                case AutoVacuumMode.Full:
                    return "Full";
                default:
                    throw new ArgumentException(ResourceStrings.GetString("InvalidAutoVacuum"));
            }
        }

        /// <summary>
        /// Adds one conversion to the inherited expandable-object behaviour: it turns a builder
        /// into an InstanceDescriptor that recreates it by calling the one-string constructor.
        /// </summary>
        internal sealed class ConnectionStringConverter : ExpandableObjectConverter
        {
            public ConnectionStringConverter()
            {
            }

            /// <summary>
            /// Reports InstanceDescriptor as a supported target, so a designer serializer that asks
            /// can take the ConvertTo path below.
            /// </summary>
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (typeof(InstanceDescriptor) == destinationType)
                    return true;

                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == null)
                    throw new ArgumentNullException("destinationType");

                if (typeof(InstanceDescriptor) == destinationType)
                {
                    // Values that are not builders, null included, fall through to the base
                    // conversion, as do all other destination types.
                    SQLiteConnectionStringBuilder builder = value as SQLiteConnectionStringBuilder;
                    if (builder != null)
                        return ConvertTo(builder);
                }

                return base.ConvertTo(context, culture, value, destinationType);
            }

            /// <summary>
            /// Captures only ConnectionString. The rebuilt builder gets its settings by having the
            /// one-string constructor assign that text, so the settings survive only through their
            /// text form.
            /// </summary>
            private InstanceDescriptor ConvertTo(SQLiteConnectionStringBuilder builder)
            {
                // Looks up the constructor by signature, the one taking exactly one string, and
                // pairs it with the current ConnectionString as its only argument.
                ConstructorInfo ctor = typeof(SQLiteConnectionStringBuilder).GetConstructor(new Type[] { typeof(string) });
                object[] items = new object[] { builder.ConnectionString };
                return new InstanceDescriptor(ctor, items);
            }
        }
    }
}
