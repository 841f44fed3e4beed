namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Base of providers whose runtime data is their own data string tagged with the id of the
	/// resolver that reads it.
	/// </summary>
	public abstract class RuntimeDataProviderBase : IRuntimeDataProvider
	{
		/// <summary>
		/// Gets the id of the resolver that reads this provider's runtime data.
		/// </summary>
		public abstract string ResolverId { get; }

		/// <summary>
		/// Returns the data the resolver needs to get the value.
		/// </summary>
		public abstract string OnGetGetRuntimeData();

		/// <summary>
		/// Returns the data the resolver needs to set the value.
		/// </summary>
		public abstract string OnGetSetRuntimeData();

		public string GetGetRuntimeData()
		{
			return new RuntimeDataBuilder(ResolverId, OnGetGetRuntimeData()).ToString();
		}

		public string GetSetRuntimeData()
		{
			return new RuntimeDataBuilder(ResolverId, OnGetSetRuntimeData()).ToString();
		}
	}
}
