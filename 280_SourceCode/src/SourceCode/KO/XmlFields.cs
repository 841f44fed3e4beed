/*
 * Keeps the XML fields of one process instance in a case-insensitive dictionary keyed by field
 * name and exposes them over remoting. The collection is filled from definitions by CopyFromDef,
 * from an archive by Load or LoadBytes, or one field at a time by Add. Save and GetBytes write the
 * field count and then each field in enumeration order. The m_Serialized and m_Modified flags
 * record whether the contents match the last save: SetSaved and Load set them, and IsModified
 * reads them. Fields can be looked up by name through the string indexer, or by position by
 * walking the enumerator.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SourceCode.Workflow.Runtime;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SourceCode.KO
{
#region XmlFields
public class XmlFields : MarshalByRefObject, IEnumerable, IDisposable
{
  internal bool m_Serialized = false;
  internal bool m_Modified = false;
  internal XmlFields m_LinkedFields = null;
  /// <summary>
  /// Keys are compared ignoring case under the current culture, so "Order" and "ORDER" are the same
  /// key.
  /// </summary>
  internal Dictionary<string, XmlField> m_Items = new Dictionary<string, XmlField>(StringComparer.CurrentCultureIgnoreCase);

  internal XmlFields()
  {
  }

    protected virtual void Dispose(bool disposing)
{
    if (disposing)
    {
        Dispose_Managed();
        GC.SuppressFinalize(this);
    }
    else
    {
        Dispose_Managed();
    }
}
private void Dispose_Managed()
{
    if (m_LinkedFields != null)
    {
        m_LinkedFields = null;
    }
    if (this.m_Items != null)
    {
        foreach (XmlField dis in m_Items.Values)
        {
            if (dis != null)
                ((IDisposable)dis).Dispose();
        }
        m_Items.Clear();
        IDisposable dis_n6 = m_Items as IDisposable;
        if (dis_n6 != null)
            dis_n6.Dispose();
        m_Items = null;
    }
    RemotingServices.Disconnect(this);
}

  internal void Add(XmlField data)
  {
    // Dictionary.Add throws ArgumentException for a name that is already present, so a duplicate
    // field is rejected before its container is set.
    this.m_Items.Add(data.m_Name, data);
    if (data.m_Container == null)
    {
      data.m_Container = this;
      // An unsaved field joining a saved collection clears m_Serialized, which makes IsModified
      // report true.
      if (this.m_Serialized & (!data.m_Serialized))
      {
        this.m_Serialized = false;
      }
    }
  }

  internal void CopyFromDef(ProcessInstance pi, XmlFieldDefinitions xfs)
  {
    XmlField data = null;
    foreach (XmlFieldDefinition def in xfs)
    {
      data = null;
      // A definition whose name is missing creates a new field with a fresh ID and the
      // definition's value. An existing field keeps its value, and only its definition and
      // on-demand flag are refreshed. Fields that have no matching definition are left untouched.
      if (!m_Items.TryGetValue(def.m_Name, out data))
      {
        data = new XmlField(pi);
        data.m_Definition = def;
        data.m_ID = pi.GetNewID();
        data.m_Name = def.m_Name;
        data.m_Value = def.m_Value;
        data.m_OnDemand = def.m_OnDemand;
        // The value comes straight from the definition, so the new field is marked as loaded.
        data.m_Loaded = true;
        this.Add(data);
      }
      else
      {
        data.m_Definition = def;
        data.m_OnDemand = def.m_OnDemand;
      }
    }
  }

  /// <summary>
  /// Points each field at its definition of the same name. When a field has none in these
  /// definitions, nothing is linked and false is returned.
  /// </summary>
  internal bool LinkDefinition(XmlFieldDefinitions xfds)
  {
    // Every name is checked before any field is relinked, so a false result leaves all the
    // existing definitions in place.
    foreach (XmlField xf in m_Items.Values)
      if (!xfds.Contains(xf.m_Name))
        return false;
    foreach (XmlField xf in m_Items.Values)
      xf.m_Definition = xfds[xf.m_Name];
    return true;
  }

  internal bool IsModified()
  {
    int num;
    // Only Serialized true with Modified false gives num = 0, which returns false. Any other
    // combination, such as a never-saved collection, returns true.
    if ((!this.m_Modified) && this.m_Serialized)
    {
      num = 0;
    }
    else
    {
      num = 1;
    }
    return (num != 0);
  }

  internal void SetSaved()
  {
    if (this.m_Items.Count > 0)
    {
      foreach (XmlField data in this)
      {
        data.SetSaved();
      }
    }
    this.m_Serialized = true;
    this.m_Modified = false;
  }

  internal void Save(ArchiveX ar)
  {
    // The count is written first because Load reads the count before it creates any fields.
    ar.AddInt32(this.m_Items.Count);
    if (this.m_Items.Count > 0)
    {
      foreach (XmlField data in this)
      {
        data.Save(ar);
      }
    }
  }

  internal void Load(ProcessInstance pi, ArchiveX ar)
  {
    int num = ar.GetInt32();
    // The existing fields are disposed and removed first, so a load replaces the contents rather
    // than merging with them.
    if (this.m_Items != null)
    {
      foreach (XmlField dis in this)
      {
        if (dis != null)
          ((IDisposable)dis).Dispose();
      }
      this.m_Items.Clear();
    }
    if (num > 0)
    {
      // The loop runs exactly count times and adds the fields in archive order.
      for (int i = num; i > 0; i--)
      {
        XmlField data = new XmlField(pi);
        data.Load(ar);
        this.Add(data);
      }
    }
    this.m_Serialized = true;
    this.m_Modified = false;
  }

  internal void LinkXmlFields(XmlFields fields)
  {
    this.m_LinkedFields = fields;
  }

  public XmlField this[string Index]
    {
        get
        {
            XmlField item = null;
            // A missing name is reported through the logger's ThrowLogMessage with the requested
            // name as its value.
            if (!m_Items.TryGetValue(Index, out item))
            {
                string[] Values = new string[] { Index };
                K2Server.GetLogger().ThrowLogMessage("XmlFields.Get", 0x6d7fL, Values);
            }
            return item;
        }
    }

  public XmlField this[int Index]
  {
    get
    {
      // The position refers to dictionary enumeration order, and reaching it takes Index + 1
      // MoveNext calls. For example, Index 2 moves once to the first field and then twice more,
      // returning the third field. An index below 0 or at or above Count throws
      // ArgumentOutOfRangeException.
      if ((Index >= 0) && (Index < this.m_Items.Count))
      {
        IEnumerator enumerator = GetEnumerator();
        if (!enumerator.MoveNext())
        {
          return null;
        }
        for (int i = 0; i < Index; i++)
        {
          if (!enumerator.MoveNext())
          {
            return null;
          }
        }
        return (XmlField)enumerator.Current;
      }
      throw new ArgumentOutOfRangeException("Index");
    }
  }

  public int Count { get { return this.m_Items.Count; } }

  [return: MarshalAs(UnmanagedType.U1)]
  public bool Contains(string Name)
  {
    return this.m_Items.ContainsKey(Name);
  }

  public virtual IEnumerator GetEnumerator()
  {
    return this.m_Items.Values.GetEnumerator();
  }

  internal byte[] GetBytes()
  {
    ArchiveX ar = new ArchiveX();
    // The archive is tagged as version 13 before the fields are written, and Update is called
    // after writing and before the bytes are taken.
    ar.AddVersion((sbyte)13);
    this.Save(ar);
    ar.Update();
    return ar.GetBytes();
  }

  internal void LoadBytes(ProcessInstance pi, byte[] bytes)
  {
    ArchiveX ar = null;
    try
    {
      // The finally block disposes the archive even when Load throws partway through.
      ar = new ArchiveX(bytes);
      this.Load(pi, ar);
    }
    finally
    {
      if (ar != null)
      {
        ((IDisposable)ar).Dispose();
      }
    }
  }


  public override object InitializeLifetimeService()
  {
    if (K2Server.m_MakeUseOfLeases)
      return base.InitializeLifetimeService();
    else return null;
  }

    public void Dispose()
{
    Dispose(true);
    GC.SuppressFinalize(this);
}

}
#endregion
}
