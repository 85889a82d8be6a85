// Stand-in for Microsoft.VisualStudio.Data.DataViewCommandHandler, DataViewHierarchyAccessor,
// OleCommand, OleCommandStatus, OleCommandTextType and OleCommandExecutionOption (Server
// Explorer's commands, not served by NuGet). The base handler answers and runs a command through
// the host's IMenuCommandService, which it gets from the hierarchy accessor's service provider.
using System;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Data
{
	public class OleCommand
	{
		public OleCommand(Guid groupGuid, int commandId)
		{
			GroupGuid = groupGuid;
			CommandId = commandId;
		}

		public Guid GroupGuid { get; private set; }

		public int CommandId { get; private set; }
	}

	public class OleCommandStatus
	{
		public bool Supported { get; set; }

		public bool Visible { get; set; }

		public bool Enabled { get; set; }
	}

	public enum OleCommandTextType
	{
		None
	}

	public enum OleCommandExecutionOption
	{
		DoDefault
	}

	public class DataViewHierarchyAccessor
	{
		public DataViewHierarchyAccessor(IServiceProvider serviceProvider)
		{
			ServiceProvider = serviceProvider;
		}

		public IServiceProvider ServiceProvider { get; private set; }
	}

	public abstract class DataViewCommandHandler
	{
		public DataViewHierarchyAccessor DataViewHierarchyAccessor { get; set; }

		private MenuCommand FindCommand(OleCommand command)
		{
			IMenuCommandService commands = DataViewHierarchyAccessor.ServiceProvider.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
			return commands == null ? null : commands.FindCommand(new CommandID(command.GroupGuid, command.CommandId));
		}

		public virtual OleCommandStatus GetCommandStatus(int[] itemIds, OleCommand command, OleCommandTextType textType, OleCommandStatus status)
		{
			MenuCommand menuCommand = FindCommand(command);
			status.Supported = menuCommand != null;
			status.Visible = menuCommand != null && menuCommand.Visible;
			status.Enabled = menuCommand != null && menuCommand.Enabled;
			return status;
		}

		public virtual object ExecuteCommand(int itemId, OleCommand command, OleCommandExecutionOption executionOption, object arguments)
		{
			MenuCommand menuCommand = FindCommand(command);
			if (menuCommand == null)
				throw new NotSupportedException("Command " + command.CommandId + " is not supported.");
			menuCommand.Invoke(arguments);
			return null;
		}
	}
}
