using System;
using System.Linq;
using JallaRel.SQLite;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	public class ConnectionStringBuilderTests
	{
		[Fact]
		public void BuildsParsesAndEditsConnectionStrings()
		{
			var builder = new SQLiteConnectionStringBuilder();
			builder.DataSource = "test.db";
			builder.Pooling = false;
			builder.CacheSize = 4000;
			builder.DateTimeFormat = SQLiteDateFormats.Ticks;

			// The string built from the setters must parse back to the same values, enum and
			// boolean settings included.
			var parsed = new SQLiteConnectionStringBuilder(builder.ConnectionString);
			Assert.Equal("test.db", parsed.DataSource);
			Assert.False(parsed.Pooling);
			Assert.Equal(4000, parsed.CacheSize);
			Assert.Equal(SQLiteDateFormats.Ticks, parsed.DateTimeFormat);
			Assert.True(parsed.EquivalentTo(builder, false));

			// Aliases of one keyword reach the same setting, in any case.
			parsed["data source"] = "a.db";
			Assert.Equal("a.db", parsed["DATASOURCE"]);
			parsed["Sync Mode"] = "Full";
			Assert.Equal(SynchronizationMode.Full, parsed.Synchronous);
			Assert.True(parsed.ContainsKey("BinaryGUID"));
			Assert.True(parsed.ShouldSerialize("DataSource"));
			// Only assigned settings serialize; Page Size was never set, so it stays out of the
			// string.
			Assert.False(parsed.ShouldSerialize("Page Size"));

			// TryGetValue reports defaults of settings never assigned.
			object value;
			Assert.True(parsed.TryGetValue("Page Size", out value));
			// Page Size defaults to 1024, and TryGetValue reports that even though it was never
			// set.
			Assert.Equal(1024, value);
			Assert.False(parsed.TryGetValue("Nonsense", out value));

			Assert.True(parsed.Remove("datasource"));
			// Removing Data Source resets it to an empty string, not to null.
			Assert.Equal("", parsed.DataSource);
			Assert.False(parsed.ShouldSerialize("Data Source"));
			Assert.False(parsed.Remove("Nonsense"));

			// Keys lists every known setting (27 of them), not only the assigned ones. Values
			// lines up with Keys by index, which the next assert relies on.
			Assert.Equal(27, parsed.Keys.Count);
			Assert.Equal(parsed.Keys.Count, parsed.Values.Count);
			Assert.Equal(4000, parsed.Values.Cast<object>().ElementAt(parsed.Keys.Cast<string>().ToList().IndexOf("Cache Size")));

			parsed.Clear();
			// Clear empties the string and restores the defaults: Cache Size 2000, Pooling true.
			Assert.Equal("", parsed.ConnectionString);
			Assert.Equal(2000, parsed.CacheSize);
			Assert.True(parsed.Pooling);
		}

		[Fact]
		public void EnumSettingsReadBackWhatWasWritten()
		{
			foreach (SQLiteDateFormats format in Enum.GetValues(typeof(SQLiteDateFormats)))
			{
				var builder = new SQLiteConnectionStringBuilder { DateTimeFormat = format };
				Assert.Equal(format, new SQLiteConnectionStringBuilder(builder.ConnectionString).DateTimeFormat);
			}
			foreach (SynchronizationMode mode in Enum.GetValues(typeof(SynchronizationMode)))
			{
				var builder = new SQLiteConnectionStringBuilder { Synchronous = mode };
				Assert.Equal(mode, new SQLiteConnectionStringBuilder(builder.ConnectionString).Synchronous);
			}
			foreach (TempStoreMode mode in Enum.GetValues(typeof(TempStoreMode)))
			{
				var builder = new SQLiteConnectionStringBuilder { TempStore = mode };
				Assert.Equal(mode, new SQLiteConnectionStringBuilder(builder.ConnectionString).TempStore);
			}
		}

		[Fact]
		public void BadValuesAndKeywordsAreRefused()
		{
			var builder = new SQLiteConnectionStringBuilder();
			Assert.Throws<FormatException>(() => builder["Cache Size"] = "many");
			// Locking takes a mode name, so "2" is refused with ArgumentException rather than
			// FormatException.
			Assert.Throws<ArgumentException>(() => builder["Locking"] = "2");
			Assert.Throws<NotSupportedException>(() => builder["Nonsense"] = "1");
			Assert.Throws<NotSupportedException>(() => builder.Version = 2);
			Assert.Throws<ArgumentNullException>(() => builder.DataSource = null);
			// Refused assignments leave earlier values as they were: Cache Size keeps 2000 and
			// Version stays 3.
			Assert.Equal(2000, builder.CacheSize);
			Assert.Equal(3, builder.Version);
		}

		[Fact]
		public void EquivalenceCanBeLimitedToTheDataSource()
		{
			var a = new SQLiteConnectionStringBuilder("Data Source=X.db;Cache Size=10");
			var b = new SQLiteConnectionStringBuilder("Data Source=x.db;Cache Size=20");
			// With true, only the data source is compared, and without regard to case (X.db
			// against x.db). With false, Cache Size is compared too.
			Assert.True(a.EquivalentTo(b, true));
			Assert.False(a.EquivalentTo(b, false));
		}
	}
}
