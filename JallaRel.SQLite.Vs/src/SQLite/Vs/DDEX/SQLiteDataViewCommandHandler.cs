using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.VisualStudio.Data;

namespace JallaRel.SQLite.Vs.DDEX
{
    /// <summary>
    /// Implements the SQLiteDataViewCommandHandler class.
    /// </summary>
    internal class SQLiteDataViewCommandHandler : DataViewCommandHandler
    {
        /// <summary>
        /// Gets the status for a command.
        /// </summary>
        /// <param name="itemIds">The identifiers of one or more items effected by the command.</param>
        /// <param name="command">
        /// The <see cref="OleCommand"/> for which to get command status.
        /// <para>
        /// The command states:
        /// <list>
        ///     <item><description>
        ///         <see cref="OleCommandStatus.Supported"/>, when <c>true</c>, indicates that the command is supported;
        ///     </description></item>
        ///     <item><description>
        ///         <see cref="OleCommandStatus.Enabled"/>, when <c>true</c>, indicates that the command is enabled; and
        ///     </description></item>
        ///     <item><description>
        ///         <see cref="OleCommandStatus.Visible"/>, when <c>true</c>, indicates that the command is visible.
        ///     </description></item>
        /// </list>
        /// </para>
        /// </param>
        /// <param name="textType">The <see cref="OleCommandTextType"/> value being requested.
        /// <para>
        /// This optional parameter specifies the text to get. The value of the parameter can be
        /// <list>
        ///     <item><description><see cref="OleCommandTextType.Name"/>, which gets the name for the command
        ///     (suitable for display in toolbar buttons);</description></item>
        ///     <item><description><see cref="OleCommandTextType.StatusBar"/>, which gets the status bar text for the command; and</description></item>
        ///     <item><description><see cref="OleCommandTextType.ToolTip"/>, which gets the description for the command
        ///     (suitable for display in tooltips);</description></item>
        /// </list>
        /// </para>
        /// </param>
        /// <param name="status">
        /// The old command status. This value may be used to avoid causing side effects and to improve performance
        /// by avoiding unnecessary memory allocations and releases.
        /// </param>
        /// <returns>The <see cref="OleCommandStatus"/> for the specified command.</returns>
        public override OleCommandStatus GetCommandStatus(
            int[] itemIds, OleCommand command, OleCommandTextType textType, OleCommandStatus status)
        {
            // Browse Data and New Query are always reported as supported, visible and enabled,
            // whatever items are selected. Every other command is left to the base handler.
            if (command.GroupGuid == SQLiteDataViewCommands.guidDataCmdSet)
            {
                switch (command.CommandId)
                {
                    case SQLiteDataViewCommands.cmdidBrowseData:
                    case SQLiteDataViewCommands.cmdidNewQuery:
                        status.Supported = true;
                        status.Visible = true;
                        status.Enabled = true;
                        break;
                    default:
                        base.GetCommandStatus(itemIds, command, textType, status);
                        break;
                }
            }
            else
            {
                base.GetCommandStatus(itemIds, command, textType, status);
            }

            // The status object passed in is the one returned, so the return values of the base
            // calls are not used.
            return status;
        }


        /// <summary>
        /// Performs the requested command.
        /// </summary>
        /// <param name="itemId">The identifier of the item for which to execute the command.</param>
        /// <param name="command">The <see cref="OleCommand"/> to be executed.</param>
        /// <param name="executionOption">One of the <see cref="OleCommandExecutionOption"/> values.</param>
        /// <param name="arguments">
        /// The input arguments for the command to execute. You can use this optional parameter to specify or get
        /// both input and output data for the command execution call.
        /// </param>
        /// <returns>The output data or state information.</returns>
        public override object ExecuteCommand(
            int itemId, OleCommand command, OleCommandExecutionOption executionOption, object arguments)
        {
            object result = null;

            if (command.GroupGuid == SQLiteDataViewCommands.guidDataCmdSet)
            {
                // Browse Data has no case of its own here, so the base handler executes it in
                // full, even though GetCommandStatus enables it.
                switch (command.CommandId)
                {
                    // The local step runs first. The base handler then performs the command and
                    // supplies the result.
                    case SQLiteDataViewCommands.cmdidNewQuery:
                        NewQuery();
                        result = base.ExecuteCommand(itemId, command, executionOption, arguments);
                        break;
                    
                    default:
                        result = base.ExecuteCommand(itemId, command, executionOption, arguments);
                        break;
                }
            }
            else
            {
                result = base.ExecuteCommand(itemId, command, executionOption, arguments);
            }

            return result;
        }

        private void NewQuery()
        {
            IUIService uiService = DataViewHierarchyAccessor.ServiceProvider.GetService(typeof(IUIService)) as IUIService;
        }
    }
}
