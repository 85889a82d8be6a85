/*
 * Keeps the ordered table sources of a select statement and reports each removal to a
 * SelectStatementCollection built over this same list, which records the removed item's text span.
 * The Add overloads build a SelectTable from its parts, optionally quoting every non-empty part
 * with the owning statement's quote characters. They append it through List, so the CollectionBase
 * hooks run. AddRangeItems writes to InnerList instead, skipping those hooks.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace JallaRel.Common
{
	[ListBindable(false)]
	public sealed class SelectTableCollection : CollectionBase, IList
	{
		internal SelectTableCollection(SelectStatement stmt, string sqlPrefix)
		{
            m_CollectionNode = new SelectStatementCollection(this, sqlPrefix);
			m_Select = stmt;
		}
		
		public SelectTable this[int index]
		{
			get { return (SelectTable) List[index]; }
			// The replacement takes over the old item's text span and is updated when the old item
			// has one (StartIndex not -1); otherwise it goes in as is.
			set
			{
				SelectTable t = (SelectTable) List[index];
				if (t.StartIndex != -1)
				{
					value.StartIndex = t.StartIndex;
					value.EndIndex = t.EndIndex;
					value.Update();
				}
				List[index] = value;
			}
		}

        public SelectTable Add(string name)
        {
            SelectTable t = new SelectTable(name);
            Add(t);
            return t;
        }

        public SelectTable Add(string name, bool quoted)
        {
            SelectTable t = new SelectTable(quoted ? QuoteString(name) : name);
            Add(t);
            return t;
        }

        public SelectTable Add(string schema, string name, string alias)
        {
            SelectTable t = new SelectTable(schema, name, alias);

            Add(t);
            return t;
        }

        public SelectTable Add(string schema, string name, string alias, bool quote)
        {
            SelectTable t = new SelectTable(quote ? QuoteString(schema) : schema,
                quote ? QuoteString(name) : name,
                quote ? QuoteString(alias) : alias);

            Add(t);
            return t;
        }

        public SelectTable Add(string database, string schema, string name, string alias)
        {
            SelectTable t = new SelectTable(database, schema, name, alias);
            Add(t);
            return t;
        }

        public SelectTable Add(string database, string schema, string name, string alias, bool quote)
        {
            SelectTable t = new SelectTable(quote ? QuoteString(database) : database, 
                quote ? QuoteString(schema) : schema, 
                quote ? QuoteString(name) : name, 
                quote ? QuoteString(alias) : alias);
            Add(t);
            return t;
        }

        public int Add(SelectTable value)
        {
            return List.Add(value);
        }
		
		public void Insert(int index, SelectTable value)
		{
			List.Insert(index, value);
		}
		
		public int IndexOf(SelectTable value)
		{
			return List.IndexOf(value);
		}
		
		public bool Contains(SelectTable value)
		{
			return List.Contains(value);
		}

        /// <summary>
        /// IndexOf matches by Equals, so this removes the first item with equal parts. A value not
        /// found gives -1, and RemoveAt then throws ArgumentOutOfRangeException.
        /// </summary>
        public void Remove(SelectTable value)
        {
            RemoveAt(IndexOf(value));
        }

        /// <summary>
        /// Runs before the item leaves the list. When it is the last item, the collection's own
        /// node is updated too, and then the removed item's span is recorded.
        /// </summary>
        protected override void OnRemove(int index, object value)
        {
            if (Count == 1)
                CollectionNode.Node.Update();
            CollectionNode.AddDeleted(index);
        }

        /// <summary>
        /// Removing from the front one at a time makes OnRemove run for every item, so each bound
        /// item's span is recorded before the list empties.
        /// </summary>
        protected override void OnClear()
        {
            while (Count > 0)
                this.RemoveAt(0);
        }

        public void CopyTo(SelectTable[] array, int index)
        {
            List.CopyTo(array, index);
        }

        internal void AddRangeItems(ICollection stmts)
        {
            this.InnerList.AddRange(stmts);
        }

        /// <summary>
        /// Wraps the text in the owning statement's quote characters; an empty or null part (an
        /// unused schema, database or alias) stays as it is.
        /// </summary>
        private string QuoteString(string str)
        {
            return Utils.IsEmpty(str) ? str : m_Select.QuoteStart + str + m_Select.QuoteEnd;
        }

        internal SelectStatementCollection CollectionNode
        {
            get { return m_CollectionNode; }
        }

        private SelectStatementCollection m_CollectionNode;
        private SelectStatement m_Select;
	}
}
