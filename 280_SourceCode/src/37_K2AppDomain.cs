/*
 * Hands out extender objects inside an application domain and keeps idle ones for reuse.
 * K2AppDomainManager is the remotable front: LoadExtenders must run first so the factory knows
 * each name's type and init string. GetExtender then asks the factory, which either takes an idle
 * worker queued under that name or creates, initializes and wraps a new instance. RecycleExtender
 * moves the worker back to the per-name queue in K2AppDomainWorkerList, and the factory locks that
 * list around both calls. Disposing the manager disposes the factory, which disposes every
 * handed-out and queued worker, and through them any extender that implements IDisposable.
 * K2AppDomain holds per-domain bookkeeping and an assembly-resolve handler.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Security.Permissions;
using System.Threading;
using System.Xml.Serialization;
using SourceCode.KO;
using SourceCode.Workflow;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using Logging = SourceCode.Logging;

#region K2AppDomainExtenderFactory class
internal partial class
K2AppDomainExtenderFactory :
IDisposable
{
  /// <summary>
  /// Idle workers queued per extender name; also the lock object that RequestExtender and
  /// RecycleExtender share.
  /// </summary>
  private K2AppDomainWorkerList m_Reserves = null;
  /// <summary>
  /// Workers currently handed out, keyed by the extender instance so RecycleExtender can find the
  /// wrapper from the object the caller gives back.
  /// </summary>
  private Dictionary<IK2Extender, K2AppDomainExtenderFactoryWorker> m_Workers = null;
  /// <summary>
  /// Extender name to type, filled by LoadExtenders and used to create a new instance when no idle
  /// one exists for the name.
  /// </summary>
  private Dictionary<string, Type> m_ExtenderTypes = null;
  /// <summary>
  /// Extender name to the string passed to Init on each newly created instance.
  /// </summary>
  private Dictionary<string, string> m_ExtenderData = null;
  public
  K2AppDomainExtenderFactory()
  {
    m_Workers = new Dictionary<IK2Extender, K2AppDomainExtenderFactoryWorker>();
    m_Reserves = new K2AppDomainWorkerList();
    m_ExtenderTypes = new Dictionary<string, Type>();
    m_ExtenderData = new Dictionary<string, string>();
  }
  private void
  _Dispose()
  {
    _DisposeRefs();
    GC.SuppressFinalize(this);
  }
  /// <summary>
  /// Disposes the extenders handed out and the pooled ones, and forgets the registered types.
  /// </summary>
  private void
  _DisposeRefs()
  {
    if (m_Workers != null)
    {
      foreach (K2AppDomainExtenderFactoryWorker t_w in m_Workers.Values)
        t_w.Dispose();
      m_Workers.Clear();
      m_Workers = null;
    }
    if (m_Reserves != null)
    {
      m_Reserves.Dispose();
      m_Reserves = null;
    }
    m_ExtenderTypes = null;
    m_ExtenderData = null;
  }
  /// <summary>
  /// Registers each extender by name; a name already registered makes Dictionary.Add throw. It must
  /// run before RequestExtender is called for a name, which otherwise throws.
  /// </summary>
  public
  void
  LoadExtenders(List<Extender> exts)
  {
    Extender
    t_ext;

    Type
    t_typ;

    int
    t_i;

    for (t_i = 0; t_i < exts.Count; t_i++)
    {
      t_ext = exts[t_i];
      m_ExtenderData.Add(t_ext.m_Name, t_ext.m_Data);
      // Assembly.Load resolves the assembly by its display name through the domain's normal
      // probing, not from a file path.
      t_typ = Assembly.Load(t_ext.m_Assembly).GetType(t_ext.m_Type);
      m_ExtenderTypes.Add(t_ext.m_Name, t_typ);
    }
  }
  /// <summary>
  /// Returns an idle extender for the name if one is queued, else creates one. A reused extender is
  /// not initialized again; only new instances get Init with the registered string. Either way the
  /// worker stays in m_Workers until it is recycled.
  /// </summary>
  public
  IK2Extender
  RequestExtender(string name)
  {
    K2AppDomainExtenderFactoryWorker
    t_fw;

    IK2Extender
    t_ext, t_e;

    Type
    t_typ = null;

    // Holding the lock makes the count check, the dequeue and the m_Workers update one step, so
    // two callers cannot take the same queued worker.
    Monitor.Enter(m_Reserves);
    try
    {
      if (m_Reserves.GetCount(name) > 0)
      {
        t_fw = m_Reserves.Dequeue(name);
        m_Workers.Add(t_fw.m_Ex, t_fw);
      }
      else
      {
        t_typ = null;
        if (m_ExtenderTypes.TryGetValue(name, out t_typ) == false)
        {
          // An unregistered name throws here, before any instance is created.
          throw new InvalidOperationException(string.Format(Global.m_RM.GetString("ExtenderNotSupported"), name));
        }
        // Activator.CreateInstance(Type) needs a public parameterless constructor on the
        // registered type.
        t_ext = (IK2Extender)Activator.CreateInstance(t_typ);
        t_ext.Init(m_ExtenderData[name]);
        t_fw = new K2AppDomainExtenderFactoryWorker(name, t_ext);
        m_Workers.Add(t_fw.m_Ex, t_fw);
      }
      t_e = t_fw.m_Ex;
    }
    finally
    {
      Monitor.Exit(m_Reserves);
    }
    return (t_e);
  }
  /// <summary>
  /// ex must be an extender handed out by RequestExtender and not yet recycled; any other value
  /// makes the indexer throw KeyNotFoundException before either collection changes.
  /// </summary>
  public
  void
  RecycleExtender(IK2Extender ex)
  {
    Monitor.Enter(m_Reserves);
    try
    {
      K2AppDomainExtenderFactoryWorker t_w = m_Workers[ex];
      m_Workers.Remove(ex);
      // Queued under the worker's own name, so the next request for that name gets the oldest idle
      // worker first.
      m_Reserves.Enqueue(t_w);
    }
    finally
    {
      Monitor.Exit(m_Reserves);
    }
  }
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
  ~K2AppDomainExtenderFactory()
  {
    Dispose(false);
  }
  public
  void
  Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
#endregion
#region K2AppDomainExtenderFactoryWorker class
/// <summary>
/// Pairs an extender with the name it was created under, so a recycled extender goes back to the
/// right queue.
/// </summary>
internal class
K2AppDomainExtenderFactoryWorker :
IDisposable
{
  public IK2Extender m_Ex;
  public string m_Name;
  public
  K2AppDomainExtenderFactoryWorker(string name, IK2Extender extender)
  {
    m_Name = name;
    m_Ex = extender;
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
    m_Name = null;
    IDisposable t_d;

    IK2Extender t_ext = m_Ex;
    if (t_ext != null)
    {
      t_d = t_ext as IDisposable;
      if (t_d != null)
      {
        // Only extenders that implement IDisposable are disposed; others are just released.
        t_d.Dispose();
      }
    }
    m_Ex = null;
  }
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
  ~K2AppDomainExtenderFactoryWorker()
  {
    Dispose(false);
  }
  public
  void
  Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
#endregion
#region K2AppDomainWorkerList class
/// <summary>
/// First-in, first-out queues of idle workers, one per name. The class takes no locks itself; the
/// factory locks on the instance.
/// </summary>
internal class
K2AppDomainWorkerList :
IDisposable
{
  private Dictionary<string, Queue<K2AppDomainExtenderFactoryWorker>> m_NamedQueues = null;
  /// <summary>
  /// Total queued workers across all names, raised by Enqueue and lowered by Dequeue; two for "A"
  /// and one for "B" give 3.
  /// </summary>
  private int m_Count = 0;
  internal
  K2AppDomainWorkerList()
  {
    m_NamedQueues = new Dictionary<string, Queue<K2AppDomainExtenderFactoryWorker>>();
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
    IDisposable t_w, t_n;

    List<string> t_keys;

    if (m_NamedQueues != null)
    {
      t_keys = new List<string>(m_NamedQueues.Keys); //Copy, so we can enumerate and also clean up memory
      foreach (string t_key in t_keys)
      {
        foreach (K2AppDomainExtenderFactoryWorker t_q in m_NamedQueues[t_key])
        {
          t_w = t_q;
          if (t_w != null) t_w.Dispose();
        }
      } //foreach pair

      t_n = t_keys as IDisposable;
      if (t_n != null)
      {
        t_n.Dispose();
      }

      m_NamedQueues.Clear();
      m_NamedQueues = null;
    }
  }
  internal
  void
  Enqueue(K2AppDomainExtenderFactoryWorker worker)
  {
    string key = worker.m_Name;

    if (m_NamedQueues.ContainsKey(key) == false)
    {
      // A name's queue is created on its first Enqueue and is kept after it empties.
      m_NamedQueues.Add(key, new Queue<K2AppDomainExtenderFactoryWorker>());
    }

    m_NamedQueues[key].Enqueue(worker);
    m_Count++;
  }
  /// <summary>
  /// Callers must check GetCount first: an unknown name throws KeyNotFoundException and an empty
  /// queue throws InvalidOperationException, and in both cases m_Count stays unchanged.
  /// </summary>
  internal
  K2AppDomainExtenderFactoryWorker
  Dequeue(string name)
  {
    K2AppDomainExtenderFactoryWorker
    t_w;

    t_w = m_NamedQueues[name].Dequeue();
    m_Count--;
    return (t_w);
  }

  /// <summary>
  /// An unknown name counts as 0 instead of throwing, which lets RequestExtender probe before
  /// calling Dequeue.
  /// </summary>
  internal
  int
  GetCount(string name)
  {
    if (m_NamedQueues.ContainsKey(name))
    {
      return (m_NamedQueues[name].Count);
    }
    return (0);
  }
  internal
  int
  Count
  {
    get
    {
      return (m_Count);
    }
  }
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
  ~K2AppDomainWorkerList()
  {
    Dispose(false);
  }
  public
  void
  Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
#endregion
#region K2AppDomainManager class
/// <summary>
/// This class hands out and recycles extenders inside an AppDomain for the KO API.
/// </summary>
public class
K2AppDomainManager :
MarshalByRefObject, IDisposable
{
  private List<Extender> _extenderTypes = null;
  private K2AppDomainExtenderFactory _extenderFactory = null;
  /// <summary>
  /// The constructor creates the extender factory.
  /// </summary>
  public
  K2AppDomainManager()
  {
    _extenderFactory = new K2AppDomainExtenderFactory();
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
    if (_extenderFactory != null)
    {
      _extenderFactory.Dispose();
      _extenderFactory = null;
    }
    // After Disconnect, remoting no longer serves this object, so proxies held in other domains
    // fail on later calls.
    RemotingServices.Disconnect(this);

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
    // A null lifetime service gives the object no lease, so it stays reachable through remoting
    // until it is disconnected in _DisposeRefs.
    return (null);
  }

  internal
  void
  LoadExtenders(List<Extender> exts)
  {
    _extenderFactory.LoadExtenders(exts);
  }
  /// <summary>
  /// Each call is paired with RecycleExtender, which puts the extender back into the queue for its
  /// name.
  /// </summary>
  public IK2Extender GetExtender(string name)
  {
    return _extenderFactory.RequestExtender(name);
  }

  public
  void
  RecycleExtender(IK2Extender ex)
  {
    _extenderFactory.RecycleExtender(ex);
  }

  /// <summary>
  /// Returns false when no file in workfolder matches dllfilter or when the first match has no
  /// InternalsVisibleTo attribute; otherwise it returns the result of Module1.Check4License.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal
  bool
  VerifyAssemblies(string workfolder, string dllfilter, SourceCode.Licensing.LicenseProduct product)
  {
    bool rValue = false;
    // Only the top folder is searched, and Directory.GetFiles does not guarantee an order, so with
    // several matches the file checked depends on the file system.
    string[] fileEntries = System.IO.Directory.GetFiles(workfolder, dllfilter, System.IO.SearchOption.TopDirectoryOnly);
    if (fileEntries.Length > 0)
    {
      // Loads by file name without extension, so "Foo.dll" becomes "Foo" and is resolved by the
      // domain's probing rather than from workfolder. Only the first InternalsVisibleTo attribute
      // is used.
      object[] attributes = Assembly.Load(Path.GetFileNameWithoutExtension(fileEntries[0])).GetCustomAttributes(typeof(System.Runtime.CompilerServices.InternalsVisibleToAttribute), false);
      if (attributes.Length > 0)
      {
        System.Runtime.CompilerServices.InternalsVisibleToAttribute keyAttribute = (System.Runtime.CompilerServices.InternalsVisibleToAttribute)attributes[0];
        // Keeps the last 20 characters of the attribute's assembly name; for a 60-character name
        // that is Substring(40), characters 40 to 59. A name shorter than 20 characters throws
        // ArgumentOutOfRangeException.
        string sKeyToken = keyAttribute.AssemblyName.Substring(keyAttribute.AssemblyName.Length - 20);
        rValue = Module1.Check4License(product, sKeyToken);
      }
      else
      {
        rValue = false;
      }
    }
    return rValue;
   
  }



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
  ~K2AppDomainManager()
  {
    Dispose(false);
  }
  /// <summary>
  /// Use this function to expicitly dispose this object.
  /// </summary>
  public
  void
  Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
#endregion
#region K2AppDomain class
/// <summary>
/// This class implements an AppDomain bookkeeping class for the KO API.
/// </summary>
internal class K2AppDomain
{
  public K2AppDomainManager m_Manager;
  public AppDomain m_Domain;
  public DateTime m_LastAccess;
  public int m_RefCount;
  public bool m_Unloading;
  /// <summary>
  /// Function gets called when the AppDomain cannot resolve an assembly.
  /// </summary>
  /// <param name="sender">The instance of the AppDomain object.</param>
  /// <param name="args">The arguments of the assmbly being resolved.</param>
  /// <returns>The matching assembly already loaded in the AppDomain, or null.</returns>
  internal static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
  {
    AppDomain domain;
    int i;
    Assembly[] asms;
    Assembly assem, asm;
    domain = (AppDomain)sender;
    assem = null;
    asms = domain.GetAssemblies();
    // Scans the assemblies already loaded in the sender domain; when none matches it returns null,
    // so resolution fails as it would without the handler.
    for (i = 0; i < asms.Length; i++)
    {
      asm = asms[i];
      // The match is on the whole display name, so an assembly with a different version or key
      // token is not returned.
      if (string.Compare(asm.FullName, args.Name) == 0)
      {
        assem = asm;
        break;
      }
    }
    return (assem);
  }
  internal
  K2AppDomain()
  {
    DateTime dt;
    // Starts the last-access time at local now; m_RefCount starts at 0 by default.
    dt = DateTime.Now;
    m_LastAccess = dt;
    m_Unloading = false;
  }
}
#endregion
