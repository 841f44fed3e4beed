using System;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.KO;
using SourceCode.Threading;
using SourceCode.Workflow.Runtime;

internal partial class EvlaRix
{
    /// <summary>
    /// A Connect frame carries the connection string of the native user manager, which is signed
    /// on like AuthConStr.
    /// </summary>
    private static void AuthNative(ClientConnection ocon)
    {
        using (ArchiveX ar = new ArchiveX(ocon.m_RecvBuf))
        {
            AuthConStr(ocon, ar);
        }
    }

    /// <summary>
    /// Sign-on with the client's claims identity (a System.Security.Claims identity comes as its
    /// claims XML), as the host server's own session signs one on: the security claims give the
    /// token the identity was issued with (else the one cached for its user), and the host's
    /// security manager resolves the token's user; the client gets the user as with AuthConStr.
    /// </summary>
    public static void AuthenticateIIdentity(object ocon, ArchiveX ar)
    {
        ClientConnection ocon0 = (ClientConnection)ocon;
        ArchiveX arOutMy = null;
        try
        {
            ISecurityManager securityManager = K2Server.m_SecurityManager;
            string identityType = ar.GetString();
            IIdentity identity = string.Equals(identityType, typeof(ClaimsIdentity).FullName, StringComparison.OrdinalIgnoreCase) ?
                GetNewClaimsIdentity(ar.GetString()) : (IIdentity)ar.GetObject();
            ClaimsVersion claimsVersion = identity is ClaimsIdentity ? ClaimsVersion.v43 : ClaimsVersion.v22;
            ISecurityClaims securityClaims = securityManager.GetSecurityClaimsContext(claimsVersion);

            string tokenXml = null;
            try
            {
                string credentialId = securityManager.GetCredentialID(securityClaims.ResolveClaimsToUserFullyQualifiedName(identity, securityManager.ClaimTypeMappings));
                Guid credentialGuid;
                if (Guid.TryParse(credentialId, out credentialGuid))
                    tokenXml = securityManager.GetClaimsTokenXml(credentialGuid).TokenXml;
            }
            catch
            {
                // No user is mapped or cached for the identity: only its own token can sign it on.
            }

            ClaimsTokenType tokenType = ClaimsTokenType.None;
            string token = securityClaims.AuthenticateIIdentity(identity, ref tokenType, tokenXml);
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("The claims identity carries no token.");

            ocon0.m_User = CreateUser(securityManager.GetClaimsUserName(token, tokenType, claimsVersion));
            ocon0.m_AuthState = AuthState.Ok;
            K2Server.GetLogger().LogMessage("EvlaRix.AuthenticateIIdentity", 28054, new string[] { ocon0.m_User.FQN });

            arOutMy = new ArchiveX();
            arOutMy.AddVersion(ocon0.m_Version);
            ocon0.m_User.Save(arOutMy);
            arOutMy.Update();
            ocon0.Send(arOutMy);
        }
        catch (Exception ex)
        {
            ocon0.SendError(Module1.GetErrorMessage(ex));
            K2Server.RaiseException("EvlaRix.AuthenticateIIdentity", ex);
        }
        finally
        {
            if (arOutMy != null)
                arOutMy.Dispose();
        }
    }

    /// <summary>
    /// Repairs one error of a process instance, then runs the instance again.
    /// </summary>
    private static void RepairSingleError(int errorID, int procInstID, int procID, string userFQN)
    {
        K2Sql.RepairError(procInstID, errorID, procID, userFQN);
        K2Server.m_WorkerThreadPool.QueueUserWorkItem(new WaitCallback(RunProcess), procInstID);
        K2Async.Check(DateTime.Now);
    }

    private static void StopProcessInstanceByLock(ProcessInstance procInst)
    {
        StopProcessInstanceByLock(procInst.m_ID);
    }

    /// <summary>
    /// Stops a process instance this server holds: it stays stopped, and its async work is
    /// skipped, until StartStoppedProcessInstance runs it again.
    /// </summary>
    private static void StopProcessInstanceByLock(int piid)
    {
        ProcInstLockSession ls = K2Sql.LoadProcInst(piid);
        try
        {
            ProcessInstance procInst = (ProcessInstance)ls.LockedItem;
            if (procInst == null)
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.StopProcessInstanceByLock", 28012);

            K2Async.SkipItem(piid);
            procInst.SetStatus(ProcInstStatus.Stopped);
            procInst.AddProcAudit(Global.m_RM.GetString("ProcStopped"));
            procInst.Save();
        }
        finally
        {
            if (ls.IsLocked)
                ls.Unlock(false);
        }
    }

