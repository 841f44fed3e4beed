using System.Collections.Generic;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// IIS values shared by the metabase (IIS 6) and the ServerManager (IIS 7 and later) functions,
    /// and the calls that pick one of them by the IIS version of this machine.
    /// </summary>
    public class WebFunctions
    {
        /// <summary>
        /// The machine whose metabase is addressed; "localhost" when none is named.
        /// </summary>
        public class IPAddress
        {
            private readonly string _ip;

            public IPAddress(string ip)
            {
                _ip = ip;
            }

            public string GetIP()
            {
                return string.IsNullOrEmpty(_ip) ? "localhost" : _ip;
            }
        }

        /// <summary>
        /// AppPoolIdentityType values of the metabase.
        /// </summary>
        public enum MD_POOL
        {
            MD_POOL_LOCALSYSTEM = 0,
            MD_POOL_LOCALSERVICE = 1,
            MD_POOL_NETWORKSERVICE = 2,
            MD_POOL_CONFIGURABLE = 3
        }

        /// <summary>
        /// AuthFlags bits of the metabase.
        /// </summary>
        [System.Flags]
        public enum MD_AUTH
        {
            MD_AUTH_ANONYMOUS = 0x01,
            MD_AUTH_BASIC = 0x02,
            MD_AUTH_NT = 0x04,
            MD_AUTH_MD5 = 0x10,
            Anonymous = MD_AUTH_ANONYMOUS,
            NT = MD_AUTH_NT,
            /// <summary>
            /// Not a metabase bit: asks SetAuth for forms authentication (the site's web.config).
            /// </summary>
            Forms = 0x100
        }

        /// <summary>
        /// AccessFlags bits of the metabase.
        /// </summary>
        [System.Flags]
        public enum MD_ACCESS
        {
            MD_ACCESS_READ = 0x01,
            MD_ACCESS_WRITE = 0x02,
            MD_ACCESS_EXECUTE = 0x04,
            MD_ACCESS_SOURCE = 0x10,
            MD_ACCESS_SCRIPT = 0x200
        }

        /// <summary>
        /// AccessSSLFlags bits of the metabase, the values of the access section's flags.
        /// </summary>
        [System.Flags]
        public enum MD_SSL
        {
            MD_ACCESS_SSL = (int)EnumAccessShowFlags.Ssl,
            MD_ACCESS_NEGO_CERT = (int)EnumAccessShowFlags.SslNegotiateCert,
            MD_ACCESS_REQUIRE_CERT = (int)EnumAccessShowFlags.SslRequireCert,
            MD_ACCESS_SSL128 = (int)EnumAccessShowFlags.Ssl128
        }

        /// <summary>
        /// DirBrowseFlags bits of the metabase, the values of the directory browse section's flags.
        /// </summary>
        [System.Flags]
        public enum MD_DIRBROW
        {
            MD_DIRBROW_SHOW_DATE = (int)EnumDirectoryBrowseShowFlags.Date,
            MD_DIRBROW_SHOW_TIME = (int)EnumDirectoryBrowseShowFlags.Time,
            MD_DIRBROW_SHOW_SIZE = (int)EnumDirectoryBrowseShowFlags.Size,
            MD_DIRBROW_SHOW_EXTENSION = (int)EnumDirectoryBrowseShowFlags.Extension,
            MD_DIRBROW_LONG_DATE = (int)EnumDirectoryBrowseShowFlags.LongDate
        }

        public enum PipelineMode
        {
            Integrated,
            Classic
        }

        private readonly bool _iis7;

        /// <summary>
        /// Works through ServerManager when the IIS 7 management tools are on this machine, through
        /// the metabase otherwise.
        /// </summary>
        public WebFunctions() : this(SC_WindowsFunctions.IsIIS7ManagementToolsInstalled())
        {
        }

        public WebFunctions(bool iis7)
        {
            _iis7 = iis7;
        }

        /// <summary>
        /// The physical folder of a site's virtual directory.
        /// </summary>
        public string GetPathToRoot(int iSiteID, string vDir)
        {
            return _iis7 ? IIS7WebFunctions.GetPath(iSiteID, vDir) : IIS6WebFunctions.GetPathToRoot(iSiteID, vDir);
        }

        /// <summary>
        /// The ids of the sites, as text.
        /// </summary>
        public List<string> GetSiteIDList()
        {
            var ids = new List<string>();
            if (_iis7)
            {
                foreach (int id in IIS7WebFunctions.GetSitesIDList())
                    ids.Add(id.ToString());
            }
            else
            {
                foreach (object id in IIS6WebFunctions.GetSiteIDList())
                    ids.Add(id.ToString());
            }
            return ids;
        }

        /// <summary>
        /// The "ip:port" parts of a site's bindings.
        /// </summary>
        public List<string> GetSitePorts(int iSiteID)
        {
            return _iis7 ? IIS7WebFunctions.GetSitePorts(iSiteID) : IIS6WebFunctions.GetSitePorts(iSiteID);
        }

        /// <summary>
        /// True when the application pool exists.
        /// </summary>
        public bool AppPoolsExists(string appPool)
        {
            return _iis7 ? IIS7WebFunctions.AppPoolsExists(appPool) : IIS6WebFunctions.AppPoolsExists(appPool);
        }

        /// <summary>
        /// The account a pool runs as, and its SID. The calls below work through ServerManager.
        /// </summary>
        public string GetAppPoolUser(string appPool, out string userSid)
        {
            return IIS7WebFunctions.GetAppPoolUser(appPool, out userSid);
        }

        public void SetAppPoolUser(string appPool, string user, string password)
        {
            IIS7WebFunctions.SetAppPoolUser(appPool, user, password);
        }

        /// <summary>
        /// The id of the site with this name, as text.
        /// </summary>
        public string GetSiteID(string siteName)
        {
            return IIS7WebFunctions.GetSiteID(siteName).ToString();
        }

        /// <summary>
        /// The name of the pool a site's virtual directory runs in.
        /// </summary>
        public string GetAppPoolId(int siteId, string vDir)
        {
            return IIS7WebFunctions.GetAppPool(siteId, vDir);
        }

        public Microsoft.Web.Administration.ManagedPipelineMode GetPipeLineMode(string appPool)
        {
            using (var mgr = new Microsoft.Web.Administration.ServerManager())
            {
                return mgr.ApplicationPools[appPool].ManagedPipelineMode;
            }
        }

        public void SetAppPoolPipelineMode(string appPool, PipelineMode mode)
        {
            IIS7WebFunctions.SetAppPoolPipelineMode(appPool, mode);
        }

        /// <summary>
        /// True when the calls go through ServerManager (IIS 7 and later).
        /// </summary>
        public bool IIS7
        {
            get { return _iis7; }
        }

        public bool GetAuthKernelMode(int siteId, string vDir)
        {
            return IIS7WebFunctions.GetAuthKernelMode(siteId, vDir);
        }

        public bool GetUseAppPoolCredentials(int siteId, string vDir)
        {
            return IIS7WebFunctions.GetUseAppPoolCredentials(siteId, vDir);
        }

        public bool GetAuthNTLM(int siteId, string vDir)
        {
            return _iis7 ? IIS7WebFunctions.GetWinAuth(siteId, vDir) : IIS6WebFunctions.GetAuthNTLM(siteId, vDir);
        }

        public bool GetAuthAnonymous(int siteId, string vDir)
        {
            return _iis7 ? IIS7WebFunctions.GetAuthAnonomous(siteId, vDir) : IIS6WebFunctions.GetAuthAnonymous(siteId, vDir);
        }

        public bool GetAuthForms(int siteId, string vDir)
        {
            return _iis7 ? IIS7WebFunctions.GetAuthForms(siteId, vDir) : IIS6WebFunctions.GetAuth(siteId, vDir) == IIS6WebFunctions.AuthMode.Forms;
        }

        /// <summary>
        /// Basic authentication as the metabase flags hold it; the ServerManager functions do not set it.
        /// </summary>
        public bool GetAuthBasic(int siteId, string vDir)
        {
            return !_iis7 && IIS6WebFunctions.GetAuthBasic(siteId, vDir);
        }

        /// <summary>
        /// Passport authentication exists only up to IIS 6.
        /// </summary>
        public bool GetAuthPassport(int siteId, string vDir)
        {
            return !_iis7 && IIS6WebFunctions.GetAuthPassport(siteId, vDir);
        }

        /// <summary>
        /// The Windows authentication providers of a site's virtual directory, comma separated; under the
        /// metabase, the named property.
        /// </summary>
        public string GetAuthenticationProvider(string siteName, string vDir, string prop)
        {
            return _iis7 ? IIS7WebFunctions.GetAuthenticationProvider(siteName, vDir) : IIS6WebFunctions.GetAuthenticationProvider(siteName, vDir, prop);
        }

        /// <summary>
        /// Replaces the Windows authentication providers with the comma separated list, in its order.
        /// Unless ignoreAuth is set, ServerManager first switches the application to Windows authentication.
        /// </summary>
        public void SetAuthenticationProvider(int siteId, string vDir, string prop, string value, bool spnFound, bool ignoreAuth)
        {
            if (!_iis7)
            {
                IIS6WebFunctions.SetAuthenticationProvider(siteId, vDir, prop, value);
                return;
            }
            IIS7WebFunctions.ClearWindowsAuthProviders(siteId, vDir);
            foreach (string provider in value.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                IIS7WebFunctions.AddWindowsAuthenticationProvider(siteId, vDir, provider.Trim(), spnFound, ignoreAuth);
            }
        }

        /// <summary>
        /// Sets the ASP.NET authentication mode of the site's web.config.
        /// </summary>
        public void SetAuthenticationProvider(int siteId, string vDir, string prop, IIS6WebFunctions.AuthMode mode)
        {
            IIS6WebFunctions.SetAuthMode(siteId, vDir, mode);
        }

        /// <summary>
        /// Turns on the given authentication: Forms means anonymous plus forms, anonymous with NT means
        /// anonymous plus Windows (with the pool's credentials when asked), NT alone Windows only.
        /// </summary>
        public void SetAuth(int siteId, string vDir, MD_AUTH auth, bool useAppPoolCredentials = false)
        {
            bool forms = (auth & MD_AUTH.Forms) == MD_AUTH.Forms;
            if (!_iis7)
            {
                IIS6WebFunctions.SetAuth(siteId, vDir, auth & ~MD_AUTH.Forms);
                if (forms)
                    IIS6WebFunctions.SetAuthMode(siteId, vDir, IIS6WebFunctions.AuthMode.Forms);
                return;
            }
            bool anonymous = (auth & MD_AUTH.Anonymous) == MD_AUTH.Anonymous;
            bool nt = (auth & MD_AUTH.NT) == MD_AUTH.NT;
            if (forms)
                IIS7WebFunctions.SetAuth(siteId, vDir, true);
            else if (anonymous && nt)
                IIS7WebFunctions.SetAnonAndNTAuth(siteId, vDir, useAppPoolCredentials);
            else if (anonymous)
                IIS7WebFunctions.SetAnonAuth(siteId, vDir, true);
            else if (nt)
                IIS7WebFunctions.SetAuth(siteId, vDir, false);
        }
    }
}
