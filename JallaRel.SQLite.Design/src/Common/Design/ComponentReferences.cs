using System.Collections;
using System.Reflection;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// A reference from a component's property to a component known by its cache key, kept until
	/// that component is added.
	/// </summary>
	public class Link
	{
		private readonly string parentKey;

		public Link(string parentKey)
		{
			this.parentKey = parentKey;
		}

		public string ParentKey
		{
			get { return parentKey; }
		}
	}

	/// <summary>
	/// The references that are still to be resolved, by component and property.
	/// </summary>
	public class ComponentReferences
	{
		public static readonly ComponentReferences SingletonInstance = new ComponentReferences();

		private readonly Hashtable links = new Hashtable();

		public Link GetLink(object component, PropertyInfo property)
		{
			if (component == null || property == null)
				return null;
			lock (links)
				return (Link)links[new DictionaryEntry(component, property)];
		}
	}
}
