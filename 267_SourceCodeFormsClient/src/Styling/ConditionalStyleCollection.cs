#if !(NETFX_30 || NETFX_35)
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.Forms.Client.Styling
{
	using Serialization;

	///<summary>
	/// Represents a collection of <see cref="ConditionalStyle"/> objects.
	///</summary>
	[DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class ConditionalStyleCollection
		:
		IEnumerable<ConditionalStyle>
	{
		#region Member Variables
		private ClientObjectWithNameCollection<ConditionalStyle> _items;
		#endregion

		#region Constructors
		internal ConditionalStyleCollection()
			: base()
		{
			_items = new ClientObjectWithNameCollection<ConditionalStyle>();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the number of elements contained in the <see cref="ConditionalStyleCollection"/>.
		/// </summary>
		public int Count
		{
			get { return _items.Count; }
		}

		/// <summary>
		/// Gets the element at the specified index.
		/// </summary>
		public ConditionalStyle this[int index]
		{
			get { return _items[index]; }
		}
		#endregion

		#region IEnumerator Implementation
		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="ConditionalStyleCollection"/>. 
		/// </summary>
		/// <returns>An <see cref="IEnumerator&lt;ConditionalStyle&gt;"/> for the <see cref="ConditionalStyleCollection"/>.</returns>
		public IEnumerator<ConditionalStyle> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
		#region Internal Methods

		internal void MergeStyles(StyleCollection defaultStyleCollection, ConditionalStyleCollection conditionalStylesCollection)
		{
			Clear();
			if (conditionalStylesCollection != null)
			{
				foreach (var conditionalStyle in conditionalStylesCollection)
				{
					var newConditionalStyle = new ConditionalStyle();
					newConditionalStyle.MergeStyles(defaultStyleCollection, conditionalStyle);
					Add(newConditionalStyle);
				}
			}
		}
		#endregion
		#region ArchiveX Serialization
		internal void Clear()
		{
			_items.Clear();
		}

		internal void Add(ConditionalStyle item)
		{
			_items.Add(item);
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			Clear();

			for (int index = ax.GetInt32(); index > 0; index--)
			{
				var item = new ConditionalStyle();
				item.Load(ax);
				Add(item);
			}
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");
			
			ax.AddInt32(Count);

			foreach (var item in this)
			{
				item.Save(ax);
			}
		}
		#endregion
	}
}
#endif
