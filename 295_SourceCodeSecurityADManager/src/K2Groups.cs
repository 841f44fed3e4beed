/*
 * Ordered collection of K2Group objects exposed through IK2Groups: items are appended with Add and
 * read by position or by enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.K2UMI;

namespace SourceCode.Security.ADManager
{
  [CLSCompliant(true)]
  public class K2Groups : IK2Groups, IEnumerable
  {
    private List<K2Group> _list = new List<K2Group>();

    /// <summary>
    /// Out-of-range positions throw from the underlying List.
    /// </summary>
    public IK2Group this[int Index]
    {
      get
      {
        return this._list[Index];
      }
    }

    public K2Groups()
    { }

    public void Add(K2Group item)
    {
      this._list.Add(item);
    }

    #region IEnumerable Members

    public IEnumerator GetEnumerator()
    {
      return this._list.GetEnumerator();
    }

    #endregion
  }
}
