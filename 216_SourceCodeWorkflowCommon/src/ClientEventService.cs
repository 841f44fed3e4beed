/*
 * Loads a runtime client type by reflection and holds the resulting object so that it can be
 * disposed along with this wrapper. The client object is created by a field initializer, so that
 * happens before the constructor body runs. The constructor then stores the site URL and derives a
 * formatted service URL from it. Disposal follows the usual Dispose/finalizer pattern: a flag
 * makes a second explicit call do nothing, and fields are nulled afterwards.
 */
using System;
using System.Reflection;

namespace SourceCode.Workflow.Common {

    public class ClientEventService : IDisposable {

        private SourceCode.Workflow.Common.Validation.K2Uri serviceUri;
        private string serviceURL = string.Empty;
        private string _siteURL = null;
        private bool _isDisposed;

        /// <summary>
        /// Field initializers run before the constructor body, so the assembly load happens on
        /// every construction, even if the URL handling later throws.
        /// </summary>
        private object clientService = CreateServiceInstance();

        private SourceCode.Workflow.Common.Authentication.WebServices webservice = new SourceCode.Workflow.Common.Authentication.WebServices();

        public string SiteURL
        {
            get
            {
                return _siteURL;
            }
            set
            {
                _siteURL = value;
            }
        }
        #region Constructors

        public ClientEventService(string SiteURL)
        {
            this.SiteURL = SiteURL;

            // The raw URL is kept in SiteURL, while serviceURL holds the formatted form produced
            // by K2Uri.
            serviceUri = new SourceCode.Workflow.Common.Validation.K2Uri(SiteURL);
            serviceURL = serviceUri.FormatURI(false);
        }

        #endregion

        #region Destructor

        ~ClientEventService()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // This guard makes repeated explicit Dispose calls harmless and stops the finalizer
            // from being suppressed twice.
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose pattern: http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // The wrapped client object is released only on an explicit Dispose. On the finalizer
            // path it may already have been finalized, so it is just dereferenced.
            if (disposing)
            {
                if (clientService != null)
                {
                    if (clientService is IDisposable)
                    {
                        (clientService as IDisposable).Dispose();
                    }
                }
            }

            serviceUri = null;

            webservice = null;

            clientService = null;
        }

        #endregion

        #region Properties

        public Boolean IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion

        private static object CreateServiceInstance()
        {
            var execServer = Assembly.Load("SourceCode.Workflow.RuntimeServices.Client, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d");
            // CreateInstance returns null when the type name is not found in the loaded assembly.
            // Dispose tolerates that null.
            return execServer.CreateInstance("SourceCode.Workflow.RuntimeServices.Client.ClientEventService");

        }
    }
}
