/*
 * Holds one named string field of a process instance and fetches its value through
 * K2SqlShared.LoadStringFieldOnDemand when it was archived as on demand. Writing Value adds an
 * audit entry when the text changes and the definition asks for auditing. It then marks the field
 * and its container modified and copies the value into the same-named field of the container's
 * linked set. Save and Load write and read the field through ArchiveX, and Load also accepts older
 * archive layouts.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Logging;
using SourceCode.Workflow;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;

namespace SourceCode.KO
{
  #region XmlField class
  /// <summary>
  /// The class that implements the XmlField object in MelneLin.
  /// </summary>
  public class
  XmlField :
  MarshalByRefObject,
  IDisposable
  {
    /// <summary>
    /// True once m_Value holds the stored value; an on-demand field stays false until CheckLoaded
    /// fetches it.
    /// </summary>
    internal bool              m_Loaded;
    internal bool              m_Serialized;
    /// <summary>
    /// Set by any Value write and cleared by SetSaved or Load.
    /// </summary>
    internal bool              m_Modified;
    /// <summary>
    /// When true, Save writes no value and the value is fetched by field ID on first access.
    /// </summary>
    internal bool              m_OnDemand;
    internal int               m_ID;
    internal string            m_Name;
    internal string            m_Value;
    internal ProcessInstance   m_ProcInst;
    internal FieldAuditTrail   m_FieldAuditTrail;
    internal XmlFields         m_Container;
    /// <summary>
    /// Null after construction; it must be assigned before MetaData, Schema, Xsl, Category or
    /// Hidden are read, or before a changed Value calls AddAudit, since all of them dereference it.
    /// </summary>
    internal XmlFieldDefinition m_Definition;
    /// <summary>
    /// The name of the field.
    /// </summary>
    public string Name
    {
      get
      {
        return (m_Name);
      }
    }
    /// <summary>
    /// The value of the field.
    /// </summary>
    public string Value
    {
      get
      {
        CheckLoaded();
        if (m_Value == null) m_Value = String.Empty;
        return (m_Value);
      }
      set
      {
        XmlField xfl = null;

        CheckLoaded();
        // Null becomes empty, so assigning null to an empty field counts as no change. Only a
        // difference by the culture-sensitive, case-sensitive compare adds an audit entry.
        if (value == null) value = String.Empty;
        if (String.Compare(value, m_Value) != 0)
        {
          m_Value = value;
          AddAudit();
        }
        else
        {
          m_Value = value;
        }
        // The field is marked modified even when the value did not change, so any assignment leads
        // to a save.
        SetModified();
        if (m_Container != null)
        {
          xfl = null;
          // Writes the linked field's members directly rather than through its Value setter, so
          // the copy does not echo back here. A linked field not yet loaded is overwritten without
          // first fetching its stored value.
          XmlFields xfls = m_Container.m_LinkedFields;
          if (xfls != null &&
              xfls.m_Items.TryGetValue(m_Name, out xfl) == true)
          {
            if (xfl.m_Loaded == false || m_Value.Equals(xfl.m_Value) == false)
            {
              xfl.m_Value = m_Value;
              xfl.m_Loaded = true;
              xfl.AddAudit();
              xfl.SetModified();
            }
          }
        }
      }
    }

    /// <summary>
    /// The MetaData of the field.
    /// </summary>
    public string MetaData
    {
      get
      {
        return m_Definition.m_MetaData;
      }
    }
    /// <summary>
    /// The Schema of the field.
    /// </summary>
    public string Schema
    {
      get
      {
        return m_Definition.m_Schema;
      }
    }
    /// <summary>
    /// The Xsl of the field.
    /// </summary>
    public string Xsl
    {
      get
      {
        return m_Definition.m_Xsl;
      }
    }

    /// <summary>
    /// The category of the field.
    /// </summary>
    public string Category
    {
      get
      {
        return m_Definition.m_Category;
      }
    }
    /// <summary>
    /// Boolean value determining if the field should be hidden.
    /// </summary>
    public bool Hidden
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return m_Definition.m_Hidden;
      }
    }
    /// <summary>
    /// If leases are not used this function prevents the Remoting
    /// system from implementing timed-out leases.
    /// </summary>
    /// <returns>Null (Nothing in VB) unless leases are used.</returns>
    public override object InitializeLifetimeService()
    {
      if (K2Server.m_MakeUseOfLeases == true)
      {
        return (base.InitializeLifetimeService());
      }
      return (null);
    }
    internal
    XmlField(ProcessInstance pi)
    {
      m_Loaded = false;
      m_Serialized = false;
      m_Modified = false;
      m_OnDemand = false;
      m_ID = 0;
      m_Name = String.Empty;
      m_Value = String.Empty;
      m_ProcInst = pi;
      m_FieldAuditTrail = new FieldAuditTrail(pi);
      m_Container = null;
      m_Definition = null;
    }

    private void
    _Dispose()
    {
      _DisposeRefs();
      GC.SuppressFinalize(this);
    }

    private
    void
    _DisposeRefs()
    {
      if (m_ProcInst != null)
      {
        m_ProcInst = null;
      }

      if (m_FieldAuditTrail != null)
      {
        m_FieldAuditTrail.Dispose();
        m_FieldAuditTrail = null;
      }

      if (m_Container != null)
      {
        m_Container = null;
      }

      if (m_Definition != null)
      {
        m_Definition = null;
      }
      RemotingServices.Disconnect(this);

    }
    /// <summary>
    /// Records the current m_Value, so it must be called after the new value is assigned.
    /// </summary>
    internal void AddAudit()
    {
      if (m_Definition.m_Audit == true)
      {
        m_FieldAuditTrail.Add(m_Value);
      }
    }

    internal void SetSaved()
    {
      m_Serialized = true;
      m_Modified = false;
    }

    internal void SetModified()
    {
      m_Modified = true;
      // Flags the container as well, so a change to any one field marks the whole collection
      // modified.
      if (m_Container != null)
      {
        if (m_Container.m_Modified == false)
        {
          m_Container.m_Modified = true;
        }
      }
    }

    /// <summary>
    /// Writes the ID, the name, the on-demand flag and, only when it is not on demand, the value;
    /// Load reads them in the same order.
    /// </summary>
    internal void Save(ArchiveX ar)
    {
      ar.AddInt32(m_ID);
      ar.AddString(m_Name);
      ar.AddBool(m_OnDemand);
      if (m_OnDemand == false)
      {
        ar.AddString(m_Value);
      }
    }

    internal void Load(ArchiveX ar)
    {
      m_ID = ar.GetInt32();
      m_Name = ar.GetString();
      // The flag exists from archive version 1; a version 0 archive keeps the current m_OnDemand,
      // which is false on a new field.
      if (ar.Version >= 1)
      {
        m_OnDemand = ar.GetBool();
      }
      if (m_OnDemand == false)
      {
        m_Value = ar.GetString();
        m_Loaded = true;
      }
      else
      {
        m_Loaded = false;
      }
      // Layouts up to version 4 carry trailing data that is read and dropped to keep the archive
      // position: two strings, a third from version 1 on, and a bool. A version 0 field reads ID,
      // name, value, two strings, then a bool.
      if (ar.Version <= 4)
      {
        ar.GetString();
        ar.GetString();
        if (ar.Version >= 1)
        {
          ar.GetString();
        }
        ar.GetBool();
      }
      m_Serialized = true;
      m_Modified = false;
    }

    internal
    void
    CheckLoaded()
    {
      if (m_Loaded == false)
      {
        // Uses the process instance ID and this field's ID, so m_ProcInst and m_ID must be set.
        m_Value = K2SqlShared.LoadStringFieldOnDemand(m_ProcInst.ID, m_ID);
        m_Loaded = true;
      }
    }
    #region Destructor
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void
    Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        _Dispose();
      }
      else
      {
        _DisposeRefs();
      }
    }
    /// <summary>
    /// This destructor will run only if the Dispose method does not get called.
    /// </summary>
    ~XmlField()
    {
      Dispose(false);
    }
    /// <summary>
    /// Use this function to expicitly dispose this object.
    /// </summary>
    public void
    Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
  #endregion
}
