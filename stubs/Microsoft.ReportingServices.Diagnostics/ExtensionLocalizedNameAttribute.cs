// Stand-in: Reporting Services' ExtensionLocalizedNameAttribute (Microsoft.ReportingServices.Diagnostics),
// by which a report server finds the display name of a data extension. Reporting Services is not here.
using System;
using System.Reflection;

namespace Microsoft.ReportingServices.Diagnostics
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExtensionLocalizedNameAttribute : Attribute
	{
		private readonly Type type;
		private readonly string member;

		/// <summary>
		/// The name is read from the static property of the type that the member string names.
		/// </summary>
		public ExtensionLocalizedNameAttribute(Type type, string member)
		{
			this.type = type;
			this.member = member;
		}

		public string LocalizedName
		{
			get
			{
				PropertyInfo property = type.GetProperty(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
				return (string)property.GetValue(null, null);
			}
		}
	}
}
