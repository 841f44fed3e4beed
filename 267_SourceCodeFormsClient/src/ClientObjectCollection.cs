namespace SourceCode.Forms.Client
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	/// <summary>
	/// The Guid-indexed list that also finds its items by name, compared without regard to case.
	/// </summary>
	[DebuggerTypeProxy(typeof(ClientObjectWithGuidCollectionDebuggerProxy<>))]
	[DebuggerDisplay("Count = {Count}")]
	internal class ClientObjectCollection<T> : ClientObjectWithGuidCollection<T> where T : IClientObject
	{
		internal ClientObjectCollection()
		{
		}

		internal ClientObjectCollection(IEnumerable<T> list)
			: base(list)
		{
		}

		public T this[string name]
		{
			get
			{
				foreach (T item in this)
				{
					if (String.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
						return item;
				}
				return default(T);
			}
		}

		public bool Contains(string name)
		{
			return this[name] != null;
		}
	}
}
