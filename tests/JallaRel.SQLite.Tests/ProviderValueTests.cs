using System;
using System.Data;
using System.Globalization;
using JallaRel.SQLite;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	public class ProviderValueTests
	{
		[Fact]
		public void DateTimeValuesParseAndFormatInSQLiteStyle()
		{
			var moment = new DateTime(2024, 3, 5, 14, 7, 9, 250);
			var value = new SQLiteDateTime(moment);
			// MM before DD is the month and MM after HH the minute; SSS gives milliseconds.
			Assert.Equal("2024-03-05 14:07:09.250", value.ToString("YYYY-MM-DD HH:MM:SS.SSS"));
			Assert.Equal("2024-03-05T14:07", value.ToString("YYYY-MM-DDTHH:MM"));

			Assert.Equal(moment, SQLiteDateTime.ParseExact("2024-03-05 14:07:09.250", SQLiteStatement.DateFormats).Value);
			Assert.Equal(new DateTime(2024, 3, 5), SQLiteDateTime.ParseExact("2024-03-05", SQLiteStatement.DateFormats).Value);
			// A bare number parses as a Julian day; 2451545.0 is noon on 2000-01-01.
			Assert.Equal(new DateTime(2000, 1, 1, 12, 0, 0), SQLiteDateTime.ParseExact("2451545.0", SQLiteStatement.DateFormats).Value);
			Assert.Throws<FormatException>(() => SQLiteDateTime.ParseExact("yesterday", SQLiteStatement.DateFormats));

			// Julian day 1721426 is 0001-01-01; the second argument counts microseconds.
			Assert.Equal(new DateTime(1, 1, 2, 0, 0, 1), new SQLiteDateTime(1721427, 1000000).Value);

			// DataFormatDate turns a .NET date pattern into the tokens Parse accepts.
			Assert.Equal("M/D/YYYY", SQLiteDateTime.DataFormatDate("M/d/yyyy"));
			Assert.Equal(new DateTime(2024, 3, 5), SQLiteDateTime.Parse("3/5/2024", "M/D/YYYY").Value);
			Assert.Equal(new DateTime(2024, 3, 5), SQLiteDateTime.Parse("2024-03-05").Value);
			Assert.True(SQLiteDateTime.Null.IsNull);
		}

		[Fact]
		public void BlobAndTextHoldTheirData()
		{
			var blob = new SQLiteBlob(new byte[] { 65, 66, 67 });
			Assert.Equal(3, blob.Length);
			Assert.Equal("ABC", blob.ToString());
			// Read starts at Position, so two bytes from position 1 are the last two.
			blob.Position = 1;
			var buffer = new byte[2];
			Assert.Equal(2, blob.Read(buffer, 0, 2));
			Assert.Equal(new byte[] { 66, 67 }, buffer);
			Assert.True(new SQLiteBlob(null).IsNull);
			Assert.Null(SQLiteBlob.Null.Value);

			foreach (bool utf16 in new[] { false, true })
			{
				var text = new SQLiteText("Grüße", utf16);
				var stream = text.GetMemoryStream();
				// "Grüße" has five characters. In UTF-8, ü and ß take two bytes each, giving 7; in
				// UTF-16 every character takes two bytes, giving 10.
				Assert.Equal(utf16 ? 10 : 7, stream.Length);
				Assert.Equal("Grüße", text.Value);
			}
			Assert.Equal(new SQLiteText("a"), new SQLiteText("a"));
			// Null differs from every value and prints as "".
			Assert.NotEqual(new SQLiteText("a"), SQLiteText.Null);
			Assert.Equal("", SQLiteText.Null.ToString());
		}

		[Fact]
		public void TypeNamesMapToDbTypesAndClrTypes()
		{
			Assert.Equal(DbType.String, SQLiteConvert.ParseDbTypeName("VARCHAR(50)"));
			Assert.Equal(DbType.Int64, SQLiteConvert.ParseDbTypeName("integer"));
			// INT maps to Int32 but INTEGER to Int64, and an empty type name gives Object.
			Assert.Equal(DbType.Int32, SQLiteConvert.ParseDbTypeName("INT"));
			Assert.Equal(DbType.DateTime, SQLiteConvert.ParseDbTypeName("TIMESTAMP"));
			Assert.Equal(DbType.Object, SQLiteConvert.ParseDbTypeName(""));
			Assert.Equal(typeof(long), SQLiteConvert.DbTypeToClrType(DbType.Int64));
			// Guid is stored as a blob, and DateTimeOffset as DateTime.
			Assert.Equal(SQLiteType.Blob, SQLiteConvert.DbTypeToSqliteType(DbType.Guid));
			Assert.Equal(SQLiteType.DateTime, SQLiteConvert.DbTypeToSqliteType(DbType.DateTimeOffset));
			Assert.Equal(SQLiteType.Int32, SQLiteConvert.TypeToSqliteType(typeof(int)));

			Assert.Equal(DbType.Binary, SQLiteTypeConverter.ToDbType(typeof(SQLiteBlob)));
			Assert.Equal(DbType.Int32, SQLiteTypeConverter.ToDbType(typeof(int)));
			Assert.Equal(typeof(SQLiteText), SQLiteTypeConverter.ToWrapperType(SQLiteType.Text));
			Assert.Equal(4, SQLiteTypeConverter.GetDbTypeSize(DbType.Int32));
			// Text literals double embedded quotes; DBNull gives NULL whatever the type.
			Assert.Equal("'O''Neil'", SQLiteTypeConverter.FormatSqlLiteral(SQLiteType.Text, "O'Neil"));
			Assert.Equal("NULL", SQLiteTypeConverter.FormatSqlLiteral(SQLiteType.Int32, DBNull.Value));
			var culture = CultureInfo.CurrentCulture;
			try
			{
				// Under de-DE the decimal separator is a comma, yet the literal must keep a point.
				// The finally restores the culture for other tests.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Assert.Equal("1.5", SQLiteTypeConverter.FormatSqlLiteral(SQLiteType.Double, 1.5));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}

			// A TimeSpan becomes that time of day on 0001-01-01.
			Assert.Equal(new DateTime(1, 1, 1, 10, 30, 0), ((SQLiteDateTime)SQLiteTypeConverter.ConvertToSQLiteValue(new TimeSpan(10, 30, 0), SQLiteType.DateTime)).Value);
			Assert.Equal(42L, SQLiteTypeConverter.ConvertToSQLiteValue("42", SQLiteType.Int64));
			Assert.Same(SQLiteBlob.Null, SQLiteTypeConverter.ConvertToSQLiteValue(null, SQLiteType.Blob));
			// 40000 is above the Int16 maximum of 32767, so the conversion throws.
			Assert.Throws<OverflowException>(() => SQLiteTypeConverter.ConvertToSQLiteValue(40000, SQLiteType.Int16));
		}

		[Fact]
		public void IdentifiersAreQuotedAndUnquoted()
		{
			// Keywords, names with spaces and all-digit names get double quotes. A name already in
			// brackets is left as it is.
			Assert.Equal("\"select\"", SQLiteConvert.QuoteIfRequired("select"));
			Assert.Equal("\"my col\"", SQLiteConvert.QuoteIfRequired("my col"));
			Assert.Equal("\"123\"", SQLiteConvert.QuoteIfRequired("123"));
			Assert.Equal("name_1", SQLiteConvert.QuoteIfRequired("name_1"));
			Assert.Equal("[x]", SQLiteConvert.QuoteIfRequired("[x]"));
			Assert.Equal("x", SQLiteConvert.Unquote("`x`"));
			Assert.Equal("x", SQLiteConvert.Unquote("[x]"));
			// Backticks, brackets and double quotes are stripped only as a matched pair; a lone
			// trailing quote stays.
			Assert.Equal("x\"", SQLiteConvert.Unquote("x\""));
		}

		[Fact]
		public void PathsAndVersionsAreNormalized()
		{
			string root = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
			try
			{
				// DataDirectory lives in process-wide AppDomain data, so the finally restores it.
				AppDomain.CurrentDomain.SetData("DataDirectory", "/tmp/data");
				Assert.Equal("/tmp/data/db.sqlite", SQLiteConvert.ExpandDataDirectory("|DataDirectory|/db.sqlite"));
			}
			finally
			{
				AppDomain.CurrentDomain.SetData("DataDirectory", root);
			}
			// Each part is padded to two digits, and a missing third part becomes 00.
			Assert.Equal("03.40.01", SQLiteConvert.NormalizeVersion("3.40.1"));
			Assert.Equal("03.07.00", SQLiteConvert.NormalizeVersion("3.7"));
		}
	}
}
