/*
 * Holds a set of outcomes keyed by name with case-insensitive comparison and offers lookup by
 * name, by position and by ID. Adding an outcome replaces any existing one of the same name.
 * Dispose disposes every outcome, drops the dictionary and disconnects the collection from
 * remoting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
using SourceCode.KO.Eventing;

namespace SourceCode.KO
{
  public class Outcomes : MarshalByRefObject, System.Collections.Generic.IEnumerable<Outcome>, IDisposable
  {

    public virtual System.Collections.Generic.IEnumerator<Outcome> GetEnumerator()
    {
      return m_Items.Values.GetEnumerator();
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual IEnumerator EnumerableGetEnumerator()
    {
      return GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.EnumerableGetEnumerator();
    }

    public Outcome this[string outcomeName]
    {
      get
      {
        Outcome outcome = null;
        m_Items.TryGetValue(outcomeName, out outcome);
        return outcome;
      }
    }

    /// <summary>
    /// Position follows the dictionary's enumeration order: for index 2 the first MoveNext lands on
    /// the first value, the loop advances twice more and the third value is returned. Indexes
    /// outside 0 to Count-1 throw ArgumentOutOfRangeException, and each call walks from the start,
    /// so the cost grows with the index.
    /// </summary>
    public Outcome this[int index]
    {
      get
      {
        if (index >= 0 && index < m_Items.Count) {
          int i = 0;
          IEnumerator enumerator = GetEnumerator();
          if (enumerator.MoveNext()) {
            while(i < index) {
              if (!enumerator.MoveNext())
                return null;
              ++i;
            }
            return (Outcome)enumerator.Current;
          }
          return null;
        }
        throw new ArgumentOutOfRangeException("index");
      }
    }

    /// <summary>
    /// return the number of items
    /// </summary>
    public int Count
    {
      get { return m_Items.Count; }
    }

    /// <summary>
    /// returns true if the item outcome is found
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Contains(Outcome outcome)
    {
      return m_Items.ContainsValue(outcome);
    }

    /// <summary>
    /// returns true if the item named outcomeName is found
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Contains(string outcomeName)
    {
      return m_Items.ContainsKey(outcomeName);
    }

    /// <summary>
    /// When K2Server.m_MakeUseOfLeases is false, returning null gives the remoted collection an
    /// unlimited lifetime under .NET remoting.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      if (K2Server.m_MakeUseOfLeases)
        return base.InitializeLifetimeService();
      else
        return null;
    }

    /// <summary>
    /// A linear scan on Outcome.ID, since names are the dictionary keys; returns null when no
    /// outcome matches.
    /// </summary>
    internal Outcome Find(int outcomeID)
    {
      foreach(Outcome outcome in m_Items.Values)
        if (outcome.ID == outcomeID)
          return outcome;
      return null;
    }

    /// <summary>
    /// OrdinalIgnoreCase makes "Approve" and "APPROVE" the same key for the indexer, Contains and
    /// Add.
    /// </summary>
    private Dictionary<string, Outcome> m_Items = new Dictionary<String, Outcome>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// internal
    /// </summary>
    internal Outcomes()
    {
    }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
      Dictionary<string, Outcome> items = m_Items;
      if (items != null) {
        // Each outcome is disposed before the dictionary is cleared and set to null.
        foreach(Outcome item in items.Values) {
          if (item != null)
            item.Dispose();
        }
        m_Items.Clear();
        if (m_Items is IDisposable)
          ((IDisposable)m_Items).Dispose();
        m_Items = null;
      }
      RemotingServices.Disconnect(this);
    }

    /// <summary>
    /// Assigning by Name overwrites an outcome with the same name in any letter case, where
    /// Dictionary.Add would throw on the duplicate.
    /// </summary>
    internal void Add(Outcome outcome)
    {
      if (outcome == null)
        throw new ArgumentNullException("outcome");
      m_Items[outcome.Name] = outcome;
    }

    [HandleProcessCorruptedStateExceptions()]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        __Dispose();
      else
        __Clear();
    }

    /// <summary>
    /// Release the resources that are held before the object is destroyed
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

  } // Outcomes

} // SourceCode.KO
