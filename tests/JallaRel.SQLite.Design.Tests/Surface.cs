using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

// The designers' forms and the timers that answer them run on one thread at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace JallaRel.SQLite.Design.Tests
{
	/// <summary>
	/// The designed root: Mono's root designers of controls take every selected component for a
	/// control, and the one of a plain component is not implemented.
	/// </summary>
	[Designer(typeof(RootDesigner), typeof(IRootDesigner))]
	internal class Root : Component
	{
	}

	internal class RootDesigner : ComponentDesigner, IRootDesigner
	{
		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get { return new ViewTechnology[] { ViewTechnology.Default }; }
		}

		object IRootDesigner.GetView(ViewTechnology technology)
		{
			return null;
		}
	}

	/// <summary>
	/// A design surface whose UI and editor services answer each dialog with Answer.
	/// </summary>
	internal class Surface : DesignSurface, IUIService, IWindowsFormsEditorService
	{
		public Func<Form, DialogResult> Answer;
		private bool disposed;

		public Surface()
		{
			ServiceContainer.AddService(typeof(IUIService), this);
			BeginLoad(typeof(Root));
		}

		public IDesignerHost Host
		{
			get { return (IDesignerHost)GetService(typeof(IDesignerHost)); }
		}

		public T Add<T>(T component, string name) where T : IComponent
		{
			ComponentContainer.Add(component, name);
			return component;
		}

		/// <summary>
		/// Mono's host unloads from a copy of its components and fails on one that an earlier
		/// removal took away (a table's columns go with it): the last added go first here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				disposed = true;
				IComponent[] components = new IComponent[ComponentContainer.Components.Count];
				ComponentContainer.Components.CopyTo(components, 0);
				for (int i = components.Length - 1; i > 0; i--)
					if (components[i].Site != null)
						ComponentContainer.Remove(components[i]);
			}
			base.Dispose(disposing);
		}

		public DialogResult ShowDialog(Form form)
		{
			return Answer(form);
		}

		/// <summary>
		/// Answers the next form of type T that the code shows modally itself.
		/// </summary>
		public static void AnswerModal<T>(Func<T, DialogResult> answer) where T : Form
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					T found = form as T;
					if (found != null && found.Visible)
					{
						timer.Stop();
						timer.Dispose();
						found.DialogResult = answer(found);
						return;
					}
				}
			};
			timer.Start();
		}

		// IUIService
		bool IUIService.CanShowComponentEditor(object component) { return false; }
		IWin32Window IUIService.GetDialogOwnerWindow() { return null; }
		void IUIService.SetUIDirty() { }
		bool IUIService.ShowComponentEditor(object component, IWin32Window parent) { return false; }
		void IUIService.ShowError(string message) { throw new InvalidOperationException(message); }
		void IUIService.ShowError(Exception ex) { throw ex; }
		void IUIService.ShowError(Exception ex, string message) { throw ex; }
		void IUIService.ShowMessage(string message) { }
		void IUIService.ShowMessage(string message, string caption) { }
		DialogResult IUIService.ShowMessage(string message, string caption, MessageBoxButtons buttons) { return DialogResult.OK; }
		bool IUIService.ShowToolWindow(Guid toolWindow) { return false; }
		System.Collections.IDictionary IUIService.Styles { get { return new System.Collections.Hashtable(); } }

		// IWindowsFormsEditorService
		void IWindowsFormsEditorService.CloseDropDown() { }
		void IWindowsFormsEditorService.DropDownControl(Control control) { }
	}
}
