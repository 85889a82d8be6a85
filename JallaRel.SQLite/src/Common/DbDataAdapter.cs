namespace JallaRel.Common
{
	/// <summary>
	/// The base of the provider's data adapters.
	/// </summary>
	public abstract class DbDataAdapter : System.Data.Common.DbDataAdapter
	{
		protected DbDataAdapter()
		{
		}
	}
}
