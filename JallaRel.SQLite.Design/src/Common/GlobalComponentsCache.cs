using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;

namespace JallaRel.Common
{
	public delegate void ComponentAddedEventHandler(IComponent sender);

	/// <summary>
	/// Components known by a key "Owner.component" (a table of a data set: "Owner.dataSet.Table"),
	/// so that one component can find another by name, at design time and when a program runs.
	/// </summary>
	public static class GlobalComponentsCache
	{
		private static readonly Dictionary<string, IComponent> components = new Dictionary<string, IComponent>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Raised for each component added, so that pending references to it can be resolved.
		/// </summary>
		public static event ComponentAddedEventHandler ComponentAdded;

		/// <summary>
		/// Adds a component under its key (a table of a data set is found through the data set).
		/// </summary>
		public static void Add(string key, IComponent component)
		{
			lock (components)
				components[key] = component;
			ComponentAddedEventHandler handler = ComponentAdded;
			if (handler != null)
				handler(component);
		}

		/// <summary>
		/// The key of a component: the key it was added under; for a data set's table, the data
		/// set's key and the table's name; for a sited component, its root component's name and
		/// its own.
		/// </summary>
		public static string GetKeyString(IComponent component)
		{
			lock (components)
				foreach (KeyValuePair<string, IComponent> pair in components)
					if (pair.Value == component)
						return pair.Key;
			DataTable table = component as DataTable;
			if (table != null && table.DataSet != null)
				return GetKeyString(table.DataSet) + "." + table.TableName;
			ISite site = component.Site;
			if (site == null)
				return null;
			IDesignerHost host = (IDesignerHost)site.GetService(typeof(IDesignerHost));
			if (host != null && host.RootComponent != null && host.RootComponent != component)
				return host.RootComponent.Site.Name + "." + site.Name;
			return site.Name;
		}

		/// <summary>
		/// The component added under the name, or the table of that name of a data set so added;
		/// null when none is known.
		/// </summary>
		public static object GetObjectByName(string name)
		{
			IComponent component;
			lock (components)
				if (components.TryGetValue(name, out component))
					return component;
			int dot = name.LastIndexOf('.');
			if (dot < 0)
				return null;
			DataSet dataSet = GetObjectByName(name.Substring(0, dot)) as DataSet;
			if (dataSet == null || !dataSet.Tables.Contains(name.Substring(dot + 1)))
				return null;
			return dataSet.Tables[name.Substring(dot + 1)];
		}
	}
}
