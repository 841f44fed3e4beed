namespace SourceCode.ComponentModel.Internal
{
	/// <summary>
	/// A cached complex type with the flags of the query it was fetched for, which tell the parts
	/// of it that the cache holds.
	/// </summary>
	internal sealed class CacheComplexType
	{
		public CacheComplexType(ComplexType item, GetOptionFlags flags)
		{
			Item = item;
			Flags = flags;
		}

		public ComplexType Item { get; private set; }

		public GetOptionFlags Flags { get; private set; }
	}
}
