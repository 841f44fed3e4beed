/*
 * Holds a process instance's escalation instances in a dictionary keyed by the escalation's ID, so
 * at most one instance per escalation is stored. Callers reach them by enumeration, by escalation
 * ID through the indexer and Contains, or by the instance's own ID through Find. Dispose disposes
 * every stored instance, drops the dictionary and disconnects the collection from remoting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using SourceCode.KO.Eventing;

namespace SourceCode.KO
{
  public class EscalationInstances : MarshalByRefObject, System.Collections.Generic.IEnumerable<EscalationInstance>, IDisposable
  {

    public virtual System.Collections.Generic.IEnumerator<EscalationInstance> GetEnumerator()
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

    /// <summary>
    /// Only escID selects the entry; when none is stored the result is null rather than an
    /// exception.
    /// </summary>
    public EscalationInstance this[int procInstID, int escID]
    {
      get
      {
        K2Sql.GetProcescInstKey(procInstID, escID);
        EscalationInstance escInst = null;
        m_Items.TryGetValue(escID, out escInst);
        return escInst;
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
    /// returns true if the item EscInst is found
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Contains(EscalationInstance EscInst)
    {
      return m_Items.ContainsValue(EscInst);
    }

    /// <summary>
    /// returns true if the escalation instance for escID is found
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Contains(int procInstID, int escID)
    {
      K2Sql.GetProcescInstKey(procInstID, escID);
      return m_Items.ContainsKey(escID);
    }

    /// <summary>
    /// When K2Server.m_MakeUseOfLeases is false, returning null gives the remoted object an
    /// unlimited lifetime under .NET remoting; otherwise the default lease applies.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      if (K2Server.m_MakeUseOfLeases)
        return base.InitializeLifetimeService();
      else
        return null;
    }

    /// <summary>
    /// A linear scan is needed because the dictionary key is the escalation's ID, not the
    /// instance's m_ID; returns null when nothing matches.
    /// </summary>
    internal EscalationInstance Find(int escInstID)
    {
      foreach(EscalationInstance inst in m_Items.Values)
        if (inst.m_ID == escInstID)
          return inst;
      return null;
    }

    private Dictionary<int, EscalationInstance> m_Items = new Dictionary<int, EscalationInstance>();

    /// <summary>
    /// internal
    /// </summary>
    internal EscalationInstances()
    {
    }

    private void __Dispose()
    {
      __Clear();
      GC.SuppressFinalize(this);
    }

    private void __Clear()
    {
      Dictionary<int, EscalationInstance> items = m_Items;
      if (items != null) {
        // Each stored instance is disposed before the dictionary is emptied and dropped, so each
        // one also releases its own references and remoting registration.
        foreach(IDisposable item in items.Values)
          if (item != null)
            item.Dispose();
        m_Items.Clear();
        if (m_Items is IDisposable)
          ((IDisposable)m_Items).Dispose();
        m_Items = null;
      }
      RemotingServices.Disconnect(this);
    }

    /// <summary>
    /// The key is escInst.m_Esc.m_ID, so m_Esc must already be set; a second instance for the same
    /// escalation replaces the first instead of throwing.
    /// </summary>
    internal void Add(EscalationInstance escInst)
    {
      if (escInst == null)
        throw new ArgumentNullException("outcome");
      m_Items[escInst.m_Esc.m_ID] = escInst;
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

  } // EscalationInstances

} // SourceCode.KO
