/*
 * Picks the inherited designer setup by the command's type and returns its result, or false
 * without a command.
 */
using System.Windows.Forms;
using Microsoft.ReportingServices.DataProcessing;
using Microsoft.ReportingServices.QueryDesigners;

namespace JallaRel.SQLite.ReportingServices.Design
{
    public class SQLiteQueryDesigner : VDTQueryDesigner
    {
        public override bool InitializeQueryDesigner()
        {
            if (m_command != null)
            {
                switch (m_command.CommandType)
                {
                    case CommandType.Text:
                        return this.InitQueryDesigner();
                    case CommandType.TableDirect:
                        // TableDirect commands use the stored-procedure setup.
                        return this.InitializeStoredProcQueryDesigner();
                }
            }
            // A null command or any other command type ends here.
            return false;   
        }
    }
}