    /// <summary>
    /// Moves a worklist item to another user. Returns 0 when done, the id of the server that
    /// holds the process instance when another one must do it, or -1 when the user may not.
    /// </summary>
    private static int RedirectWorklistItemInternal(int wlid, string srcUserFQN, string destUserFQN, string ownerFQN, string userFQN, bool redirectRightsOnly)
    {
        if (!VerifyAllocatedUser(ownerFQN, wlid) && !VerifyAdminUser(userFQN) && !VerifyProcAdminForSlot(wlid, userFQN))
            return -1;

        // The procedure finds the process instance from the item; only the destination is passed.
        System.Collections.ArrayList result = K2Sql.RedirectWorklistItem(0, K2Sql.GetActInstDestIDFromSlotID(wlid), wlid, destUserFQN, string.IsNullOrEmpty(srcUserFQN) ? ownerFQN : srcUserFQN, redirectRightsOnly);
        return result.Count > 0 ? (int)result[0] : 0;
    }

    /// <summary>
    /// Puts a worklist item to sleep, until it is woken or, with autoWake, for the given seconds.
    /// </summary>
    private static unsafe void SleepWorklistItemInternal(int wlid, string ownerFQN, string userFQN, bool autoWake, int seconds)
    {
        if (!VerifyAllocatedUser(ownerFQN, wlid) && !VerifyAdminUser(userFQN))
            K2Server.GetLogger().ThrowLogMessage("EvlaRix.SleepWorklistItem", 26033, new string[] { wlid.ToString(), userFQN });

        DateTime wake = autoWake ? DateTime.Now.AddSeconds(seconds) : DateTime.MaxValue;
        int piid = 0, aiid = 0;
        K2Sql.SleepWorklistItem(wlid, wake, &piid, &aiid);
        if (autoWake)
            K2Async.Check(wake);
    }

    /// <summary>
    /// Sends a process instance to the named activity, expiring the named one (or all when none is
    /// named), as an escalation does. Returns 0 when done, the id of the server that holds the
    /// instance when another one must do it, or -1 when the user may not.
    /// </summary>
    private static int GotoActivityInternal(ProcessInstance procInst, int procInstID, User user, string expireActivity, string activity, bool sync)
    {
        ProcInstLockSession ls = K2Sql.LoadProcInst(procInstID);
        if (ls.ServerId > 0)
        {
            using (ls)
                return ls.ServerId;
        }
        try
        {
            procInst = (ProcessInstance)ls.LockedItem;
            if (procInst == null)
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.GotoActivity", 28012);
            if (!VerifyAdminUser(user) && !string.Equals(procInst.m_Originator.FQN, user.FQN, StringComparison.CurrentCultureIgnoreCase))
                return -1;

            Activity act = procInst.m_Process.m_Activities.Find(activity);
            if (act == null)
                K2Server.GetLogger().ThrowLogMessage("EvlaRix.GotoActivity", 25224, new string[] { activity });
            procInst.SetAuditInfo(user.FQN, "GotoActivity");
            procInst.PushState(new K2StateItem(State.GotoActivity, act, act.m_ID));
            if (string.IsNullOrEmpty(expireActivity))
                procInst.PushState(new K2StateItem(State.ExpireAll, null, 0));
            else
                foreach (ActivityInstance actInst in procInst.m_ActInsts.Find(expireActivity) ?? new ActivityInstance[0])
                    actInst.Expire(false);
            procInst.SetStatus(ProcInstStatus.Running);
            procInst.Save();
            K2Server.m_WorkerThreadPool.QueueUserWorkItem(new WaitCallback(RunLoadedProcess), ls);
            ls = null;
            return 0;
        }
        finally
        {
            if (ls != null && ls.IsLocked)
                ls.Unlock(false);
        }
    }

    /// <summary>
    /// After a release, the fields of the released slot go back to the defaults of their
    /// definitions.
    /// </summary>
    private static void ResetSlotFieldDataInternal(int wlid, int procInstID, int slotid, string allocusr)
    {
        ProcInstLockSession ls = K2Sql.LoadProcInst(procInstID);
        try
        {
            ProcessInstance procInst = (ProcessInstance)ls.LockedItem;
            if (procInst == null)
                return;
            foreach (ActivityInstance actInst in procInst.m_ActInsts)
                foreach (Slot slot in actInst.WorklistSlots)
                {
                    if (slot.m_ID != slotid)
                        continue;
                    foreach (DataField df in slot.DataFields)
                        if (df.m_Definition != null)
                            df.Value = df.m_Definition.CopyValue();
                    foreach (XmlField xf in slot.XmlFields)
                        if (xf.m_Definition != null)
                            xf.Value = xf.m_Definition.m_Value;
                    procInst.Save();
                    return;
                }
        }
        finally
        {
            if (ls.IsLocked)
                ls.Unlock(false);
        }
    }
}
