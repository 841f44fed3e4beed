/*
 * Describes a form template location held in a SharePoint content type, reached through web
 * service proxies built from a site URL and credentials. The template path is either passed to a
 * constructor or resolved by Validate, which asks the content types service for the content type's
 * document template URL. Downloading fetches the template bytes for that path from the files
 * service and writes them to disk. Updating reads a local file, registers the content type,
 * uploads the bytes and then asks the forms service to browser-enable the template, recording a
 * SOAP failure of that last step as a warning.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    public class SPContentTypeLocation : XsnLocation
    {
        private string _siteUrl = string.Empty;
        private string _contentTypeName = string.Empty;

        /// <summary>
        /// Needs a site URL, a content type name and credentials; the path is not passed in but
        /// resolved from the server by Validate.
        /// </summary>
        public SPContentTypeLocation(string siteUrl, string contentTypeName, CredentialCache credentials)
        {
            if (String.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException("siteUrl");

            if (String.IsNullOrEmpty(contentTypeName))
                throw new ArgumentNullException("contentTypeName");

            if (credentials == null)
                throw new ArgumentNullException("credentials");

            _siteUrl = siteUrl;
            _contentTypeName = contentTypeName;
            this.Credentials = credentials;

            // Allow, in case PublishingRule has been removed, but location 
            // still exists
            try { this.Validate(); }
            catch { }
        }

        /// <summary>
        /// Takes the path directly, so no service call is made here; the browser-enable flag is
        /// kept for use when the file is uploaded.
        /// </summary>
        public SPContentTypeLocation(string siteUrl, string path, string contentTypeName, bool browserEnable, CredentialCache credentials)
            : base(path, true)
        {
            if (String.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException("siteUrl");

            if (String.IsNullOrEmpty(contentTypeName))
                throw new ArgumentNullException("contentTypeName");

            if (credentials == null)
                throw new ArgumentNullException("credentials");

            _siteUrl = siteUrl;
            _contentTypeName = contentTypeName;
            this.SetBrowserEnable(browserEnable);
            this.Credentials = credentials;
        }

        public string SiteUrl
        {
            get { return (_siteUrl); }
        }

        public string ContentTypeName
        {
            get { return (_contentTypeName); }
        }

        internal override void Validate()
        {
            // Stores the template URL reported by the server as the path; exceptions from the
            // service calls reach the caller.
            string fullFileUrl = SPContentTypeLocation.GetFullFileUrl(this.SiteUrl, this.ContentTypeName, this.Credentials);
            this.SetPath(fullFileUrl, true);
        }

        #region WS

        private static string GetFullFileUrl(string siteUrl, string contentTypeName, CredentialCache credentials)
        {
            using (K2SPContentTypes proxy = SPContentTypeLocation.InitializeContentTypes(siteUrl, credentials))
            {
                ContentType contentType = proxy.GetContentType(contentTypeName, false, false); // get filename, which should be PublishingRule dir + contenttype name

                string documentTemplateUrl = contentType.DocumentTemplateUrl;
                string fullFileUrl = "";

                // A value with no "http" anywhere in it, compared in lower case, is treated as
                // relative and resolved against siteUrl by Uri rules. One starting with a slash
                // keeps only the scheme and host of siteUrl, and one without a slash resolves
                // against the last directory of siteUrl, so a trailing slash on siteUrl decides
                // whether its last segment is kept.
                if (!documentTemplateUrl.ToLower().Contains("http"))
                {
                    Uri target = new Uri(new Uri(siteUrl), documentTemplateUrl);
                    fullFileUrl = target.AbsoluteUri.ToString();
                }
                else
                {
                    fullFileUrl = documentTemplateUrl;
                }

                proxy.Dispose();

                return fullFileUrl;
            }
        }

        /// <summary>
        /// Registers the site's credentials, then sets the URL, SSL certificate handling and
        /// credentials on the proxy. Unlike InitializeContentTypesWs, whose calls wait without
        /// limit, this lookup proxy gives up after a fixed timeout.
        /// </summary>
        private static K2SPContentTypes InitializeContentTypes(string siteUrl, CredentialCache credentials)
        {
            // setup webservice for this form
            Utilities.SetCredentials(credentials, siteUrl);
            K2SPContentTypes proxy = new K2SPContentTypes();

            // set credentials and url for webservice
            proxy.Url = Utilities.CombineWebPaths(siteUrl, Utilities.K2SPContentTypesWsUrl);
            ProxyCertification cert = new ProxyCertification(SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());
            cert.GetCertificateForSsl(proxy);
            proxy.Credentials = credentials;
            proxy.Timeout = 120000; // 2 minutes.

            return proxy;
        }

        #endregion

        #region Overrides

        internal override void DownloadFile(string destinationPath)
        {
            // The destination is recorded before the download. The whole template is fetched by
            // Path in one call and written with FileMode.Create, which replaces any file already
            // there.
            SetDownloadedPath(destinationPath);

            byte[] fileData = null;

            using (K2SPFiles proxy = SPContentTypeLocation.InitializeFilesWs(this.SiteUrl, this.Credentials))
            {
                fileData = proxy.GetInfoPathFormTemplate(this.Path);
            }
            
            using (FileStream fstream = new FileStream(destinationPath, FileMode.Create, FileAccess.ReadWrite))
            {
                fstream.Write(fileData, 0, fileData.Length);
                fstream.Close();
            }
        }

        internal override void UpdateFile(string sourcePath, ref PublishExceptionCollection PublishExceptions)
        {
            // The steps run in order: the local file is read into memory, the content type is
            // registered for the path, the bytes are uploaded with the browser-enable flag, and
            // the forms service is asked to browser-enable the template. A failure in any of the
            // first three steps is thrown to the caller; only a SoapException from the last step
            // is added to PublishExceptions as a warning, and the uploaded file stays in place.
            byte[] fileData = null;
            using (FileStream fstream = new FileStream(sourcePath, FileMode.Open))
            {
                fileData = new byte[fstream.Length];
                fstream.Read(fileData, 0, fileData.Length);
                fstream.Close();
            }

            using (K2SPContentTypes proxyContentTypes = SPContentTypeLocation.InitializeContentTypesWs(_siteUrl, this.Credentials))
            {
                proxyContentTypes.AddIPContentType(this.Path, _contentTypeName);
            }

            using (K2SPFiles proxyFiles = SPContentTypeLocation.InitializeFilesWs(_siteUrl, this.Credentials))
            {
                proxyFiles.UploadInfoPathFormTemplate(this.Path, fileData, this.BrowserEnable);
            }

            using (WebserviceFactory f = new WebserviceFactory(this.SiteUrl, this.Credentials))
            {
                K2SPFormsServices proxyFormServices = new K2SPFormsServices();
                f.SetWebserviceProperties(proxyFormServices, Utilities.K2SPFormServicesWsUrl);
                try
                {
                    proxyFormServices.BrowserEnableInfoPathFormTemplate(this.Path);
                }
                catch (SoapException s)
                {
                    PublishExceptions.Add(new PublishException(PublishAction.BrowserEnableForms, PublishExceptionLevel.Warning, s));
                }
            }
        }

        private static K2SPContentTypes InitializeContentTypesWs(string siteUrl, CredentialCache credentials)
        {
            // setup webservice for this form
            Utilities.SetCredentials(credentials, siteUrl);
            K2SPContentTypes proxy = new K2SPContentTypes();

            // set credentials and url for webservice
            proxy.Url = Utilities.CombineWebPaths(siteUrl, Utilities.K2SPContentTypesWsUrl);
            ProxyCertification cert = new ProxyCertification(SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());
            cert.GetCertificateForSsl(proxy);
            proxy.Credentials = credentials;
            // A timeout of -1 makes calls wait without a time limit, unlike the two-minute proxy
            // used for lookups.
            proxy.Timeout = -1;

            return proxy;
        }

        private static K2SPFiles InitializeFilesWs(string siteUrl, CredentialCache credentials)
        {
            // setup webservice for this form
            Utilities.SetCredentials(credentials, siteUrl);
            K2SPFiles proxy = new K2SPFiles();

            // set credentials and url for webservice
            proxy.Url = Utilities.CombineWebPaths(siteUrl, Utilities.K2SPFilesWsUrl);
            ProxyCertification cert = new ProxyCertification(SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());
            cert.GetCertificateForSsl(proxy);
            proxy.Credentials = credentials;
            // Download and upload calls through this proxy also wait without a time limit.
            proxy.Timeout = -1;

            return proxy;
        }

        #endregion
    }
}
