/*
 * Holds one named, typed routing target with its allowed actions and an optional originating
 * destination, and writes it to or reads it from a byte archive in two layouts. The server layout
 * (Save/Load) writes the name and then the type as an Int32. The client layout
 * (SaveClient/LoadClient) writes a leading Int32 zero and stores the type as an Int16. Both
 * layouts include the allowed actions only for archive version 12 or later. Both loads end in
 * SetSaved, so a freshly loaded destination reports Serialized true and Modified false.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Text;
using SourceCode.Workflow.Runtime;
using SourceCode.Logging; 
namespace SourceCode.KO
{
#region Destination
[Serializable()]
public class Destination : MarshalByRefObject , IEquatable<Destination>, IDisposable
{
  private bool m_Serialized;
  private bool m_Modified;
  private string m_Name;
  private DestinationType m_Type;
  private AllowedActions m_Actions;
  private Destination m_Originator;
  private int m_IdentityId;

  public Destination(DestinationType Type, string Name)
  {
    this.m_Serialized = false;
    // A new destination counts as unsaved; only SetSaved clears Modified, because the property has
    // no setter.
    this.m_Modified = true;
    // A null name becomes the empty string, so a newly constructed destination never holds a null
    // name.
    this.m_Name = (Name == null) ? string.Empty : Name;
    this.m_Type = Type;
    this.m_Actions = new AllowedActions();
    this.m_Originator = null;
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
    // The actions are disposed and then dropped, so AllowedActions returns null after disposal.
    if (m_Actions != null)
    {
        ((IDisposable)m_Actions).Dispose();
        m_Actions = null;
    }
    if (m_Originator != null)
    {
        m_Originator = null;
    }
    // Detaches the object from remoting, so remote proxies can no longer reach it.
    RemotingServices.Disconnect(this);
}
  // Properties
  public bool Serialized { [return: MarshalAs(UnmanagedType.U1)] get { return this.m_Serialized; } [param: MarshalAs(UnmanagedType.U1)] set { this.m_Serialized = value; } }
  public bool Modified { [return: MarshalAs(UnmanagedType.U1)] get { return this.m_Modified; } }
  public string Name { get { return this.m_Name; } set { this.m_Name = value; } }
  public DestinationType Type { get { return this.m_Type; } }
  public AllowedActions AllowedActions { get { return this.m_Actions; } }
  public Destination Originator { get { return this.m_Originator; } set { this.m_Originator = value; } }

  /// <summary>
  /// Returns whether or not the destination's values equals that of the supplied destination object.
  /// </summary>
  /// <param name="compdest">The destination to compare to.</param>
  [return: MarshalAs(UnmanagedType.U1)]
  public virtual bool Equals(Destination compdest)
  {
    // The type must match exactly, while the name is compared ignoring case under the current
    // culture. For example, "Sales" and "SALES" of the same type are equal. The originator and the
    // allowed actions play no part in the comparison.
    return ((compdest.m_Type == this.m_Type) && compdest.m_Name.Equals(this.m_Name, StringComparison.CurrentCultureIgnoreCase));
  }


  // Methods
  public override object InitializeLifetimeService()
  {
    // Returning null from InitializeLifetimeService gives the remoting object a lease that never
    // expires; a lease is used only when the server flag is set.
    if (K2Server.m_MakeUseOfLeases)
      return base.InitializeLifetimeService();
    else return null;
  }

  internal void SetSaved()
  {
    this.m_Serialized = true;
    this.m_Modified = false;
    // The saved state cascades to the allowed actions, so they also stop reporting changes.
    this.m_Actions.SetSaved();
  }

  internal void Save(ArchiveX ar)
  {
    // The field order here must match Load exactly: name, then type as an Int32, then the actions.
    ar.AddString(this.m_Name);
    ar.AddInt32((int)this.m_Type);
    // Archives older than version 12 carry no actions, and Load then keeps whatever actions object
    // is already held.
    if (ar.Version >= 12L)
    {
      this.m_Actions.Save(ar);
    }
  }

  internal void Load(ArchiveX ar)
  {
    this.m_Name = ar.GetString();
    this.m_Type = (DestinationType)ar.GetInt32();
    if (ar.Version >= 12L)
    {
      this.m_Actions.Load(ar);
    }
    this.SetSaved();
  }

  internal void SaveClient(ArchiveX ar)
  {
    // This leading zero is read and discarded by LoadClient.
    ar.AddInt32(0);
    ar.AddString(this.m_Name);
    // The type is narrowed to an Int16 here, unlike the Int32 written by Save, so client and
    // server archives cannot be read with each other's Load method.
    ar.AddInt16((short)this.m_Type);
    if (ar.Version >= 12L)
    {
      this.m_Actions.Save(ar);
    }
  }

  internal void LoadClient(ArchiveX ar)
  {
    ar.GetInt32();
    this.m_Name = ar.GetString();
    this.m_Type = (DestinationType)ar.GetInt16();
    if (ar.Version >= 12L)
    {
      this.m_Actions.Load(ar);
    }
    this.SetSaved();
  }

    public void Dispose()
{
    Dispose(true);
    GC.SuppressFinalize(this);
}

}
#endregion
}
