using System.ComponentModel.Design;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Smart-tag list of a designer's component; the designer is kept for the list's actions.
	/// </summary>
	public class DbDesignerActionList : DesignerActionList
	{
		protected ComponentDesigner designer;

		public DbDesignerActionList(ComponentDesigner designer) : base(designer.Component)
		{
			this.designer = designer;
		}
	}
}
