/*
 * When paging is Auto, each select also sets the total row count by running a separate count
 * command. A derived view supplies that command through SetRecordCountCommand before the select.
 * Any mode other than Disabled makes the view report paging, sorting and row-count support.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace JallaRel.Common.Web
{
    public class DbSqlDataSourceView : SqlDataSourceView
    {
        public DataPagingMode Paging;
        private DbCommand recordsCountCommand;

        protected DbSqlDataSourceView(DbSqlDataSource owner, string name, HttpContext context) : base(owner, name, context)
        {
        }

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            var result = base.ExecuteSelect(arguments);
            if (Paging == DataPagingMode.Auto)
            {
                // This runs after the base select, so the count query executes after the data
                // query. It throws if no count command was set.
                arguments.TotalRowCount = readTotalRowCount();
            }
            return result;
        }

        private int readTotalRowCount()
        {
            if (recordsCountCommand == null)
            {
                throw new InvalidOperationException("Record count command was not prepared.");
            }

            // The connection is opened only if it was closed, and closed in finally only in that
            // case, so a connection that was already open stays open.
            var isClosed = recordsCountCommand.Connection.State == System.Data.ConnectionState.Closed;
            if (isClosed)
            {
                recordsCountCommand.Connection.Open();
            }

            try
            {
                using (var r = recordsCountCommand.ExecuteReader())
                {
                    if (r.Read())
                    {
                        // Only the first column of the first row is read, as a 32-bit integer.
                        return r.GetInt32(0);
                    }
                    throw new InvalidOperationException("Record count command does not return a result set.");
                }
            }
            finally
            {
                if (isClosed)
                {
                    recordsCountCommand.Connection.Close();
                }
                // Cleared even on failure, so each count command serves one select and must be set
                // again for the next.
                recordsCountCommand = null;
            }
        }

        protected void SetRecordCountCommand(DbCommand command)
        {
            recordsCountCommand = command;
        }

        public override bool CanRetrieveTotalRowCount
        {
            get { return Paging != DataPagingMode.Disabled || base.CanRetrieveTotalRowCount; }
        }

        public override bool CanPage
        {
            get { return Paging != DataPagingMode.Disabled || base.CanPage; }
        }

        public override bool CanSort
        {
            get { return Paging != DataPagingMode.Disabled || base.CanSort; }
        }
    }
}
