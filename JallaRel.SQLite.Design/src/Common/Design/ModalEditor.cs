using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// A type editor that shows a form for the instance and, on OK, returns the value GetValue
	/// reads from it.
	/// </summary>
	public abstract class ModalEditor : UITypeEditor
	{
		protected Form form;

		protected abstract Form CreateForm(object instance);

		protected abstract object GetValue();

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			object instance = context == null ? null : context.Instance;
			form = CreateForm(instance);
			try
			{
				IWindowsFormsEditorService service = provider == null ? null :
					(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
				return result == DialogResult.OK ? GetValue() : value;
			}
			finally
			{
				form.Dispose();
				form = null;
			}
		}
	}
}
