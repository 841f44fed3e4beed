using System;
using System.Data;

namespace SourceCode.EventBus.Scheduler.Server
{
    #region Using
    using Interfaces;
    using SourceCode.Hosting.Server.Interfaces;
    using ScheduleAdmin;
    using Logging;
    using Configuration; 
    using Authoring;
    #endregion
       
    #region ClientServerImplimentation    
    /// <summary>
    /// ClientServerImplimentation
    /// </summary>
    public class ClientServerImplimentation : IHostableServer
    {
        #region Fields
        /// <summary>
        /// The logger
        /// </summary>
        public static Logging.Logger _logger;
        /// <summary>
        /// The security manager
        /// </summary>
        static ISecurityManager _securityManager;
        /// <summary>
        /// RSA crypto service provider
        /// </summary>
        System.Security.Cryptography.RSACryptoServiceProvider _RSACSP;
        /// <summary>
        /// The session cookie
        /// </summary>
        string _sessionCookie = "";
        #endregion

        #region Public Methods
        /// <summary>
        /// Registers the RSA key pair.
        /// </summary>
        /// <param name="XMLKeyPair">The XML key pair.</param>
        /// <param name="KeySize">Size of the key.</param>
        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
            // The key container is opened in the machine key store instead of the user profile, so
            // the key pair does not depend on the account the host runs under.
            System.Security.Cryptography.CspParameters Parameters = new System.Security.Cryptography.CspParameters();
            Parameters.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;
            _RSACSP = new System.Security.Cryptography.RSACryptoServiceProvider(KeySize, Parameters);            
            // Importing the XML replaces the key generated at KeySize with the supplied pair.
            _RSACSP.FromXmlString(XMLKeyPair);

            System.Security.Cryptography.SHA256CryptoServiceProvider sha256CSP = new System.Security.Cryptography.SHA256CryptoServiceProvider();
            Byte[] encoding = System.Text.Encoding.ASCII.GetBytes(XMLKeyPair);
            sha256CSP.ComputeHash(encoding);
        }       

        /// <summary>
        /// Registers the session.
        /// </summary>
        /// <param name="SessionCookie">The session cookie.</param>
        public void RegisterSession(string SessionCookie)
        {
            // The cookie is held per instance, so each instance acts on the session registered on it.
            _sessionCookie = SessionCookie;
        }

        /// <summary>
        /// Requireses the authenticaton.
        /// </summary>
        /// <returns></returns>
        public bool RequiresAuthenticaton() { return true; }

        /// <summary>
        /// Initializes the server.
        /// </summary>
        /// <param name="ServiceMarshalling">The service marshalling.</param>
        /// <param name="ServerMarshaling">The server marshaling.</param>
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            // A logger hosted by the service container is preferred so log output is shared; a
            // local logger is created only when none is hosted or the lookup yields null.
            if (ServiceMarshalling.IsServiceHosted(typeof(SourceCode.Logging.Logger).ToString()))
                _logger = (SourceCode.Logging.Logger)ServiceMarshalling.GetHostedService(typeof(SourceCode.Logging.Logger).ToString());

            if (null == _logger)
                _logger = new SourceCode.Logging.Logger();

            // Every schedule call below uses this manager, so they can only run after Init has set
            // it.
            _securityManager = ServerMarshaling.GetSecurityManagerContext();
        }

        /// <summary>
        /// Unloads this instance.
        /// </summary>
        public void Unload() { }

        /// <summary>
        /// Gets the schedule.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public Schedule GetSchedule(int id)
        {
            // Reverting drops the session user's identity so the schedule is read under the
            // service account; the session user is impersonated again before returning.
            try
            {
                _securityManager.RevertSessionUserToSelf(_sessionCookie);
                return Admin.GetSchedule(id);
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        /// <summary>
        /// Gets the schedule for verify.
        /// </summary>
        /// <remarks>
        /// The first step when creating/modifying a schedule is to verify the entered underlying values. To do so, we need to load 
        /// the schedule under different credentials than the user logged on.
        /// </remarks>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public static Schedule GetScheduleForVerify(int id)
        {
            // Runs under whatever identity is current when called; no revert or impersonation
            // happens here.
            return Admin.GetSchedule(id);
        }

        /// <summary>
        /// Updates the schedule.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        /// <returns></returns>
        public int UpdateSchedule(Schedule schedule)
        {
            var admin = default(Admin);
            try
            {
                // The name is read from the session credentials and passed on as the user recorded
                // for the update.
                string userName = GetUserName();
                _securityManager.RevertSessionUserToSelf(_sessionCookie);
                admin = new Admin();
                int scheduleInstanceID = admin.UpdateSchedule(schedule, userName);
                // An enabled schedule is taken off the missing-instance ignore list so the next
                // check may rebook its run; a disabled one stays ignored.
                if (!schedule.Disabled)
                {
                    ScheduleProcessing.RemoveMissingIgnore(schedule.ID);
                }

                return scheduleInstanceID;
            }
            finally
            {
                // Impersonation is restored on every path before the admin is disposed.
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                if (admin != null)
                {
                    admin.Dispose();
                    admin = null;
                }
            }
        }

        /// <summary>
        /// Deletes the schedule.
        /// </summary>
        /// <param name="id">The id.</param>
        public void DeleteSchedule(int id)
        {
            Admin admin = null;
            try
            {
                // The admin is created before reverting, so it is constructed under the session
                // user's identity.
                admin = new Admin();
                _securityManager.RevertSessionUserToSelf(_sessionCookie);

                admin.DeleteSchedule(id);
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                if (admin != null)
                {
                    admin.Dispose();
                    admin = null;
                }
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <returns></returns>
        private string GetUserName()
        {
            // Throws if the session has no primary credentials; UpdateSchedule calls this before
            // reverting.
            return _securityManager.GetSessionPrimaryCredentials(_sessionCookie).FullyQualifiedName.FullName;
        }

        #endregion
    }

    #endregion
}
