/*
 * Holds one open workflow client Connection for the lifetime of the object and forwards user
 * status, worklist sharing and security label calls to it. The connection is opened in the
 * constructor, and every forwarding method throws an Exception with the NullServer text once
 * Dispose has cleared it. Dispose closes, disposes and clears the connection, so the object cannot
 * be reused afterwards.
 */
using System;
using System.Security.Principal;

using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using ShareType = SourceCode.Workflow.Client.ShareType;
using UserStatuses = SourceCode.Workflow.Client.UserStatuses;
using WorklistShare = SourceCode.Workflow.Client.WorklistShare;
using WorklistShares = SourceCode.Workflow.Client.WorklistShares;
using System.Web;

namespace SourceCode.Workflow.TaskList
{
    public class WorkflowClient : IDisposable
    {
        /// <summary>
        /// Created and opened in a constructor; only Dispose sets it back to null.
        /// </summary>
        private Connection _svr;

        protected string NullServer
        {
            get { return "Workflow Client Server is null"; }
        }

        /// <summary>
        /// Only called after IsWindowsAuthentication has confirmed that the identity is a
        /// WindowsIdentity, so the cast holds.
        /// </summary>
        private WindowsImpersonationContext Impersonate()
        {
            return ((WindowsIdentity)HttpContext.Current.User.Identity).Impersonate();
        }

        public void SetUserStatus(UserStatuses status)
        {
            if (_svr != null)
                _svr.SetUserStatus(status);
            else
                throw new Exception(NullServer);
        }

        /// <summary>
        /// The overloads that take managedUserName pass that name through to the matching
        /// Connection overload.
        /// </summary>
        public void SetUserStatus(string managedUserName, UserStatuses status)
        {
            if (_svr != null)
                _svr.SetUserStatus(managedUserName, status);
            else
                throw new Exception(NullServer);
        }

        public bool ShareWorkList(WorklistShare share)
        {
            if (_svr != null)
                return _svr.ShareWorkList(share);
            else
                throw new Exception(NullServer);
        }

        public bool ShareWorkList(string managedUserName, WorklistShare share)
        {
            if (_svr != null)
                return _svr.ShareWorkList(managedUserName, share);
            else
                throw new Exception(NullServer);
        }

        public UserStatuses GetUserStatus()
        {
            if (_svr != null)
                return _svr.GetUserStatus();
            else
                throw new Exception(NullServer);
        }

        public UserStatuses GetUserStatus(string Username)
        {
            if (_svr != null)
                return _svr.GetUserStatus(Username);
            else
                throw new Exception(NullServer);
        }

        /// <summary>
        /// Opens with the server string alone. When the request is Windows-authenticated, the open
        /// runs under the request's identity, and the impersonation is undone in finally even if
        /// Open throws.
        /// </summary>
        public WorkflowClient(string K2Server)
        {
            _svr = new Connection();
            WindowsImpersonationContext ctx = null;

            try
            {
                if (Utils.IsWindowsAuthentication())
                    ctx = Impersonate();

                _svr.Open(K2Server);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (ctx != null)
                    ctx.Undo();
            }
        }

        /// <summary>
        /// Opens with an explicit connection string and no impersonation; any failure propagates
        /// out of the constructor.
        /// </summary>
        public WorkflowClient(string K2Server, string ConnectionString)
        {
            _svr = new Connection();
            _svr.Open(K2Server, ConnectionString);
        }

        public WorklistShares GetCurrentSharingSettings(string managedUserName, ShareType type)
        {
            if (_svr != null)
                return _svr.GetCurrentSharingSettings(managedUserName, type);
            else
                throw new Exception(NullServer);
        }

        public bool ManagedUsersEnableForWorklist()
        {
            if (_svr != null)
                return _svr.ManagedUsersEnableForWorklist();
            else
                throw new Exception(NullServer);
        }

        public WorklistShares GetCurrentSharingSettings(ShareType type)
        {
            if (_svr != null)
                return _svr.GetCurrentSharingSettings(type);
            else
                throw new Exception(NullServer);
        }

        /// <summary>
        /// Gets the K2 Security Label based on the Original Issuer value.
        /// </summary>
        /// <param name="issuer">The original issuer value that is stored in a K2 worklist.</param>
        /// <returns>The matching K2 security label.</returns>
        public string GetSecurityLabelFromOriginalIssuer(string issuer)
        {
            if (_svr != null)
                return _svr.GetSecurityLabelFromOriginalIssuer(issuer);
            else
                throw new Exception(NullServer);
        }

        #region IDisposable Members

        /// <summary>
        /// Close runs before Dispose. A second call finds _svr null and only assigns null again.
        /// </summary>
        public void Dispose()
        {
            if (_svr != null)
            {
                _svr.Close();
                _svr.Dispose();
            }

            _svr = null;
        }

        #endregion IDisposable Members
    }
}
