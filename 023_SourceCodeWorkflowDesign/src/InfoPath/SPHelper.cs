using System;
using System.Net;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// Acts as a wrapper to all interactions with the SharePoint forms services, content type and document library APIs.
    /// </summary>
    public class SPHelper : IDisposable
    {
        /// <summary>
        /// Wraps the forms, document library, content type, and file web services of the design and
        /// deployment sites, calling them with the form template object's credentials.
        /// </summary>
        private FormTemplateObject _ftObj;
        private ADCredentials _credentialHelper;
        private bool _isDisposed;
        private bool _unauthorizedExceptionState;

        #region Constructors

        /// <summary>
        /// The constructor for a SPHelper object.
        /// </summary>
        /// <param name="ftObj">The form template object.</param>
        public SPHelper(FormTemplateObject ftObj)
        {
            if (ftObj == null)
            {
                // The parameter name passed here is "ftObject", which does not match the real
                // parameter name ftObj.
                throw new ArgumentNullException("ftObject");
            }

            Initialize(ftObj);
        }

        /// <summary>
        /// Sets up the private variables.
        /// </summary>
        /// <param name="ftObj">The form template object.</param>
        private void Initialize(FormTemplateObject ftObj)
        {
            _ftObj = ftObj;
            _credentialHelper = new ADCredentials();
            // Credentials are gathered for each configured site URL, design and deployment, and an
            // empty URL is skipped.
            if (!string.IsNullOrEmpty(_ftObj.SPSiteUrl))
            {
                _credentialHelper.GetCredentials(ftObj.Credentials, ftObj.SPSiteUrl);
            }
            if (!string.IsNullOrEmpty(_ftObj.DeploymentSPSiteUrl))
            {
                _credentialHelper.GetCredentials(ftObj.Credentials, ftObj.DeploymentSPSiteUrl);
            }
        }

        #endregion Constructors

        #region Forms Services APIs

        /// <summary>
        /// Gets the root site URL from the specified site URL.
        /// </summary>
        /// <param name="useDeploymentSiteUrl">If true, uses the deployment site URL, else uses the design site URL.</param>
        /// <returns>The root site URL from the specified site URL.</returns>
        public string GetRootSiteUrl(bool useDeploymentSiteUrl)
        {
            // The root web URL is found through the forms service of the given site, and
            // credentials are then gathered for that root URL as well, because later calls go to
            // it.
            string siteUrl = GetSiteUrl(useDeploymentSiteUrl);
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw (new Exception("The SharePoint site URL is null."));
            }
            using (K2SPFormsServices forms = InitializeFormsServices(siteUrl, _ftObj.Credentials))
            {
                string returnVal = forms.GetRootWebUrl();

                _credentialHelper.GetCredentials(_ftObj.Credentials, returnVal);

                return returnVal;
            }
        }

        #endregion Forms Services APIs

        #region Document Library APIs

        /// <summary>
        /// Adds the _InfoPathXsnFormTemplates document library to the root site collection.
        /// </summary>
        /// <param name="useDeploymentSiteUrl">If true, uses the deployment site URL, else uses the design site URL.</param>
        /// <returns>The URL to the _InfoPathXsnFormTemplates document library.</returns>
        public string AddXsnLibrary(bool useDeploymentSiteUrl)
        {
            // The library is created on the root site found from the chosen site URL, not on that
            // site itself.
            string siteUrl = GetRootSiteUrl(useDeploymentSiteUrl);
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw (new Exception("The SharePoint site URL is null."));
            }
            using (K2SPDocumentLibraries documentLibraries = InitializeDocumentLibraries(siteUrl, _ftObj.Credentials))
            {
                return documentLibraries.AddIPFormTemplatesLibrary(InfoPathHelper.XsnLibraryTitle, "Stores the InfoPath Form Templates used by K2");
            }
        }

        /// <summary>
        /// Adds the InfoPath web service data connection files for the form template's service on the SharePoint site.
        /// </summary>
        /// <param name="useDeploymentSiteUrl">If true, uses the deployment site URL, else uses the design site URL.</param>
        /// <returns>The data connection file name.</returns>
        public string AddDataConnectionFiles(bool useDeploymentSiteUrl)
        {
            string siteUrl = GetSiteUrl(useDeploymentSiteUrl);
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw (new Exception("The SharePoint site URL is null."));
            }
            try
            {
                using (K2SPFormsServices forms = InitializeFormsServices(siteUrl, _ftObj.Credentials))
                {
                    return forms.AddInfoPathWsDataConnectionFiles(_ftObj.Service.ServiceUrl);
                }
            }
            catch (WebException ex)
            {
                // A 401 is retried once, found by its exact message text. The flag stops the
                // recursion after one retry, so a second 401 is rethrown. The flag is reset only
                // when the retry succeeds; if the retry throws, it stays set.
                if (!_unauthorizedExceptionState && string.Equals(ex.Message, "The request failed with HTTP status 401: Unauthorized."))
                {
                    _unauthorizedExceptionState = true;
                    string dataConnectionFilename = AddDataConnectionFiles(useDeploymentSiteUrl);
                    _unauthorizedExceptionState = false;
                    return dataConnectionFilename;
                }
                throw;
            }
        }

        /// <summary>
        /// Updates the specified document library with a new form using the specified content type..
        /// </summary>
        /// <param name="useDeploymentSiteUrl">If true, uses the deployment site URL, else uses the design site URL.</param>
        /// <param name="contentTypeName">The content type name that should be added to the form library.</param>
        /// <param name="contentTypeFullFileUrl">The full file URL of the XSN file.</param>
        public void AddFormTemplateToFormLibrary(bool useDeploymentSiteUrl, string contentTypeName, string contentTypeFullFileUrl)
        {
            string siteUrl = GetSiteUrl(useDeploymentSiteUrl);
            string formLibraryTitle = GetFormLibraryTitle(useDeploymentSiteUrl);
            // Both the site URL and the library title must be present for the chosen target, the
            // deployment one or the design one.
            if (string.IsNullOrEmpty(siteUrl) || string.IsNullOrEmpty(formLibraryTitle))
            {
                throw (new Exception("The SharePoint site URL or the form library title is null."));
            }
            using (K2SPDocumentLibraries documentLibraries = InitializeDocumentLibraries(siteUrl, _ftObj.Credentials))
            {
                // The last argument is always true.
                documentLibraries.AddFormTemplateToFormLibrary(formLibraryTitle, contentTypeName, contentTypeFullFileUrl, _ftObj.OpenAsWebPage, true);
            }
        }

        #endregion Document Library APIs

        #region Farm Level APIs

        /// <summary>
        /// Gets the value whether Forms Services is installed on the SharePoint site.
        /// </summary>
        /// <returns>True if forms Services on the SharePoint site is installed, otherwise, false.</returns>
        public bool IsFormServicesInstalled()
        {
            // Forms Services is always checked on the root of the deployment site.
            string siteUrl = GetRootSiteUrl(/*useDeploymentSiteUrl*/true);
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw (new Exception("The SharePoint root site URL is null."));
            }
            using (K2SPFormsServices forms = InitializeFormsServices(siteUrl, _ftObj.Credentials))
            {
                return forms.HasFormsServices();
            }
        }

        #endregion Farm Level APIs

        #region Private Helper Methods

        /// <summary>
        /// Gets the deployment or design site URL based on the specified parameter.
        /// </summary>
        /// <param name="useDeploymentSiteUrl">If true, gets the deployment site URL, else gets the design site URL.</param>
        /// <returns>The deployment or design site URL based on the specified parameter.</returns>
        private string GetSiteUrl(bool useDeploymentSiteUrl)
        {
            string siteUrl = _ftObj.SPSiteUrl;
            if (useDeploymentSiteUrl)
            {
                siteUrl = _ftObj.DeploymentSPSiteUrl;
            }
            return siteUrl;
        }

        /// <summary>
        /// Gets the deployment or design form library title based on the specified parameter.
        /// </summary>
        /// <param name="useDeploymentSiteUrl">If true, gets the deployment form library title, else gets the design form library title.</param>
        /// <returns>The deployment or design form library title based on the specified parameter.</returns>
        private string GetFormLibraryTitle(bool useDeploymentSiteUrl)
        {
            string formLibraryTitle = _ftObj.FormLibraryTitle;
            if (useDeploymentSiteUrl)
            {
                formLibraryTitle = _ftObj.DeploymentFormLibraryTitle;
            }
            return formLibraryTitle;
        }

        /// <summary>
        /// Initializes the forms services object with the site URL and user credentials.
        /// </summary>
        /// <param name="siteUrl">The SharePoint site URL.</param>
        /// <param name="credentials">The network credentials.</param>
        /// <returns>The forms services object.</returns>
        private K2SPFormsServices InitializeFormsServices(string siteUrl, CredentialCache credentials)
        {
            K2SPFormsServices forms = new K2SPFormsServices();
            forms.Url = FormTemplate.Utilities.CombineWebPaths(siteUrl, FormTemplate.Utilities.K2SPFormServicesWsUrl);
            // The server connection string is used to obtain the SSL certificate for the proxy
            // before any call is made.
            ProxyCertification ss = new ProxyCertification(DesignHelper.GetSmartObjectServerConnectionString());
            ss.GetCertificateForSsl(forms);
            forms.Credentials = credentials;
            //This is to ensure that slow network connections/large files do not cause timeouts
            forms.Timeout = -1;

            return forms;
        }

        /// <summary>
        /// Initializes the document library object with the site URL and user credentials.
        /// </summary>
        /// <param name="siteUrl">The SharePoint site URL.</param>
        /// <param name="credentials">The network credentials.</param>
        /// <returns>The document library object.</returns>
        private K2SPDocumentLibraries InitializeDocumentLibraries(string siteUrl, CredentialCache credentials)
        {
            K2SPDocumentLibraries documentLibraries = new K2SPDocumentLibraries();
            documentLibraries.Url = FormTemplate.Utilities.CombineWebPaths(siteUrl, FormTemplate.Utilities.K2SPDocumentLibrariesWsUrl);
            ProxyCertification ss = new ProxyCertification(DesignHelper.GetSmartObjectServerConnectionString());
            ss.GetCertificateForSsl(documentLibraries);
            documentLibraries.Credentials = credentials;
            //This is to ensure that slow network connections/large files do not cause timeouts
            documentLibraries.Timeout = -1;

            return documentLibraries;
        }

        /// <summary>
        /// Initializes the content type object with the site URL and user credentials.
        /// </summary>
        /// <param name="siteUrl">The SharePoint site URL.</param>
        /// <param name="credentials">The network credentials.</param>
        /// <returns>The content type object.</returns>
        private K2SPContentTypes InitializeContentTypes(string siteUrl, CredentialCache credentials)
        {
            K2SPContentTypes contentTypes = new K2SPContentTypes();
            contentTypes.Url = FormTemplate.Utilities.CombineWebPaths(siteUrl, FormTemplate.Utilities.K2SPContentTypesWsUrl);
            ProxyCertification ss = new ProxyCertification(DesignHelper.GetSmartObjectServerConnectionString());
            ss.GetCertificateForSsl(contentTypes);
            contentTypes.Credentials = credentials;
            //This is to ensure that slow network connections/large files do not cause timeouts
            contentTypes.Timeout = -1;

            return contentTypes;
        }

        /// <summary>
        /// Initializes the file object with the site URL and user credentials.
        /// </summary>
        /// <param name="siteUrl">The SharePoint site URL.</param>
        /// <param name="credentials">The network credentials.</param>
        /// <returns>The file object.</returns>
        private K2SPFiles InitializeFiles(string siteUrl, CredentialCache credentials)
        {
            K2SPFiles files = new K2SPFiles();
            files.Url = FormTemplate.Utilities.CombineWebPaths(siteUrl, FormTemplate.Utilities.K2SPFilesWsUrl);
            ProxyCertification ss = new ProxyCertification(DesignHelper.GetSmartObjectServerConnectionString());
            ss.GetCertificateForSsl(files);
            files.Credentials = credentials;
            //This is to ensure that slow network connections/large files do not cause timeouts
            files.Timeout = -1;

            return files;
        }

        #endregion Private Helper Methods

        #region Dispose

        /// <summary>
        /// Finalizer of the SPHelper class.
        /// </summary>
        ~SPHelper()
        {
            // Disposal only drops references; no unmanaged resources are held.
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes the SPHelper class.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes of the class.
        /// </summary>
        /// <param name="disposing">True if called from Dispose, false if called from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            _credentialHelper = null;
            _ftObj = null;
        }

        /// <summary>
        /// Gets the value indicating the class has been disposed of.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        #endregion Dispose
    }
}
