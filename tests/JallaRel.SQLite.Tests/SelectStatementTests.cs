using System;
using System.Collections;
using JallaRel.Common;
using JallaRel.SQLite;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	public class SelectStatementTests
	{
		[Fact]
		public void ParsesTheClausesOfASelect()
		{
			const string text = "SELECT a, t.b AS bee, \"My Col\" c, count(*) n, (SELECT max(x) FROM u) m " +
				"FROM main.t t LEFT JOIN \"Other T\" o ON o.id = t.id, (SELECT 1 AS k) s " +
				"WHERE t.a > 1 AND (t.b IN (1, 2)) GROUP BY a, t.b HAVING count(*) > 1 ORDER BY a DESC, 2 LIMIT 10 OFFSET 5";
			SQLiteSelectStatement s = SQLiteSelectStatement.Parse(text, ParserBehavior.All);

			Assert.Equal(new[] { "a", "t.b AS bee", "\"My Col\" AS c", "count(*) AS n", "(SELECT max(x) FROM u) AS m" },
				Array.ConvertAll(Columns(s.Columns), c => c.Render(" AS ")));
			Assert.Equal("b", s.Columns[1].Name);
			Assert.Equal("t", s.Columns[1].Table);
			Assert.Equal("count(*)", s.Columns[3].Expression);
			Assert.Equal(new[] { "main.t t", "LEFT JOIN \"Other T\" o ON o.id = t.id", "(SELECT 1 AS k) s" },
				Array.ConvertAll(Tables(s.Tables), t => t.ToString()));
			Assert.Equal("\"Other T\"", s.Tables[1].Name);
			Assert.Equal("t.a > 1 AND (t.b IN (1, 2))", s.Where);
			Assert.Equal(new[] { "a", "t.b" }, Array.ConvertAll(Columns(s.GroupBy), c => c.ToString()));
			Assert.Equal(new[] { "a DESC", "2" }, Array.ConvertAll(Columns(s.OrderBy), c => c.ToString()));
			Assert.Equal(10, s.Limit.Count);
			Assert.Equal(5, s.Limit.Offset);
			Assert.Equal(text, s.ToString());
			var span = new ArrayList();
			SelectColumnCollection.AppendPositionedNode(s.Columns, span, 3);
			Assert.Equal("count(*) n, ", text.Substring(((SelectStatementNode)span[0]).StartIndex, 12));
			Assert.Equal(3000000000L, SQLiteSelectStatement.Parse("SELECT a FROM t LIMIT 3000000000;", ParserBehavior.All).Limit.Count);
		}

		[Fact]
		public void PagingAndSortingEditsLandInPlace()
		{
			// What SQLiteDataSource does for server-side paging and sorting, then more edits.
			SQLiteSelectStatement s = SQLiteSelectStatement.Parse("SELECT id, name FROM people WHERE age > 20 ORDER BY name;", ParserBehavior.All);
			s.OrderBy.Clear();
			s.OrderBy.Add("age DESC", false);
			s.Limit = new SQLiteSelectLimit(20, 10);
			Assert.Equal("SELECT id, name FROM people WHERE age > 20 ORDER BY age DESC LIMIT 10 OFFSET 20;", s.ToString());

			s.Where = "age > 30";
			s.Columns.RemoveAt(0);
			s.Tables.Add("pets");
			s.Limit.Count = 5;
			Assert.Equal("SELECT name FROM people, pets WHERE age > 30 ORDER BY age DESC LIMIT 5 OFFSET 20;", s.ToString());
			s.Where = null;
			Assert.Equal("SELECT name FROM people, pets ORDER BY age DESC LIMIT 5 OFFSET 20;", s.ToString());
		}

		[Fact]
		public void UnionKeepsWhereToItsSelectAndTakesOrderByAndLimitAtTheEnd()
		{
			SQLiteSelectStatement s = SQLiteSelectStatement.Parse("select a from t where x = 1 union all select b from u", ParserBehavior.All);
			Assert.Equal("x = 1", s.Where);
			s.OrderBy.Add("1", false);
			s.Limit = new SQLiteSelectLimit(":start", ":rows");
			string text = s.ToString();
			Assert.Equal("select a from t where x = 1 union all select b from u ORDER BY 1 LIMIT :rows OFFSET :start", text);
			Assert.Equal(":rows", SQLiteSelectStatement.Parse(text, ParserBehavior.All).Limit.Count);
		}

		[Fact]
		public void ReplacingEveryColumnKeepsDistinctHavingAndLimitUntilClear()
		{
			SQLiteSelectStatement s = SQLiteSelectStatement.Parse("SELECT DISTINCT a FROM t GROUP BY a HAVING count(*) > 1 LIMIT 5", ParserBehavior.All);
			s.Columns.Clear();
			s.Columns.Add("b");
			Assert.Equal("SELECT DISTINCT b FROM t GROUP BY a HAVING count(*) > 1 LIMIT 5", s.ToString());
			s.Clear();
			s.Columns.Add("", "t", "b", null, true);
			s.Tables.Add("", "", "t", "", true);
			Assert.Equal("SELECT \"t\".\"b\" FROM \"t\"", s.ToString());
		}

		[Fact]
		public void DistinctEditsTheParsedText()
		{
			SQLiteSelectStatement s = SQLiteSelectStatement.Parse("SELECT a FROM t", ParserBehavior.All);
			s.Distinct = true;
			Assert.Equal("SELECT distinct a FROM t", s.ToString());
			s.Distinct = false;
			Assert.DoesNotContain("distinct", s.ToString());
			s = SQLiteSelectStatement.Parse("SELECT ALL a FROM t", ParserBehavior.All);
			s.Distinct = true;
			Assert.Equal("SELECT distinct a FROM t", s.ToString().Replace("  ", " "));
			s = SQLiteSelectStatement.Parse("SELECT ALL DISTINCT a FROM t", ParserBehavior.All);
			Assert.Equal("SELECT  DISTINCT a FROM t", s.ToString());
			s.Distinct = false;
			Assert.Equal("SELECT   a FROM t", s.ToString());
		}

		[Theory]
		[InlineData("SELECT a FROM t WHERE (a = 1))")]
		[InlineData("SELECT (a FROM t")]
		[InlineData("SELECT a WHERE a = 1")]
		[InlineData("SELECT a, FROM t")]
		[InlineData("SELECT a FROM t ORDER a")]
		[InlineData("SELECT a FROM t LIMIT 1 LIMIT 2")]
		public void MalformedStatementsAreRefused(string text)
		{
			SQLiteSelectStatement statement;
			Assert.False(SQLiteSelectStatement.TryParse(text, ParserBehavior.All, out statement));
			Assert.Throws<InvalidOperationException>(() => SQLiteSelectStatement.Parse(text, ParserBehavior.All));
		}

		private static SelectColumn[] Columns(SelectColumnCollection columns)
		{
			var result = new SelectColumn[columns.Count];
			columns.CopyTo(result, 0);
			return result;
		}

		private static SelectTable[] Tables(SelectTableCollection tables)
		{
			var result = new SelectTable[tables.Count];
			tables.CopyTo(result, 0);
			return result;
		}
	}
}
