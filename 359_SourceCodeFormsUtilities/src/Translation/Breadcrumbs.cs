using System.Collections.Generic;

namespace SourceCode.Forms.Utilities.Translation
{
	/// <summary>
	/// The path of items being walked, innermost last; BreadcrumbScope pushes and pops it.
	/// </summary>
	public class Breadcrumbs
	{
		private readonly Stack<object> _items = new Stack<object>();

		public int Count => _items.Count;

		public object Current => _items.Count == 0 ? null : _items.Peek();

		public void Push(object item)
		{
			_items.Push(item);
		}

		public object Pop()
		{
			return _items.Pop();
		}
	}
}
