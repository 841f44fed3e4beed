/*
 * Runs code under an OS-wide named mutex so that concurrent callers, in this process or in others,
 * run one at a time. MutexFactory opens or creates the mutex with full access for everyone.
 * MutexExecutor names the mutex after the web application path or a runtime/designer default,
 * creates it on first use, and wraps each Execute call in a wait and a release.
 */
using SourceCode.Forms.Utilities;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Web;

namespace SourceCode.Forms.AppFramework.IO
{
  internal class MutexExecutor<T> : IDisposable
  {
    private const string DEFAULT_MUTEX_PREFIX = "SourceCode.Forms.Web.";
    private const string DEFAULT_MUTEX_RUNTIME = "Runtime";
    private const string DEFAULT_MUTEX_DESIGNER = "Designer";
    private Mutex _mutex;

    private string _mutexName = string.Empty;

    public MutexExecutor()
    {
      this._mutexName = GetDefaultMutexName();
      this.Timeout = -1; // Infinite
    }

    public MutexExecutor(string mutexName)
    {
      this._mutexName = mutexName;
      this.Timeout = -1; // Infinite
    }

    /// <summary>
    /// Path separators become underscores. Reading HttpRuntime can throw when the code is not
    /// hosted; that failure is logged, and the name falls back to the prefix plus Runtime or
    /// Designer.
    /// </summary>
    private static string GetDefaultMutexName()
    {
      string name = null;
      try
      {
        if (!string.IsNullOrEmpty(HttpRuntime.AppDomainAppPath))
        {
          name = HttpRuntime.AppDomainAppPath.Replace(Path.DirectorySeparatorChar, '_');
        }
      }
      catch (Exception)
      {
        Logging.Instance.LogMessage("Application path could not be determined and will not be used as the mutex name");
      }
      if (string.IsNullOrEmpty(name))
      {
        name = DEFAULT_MUTEX_PREFIX + (ConnectionClass.IsRuntime ? DEFAULT_MUTEX_RUNTIME : DEFAULT_MUTEX_DESIGNER);
      }

      Logging.Instance.LogMessage("Mutex name: " + name);

      return name;
    }

    internal Mutex Mutex
    {
      get
      {
        if (this._mutex == null)
        {
          this._mutex = new MutexFactory().GetMutex(this._mutexName);
        }
        return _mutex;
      }
    }

    public int Timeout { get; set; }

    internal T Execute(Func<T> function)
    {
      var mutex = this.Mutex;
      try
      {
        // An abandoned mutex still passes ownership to this thread, so execution continues after
        // logging.
        mutex.WaitOne(this.Timeout);
      }
      catch (AbandonedMutexException)
      {
        Logging.Instance.LogMessage("Execution encountered an abandoned mutex, continuing");
      }

      try
      {
        return function.Invoke();
      }
      finally
      {
        if (mutex != null)
          mutex.ReleaseMutex();
      }
    }


    public void Dispose()
    {
      if (this._mutex != null)
        this._mutex.Dispose();
    }
  }

  public class MutexFactory
  {
    public MutexFactory()
    {
    }

    internal Mutex GetMutex(string mutexName)
    {
      bool createdNew = false;
      var allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);

      MutexSecurity securitySettings = new MutexSecurity();
      securitySettings.AddAccessRule(allowEveryoneRule);
      // Initial ownership is false, so callers must still call WaitOne. The Everyone rule lets
      // processes running under other accounts open the same mutex.
      return new Mutex(false, mutexName, out createdNew, securitySettings);
    }
  }
}
