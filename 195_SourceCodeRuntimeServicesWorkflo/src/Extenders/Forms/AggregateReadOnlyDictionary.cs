/*
 * Presents several read-only dictionaries as one, searching them in the order given. Lookups stop
 * at the first dictionary holding the key, while enumeration, Keys, Values and Count cover every
 * dictionary in turn, so a key present in two of them appears twice and is counted twice.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace SourceCode.Runtime.Services.Workflow.Extenders.Forms
{
	class AggregateReadOnlyDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
	{
		/// <summary>
		/// Holds the reference passed in, not a copy; a lazy sequence passed in is enumerated again
		/// on every call.
		/// </summary>
		private readonly IEnumerable<IReadOnlyDictionary<TKey, TValue>> _dictionaries;

		public AggregateReadOnlyDictionary(params IReadOnlyDictionary<TKey, TValue>[] dictionaries)
		{
			_dictionaries = dictionaries;
		}

		public AggregateReadOnlyDictionary(IEnumerable<IReadOnlyDictionary<TKey, TValue>> dictionaries)
		{
			_dictionaries = dictionaries;
		}

		public bool ContainsKey(TKey key)
		{
			foreach (var d in _dictionaries)
			{
				if (d.ContainsKey(key))
					return true;
			}
			return false;
		}

		public IEnumerable<TKey> Keys
		{
			get
			{
				foreach (var d in _dictionaries)
				{
					foreach (var key in d.Keys)
					{
						yield return key;
					}
				}
			}
		}

		/// <summary>
		/// When a key is in two dictionaries, the value from the earlier one wins; default(TValue)
		/// is returned when none holds the key.
		/// </summary>
		public bool TryGetValue(TKey key, out TValue value)
		{
			foreach (var d in _dictionaries)
			{
				if (d.TryGetValue(key, out value))
					return true;
			}
			value = default(TValue);
			return false;
		}

		public IEnumerable<TValue> Values
		{
			get
			{
				foreach (var d in _dictionaries)
				{
					foreach (var key in d.Values)
					{
						yield return key;
					}
				}
			}
		}

		public TValue this[TKey key]
		{
			get
			{
				TValue value;
				if (TryGetValue(key, out value))
					return value;
				throw new KeyNotFoundException();
			}
		}

		public int Count
		{
			get { return _dictionaries.Aggregate(0, (old, next) => old + next.Count); }
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return _dictionaries.SelectMany(x => x).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _dictionaries.SelectMany(x => x).GetEnumerator();
		}
	}
}
