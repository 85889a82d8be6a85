using System;
using System.Collections;
using System.ComponentModel;

namespace JallaRel.Common
{
	/// <summary>
	/// Column list of a SELECT statement. Removals are recorded in CollectionNode with the text
	/// span of each removed entry, so the original query text can be rewritten.
	/// </summary>
	[ListBindable(false)]
	public sealed class SelectColumnCollection : CollectionBase, IList
	{
		internal SelectColumnCollection(SelectStatement stmt, string sqlPrefix, bool handleExpression)
		{
			m_CollectionNode = new SelectStatementCollection(this, sqlPrefix);
			m_HandleExpression = handleExpression;
			m_Select = stmt;
		}
		
		public SelectColumn this[int index]
		{
			get { return (SelectColumn) List[index]; }
			// When the old column came from the parsed query (StartIndex is not -1), the
			// replacement takes over its text span before Update is called. A rewrite then puts it
			// in the same place. A column built in code keeps -1 and is added as new text.
			set
			{
				SelectColumn c = (SelectColumn) List[index];
				if (c.StartIndex != -1)
				{
					value.StartIndex = c.StartIndex;
					value.EndIndex = c.EndIndex;
					value.Update();
				}
				List[index] = value;
			}
		}

        public SelectColumn Add(string name)
        {
            SelectColumn c = new SelectColumn(name);
            Add(c);
            return c;
        }

        public SelectColumn Add(string name, bool quote)
        {
            // QuoteString wraps the text in the statement's QuoteStart and QuoteEnd. With "[" and
            // "]", a name of "x" becomes "[x]"; an empty or null part stays as it is.
            SelectColumn c = new SelectColumn(quote ? QuoteString(name) : name);
            Add(c);
            return c;
        }
		
        public SelectColumn Add(string schema, string table, string name, string alias)
		{
			SelectColumn c = new SelectColumn(schema, table, name, alias);
			Add(c);
			return c;
		}

        public SelectColumn Add(string schema, string table, string name, string alias, bool quote)
        {
            SelectColumn c = new SelectColumn(
                quote ? QuoteString(schema) : schema,
                quote ? QuoteString(table) : table,
                quote ? QuoteString(name) : name,
                quote ? QuoteString(alias) : alias);
            Add(c);
            return c;
        }
		
        public SelectColumn Add(string database, string schema, string table, string name, string alias)
		{
			SelectColumn c = new SelectColumn(database, schema, table, name, alias);
			Add(c);
			return c;
		}

        public SelectColumn Add(string database, string schema, string table, string name, string alias, bool quote)
        {
            SelectColumn c = new SelectColumn(
                quote ? QuoteString(database) : database, 
                quote ? QuoteString(schema) : schema,
                quote ? QuoteString(table) : table,
                quote ? QuoteString(name) : name,
                quote ? QuoteString(alias) : alias);
            Add(c);
            return c;
        }

        public int Add(SelectColumn value)
        {
            return List.Add(value);
        }
		
		public void Insert(int index, SelectColumn value)
		{
			List.Insert(index, value);
		}
		
		public int IndexOf(SelectColumn value)
		{
			return List.IndexOf(value);
		}
		
		public bool Contains(SelectColumn value)
		{
			return List.Contains(value);
		}

        /// <summary>
        /// Works out a text span for the entry at index and appends it to node. next is the index
        /// of the first bound entry after index, or Count when there is none. If next is below
        /// Count, the span runs from this entry's start to that entry's start. Otherwise, if index
        /// &gt; 0, it runs from the previous entry's end to this entry's end. The first entry keeps
        /// its own span. Example: entries spanning 7..9 and 11..13 give index 0 (next = 1) the
        /// span 7..11.
        /// </summary>
        internal static void AppendPositionedNode(IList list, IList node, int index)
        {
            SelectStatementNode n = new SelectStatementNode();
            int next = list.Count;
            for (int i = index + 1; i < list.Count; i++)
                if (((SelectStatementNode)list[i]).Binded)
                {
                    next = i;
                    break;
                }
            if (next < list.Count)
            {
                n.StartIndex = ((SelectStatementNode)list[index]).StartIndex;
                n.EndIndex = ((SelectStatementNode)list[next]).StartIndex;
            }
            else if (index > 0)
            {
                n.StartIndex = ((SelectStatementNode)list[index - 1]).EndIndex;
                n.EndIndex = ((SelectStatementNode)list[index]).EndIndex;
            }
            else
            {
                n.StartIndex = ((SelectStatementNode)list[index]).StartIndex;
                n.EndIndex = ((SelectStatementNode)list[index]).EndIndex;
            }
            node.Add(n);
        }

		public void Remove(SelectColumn value)
		{
			RemoveAt(IndexOf(value));
		}

        /// <summary>
        /// CollectionBase calls this before the item leaves the list, so index still points at it.
        /// Removing the last item also calls Update on the collection node.
        /// </summary>
        protected override void OnRemove(int index, object value)
        {
            if (Count == 1)
                CollectionNode.Node.Update();
            CollectionNode.AddDeleted(index);
        }

        /// <summary>
        /// Items are removed one at a time so each one passes through OnRemove and has its span
        /// recorded. The base Clear would then find the list already empty.
        /// </summary>
        protected override void OnClear()
        {
            while (Count > 0)
                this.RemoveAt(0);
        }

        public void CopyTo(SelectColumn[] array, int index)
        {
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Adds to InnerList directly, so no On* hooks run and nothing is recorded as added.
        /// </summary>
        internal void AddRangeItems(ICollection stmts)
        {
            this.InnerList.AddRange(stmts);
        }

        private string QuoteString(string str)
        {
            return Utils.IsEmpty(str) ? str : m_Select.QuoteStart + str + m_Select.QuoteEnd;
        }

        internal SelectStatementCollection CollectionNode
        {
            get { return m_CollectionNode; }
        }

        private SelectStatement m_Select;
        private SelectStatementCollection m_CollectionNode;
        private readonly bool m_HandleExpression;
	}
}
