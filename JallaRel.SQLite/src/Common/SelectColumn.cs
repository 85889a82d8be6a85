/*
 * Models one item of a select list, either a possibly qualified column name with an optional alias
 * or a free expression, and renders it back to text. Each setter calls Update on the base node
 * after storing its value. Equality and hashing compare database, schema, table, name and alias,
 * but not the expression.
 */
namespace JallaRel.Common
{
	public sealed class SelectColumn : SelectStatementNode
	{
        public SelectColumn(string name)
            : this(string.Empty, string.Empty, string.Empty, name, string.Empty)
        {
        }

		public SelectColumn(string schema, string table, string name, string alias)
			: this(string.Empty, schema, table, name, alias)
		{
		}

        public SelectColumn(string database, string schema, string table, string name, string alias)
            : this(database, schema, table, name, alias, null, -1, -1)
		{
		}

		/// <summary>
		/// StartIndex and EndIndex are positions in parsed text; the public constructors pass -1
		/// for both, which the collection indexer reads as an item with no position.
		/// </summary>
		internal SelectColumn(string database, string schema, string table, string name, string alias, string expression, int startIndex, int endIndex)
		{
			m_Database = database;
			m_Schema = schema;
			m_Table = table;
			m_Name = name;
			m_Expression = expression;
			base.StartIndex = startIndex;
            base.EndIndex = endIndex;
            m_Alias = alias;
		}

		public string Database
		{
            get { return m_Database; }
			set
			{
				m_Database = value;
                Update();
			}
		}
		
		public string Schema
		{
			get { return m_Schema; }
			set
			{
				m_Schema = value;
                Update();
			}
		}

        public string Table
        {
            get { return m_Table; }
            set
            {
                m_Table = value;
                Update();
            }
        }

        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                Update();
            }
        }

        public string Alias
        {
            get { return m_Alias; }
            set
            {
                m_Alias = value;
                Update();
            }
        }

        public string Expression
        {
            get { return m_Expression; }
            set
            {
                m_Expression = value;
                // A non-null expression clears the four name parts to null; setting null leaves
                // them as they were.
                if (m_Expression != null)
                    m_Database = m_Schema = m_Table = m_Name = null;
                Update();
            }
        }

        public override string ToString()
        {
            return Render(" ");
        }

        /// <summary>
        /// The prefix goes between the text and the alias, and a null prefix or empty alias drops
        /// the alias. An expression wins over the name parts. Schema and database are added only
        /// when a table is set, each independently: with table t, name c, alias a and prefix " ",
        /// the result is "t.c a", and adding schema s and database d gives "d.s.t.c a".
        /// </summary>
        internal override string Render(string columnAliasPrefix)
        {
            string s = columnAliasPrefix == null || Utils.IsEmpty(m_Alias) ? null : columnAliasPrefix + m_Alias;
            if (!Utils.IsEmpty(Expression))
                return Expression + s;
            s = m_Name + s;
            if (!Utils.IsEmpty(m_Table))
            {
                s = m_Table + "." + s;
                if (!Utils.IsEmpty(m_Schema))
                    s = m_Schema + "." + s;
                if (!Utils.IsEmpty(m_Database))
                    s = m_Database + "." + s;
            }
            return s;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            SelectColumn c = (SelectColumn)obj;
            return c.m_Alias == m_Alias && c.m_Name == m_Name && c.m_Schema == m_Schema && c.m_Table == m_Table && c.m_Database == m_Database;
        }

        public override int GetHashCode()
        {
            // Nulls hash to 0, and the same five fields as Equals are combined, so equal columns
            // get equal hashes.
            return HashOf(m_Database) ^ HashOf(m_Schema) ^ HashOf(m_Table) ^ HashOf(m_Name) ^ HashOf(m_Alias);
        }

        private static int HashOf(string value)
        {
            return value == null ? 0 : value.GetHashCode();
        }

        private string m_Database;
		private string m_Schema;
        private string m_Table;
        private string m_Name;
        private string m_Alias;
		private string m_Expression;
	}
}
