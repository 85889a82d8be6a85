using System;
using System.ComponentModel;

namespace JallaRel.Common
{
	/// <summary>
	/// The provider's connection string builder base: the framework builder with a comparison that
	/// can be limited to the login settings.
	/// </summary>
	public class DbConnectionStringBuilder : System.Data.Common.DbConnectionStringBuilder
	{
		public virtual bool EquivalentTo(DbConnectionStringBuilder connectionStringBuilder, bool loginOnly)
		{
			return base.EquivalentTo(connectionStringBuilder);
		}
	}

	/// <summary>
	/// Describes one typed builder property; the value is read and written through the builder's
	/// keyword of the property's display name.
	/// </summary>
	internal sealed class DbConnectionStringBuilderDescriptor : PropertyDescriptor
	{
		private readonly Type componentType;
		private readonly Type propertyType;
		private bool refreshOnChange;

		internal DbConnectionStringBuilderDescriptor(string name, Type componentType, Type propertyType, bool refreshOnChange, Attribute[] attributes)
			: base(name, attributes)
		{
			this.componentType = componentType;
			this.propertyType = propertyType;
			this.refreshOnChange = refreshOnChange;
		}

		/// <summary>
		/// Sets whether a change of the value refreshes the builder's property descriptors.
		/// </summary>
		internal void SetRefreshOnChange(bool value)
		{
			refreshOnChange = value;
		}

		public override Type ComponentType
		{
			get { return componentType; }
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override Type PropertyType
		{
			get { return propertyType; }
		}

		public override bool CanResetValue(object component)
		{
			return ((System.Data.Common.DbConnectionStringBuilder)component).ShouldSerialize(DisplayName);
		}

		public override object GetValue(object component)
		{
			object value;
			((System.Data.Common.DbConnectionStringBuilder)component).TryGetValue(DisplayName, out value);
			return value;
		}

		public override void ResetValue(object component)
		{
			System.Data.Common.DbConnectionStringBuilder builder = (System.Data.Common.DbConnectionStringBuilder)component;
			if (builder.Remove(DisplayName) && refreshOnChange)
				TypeDescriptor.Refresh(builder);
		}

		public override void SetValue(object component, object value)
		{
			System.Data.Common.DbConnectionStringBuilder builder = (System.Data.Common.DbConnectionStringBuilder)component;
			builder[DisplayName] = value;
			if (refreshOnChange)
				TypeDescriptor.Refresh(builder);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return ((System.Data.Common.DbConnectionStringBuilder)component).ShouldSerialize(DisplayName);
		}
	}
}
