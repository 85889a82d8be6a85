using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.OLE.Interop;

namespace JallaRel.SQLite.Vs.DDEX
{
    /// <summary>
    /// Implements the SQLiteDataObjectIdentifierResolver class.
    /// </summary>
    internal class SQLiteDataObjectIdentifierResolver : DataObjectIdentifierResolver, IObjectWithSite
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteDataObjectIdentifierResolver" /> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public SQLiteDataObjectIdentifierResolver(Microsoft.VisualStudio.Data.DataConnection connection)
        {
            this.connection = connection;
        }

        private Microsoft.VisualStudio.Data.DataConnection connection;

        #region IObjectWithSite Members

        /// <summary>
        /// Only setting the site is supported. Asking for the site always throws, after the out
        /// parameter has been cleared as C# requires.
        /// </summary>
        void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite)
        {
            ppvSite = IntPtr.Zero;
            throw new NotSupportedException();
        }

        void IObjectWithSite.SetSite(object pUnkSite)
        {
            // The site replaces the connection passed to the constructor. A site that is not a
            // DataConnection makes this cast throw InvalidCastException.
            connection = (Microsoft.VisualStudio.Data.DataConnection)pUnkSite;
        }

        #endregion

        /// <summary>
        /// Gets the length of the identifier.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <returns></returns>
        internal static int GetIdentifierLength(string typeName)
        {
            // Gives the number of parts for each object type, and SplitIntoParts sizes its result
            // from it. Types not listed get -1, which SplitIntoParts turns into
            // NotSupportedException.
            switch (typeName)
            {
                case "":
                    return 0;
                case "Table":
                case "View":
                    return 2;
                case "Column":
                case "Index":
                case "ForeignKey":
                case "ViewColumn":
                    return 3;
                case "IndexColumn":
                case "ForeignKeyColumn":
                    return 4;
            }
            return -1;
        }

        /// <summary>
        /// Expands a type name and identifier pair.
        /// </summary>
        /// <param name="typeName">The type of the identifier to be expanded.</param>
        /// <param name="partialIdentifier">The identifier parts to be expanded.</param>
        /// <param name="refresh"><see langword="true"/> to refresh an existing inspection; otherwise, <see langword="false"/>.</param>
        /// <returns>
        /// An <see cref="Array"/> that contains the expanded identifier.
        /// </returns>
        public override object[] ExpandIdentifier(string typeName, object[] partialIdentifier, bool refresh)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            // A null partial identifier is returned as null without asking the base resolver.
            if (partialIdentifier == null)
            {
                return null;
            }

            QuickExpandIdentifier(typeName, partialIdentifier);

            return base.ExpandIdentifier(typeName, partialIdentifier, refresh);
        }
    }
}
