using System;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
	/// <summary>
	/// Carries the item an EventedList removes. An ItemRemoving handler sets Cancelled to veto the
	/// removal.
	/// </summary>
	public class EventedListItemRemovedEventArgs<T> : EventArgs
	{
		T _value;

		public EventedListItemRemovedEventArgs(T value)
		{
			_value = value;
		}

		public T Value
		{
			get { return _value; }
		}

		public bool Cancelled { get; set; }
	}
}
