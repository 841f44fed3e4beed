/*
 * Hosts the worklist server: Init fetches the host's logger and raises the running flag that
 * K2SqlWorklist polls, and the class holds the per-thread impersonation context its database calls
 * share.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using SourceCode.Logging;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Client;

public class K2WorklistServer : IHostableServer
{
    internal static Logger m_SCLogger;
    /// <summary>
    /// Stays false until Init runs, so the connection probes return at once before then.
    /// </summary>
    internal static bool m_bRunning = false;
    /// <summary>
    /// Each thread has its own context, so Begin and Revert must run on the same thread.
    /// </summary>
    [ThreadStatic]
    internal static WindowsImpersonationContext m_ServerImpersonationContext;

    public virtual void Init(IServiceMarshalling SvcContext, IServerMarshaling SvrContext)
    {
        m_SCLogger = (Logger) SvcContext.GetHostedService("SourceCode.Logging.Logger");
        m_bRunning = true;
    }

    public virtual void Unload()
    {
    }

    public virtual void RegisterRSAKeyPair(string KeyPairXML, int KeyLength)
    {
    }

    public virtual void RegisterSession(string SessionKey)
    {
        m_SCLogger.ThrowLogMessage("RegisterSession.RegisterSession", (int)LogErrorCodes.B64_ERRCODE_ERROR_INTERNAL, null);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool RequiresAuthenticaton()
    {
        return false;
    }

    internal static Logger GetLogger()
    {
        return m_SCLogger;
    }
}
