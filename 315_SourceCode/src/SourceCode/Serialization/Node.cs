using System.Collections.Generic;

namespace SourceCode.Serialization
{
	/// <summary>
	/// One node of a lookup tree: each child is reached by the next key of a sequence, and a node
	/// holds the value stored for the sequence that ends there.
	/// </summary>
	internal class Node<TKey, TValue>
	{
		private Dictionary<TKey, Node<TKey, TValue>> m_Children;

		public Node(TKey key, TValue value)
		{
			Key = key;
			Value = value;
		}

		public TKey Key { get; private set; }

		public TValue Value { get; set; }

		public Node<TKey, TValue> GetOrAddChild(TKey key)
		{
			if (m_Children == null)
				m_Children = new Dictionary<TKey, Node<TKey, TValue>>();

			Node<TKey, TValue> child;
			if (!m_Children.TryGetValue(key, out child))
			{
				child = new Node<TKey, TValue>(key, default(TValue));
				m_Children.Add(key, child);
			}
			return child;
		}
	}
}
