using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace JallaRel.Common
{
	/// <summary>
	/// Looks up the provider's texts in the embedded resource JallaRel.Common.Strings.
	/// </summary>
	internal class ResourceStrings
	{
		private static readonly ResourceManager resources =
			new ResourceManager("JallaRel.Common.Strings", typeof(ResourceStrings).Assembly);

		/// <summary>
		/// The text for key, formatted with args when any are given. An unknown key gives the key.
		/// </summary>
		internal static string GetString(string key, params object[] args)
		{
			string text = resources.GetString(key, CultureInfo.CurrentUICulture) ?? key;
			if (args == null || args.Length == 0)
				return text;
			return String.Format(CultureInfo.CurrentCulture, text, args);
		}
	}

	/// <summary>
	/// A description whose text is looked up by key in the provider's resources.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class ResourceDescriptionAttribute : DescriptionAttribute
	{
		private bool replaced;

		public ResourceDescriptionAttribute(string key)
			: base(key)
		{
		}

		public override string Description
		{
			get
			{
				if (!replaced)
				{
					replaced = true;
					DescriptionValue = ResourceStrings.GetString(base.Description);
				}
				return base.Description;
			}
		}
	}
}
