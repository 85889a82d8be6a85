using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Watches a change service for changes of the given properties on components of a type and
	/// refreshes those components' descriptions, so that property windows read them anew.
	/// </summary>
	public static class ComponentEventMonitor
	{
		private static readonly ArrayList registrations = new ArrayList();

		private class Registration
		{
			public IComponentChangeService Service;
			public Type Type;
			public bool IncludeDerived;
			public PropertyInfo[] Properties;

			public void OnChanged(object sender, ComponentChangedEventArgs e)
			{
				if (e.Component == null || e.Member == null)
					return;
				Type type = e.Component.GetType();
				if (type != Type && !(IncludeDerived && type.IsSubclassOf(Type)))
					return;
				foreach (PropertyInfo property in Properties)
					if (property != null && property.Name == e.Member.Name)
						TypeDescriptor.Refresh(e.Component);
			}
		}

		/// <summary>
		/// Returns the registration's id; the same service and type give the same id.
		/// </summary>
		public static int RegisterEvent(IComponentChangeService service, Type type, bool includeDerived, PropertyInfo[] properties)
		{
			if (service == null)
				return -1;
			lock (registrations)
			{
				for (int i = 0; i < registrations.Count; i++)
				{
					Registration r = (Registration)registrations[i];
					if (r.Service == service && r.Type == type)
						return i;
				}
				Registration registration = new Registration();
				registration.Service = service;
				registration.Type = type;
				registration.IncludeDerived = includeDerived;
				registration.Properties = properties;
				service.ComponentChanged += new ComponentChangedEventHandler(registration.OnChanged);
				return registrations.Add(registration);
			}
		}
	}
}
