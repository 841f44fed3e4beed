using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents a collection of control expressions.
	/// </summary>
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public class ControlExpressionCollection : IEnumerable<ControlExpression>
	{
		Form _form;
		View _view;
		ClientObjectWithGuidCollection<ControlExpression> _items;

		private ControlExpressionCollection() { }

		internal ControlExpressionCollection(Form form)
		{
			_form = form;
			_items = new ClientObjectWithGuidCollection<ControlExpression>();
		}

		internal ControlExpressionCollection(View view)
		{
			_view = view;
			_items = new ClientObjectWithGuidCollection<ControlExpression>();
		}

		/// <summary>
		/// Gets the number of items in the collection.
		/// </summary>
		public int Count
		{
			get { return _items.Count; }
		}

		/// <summary>
		/// Gets the item at the given index.
		/// </summary>
		public ControlExpression this[int index]
		{
			get { return _items[index]; }
		}

		/// <summary>
		/// Gets the item associated with given GUID.
		/// </summary>
		public ControlExpression this[Guid guid]
		{
			get { return _items[guid]; }
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public IEnumerator<ControlExpression> GetEnumerator()
		{
			return ((IEnumerable<ControlExpression>)_items).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Items are owned by the view when one was given, otherwise by the form. Exactly one of
		/// the two is set by the constructors used.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			_items.Clear();
			int count = ax.GetInt32();

			for (int i = 0; i < count; i++)
			{
				ControlExpression item = null;

				// The view takes precedence over the form. A collection built with the private
				// constructor would have no _items and would fail here.
				if (_view != null)
				{
					item = new ControlExpression(_view);
				}
				else
				{
					item = new ControlExpression(_form);
				}

				item.Load(ax);
				_items.Add(item);
			}
		}
	}
}
