/*
 * Pairs a list of statement nodes with the SQL prefix that introduces them and records, for each
 * bound node that is removed, the text span it covered. The owning collections call AddDeleted
 * from CollectionBase.OnRemove, which runs before the item leaves the list, so index still points
 * at the node being removed.
 */
using System.Collections;

namespace JallaRel.Common
{
    public sealed class SelectStatementCollection
    {
        public SelectStatementCollection(IList collection, string sqlPrefix)
        {
            this.m_List = collection;
            this.m_SqlPrefix = sqlPrefix;
        }

        public IList List
        {
            get { return m_List; }
        }

        public SelectStatementNode Node
        {
            get { return m_Node; }
        }

        public IList Removed
        {
            get { return m_Removed; }
        }

        /// <summary>
        /// Returns the prefix sql string for the select statement.
        /// </summary>
        public string SqlPrefix
        {
            get { return m_SqlPrefix; }
        }

        public void ResetSqlPrefix()
        {
            m_SqlPrefix = string.Empty;
        }

        /// <summary>
        /// Unbound nodes record nothing. A bound node's span runs from its start to the next bound
        /// node's start. If there is none, it runs from one past the previous bound node's end to
        /// one past its own end. A lone bound node runs from its start to one past its end.
        /// Example: bound nodes at 7..9 and 11..13 give index 0 the span 7..11 and index 1 the span
        /// 10..14.
        /// </summary>
        public void AddDeleted(int index)
        {
            if (!((SelectStatementNode)m_List[index]).Binded)
                return;
            SelectStatementNode n = new SelectStatementNode();
            int prev = -1;
            int next = -1;
            for (int i = index + 1; i < m_List.Count; i++)
                if (((SelectStatementNode)m_List[i]).Binded)
                {
                    next = i;
                    break;
                }
            for (int i = index - 1; i > -1; i--)
                if (((SelectStatementNode)m_List[i]).Binded)
                {
                    prev = i;
                    break;
                }
            if (next != -1)
            {
                n.StartIndex = ((SelectStatementNode)m_List[index]).StartIndex;
                n.EndIndex = ((SelectStatementNode)m_List[next]).StartIndex;
            }
            else if (prev != -1)
            {
                n.StartIndex = ((SelectStatementNode)m_List[prev]).EndIndex + 1;
                n.EndIndex = ((SelectStatementNode)m_List[index]).EndIndex + 1;
            }
            else
            {
                n.StartIndex = ((SelectStatementNode)m_List[index]).StartIndex;
                n.EndIndex = ((SelectStatementNode)m_List[index]).EndIndex + 1;
            }
            m_Removed.Add(n);
        }

        private readonly IList m_List;
        private string m_SqlPrefix;
        private readonly ArrayList m_Removed = new ArrayList();
        private readonly SelectStatementNode m_Node = new SelectStatementNode();
    }
}
