using System;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
	/// <summary>
	/// Carries the key of an EventedDictionary entry that was added, changed or removed, with the
	/// value it holds now (default when removed).
	/// </summary>
	public class EventedDictionaryKeyValueChangedEventArgs<TKey, TValue> : EventArgs
	{
		TKey _key;
		TValue _value;

		public EventedDictionaryKeyValueChangedEventArgs(TKey key, TValue value)
		{
			_key = key;
			_value = value;
		}

		public TKey Key
		{
			get { return _key; }
		}

		public TValue Value
		{
			get { return _value; }
		}
	}
}
