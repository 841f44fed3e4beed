/*
 * Opens a workflow client connection to the host and port named in configuration, impersonating a
 * non-claims Windows caller for as long as the object lives. The public constructor reads settings
 * through ConfigurationProvider and connects at once. The internal constructor takes a supplied
 * provider and only reads settings, so InitWorkflowServer must run before Connection is non-null.
 * Dispose closes the connection and then ends impersonation.
 */
using SourceCode.Viewflow.HTML5Viewer.Web.Interfaces;
using SourceCode.Workflow.Client;
using System;
using System.Security.Principal;
using System.Web;

namespace SourceCode.Viewflow.HTML5Viewer.Web.Identity
{
    public class WorkFlowServer : IDisposable
    {
        /// <summary>
        /// Static, so every construction overwrites the host and port that all instances report
        /// through HostName and WFPort.
        /// </summary>
        private static String _HostName;
        private static String _WFPort;
        private WindowsImpersonationContext wic;
        private Connection conn;
        public String HostName
        {
            get
            {
                return _HostName;
            }
        }
        public String WFPort
        {
            get
            {
                return _WFPort;
            }
        }

        internal IConfigurationProvider ConfigurationProvider { get; set; }

        public Connection Connection
        {
            get { return conn; }
        }

        public WorkFlowServer()
        {
            ConfigurationProvider = new ConfigurationProvider();
            ApplyConfiguration();
            InitWorkflowServer();
        }

        internal WorkFlowServer(IConfigurationProvider configProvider)
        {
            ConfigurationProvider = configProvider;
            ApplyConfiguration();
        }

        private void ApplyConfiguration()
        {
            _HostName = ConfigurationProvider.ConfigurationAppSettingsValue("HostName");
            _WFPort = ConfigurationProvider.ConfigurationAppSettingsValue("WorkflowServerPort");
        }

        internal void InitWorkflowServer()
        {
            try
            {
                WindowsIdentity wi = null;
                var identity = System.Web.HttpContext.Current.User.Identity;
                if (!IdentityHelper.IsClaimsIdentity(identity))
                {
                    wi = (WindowsIdentity)HttpContext.Current.User.Identity;
                    wic = wi.Impersonate();
                }

                conn = new Connection();
                // Connects with "host:port"; for example, HostName server1 and WorkflowServerPort
                // 5252 give "server1:5252".
                conn.Open(string.Format("{0}:{1}", _HostName, _WFPort));
                
            }
            catch
            {
                // On a failed open, impersonation ends here and the exception is rethrown;
                // clearing wic keeps a later Dispose from undoing the same context again.
                if (wic != null)
                {
                    wic.Undo();
                    wic.Dispose();
                    wic = null;
                }
                throw;
            }
        }
       public void Dispose()
        {
            if(conn != null)
                conn.Dispose();
            if (wic != null)
            {
                //Return to original user context
                wic.Undo();
                wic.Dispose();
            }
        }
    }
}
