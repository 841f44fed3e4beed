/*
 * Stores values as an ordered sequence of lists: whole lists can be appended, and single values
 * build up in a trailing list. Enumerating as values flattens every list in order, while
 * enumerating as lists yields the backing lists themselves. ListCollection only reads; changes go
 * through its Mutator, whose backing collection ends with a SingleValuesList after construction,
 * Clear and Add.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SourceCode.Collections.Generic
{
  public sealed class ListCollection<T> : IEnumerable<T>, IEnumerable<IEnumerable<T>>
  {
    #region Private Classes
    public sealed class ListCollectionMutator : ICollection<T>, ICollection<IEnumerable<T>>
    {
      Collection<IEnumerable<T>> _backend;
      SingleValuesList _singleValues;

      /// <summary>
      /// Always throws an exception
      /// </summary>
      public int Count
      {
        get { throw new System.NotSupportedException(); }
      }
      public bool HasItems
      {
        // More than one backing entry means a list was appended, even an empty one; otherwise only
        // the trailing single-value list can hold items.
        get { return _backend.Count > 1 || _singleValues.Count > 0; }
      }
      public bool IsReadOnly
      {
        get { return false; }
      }
      internal ListCollectionMutator()
      {
        _backend = new Collection<IEnumerable<T>>();
        _backend.Add(_singleValues = new SingleValuesList());
      }

      public void Add(T item)
      {
        _singleValues.Add(item);
      }
      public void Clear()
      {
        _backend.Clear();
        _backend.Add(_singleValues = new SingleValuesList());
      }
      public bool Contains(T item)
      {
        // Walks the flattened values one by one using the default equality comparer.
        foreach (var value in this)
          if (EqualityComparer<T>.Default.Equals(item, value))
            return true;

        return false;
      }
      void ICollection<T>.CopyTo(T[] array, int arrayIndex)
      {
        throw new System.NotSupportedException();
      }
      bool ICollection<T>.Remove(T item)
      {
        throw new System.NotSupportedException();
      }
      public IEnumerator<T> GetEnumerator()
      {
        foreach (var collection in _backend)
        {
          foreach (var value in collection)
          {
            yield return value;
          }
        }
      }
      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }

      #region IEnumerable<IEnumerable<T>> Members
      /// <summary>
      /// An empty trailing single-value list is moved behind the new list and reused; otherwise the
      /// filled one stays in place and a fresh one is started. For example Add(1), Add(a), Add(2)
      /// gives [ {1}, a, {2} ], which enumerates as 1, then a's values, then 2.
      /// </summary>
      public void Add(IEnumerable<T> item)
      {
        if (_singleValues.Count == 0)
        {
          _backend.RemoveAt(_backend.Count - 1);
          _backend.Add(item);
          _backend.Add(_singleValues);
        }
        else
        {
          _backend.Add(item);
          _backend.Add(_singleValues = new SingleValuesList());
        }
      }
      public bool Contains(IEnumerable<T> item)
      {
        // Compares the given list against the backing entries, including the single-value lists.
        return _backend.Contains(item);
      }
      public void CopyTo(IEnumerable<T>[] array, int arrayIndex)
      {
        _backend.CopyTo(array, arrayIndex);
      }
      public bool Remove(IEnumerable<T> item)
      {
        var ret = _backend.Remove(item);
        // Appends a new single-value list when the removal left an entry of another type in the
        // last position.
        if (ret && !(_backend[_backend.Count - 1] is SingleValuesList))
        {
          _backend.Add(_singleValues = new SingleValuesList());
        }

        return ret;
      }
      IEnumerator<IEnumerable<T>> IEnumerable<IEnumerable<T>>.GetEnumerator()
      {
        return _backend.GetEnumerator();
      }
      #endregion

      /// <summary>
      /// internal list that is used to store single values so that IEnumerable list can also be accessed.
      /// </summary>
      sealed class SingleValuesList : List<T>
      {
      }
    }
    #endregion

    #region Public Properties
    public bool HasItems
    {
      get { return Mutator.HasItems; }
    }
    /// <summary>
    /// Lists and Values both return the Mutator itself, so they reflect later changes.
    /// </summary>
    public IEnumerable<IEnumerable<T>> Lists
    {
      get { return this.Mutator; }
    }
    public IEnumerable<T> Values
    {
      get { return this.Mutator; }
    }
    #endregion

    #region Constructor
    public ListCollection()
    {
      this.Mutator = new ListCollectionMutator();
    }
    /// <summary>
    /// Each value goes into the single-value list, so the result holds one list.
    /// </summary>
    public ListCollection(IEnumerable<T> values) : this()
    {
      foreach (var value in values)
      {
        this.Mutator.Add(value);
      }
    }
    #endregion

    #region IEnumerable<T> Members
    public IEnumerator<T> GetEnumerator()
    {
      return Mutator.GetEnumerator();
    }
    IEnumerator<IEnumerable<T>> IEnumerable<IEnumerable<T>>.GetEnumerator()
    {
      return ((IEnumerable<IEnumerable<T>>)Mutator).GetEnumerator();
    }
    #endregion

    #region IEnumerable Members
    IEnumerator IEnumerable.GetEnumerator()
    {
      return Mutator.GetEnumerator();
    }
    public ListCollectionMutator Mutator { get; private set; }
    #endregion
  }
}
