using System;
using System.Diagnostics.CodeAnalysis;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Represent the SQLite for ADO.NET product.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1724")]
	public class ProductInfo
	{
		/// <summary>
		/// Gets the current version of the SQLite for ADO.NET assembly.
		/// </summary>
		/// <value>The current version of the SQLite for ADO.NET assembly.</value>
		public const String Version = "1.0.1.0";
	}
}
