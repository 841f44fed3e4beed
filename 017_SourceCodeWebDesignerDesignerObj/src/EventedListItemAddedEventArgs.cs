using System;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
	/// <summary>
	/// Carries the item an EventedList adds and the index it goes to. An ItemAdding handler sets
	/// Cancelled to veto the insert.
	/// </summary>
	public class EventedListItemAddedEventArgs<T> : EventArgs
	{
		T _value;
		int _index;

		public EventedListItemAddedEventArgs(T value, int index)
		{
			_value = value;
			_index = index;
		}

		public T Value
		{
			get { return _value; }
		}

		public int Index
		{
			get { return _index; }
		}

		public bool Cancelled { get; set; }
	}
}
