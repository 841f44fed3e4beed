namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Debugger view of a name-indexed collection.
	/// </summary>
	internal sealed class ClientObjectWithNameCollectionDebuggerProxy<T> : EnumerableDebuggerProxy where T : IClientObjectWithName
	{
		public ClientObjectWithNameCollectionDebuggerProxy(ClientObjectWithNameCollection<T> collection)
			: base(collection)
		{
		}
	}
}
