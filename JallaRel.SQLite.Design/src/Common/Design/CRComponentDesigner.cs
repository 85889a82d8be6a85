using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Base of the provider's component designers: builds the verbs through CreateVerbs and hands
	/// the change service's removing, removed and changed events to virtual methods.
	/// </summary>
	public class CRComponentDesigner : ComponentDesigner
	{
		protected IComponentChangeService ccs;
		private NestedContainer nestedContainer;

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			ccs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (ccs != null)
			{
				ccs.ComponentRemoving += new ComponentEventHandler(OnComponentRemoving);
				ccs.ComponentRemoved += new ComponentEventHandler(OnComponentRemoved);
				ccs.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (ccs != null)
				{
					ccs.ComponentRemoving -= new ComponentEventHandler(OnComponentRemoving);
					ccs.ComponentRemoved -= new ComponentEventHandler(OnComponentRemoved);
					ccs.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
				}
				if (nestedContainer != null)
				{
					nestedContainer.Dispose();
					nestedContainer = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// A host whose sites give no nested container gets one owned by the designer's component.
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			object service = base.GetService(serviceType);
			if (service == null && serviceType == typeof(INestedContainer) && Component != null && Component.Site != null)
			{
				if (nestedContainer == null)
					nestedContainer = new NestedContainer(Component);
				service = nestedContainer;
			}
			return service;
		}

		public override DesignerVerbCollection Verbs
		{
			get
			{
				DesignerVerbCollection verbs = new DesignerVerbCollection();
				CreateVerbs(verbs);
				return verbs;
			}
		}

		protected virtual void CreateVerbs(DesignerVerbCollection verbs)
		{
		}

		protected virtual void OnComponentRemoving(object sender, ComponentEventArgs e)
		{
		}

		protected virtual void OnComponentRemoved(object sender, ComponentEventArgs e)
		{
			ComponentRemoved(sender, e);
		}

		protected virtual void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
		}

		/// <summary>
		/// A property of the component that referred to the removed component is cleared.
		/// </summary>
		protected void ComponentRemoved(object sender, ComponentEventArgs e)
		{
			if (e.Component == null || e.Component == Component || Component == null)
				return;
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(Component))
			{
				if (!property.IsReadOnly && property.GetValue(Component) == e.Component)
					property.SetValue(Component, null);
			}
		}

		/// <summary>
		/// Tells the change service that the component changed.
		/// </summary>
		protected void ComponentChanged()
		{
			if (ccs != null)
				ccs.OnComponentChanged(Component, null, null, null);
		}

		/// <summary>
		/// Destroys a sited component that is hidden at design time (a table's own command).
		/// </summary>
		protected void DestroyInvisibleComponent(IComponent component)
		{
			if (component == null || component.Site == null)
				return;
			PropertyDescriptor visible = TypeDescriptor.GetProperties(component)["DesignTimeVisible"];
			if (visible != null && (bool)visible.GetValue(component))
				return;
			IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));
			if (host != null)
				host.DestroyComponent(component);
		}
	}
}
