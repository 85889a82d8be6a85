using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace JallaRel.Common
{
	/// <summary>
	/// The settings that the provider's commands share.
	/// </summary>
	public abstract class DbCommandBase : DbCommand
	{
		private int commandTimeout = 30;
		private UpdateRowSource updatedRowSource = UpdateRowSource.Both;
		private bool designTimeVisible = true;

		[DefaultValue(30)]
		public override int CommandTimeout
		{
			get { return commandTimeout; }
			set { commandTimeout = value; }
		}

		[DefaultValue(UpdateRowSource.Both)]
		public override UpdateRowSource UpdatedRowSource
		{
			get { return updatedRowSource; }
			set { updatedRowSource = value; }
		}

		[Browsable(false)]
		[DefaultValue(true)]
		[DesignOnly(true)]
		public override bool DesignTimeVisible
		{
			get { return designTimeVisible; }
			set
			{
				designTimeVisible = value;
				TypeDescriptor.Refresh(this);
			}
		}
	}
}
