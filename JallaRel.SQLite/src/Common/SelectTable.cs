/*
 * Models one FROM source, either a possibly qualified table name or a subquery, with an optional
 * alias and optional join keyword and condition, and renders it as text. Each setter calls Update
 * on the base node after storing its value. Equality and hashing use database, schema, name and
 * alias, not the subquery or join parts.
 */
namespace JallaRel.Common
{
	public sealed class SelectTable : SelectStatementNode
	{
        public SelectTable(string name)
            : this(string.Empty, string.Empty, name, string.Empty)
        {
        }

		public SelectTable(string schema, string name, string alias)
			: this(string.Empty, schema, name, alias)
		{
		}

        public SelectTable(string database, string schema, string name, string alias)
            : this(database, schema, name, alias, null, -1, -1)
		{
		}

		internal SelectTable(string database, string schema, string name, string alias, string subQuery, int startIndex, int endIndex)
		{
			m_Database = database;
			m_Schema = schema;
			m_Name = name;
			m_Alias = alias;
			m_SubQuery = subQuery;
            base.StartIndex = startIndex;
            base.EndIndex = endIndex;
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

        public string SubQuery
        {
            get { return m_SubQuery; }
            set
            {
                m_SubQuery = value;
                // A non-null subquery clears database, schema and name so only the subquery text
                // renders.
                if (m_SubQuery != null)
                    m_Database = m_Schema = m_Name = null;
                Update();
            }
        }

        /// <summary>
        /// These wrap the internal JoinKeyword and JoinOn fields; writing the fields directly skips
        /// Update.
        /// </summary>
        public string JoinClause
        {
            get { return JoinKeyword; }
            set
            {
                JoinKeyword = value;
                Update();
            }
        }

        public string JoinCondition
        {
            get { return JoinOn; }
            set
            {
                JoinOn = value;
                Update();
            }
        }

        /// <summary>
        /// The alias gets a leading space when present, and a subquery wins over the name parts. A
        /// join keyword wraps the result as keyword, source, condition: with JoinKeyword "LEFT
        /// JOIN", name t, alias a and JoinOn "ON t.x = u.x" the result is "LEFT JOIN t a ON t.x =
        /// u.x".
        /// </summary>
        public override string ToString()
        {
            string al = Utils.IsEmpty(m_Alias) ? null : " " + m_Alias;
            string s = "";
            if (!Utils.IsEmpty(m_SubQuery))
            {
                s = m_SubQuery + al;
                if (!Utils.IsEmpty(JoinKeyword))
                    s = JoinKeyword + " " + s + " " + JoinOn;
                return s;
            }
            // Unlike SelectColumn, the database is added only when a schema is set: schema s and
            // database d give "d.s.t", while database d alone gives just "t".
            s = !Utils.IsEmpty(m_Schema) ? !Utils.IsEmpty(m_Database) ? m_Database + "." + m_Schema + "." + m_Name + al : m_Schema + "." + m_Name + al : m_Name + al;
            if (!Utils.IsEmpty(JoinKeyword))
                s = JoinKeyword + " " + s + " " + JoinOn;
            return s;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            SelectTable t = (SelectTable)obj;
            return t.m_Alias == m_Alias && t.m_Name == m_Name && t.m_Schema == m_Schema && t.m_Database == m_Database;
        }

        public override int GetHashCode()
        {
            return HashOf(m_Database) ^ HashOf(m_Schema) ^ HashOf(m_Name) ^ HashOf(m_Alias);
        }

        private static int HashOf(string value)
        {
            return value == null ? 0 : value.GetHashCode();
        }

        private string m_Database;
        private string m_Schema;
        private string m_Name;
        private string m_Alias;
        private string m_SubQuery;
        
        internal string JoinKeyword;
        internal string JoinOn;
	}
}
