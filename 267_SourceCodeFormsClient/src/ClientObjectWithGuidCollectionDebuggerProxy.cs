namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Debugger view of a Guid-indexed collection.
	/// </summary>
	internal sealed class ClientObjectWithGuidCollectionDebuggerProxy<T> : EnumerableDebuggerProxy where T : IClientObjectWithGuid
	{
		public ClientObjectWithGuidCollectionDebuggerProxy(ClientObjectWithGuidCollection<T> collection)
			: base(collection)
		{
		}
	}
}
