/*
 * Static helpers that manage InfoPath form templates on SharePoint Forms Services and prepare
 * InfoPath data connection files for a web service. Most public methods first confirm that the
 * Forms Service is installed, check that an SPObject with a current SPWeb was passed, and then
 * work on the farm's FormTemplateCollection. A template arrives as base64 text and is decoded into
 * a file under the temp folder or a feature's Forms folder, with CombineWithinFolder keeping the
 * path inside that folder. From there it is verified, uploaded or upgraded, activated or
 * registered. AddFormTemplateToFormServer chains these steps through an audit trail and turns
 * failures into SoapExceptions, while AddIPWebServiceDataConnectionFiles builds four UDC documents
 * in memory and stores them in a data connection library.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web.Services;
using System.Web.Services.Protocols;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using Microsoft.Office.InfoPath;
using Microsoft.Office.InfoPath.Server;
using Microsoft.Office.InfoPath.Server.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.IO;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    /// <summary>
    /// Holds no instance state: the only things shared between methods are the constants below, and
    /// each call looks up the Forms Service and farm objects afresh.
    /// </summary>
    public static class K2SPFormsServicesFunctions
    {
        #region Constants

        /// <summary>
        /// Title used to find the data connection library in AddIPWebServiceDataConnectionFiles.
        /// The match is exact, so a library whose title differs only in case is not reused and a
        /// new one is created under this title.
        /// </summary>
        internal const string _defaultDataConnectionLibraryName = @"K2 BelbeRa Data Connections";
        /// <summary>
        /// Name of the folder inside that library's root folder that receives the .udcx files; the
        /// folder is created on first use.
        /// </summary>
        internal const string _infoPathServiceSubFolderName = @"InfoPath Web Service";

        //file names
        internal const string _submitWorkflowDcFileName = @"Submit Workflow";
        /// <summary>
        /// Together with the submit name above, these names become dictionary keys with a .udcx
        /// extension in GetDataConnectionFileContent and also the text of the udc:Name element in
        /// each matching file.
        /// </summary>
        internal const string _getActionsDcFileName = @"Get Actions";
        internal const string _canISubmitDcFileName = @"Can I Submit";
        internal const string _executeSoMethodDcFileName = @"Execute Smart Object Method";

        //name of operation on webservice
        internal const string _submitWorkflowOperationName = "SubmitInfoPathData";
        /// <summary>
        /// Web service operations paired with the file names above. Only the submit operation,
        /// whose file is WriteOnly, is ever written into a SoapAction element, where it is joined
        /// to the service namespace below.
        /// </summary>
        internal const string _getActionsOperationName = "GetInfoPathTaskActions";
        internal const string _canISubmitOperationName = "CanISubmit";
        internal const string _executeSoMethodOperationName = "ExecuteSmartObjectMethod";

        /// <summary>
        /// Combined with an operation name by Shared.CombineWebPaths to form the SoapAction text of
        /// write-only data connections.
        /// </summary>
        internal const string _infoPathServiceNamespace = @"http://www.sourcecode.co.za/webservices/RuntimeServices";

        /// <summary>
        /// Namespace and prefix given to every element of the generated UDC documents; their
        /// attributes are created without a namespace.
        /// </summary>
        internal const string _udcUrl = "http://schemas.microsoft.com/office/infopath/2006/udc";
        internal const string _udcPrefix = "udc";

        /// <summary>
        /// Looked up among the web's available content types to find the UDC file content type; a
        /// web that lacks it makes AddIPWebServiceDataConnectionFiles throw
        /// errorUdcContentTypeNotFound.
        /// </summary>
        internal const string _universalDescFileContentTypeId = @"0x010100B4CBD48E029A4ad8B62CB0E41868F2B0";

        #endregion

        #region Methods
        
        /// <summary>
        /// Checks if the Forms Service binary has deployed.
        /// </summary>
        /// <returns>True or False</returns>
        /// <remarks>
        /// The server version might not be installed so we check
        /// to see if the forms service services has been installed. We use the SPServicesTypes enumeration
        /// to check if any of the forms service services have installed yet.
        /// </remarks>
        /// [NEW FOR MOSS 2007]
        public static bool HasFormsServices()
        {
            SourceCode.SharePoint.Administration.SPServicesTypes spService;

            spService = Administration.SPServicesTypes.FormsService;

            // The answer comes from Administration.Management.ServiceExists for the FormsService
            // service type. Most public methods here call this first and throw
            // errorFormsServicesUnavailable when it returns false.
            return Administration.Management.ServiceExists(spService);
        }

        internal static void BrowserEnableFormTemplate(string fullFileUrl)
        {
            // Works through the InfoPath Forms Services web service object rather than the
            // FormTemplateCollection, and the URL is passed on unchanged. Inside this class it is
            // called only from BrowserEnableInfoPathFormTemplate, which skips the call when Forms
            // Services is absent.
            FormsServicesWebService fsSvc = new Microsoft.Office.InfoPath.Server.FormsServicesWebService();
            fsSvc.BrowserEnableUserFormTemplate(fullFileUrl);
        }
        /// <summary>
        /// Gets the list of Form Templates form the form service.
        /// </summary>
        /// <param name="spObject"></param>
        /// <returns></returns>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static List<K2SPFormTemplate> GetFormTemplates(SPObject spObject)
        {
            // The Forms Services check runs before argument validation, so a farm without the
            // service throws errorFormsServicesUnavailable even when spObject is null.
            if (HasFormsServices() == false)
			{
				throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }

            // spObject and its SPWeb must both be non-null, although the template list gathered
            // below does not depend on the web.
            if (spObject == null)
                throw new ArgumentNullException("spObject");

            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");
            
            SPWeb web = spObject.SPWeb;

            if (Administration.Management.ServiceExists(Administration.SPServicesTypes.FormsService) == false)
            {
                throw new Exception(Resources.Resource.errorFormsServiceNotFound);
            }

            List<K2SPFormTemplate> formTemplates = new List<K2SPFormTemplate>();

            // Templates are read from FormsService.Local, the farm-wide collection, so the result
            // is not narrowed to the web passed in. Each entry is wrapped by
            // K2SPFormTemplate.CreateObject and added in the collection's own order.
            foreach (FormTemplate item in FormsService.Local.FormTemplates)
            {
                formTemplates.Add(K2SPFormTemplate.CreateObject(item));
            }

            return formTemplates;
        }

        /// <summary>
        /// Uploads a Form Template to the Form Service. If it exists will upgrade the existing Form Template.
        /// </summary>
        /// <param name="spObject">The SPObject required to find the right Form Services</param>
        /// <param name="fileName">The template name</param>
        /// <param name="formUrn">The UrN</param>
        /// <param name="base64FormTemplate">The form tempalte converted into base 64.</param>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static void UploadTemplate(SPObject spObject, string fileName, string formUrn, string base64FormTemplate)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }

            if (spObject == null)
                throw new ArgumentNullException("spObject");

            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");

            // An empty string counts as absent for fileName, formUrn and base64FormTemplate alike,
            // and each is reported through ArgumentNullException.
            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            if (String.IsNullOrEmpty(formUrn))
                throw new ArgumentNullException("formUrn");

            if (String.IsNullOrEmpty(base64FormTemplate))
                throw new ArgumentNullException("base64FormTemplate");

            if (Administration.Management.ServiceExists(Administration.SPServicesTypes.FormsService) == false)
            {
                throw new Exception(Resources.Resource.errorFormsServiceNotFound);
            }

            SPWeb web = spObject.SPWeb;

            // Here the service comes from Administration.Management.GetSPService, as in the other
            // write operations, rather than from FormsService.Local as in GetFormTemplates.
            FormsService fSvc = Administration.Management.GetSPService(Administration.SPServicesTypes.FormsService) as FormsService;

            string templatePath;
            byte[] templateBytes;

            // Convert.FromBase64String throws FormatException on text that is not valid base64,
            // and this happens before anything is written to disk.
            templateBytes = Convert.FromBase64String(base64FormTemplate);

            // CombineWithinFolder throws if fileName resolves outside the temp folder, for example
            // through ..\ segments or a rooted path. The Forms Services calls below take a file
            // path, so the template has to exist as a file.
            templatePath = CombineWithinFolder(Path.GetTempPath(), fileName);

            // FileMode.Create overwrites any earlier file of the same name in the temp folder.
            using (FileStream fs = new FileStream(templatePath, FileMode.Create))
            {
                Shared.CopyBinaryStream(new MemoryStream(templateBytes), fs);
            }
            // When the collection has templates and one is found under formUrn, that template is
            // upgraded with UpgradeType.Forcible; otherwise the file is uploaded as new. The URN
            // decides the branch, not fileName.
            if (fSvc.FormTemplates != null && fSvc.FormTemplates.Count > 0)
            {
                if (fSvc.FormTemplates[formUrn] != null)
                {
                    fSvc.FormTemplates.UpgradeFormTemplate(templatePath, FormTemplateCollection.UpgradeType.Forcible);
                }
                else
                {
                    fSvc.FormTemplates.UploadFormTemplate(templatePath);
                }
            }
            else
            {
                // An empty but non-null collection falls through to a plain upload; only a null
                // collection throws here.
                if (fSvc.FormTemplates == null)
                {
                    throw new System.NullReferenceException("FormTemplate is null.");
                }

                fSvc.FormTemplates.UploadFormTemplate(templatePath);
            }
            // The temp copy is removed once the upload or upgrade call has returned.
            File.Delete(templatePath);
        }

        /// <summary>
        /// Uploads a form template to the Form Server using the Feature itself. The temlates are then under the 
        /// control of feature version control.
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="fileName"></param>
        /// <param name="base64FormTemplate"></param>
        /// <param name="featureId"></param>
        /// <param name="createFormContentTypeTemplate"></param>
        /// [NEW FOR MOSS 2007 SP2]
        public static void RegisterFormTemplate(SPObject spObject, string fileName, string base64FormTemplate, Guid featureId, bool createFormContentTypeTemplate)
        {
            byte[] templateBytes;
            string formPath;
            // Stays null unless the farm holds a feature definition with featureId.
            SPFeatureDefinition feature = null;

            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }

            if (spObject == null)
                throw new ArgumentNullException("spObject");

            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");

            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            if (String.IsNullOrEmpty(base64FormTemplate))
                throw new ArgumentNullException("base64FormTemplate");

            // Guid.Empty is treated as a missing feature id and reported through
            // ArgumentNullException.
            if (featureId == Guid.Empty)
                throw new ArgumentNullException("featureId");

            if (Administration.Management.ServiceExists(Administration.SPServicesTypes.FormsService) == false)
            {
                throw new Exception(Resources.Resource.errorFormsServiceNotFound);
            }

            SPWeb web = spObject.SPWeb;

            SPService spService = Administration.Management.GetSPService(Administration.SPServicesTypes.FormsService);

            // The feature definition is read from the farm inside a K2SPContext scope, and only
            // the definition reference is kept after the context is disposed.
            using (Administration.K2SPContext c = new Administration.K2SPContext())
            {
                feature = c.Farm.FeatureDefinitions[featureId];
            }

            if (feature == null)
            {
                throw new ArgumentNullException("SPFeatureDefinition");
            }

            templateBytes = Convert.FromBase64String(base64FormTemplate);

            // The template is placed in the Forms subfolder of the feature's root directory, which
            // makes it part of that feature's files. CombineWithinFolder throws if fileName would
            // resolve outside that folder. Nothing here creates the folder, so if it is absent
            // File.WriteAllBytes throws DirectoryNotFoundException.
            formPath = CombineWithinFolder(feature.RootDirectory + @"\Forms", fileName);

            // Any earlier copy of the file is removed before the new bytes are written.
            if (File.Exists(formPath))
            {
                File.Delete(formPath);
            }

            File.WriteAllBytes(formPath, templateBytes);

            templateBytes = File.ReadAllBytes(formPath);

            using (FileStream fs = new FileStream(formPath, FileMode.Create))
            {
                Shared.CopyBinaryStream(new MemoryStream(templateBytes), fs);
            }

            FormsService fSvc = (FormsService)spService;

            Shared.WriteInfo(@"RegisterFormTemplate", @"getting form template: " + fileName);

            // The first lookup indexes the collection by the whole fileName; the loop below
            // replaces that result whenever a template's DisplayName matches.
            FormTemplate fItem = fSvc.FormTemplates[fileName];

            string templateName;

            // The name compared is the text before the first dot. For fileName Expense.Claim.xsn
            // the split gives Expense, so a template displayed as Expense.Claim would not match.
            // Split always yields at least one element, so GetValue(0) exists.
            templateName = fileName.Split('.').GetValue(0).ToString();

            // Stops at the first template whose DisplayName equals templateName exactly; if none
            // matches, fItem keeps the indexer result, which may be null.
            foreach (FormTemplate item in fSvc.FormTemplates)
            {
                if (item.DisplayName == templateName)
                {
                    fItem = item;
                    Shared.WriteInfo(@"RegisterFormTemplate", @"Found template");
                    break;
                }
            }

            // An existing template is uncached, deleted and unprovisioned, in that order, before
            // the new one is registered. With no existing template, registration runs directly.
            if (fItem != null)
            {
                fItem.Uncache();
                fItem.Delete();
                fItem.Unprovision();
            }

            Shared.WriteInfo(@"RegisterFormTemplate", @"Register");

            // Registration ties the file at formPath to the feature definition, and
            // createFormContentTypeTemplate is handed through unchanged.
            FormTemplateCollection.RegisterFormTemplate(formPath, feature, createFormContentTypeTemplate);
        }

        /// <summary>
        /// Activates a template that is already on the server, found by URN, on the site collection
        /// at siteUrl. It neither uploads nor keeps an audit trail, unlike the private overload
        /// used by AddFormTemplateToFormServer.
        /// </summary>
        public static void ActivateFormTemplate(SPObject spObject, string formUrn, string siteUrl)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }

            if (spObject == null)
                throw new ArgumentNullException("spObject");

            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");

            if (String.IsNullOrEmpty(formUrn))
                throw new ArgumentNullException("formUrn");

            if (String.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException("siteUrl");

            if (Administration.Management.ServiceExists(Administration.SPServicesTypes.FormsService) == false)
            {
                throw new Exception(Resources.Resource.errorFormsServiceNotFound);
            }

            SPWeb web = spObject.SPWeb;

            FormsService fSvc = Administration.Management.GetSPService(Administration.SPServicesTypes.FormsService) as FormsService;

            // The conditions are evaluated left to right, so the URN indexer is only used on a
            // non-null, non-empty collection. If any condition fails, errorFormNotOnFormServer is
            // thrown with the URN.
            if (fSvc.FormTemplates != null && fSvc.FormTemplates.Count > 0 && fSvc.FormTemplates[formUrn] != null)
            {
                FormTemplateCollection forms = fSvc.FormTemplates;
                FormTemplate theForm = forms[formUrn];
                // The site collection is opened from siteUrl and the template is activated on it;
                // a URL that names no site collection fails in the SPSite constructor.
                SPSite site = new SPSite(siteUrl);
                theForm.Activate(site);
            }
            else
            {
                throw new Exception(string.Format(Resources.Resource.errorFormNotOnFormServer, formUrn));
            }
        }

        public static K2SPConverterMessage[] VerifyFormTemplate(string fileName, string base64FormTemplate)
        {
            // Passes onlyErrors as true, so this overload returns error messages only.
            return VerifyFormTemplate(fileName, base64FormTemplate, true);
        }
        /// <summary>
        /// Verifies that the form template can be uploaded to the From Service.
        /// </summary>
        /// <param name="fileName">The file name. Should end with .xsn or .xsf</param>
        /// <param name="base64FormTemplate">The template to verify in base64.</param>
        /// <param name="onlyErrors">Gets only the errors.</param>
        /// <returns>An array of messages</returns>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static K2SPConverterMessage[] VerifyFormTemplate(string fileName, string base64FormTemplate, bool onlyErrors)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }

            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            if (String.IsNullOrEmpty(base64FormTemplate))
                throw new ArgumentNullException("base64FormTemplate");

            // Decoding happens before the temp file is created, so invalid base64 fails without
            // touching disk.
            byte[] templateBytes = Convert.FromBase64String(base64FormTemplate);

            string tempPath;
            List<K2SPConverterMessage> retVal;

            // The verifier works on a file path, so the template is written to the temp folder
            // under fileName; CombineWithinFolder keeps that path inside the temp folder.
            tempPath = CombineWithinFolder(Path.GetTempPath(), fileName);

            using (FileStream fs = new FileStream(tempPath, FileMode.Create))
            {
                Shared.CopyBinaryStream(new MemoryStream(templateBytes), fs);
            }

            // The verifier returns converter messages of every type; filtering happens in the loop
            // below.
            ConverterMessageCollection verification = FormTemplateCollection.VerifyFormTemplate(tempPath);

            retVal = new List<K2SPConverterMessage>();

            foreach (ConverterMessage item in verification)
            {
                // Every message passes when onlyErrors is false; when it is true only Error
                // messages pass, because the second clause reduces to a type test.
                if (!onlyErrors || (onlyErrors == true && item.Type == ConverterMessage.MessageType.Error))
                {
                    K2SPConverterMessage Message = new K2SPConverterMessage();
                    Message.ShortMessage = item.ShortMessage;
                    Message.DetailedMessage = item.DetailedMessage;
                    // The converter enum is passed as its int value and mapped by
                    // GetK2MessageType.
                    Message.MessageType = GetK2MessageType((int)item.Type);
                    retVal.Add(Message);
                }
            }

            // The temp file is deleted after the messages have been copied. An empty array means
            // nothing was reported, or, with onlyErrors, that there were no errors.
            File.Delete(tempPath);
            return retVal.ToArray();
        }

        /// <summary>
        /// Resolves fileName against baseFolder and returns the full path only if it stays inside
        /// that folder. Both paths go through Path.GetFullPath, so .. segments are applied before
        /// the test. A rooted fileName replaces the base in Path.Combine and is then rejected by
        /// the prefix test.
        /// </summary>
        private static string CombineWithinFolder(string baseFolder, string fileName)
        {
            string basePath = Path.GetFullPath(baseFolder);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The prefix always ends in exactly one separator. With base C:\Temp, a.xsn gives
            // C:\Temp\a.xsn and passes, ..\a.xsn gives C:\a.xsn and fails, and a sibling such as
            // C:\TempOld\a.xsn also fails. A fileName of . resolves to the folder itself and fails
            // too.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

            // The comparison ignores case; a path outside the folder throws ArgumentException
            // naming fileName.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The file name must refer to a file inside the target folder.", "fileName");

            return fullPath;
        }

        /// <summary>
        /// Maps a converter message type, given as its int value, to K2SPMessageType. Error and
        /// Warning map to their namesakes, and any other value, including ones the enum does not
        /// define, becomes Internal.
        /// </summary>
        private static K2SPMessageType GetK2MessageType(int spMessageType)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }
            if (spMessageType == (int)ConverterMessage.MessageType.Error)
            {
                return K2SPMessageType.Error;
            }
            else if (spMessageType == (int)ConverterMessage.MessageType.Warning)
            {
                return K2SPMessageType.Warning;
            }
            else
            {
                return K2SPMessageType.Internal;
            }
        }

        /// <summary>
        /// Returns the URL of the Central Administration site. If Central Admin is not found an empty string is returned.
        /// </summary>
        /// <param name="spObject"></param>
        /// <returns></returns>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static string GetCentralAdministrationUrl(SPObject spObject)
        {
            // A valid spObject and web are required, although the lookup below is farm-wide and
            // does not use the web.
            if (spObject == null)
                throw new ArgumentNullException("spObject");
            
            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");            

            SPWeb web = spObject.SPWeb;

            SPFarm farm = null;

            using (Administration.K2SPContext context = new Administration.K2SPContext())
            {
                // The farm comes from a K2SPContext. If it is null, or has no alternate URL
                // collection under the centralAdministrationName resource, the method falls
                // through to an empty string.
                farm = context.Farm;
            }

            if (farm != null && farm.AlternateUrlCollections != null && farm.AlternateUrlCollections[Resources.Resource.centralAdministrationName] != null)
            {
                SPAlternateUrlCollection urls = farm.AlternateUrlCollections[Resources.Resource.centralAdministrationName];
                // Returns the incoming URL of the Default zone mapping. A collection with no
                // entries, or with no Default zone response URL, also yields an empty string.
                if (urls.Count > 0 && urls.GetResponseUrl(SPUrlZone.Default) != null)
                {
                    return urls.GetResponseUrl(SPUrlZone.Default).IncomingUrl;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the Root Web URL of the SharePoint site.
        /// </summary>
        /// <param name="spObject"></param>
        /// <returns></returns>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static string GetRootWebUrl(SPObject spObject)
        {
            if (spObject == null)
                throw new ArgumentNullException("spObject");
            
            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");            

            // Follows the web to its site collection and returns the URL of that collection's root
            // web, not the URL of spObject.SPWeb itself.
            return spObject.SPWeb.Site.RootWeb.Url;
        }

        /// <summary>
        /// Uploads a .xsn to the MOSS 2007 Form Server service.
        /// </summary>
        /// <param name="spObject">Specifies the current SharePoint web site</param>
        /// <param name="fileFullName">Specifies the .xsn filename.</param>
        /// <param name="formTemplateUrn">Specifies the form template urn. Can be retrieved from the manifest.xsf file.</param>
        /// <param name="base64FormTemplateFile">Specifies the .xsn file (base-64) to be uploaded to the Form Server. If the
        /// file does not contain and form template with the specified urn, a new one will be created, otherwise the existing
        /// one will be upgraded.</param>
        /// <param name="siteUrl">Specifies the site where the template must be enabled for use.</param>
        /// <param name="exceptionDetail">Specifies an existing, optional XmlNode object to which additional exception detail will be added.</param>
        /// <returns></returns>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static XmlNode AddFormTemplateToFormServer(SPObject spObject, string fileFullName, string formTemplateUrn, string base64FormTemplateFile, string siteUrl, XmlNode exceptionDetail)
        {
            // Checks run in a fixed order: Forms Services presence, then each argument, then
            // service existence. Any failure throws before a file is written or the farm is
            // changed.
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }

            if (spObject == null)
                throw new ArgumentNullException("spObject");

            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");            

            if (String.IsNullOrEmpty(fileFullName))
                throw new ArgumentNullException("fileFullName");

            if (String.IsNullOrEmpty(base64FormTemplateFile))
                throw new ArgumentNullException("base64FormTemplateFile");

            if (String.IsNullOrEmpty(formTemplateUrn))
                throw new ArgumentNullException("formTemplateUrn");

            if (String.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException("siteUrl");

            if (Administration.Management.ServiceExists(Administration.SPServicesTypes.FormsService) == false)
            {
                throw new Exception(Resources.Resource.errorFormsServiceNotFound);
            }

            SPWeb web = spObject.SPWeb;

            FormsService fSvc = Administration.Management.GetSPService(Administration.SPServicesTypes.FormsService) as FormsService;

            K2SPFormTemplateAuditTrail audit = null;

            // An exceptionDetail node from the caller seeds the audit trail; without one a fresh
            // trail is created. Which upload and activate steps run depends on the actions this
            // trail holds, as the private helpers below show.
            if (exceptionDetail == null)
            {
                audit = new K2SPFormTemplateAuditTrail();
            }
            else
            {
                audit = new K2SPFormTemplateAuditTrail(exceptionDetail);
            }

            using (Administration.K2SPContext context = new Administration.K2SPContext())
            {
                // The caller must be both a farm administrator and a site collection
                // administrator. This check runs before the template is written to disk, so a
                // refusal leaves no temp file behind.
                CheckFormServerPermissions(context.Farm, siteUrl);
            }

            // Saving happens outside the try block, so a decode or path failure here skips the
            // finally block and its service update.
            FileInfo fileToUpload = SaveFormTemplateFile(fileFullName, base64FormTemplateFile);

            // Once the file has been saved, the finally block below always calls fSvc.Update and
            // deletes the temp file, whether the steps succeed or throw.
            try
            {
                // Only Error messages are considered, so warnings never block the upload.
                ConverterMessageCollection messages = VerifyFormTemplate(fileToUpload, true);
                if (messages != null && messages.Count > 0)
                {
                    // Any error becomes a SoapException whose actor is VerifyFormTemplate and
                    // whose detail XML lists the messages; the catch below recognises that actor
                    // and rethrows it untouched.
                    throw CreateVerifyFormTemplateException(exceptionDetail, messages);
                }

                // Upload runs before activation because the activate helper looks the template up
                // by URN in the same collection and throws if it is not there.
                UploadFormTemplate(fSvc.FormTemplates, fileToUpload, formTemplateUrn, audit);

                ActivateFormTemplate(fSvc.FormTemplates, formTemplateUrn, siteUrl, audit);

                // On success, K2SPFormTemplateAuditTrail.CreateExceptionDetail builds an XML node
                // from audit.Actions, and that node is returned to report the status reached by
                // each step.
                return K2SPFormTemplateAuditTrail.CreateExceptionDetail(audit.Actions);
            }
            catch (Exception ex)
            {
                // The actor is lower-cased before comparison, so only the verification fault
                // passes through unchanged.
                if (ex is SoapException && (ex as SoapException).Actor.ToLower().CompareTo("verifyformtemplate") == 0)
                {
                    //PassThru
                    throw;
                }
                else
                {
                    // Any other failure marks the audit trail as errored and is rethrown as the
                    // SoapException built by audit.CreateSoapException, with
                    // AddFormTemplateToFormServer and the original message.
                    K2SPFormTemplateAuditTrail.SetErrorStatus(audit);

                    throw audit.CreateSoapException("AddFormTemplateToFormServer", ex.Message);
                }
            }
            finally
            {
                // The Forms Service object is updated after both success and failure, and the temp
                // file is deleted; a failed delete is absorbed by DeleteFormTemplateFile.
                fSvc.Update();
                DeleteFormTemplateFile(fileToUpload);
            }
        }        

        private static void CheckFormServerPermissions(SPFarm farm, string siteUrl)
        {
            // A null farm counts as not being a farm administrator.
            bool logonUserFarmAdmin = (farm != null && farm.CurrentUserIsAdministrator());
            SPSite site = new SPSite(siteUrl);

            bool logonUserSiteAdmin = (site != null && site.RootWeb.UserIsSiteAdmin);

            // Both rights are required. Lacking either one throws UnauthorizedAccessException with
            // errorFormServerAccessDenied, and site administration is checked on the root web of
            // the site collection at siteUrl.
            if (logonUserFarmAdmin == false || logonUserSiteAdmin == false)
            {
                throw new System.UnauthorizedAccessException(Resources.Resource.errorFormServerAccessDenied);
            }
        }

        /// <summary>
        /// Decodes the template into a file named fileFullName in the temp folder and returns a
        /// FileInfo for it; CombineWithinFolder keeps the path inside that folder.
        /// </summary>
        private static FileInfo SaveFormTemplateFile(string fileFullName, string base64FormTemplateFile)
        {
            //convert the file to a byte array
            byte[] formTemplateFileByteArray = Convert.FromBase64String(base64FormTemplateFile);

            //save the file to the system
            FileInfo fileInfo = new FileInfo(CombineWithinFolder(Path.GetTempPath(), fileFullName));

            // FileInfo caches file state, so Refresh is needed before Exists reflects the disk.
            // After a delete, a second Refresh resets that state.
            fileInfo.Refresh();

            if (fileInfo.Exists)
            {
                fileInfo.Delete();
                fileInfo.Refresh();
            }

            // The bytes are written in a single call, and Refresh updates the FileInfo so that the
            // caller sees the new file as existing.
            using (FileStream fs = new FileStream(fileInfo.FullName, FileMode.Create))
            {
                fs.Write(formTemplateFileByteArray, 0, formTemplateFileByteArray.Length);

                fileInfo.Refresh();
            }

            return fileInfo;
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted. A file that is already gone, or
        /// any exception from Delete, returns false, so cleanup throws only for a null argument.
        /// </summary>
        private static bool DeleteFormTemplateFile(FileInfo formTemplateFile)
        {
            if (formTemplateFile == null)
                throw new ArgumentNullException("formTemplateFile");

            formTemplateFile.Refresh();

            if (formTemplateFile.Exists)
            {
                try
                {
                    formTemplateFile.Delete();
                    formTemplateFile.Refresh();

                    return true;
                }
                catch
                {
                    //don't worry, this is not a big issue
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks that the file still exists and then runs the Forms Services verifier on its full
        /// path. With onlyErrors false the verifier's collection is returned as it is; otherwise a
        /// new collection holds only the Error messages and may be empty.
        /// </summary>
        private static ConverterMessageCollection VerifyFormTemplate(FileInfo file, bool onlyErrors)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            file.Refresh();

            if (file.Exists == false)
                throw new FileNotFoundException(Resources.Resource.errorFileNotFound, file.FullName);

            ConverterMessageCollection messages = FormTemplateCollection.VerifyFormTemplate(file.FullName);

            if (onlyErrors == false)
            {
                return messages;
            }

            ConverterMessageCollection messagesFiltered = new ConverterMessageCollection();

            foreach (ConverterMessage message in messages)
            {
                if (message.Type == ConverterMessage.MessageType.Error)
                {
                    messagesFiltered.Add(message);
                }
            }

            return messagesFiltered;
        }        

        /// <summary>
        /// Uploads or upgrades the template under the control of the audit trail. The step runs
        /// only if the trail has an UploadFormTemplate entry and that entry is not already
        /// Successful, so an action the trail leaves out is skipped.
        /// </summary>
        private static void UploadFormTemplate(FormTemplateCollection formTemplates, FileInfo file, string formTemplateUrn, K2SPFormTemplateAuditTrail actionAuditTrail)
        {
            if (formTemplates == null)
                throw new ArgumentNullException("formTemplates");

            if (file == null)
                throw new ArgumentNullException("file");

            if (String.IsNullOrEmpty(formTemplateUrn))
                throw new ArgumentNullException("formTemplateUrn");

            if (actionAuditTrail == null)
                throw new ArgumentNullException("actionAuditTrail");

            if (actionAuditTrail.Actions.ContainsKey(K2SPFormTemplateActions.UploadFormTemplate) == false)
            {
                //nothing to do because asked not to do something
                return;
            }

            if (actionAuditTrail.Actions[K2SPFormTemplateActions.UploadFormTemplate] == K2SPFormTemplateActionStatus.Successful)
            {
                //already completed..don't do it twice
                return;
            }
            else
            {
                // The status becomes Attempted before any work, so an exception further down
                // leaves Attempted in the trail. It is set to Successful only on the last line.
                actionAuditTrail.Actions[K2SPFormTemplateActions.UploadFormTemplate] = K2SPFormTemplateActionStatus.Attempted;
            }

            file.Refresh();

            if (file.Exists == false)
                throw new FileNotFoundException(Resources.Resource.errorFileNotFound, file.FullName);

            // An existing template with this URN is upgraded with UpgradeType.Forcible; otherwise
            // the file is uploaded as a new template.
            if (formTemplates[formTemplateUrn] != null)
            {
                formTemplates.UpgradeFormTemplate(file.FullName, FormTemplateCollection.UpgradeType.Forcible);
            }
            else
            {
                formTemplates.UploadFormTemplate(file.FullName);
            }

            actionAuditTrail.Actions[K2SPFormTemplateActions.UploadFormTemplate] = K2SPFormTemplateActionStatus.Successful;
        }

        /// <summary>
        /// Activates the template on the site collection at siteUrl. It is gated by the
        /// ActivateFormTemplate entry of the audit trail in the same way as the upload step.
        /// </summary>
        private static void ActivateFormTemplate(FormTemplateCollection formTemplates, string formTemplateUrn, string siteUrl, K2SPFormTemplateAuditTrail actionAuditTrail)
        {
            if (formTemplates == null)
                throw new ArgumentNullException("formTemplates");

            if (String.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException("siteUrl");

            if (String.IsNullOrEmpty(formTemplateUrn))
                throw new ArgumentNullException("formTemplateUrn");

            if (actionAuditTrail == null)
                throw new ArgumentNullException("actionAuditTrail");            

            if (actionAuditTrail.Actions.ContainsKey(K2SPFormTemplateActions.ActivateFormTemplate) == false)
            {
                //nothing to do because asked not to do something
                return;
            }

            if (actionAuditTrail.Actions[K2SPFormTemplateActions.ActivateFormTemplate] == K2SPFormTemplateActionStatus.Successful)
            {
                //already completed..don't do it twice
                return;
            }
            else
            {
                actionAuditTrail.Actions[K2SPFormTemplateActions.ActivateFormTemplate] = K2SPFormTemplateActionStatus.Attempted;
            }

            FormTemplate theForm = formTemplates[formTemplateUrn];

            // A template that cannot be found throws errorFormNotOnFormServer with the URN and
            // leaves the status at Attempted.
            if (theForm == null)
                throw new Exception(string.Format(Resources.Resource.errorFormNotOnFormServer, formTemplateUrn));

            SPSite site = new SPSite(siteUrl);

            if (site == null)
                throw new Exception(string.Format(Resources.Resource.errorActivateSiteNotFound, siteUrl));

            // If activation fails with a message that contains already activated, compared in
            // lower case, the failure is treated as success and the status still becomes
            // Successful. Any other failure is rethrown and leaves Attempted.
            try
            {
                theForm.Activate(site);
            }
            catch (Exception ex)
            {
                //Don't complain if the Form template has already been activated
                if (ex.Message.ToLower().Contains("already activated") != true)
                {
                    throw;
                }
            }

                actionAuditTrail.Actions[K2SPFormTemplateActions.ActivateFormTemplate] = K2SPFormTemplateActionStatus.Successful;
        }

        /// <summary>
        /// Wraps the verifier messages in a SoapException with ClientFaultCode and the actor
        /// VerifyFormTemplate. AddFormTemplateToFormServer's catch looks for that actor string to
        /// let the fault pass through.
        /// </summary>
        private static SoapException CreateVerifyFormTemplateException(XmlNode currentExceptionDetail, ConverterMessageCollection messages)
        {
            if (messages == null)
                throw new ArgumentNullException("messages");

            XmlNode exceptionDetail = AddExceptionDetail(currentExceptionDetail, messages);

            return new SoapException(Resources.Resource.errorVerifyFormTemplateFailed, SoapException.ClientFaultCode, "VerifyFormTemplate", exceptionDetail);
        }

        /// <summary>
        /// Appends error messages to an exception detail node and returns it. When no node is
        /// given, a new one comes from K2SPFormTemplateAuditTrail.CreateExceptionDetail, and a null
        /// messages collection returns the node unchanged.
        /// </summary>
        private static XmlNode AddExceptionDetail(XmlNode currentExceptionDetail, ConverterMessageCollection messages)
        {
            if (currentExceptionDetail == null)
            {
                currentExceptionDetail = K2SPFormTemplateAuditTrail.CreateExceptionDetail();
            }

            if (messages == null)
            {
                return currentExceptionDetail;
            }

            // New elements have to be created by the node's OwnerDocument before they can be
            // appended to it.
            XmlDocument doc = currentExceptionDetail.OwnerDocument;

            // One verifyMessages element is added on every call that has messages, even when none
            // of them is an Error. The element names carry no namespace.
            XmlNode verifyMessages = doc.CreateNode(XmlNodeType.Element, "verifyMessages", "");
            currentExceptionDetail.AppendChild(verifyMessages);

            foreach (ConverterMessage message in messages)
            {
                // Each Error becomes a verifyMessage with a type attribute of Error and with
                // shortMessage and detailedMessage children; messages of other types are skipped.
                if (message.Type == ConverterMessage.MessageType.Error)
                {
                    XmlNode verifyMessage = doc.CreateNode(XmlNodeType.Element, "verifyMessage", "");
                    verifyMessages.AppendChild(verifyMessage);

                    XmlAttribute type = doc.CreateAttribute("type");
                    type.Value = "Error";
                    verifyMessage.Attributes.Append(type);

                    XmlNode shortMessage = doc.CreateNode(XmlNodeType.Element, "shortMessage", "");
                    shortMessage.InnerText = message.ShortMessage;
                    verifyMessage.AppendChild(shortMessage);

                    XmlNode detailedMessage = doc.CreateNode(XmlNodeType.Element, "detailedMessage", "");
                    detailedMessage.InnerText = message.DetailedMessage;
                    verifyMessage.AppendChild(detailedMessage);
                }
            }

            return currentExceptionDetail;
        }

        /// <summary>
        /// Adds the default K2/InfoPath Webservice data connection files to the target SharePoint site document libraries.
        /// </summary>
        /// <param name="spObject">SPObject of the target site.</param>
        /// <param name="ipWebServiceUrl">K2/InfoPath webservice URL.</param>
        /// <returns>Folder URL of the destination document library where the DC files were added.</returns>
        public static string AddIPWebServiceDataConnectionFiles(SPObject spObject, string ipWebServiceUrl)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }
            //create a document library to hold the udc files

            if (spObject == null)
                throw new ArgumentNullException("spObject");

            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");


            if (String.IsNullOrEmpty(ipWebServiceUrl))
                throw new ArgumentNullException("ipWebServiceUrl");

            // The UDC content type must be available to the web. Its id is later written into the
            // processing instruction of each file, so the stored files carry that content type id.
            SPContentType udcContentType = spObject.SPWeb.AvailableContentTypes[new SPContentTypeId(_universalDescFileContentTypeId)];

            if (udcContentType == null)
            {
                throw new Exception(string.Format(Resources.Resource.errorUdcContentTypeNotFound, Resources.Resource.udcContentTypeName));
            }

            // dictionary of filename-content
            Dictionary<string, string> udcFileNames; // stores file name/file content
            Guid listId = Guid.Empty;
            SPList list;
            SPFolder subfolder = null;
            SPContentTypeId udcId = udcContentType.Id; //specifies the file type in sharepoint

            // All four file bodies are built before the library is touched, so a failure while
            // building them leaves the web unchanged.
            udcFileNames = GetDataConnectionFileContent(udcId.ToString(), ipWebServiceUrl, spObject); // build the content of the DC into an xml object

            // Scans the web's lists for an exact title match, and the first match is reused.
            foreach (SPList item in spObject.SPWeb.Lists)
            {
                if (item.Title.CompareTo(_defaultDataConnectionLibraryName) == 0)
                {
                    listId = item.ID;
                    break;
                }
            }

            // Without a match, a DataConnectionLibrary list is created with the resource
            // description and the web is updated.
            if (listId == Guid.Empty)
            {
                //create a new doc library
                listId = spObject.SPWeb.Lists.Add(_defaultDataConnectionLibraryName, Resources.Resource.dcLibraryDescription, SPListTemplateType.DataConnectionLibrary);

                spObject.SPWeb.Update();
            }

            //get a reference to the list for future use
            list = spObject.SPWeb.Lists[listId];
            // These settings are applied and saved on every call, whether the library is new or
            // reused: no versioning, no content approval, and folder creation allowed.
            list.EnableVersioning = false;
            list.EnableModeration = false;
            list.EnableFolderCreation = true;
            list.Update();

            // Looks for the subfolder by exact name among the root folder's direct subfolders and
            // creates it when it is not there.
            foreach (SPFolder item in list.RootFolder.SubFolders)
            {
                if (item.Name.CompareTo(_infoPathServiceSubFolderName) == 0)
                {
                    subfolder = item;
                    break;
                }
            }

            if (subfolder == null)
            {
                //add the folder
                subfolder = list.RootFolder.SubFolders.Add(_infoPathServiceSubFolderName);
                subfolder.Update();
                list.Update();
            }


            foreach (String item in udcFileNames.Keys)
            {
                // Each body is encoded as UTF-8, matching the encoding named in its XML
                // declaration, and saved under its dictionary key, for example Get Actions.udcx.
                Byte[] content = System.Text.UTF8Encoding.UTF8.GetBytes(udcFileNames[item]);
                SPFile file = subfolder.Files.Add(item, content, true); //this overwrites the file if it already exists
            }

            // Returns the absolute URL of the subfolder, built by the site collection from the
            // subfolder's server-relative URL.
            return subfolder.ParentWeb.Site.MakeFullUrl(subfolder.ServerRelativeUrl);
        }

        /// <summary>
        /// Builds one entry per data connection, keyed by file name plus .udcx with the XML text as
        /// value. The submit connection is WriteOnly and the other three are ReadOnly, which
        /// decides whether GetInfoPathWsDcFileContent fills in the service URL and SOAP action.
        /// Distinct constant names keep Dictionary.Add from meeting a duplicate key.
        /// </summary>
        private static Dictionary<string, string> GetDataConnectionFileContent(string udcContentTypeID, string infoPathServiceUrl, SPObject spObject)
        {
            if (String.IsNullOrEmpty(udcContentTypeID))
                throw new ArgumentNullException("udcContentTypeID");

            if (String.IsNullOrEmpty(infoPathServiceUrl))
                throw new ArgumentNullException("infoPathServiceUrl");

            Dictionary<String, String> dataConnectionFileContent = new Dictionary<String, String>();

            dataConnectionFileContent.Add(_submitWorkflowDcFileName + ".udcx", GetInfoPathWsDcFileContent(udcContentTypeID, infoPathServiceUrl, _submitWorkflowDcFileName, _submitWorkflowOperationName, WebServiceType.WriteOnly, spObject));                
            dataConnectionFileContent.Add(_getActionsDcFileName + ".udcx", GetInfoPathWsDcFileContent(udcContentTypeID, infoPathServiceUrl, _getActionsDcFileName, _getActionsOperationName, WebServiceType.ReadOnly, spObject));
            dataConnectionFileContent.Add(_canISubmitDcFileName + ".udcx", GetInfoPathWsDcFileContent(udcContentTypeID, infoPathServiceUrl, _canISubmitDcFileName, _canISubmitOperationName, WebServiceType.ReadOnly, spObject));
            dataConnectionFileContent.Add(_executeSoMethodDcFileName + ".udcx", GetInfoPathWsDcFileContent(udcContentTypeID, infoPathServiceUrl, _executeSoMethodDcFileName, _executeSoMethodOperationName, WebServiceType.ReadOnly, spObject));

            return dataConnectionFileContent;
        }

        /// <summary>
        /// Builds one UDC data connection document as XML text. It holds a UTF-8 declaration, then
        /// a processing instruction carrying the content type id, then a udc:DataSource root with
        /// name, description, type and connection details. The output differs on each call because
        /// the description includes the current time and Windows identity.
        /// </summary>
        internal static string GetInfoPathWsDcFileContent(string udcContentTypeID, string infoPathServiceUrl,
            string fileName, string webServiceOperationName, WebServiceType type, SPObject spObject)
        {

            XmlDocument doc = new XmlDocument();

            // step 0
            XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", "");
            doc.AppendChild(declaration);

            // step 1
            XmlProcessingInstruction step1 = doc.CreateProcessingInstruction("MicrosoftWindowsSharePointServices", "ContentTypeID=\"" + udcContentTypeID.ToString() + "\"");
            // The processing instruction is appended at document level before the root element, so
            // it precedes DataSource in the output.
            doc.AppendChild(step1);

            // step 2
            XmlElement step2 = doc.CreateElement(_udcPrefix, "DataSource", _udcUrl);
            doc.AppendChild(step2);

            //create attribute for the above element
            XmlAttribute attr = doc.CreateAttribute("MajorVersion");
            attr.Value = "1";
            doc.DocumentElement.Attributes.Append(attr);

            attr = doc.CreateAttribute("MinorVersion");
            attr.Value = "0";
            doc.DocumentElement.Attributes.Append(attr);

            // step 3.1
            step2 = doc.CreateElement(_udcPrefix, "Name", _udcUrl);
            step2.InnerText = fileName;
            doc.DocumentElement.AppendChild(step2);

            // step 3.2
            step2 = doc.CreateElement(_udcPrefix, "Description", _udcUrl);
            // Purpose takes the enum member name, for example WriteOnly for the submit file. The
            // time uses the sortable s pattern, and the user is the Windows identity of the
            // running process or thread.
            step2.InnerText = @"Format: UDC V2; Connection Type: WebService; Purpose: " + Enum.GetName(typeof(WebServiceType), type) + "; Generated by K2 on " + DateTime.Now.ToString("s") + " by " + System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            doc.DocumentElement.AppendChild(step2);

            // step 3.3
            XmlElement type33 = doc.CreateElement(_udcPrefix, "Type", _udcUrl);
            // udc:Type declares a WebService connection at version 1.0 and holds an empty SubType
            // child at version 0.0.
            doc.DocumentElement.AppendChild(type33);
            attr = doc.CreateAttribute("MajorVersion");
            attr.Value = "1";
            type33.Attributes.Append(attr);
            attr = doc.CreateAttribute("MinorVersion");
            attr.Value = "0";
            type33.Attributes.Append(attr);
            attr = doc.CreateAttribute("Type");
            attr.Value = "WebService";
            type33.Attributes.Append(attr);

            // step 3.31
            step2 = doc.CreateElement(_udcPrefix, "SubType", _udcUrl);
            type33.AppendChild(step2);
            attr = doc.CreateAttribute("MajorVersion");
            attr.Value = "0";
            step2.Attributes.Append(attr);
            attr = doc.CreateAttribute("MinorVersion");
            attr.Value = "0";
            step2.Attributes.Append(attr);
            attr = doc.CreateAttribute("Type");
            attr.Value = "";
            step2.Attributes.Append(attr);

            // step 3.4
            XmlElement typeStep3 = doc.CreateElement(_udcPrefix, "ConnectionInfo", _udcUrl);
            // ConnectionInfo gets Purpose from the same enum name and an empty AltDataSource. Its
            // children, in order, are WsdlUrl, SelectCommand and UpdateCommand, followed by either
            // an Authentication element or a comment.
            doc.DocumentElement.AppendChild(typeStep3);
            attr = doc.CreateAttribute("Purpose");
            attr.Value = Enum.GetName(typeof(WebServiceType), type);
            typeStep3.Attributes.Append(attr);
            attr = doc.CreateAttribute("AltDataSource");
            attr.Value = "";
            typeStep3.Attributes.Append(attr);

            // step 3.4a
            XmlElement typeStep34a = doc.CreateElement(_udcPrefix, "WsdlUrl", _udcUrl);
            // The WSDL URL is the service URL with a WSDL query added by AddWsdlToUrlQueryString.
            typeStep34a.InnerText = AddWsdlToUrlQueryString(infoPathServiceUrl);
            typeStep3.AppendChild(typeStep34a);

            // step 3.4b
            XmlElement typeStep34b = doc.CreateElement(_udcPrefix, "SelectCommand", _udcUrl);
            typeStep3.AppendChild(typeStep34b);

            XmlElement xml;            
            // SelectCommand holds empty ListId, WebUrl and ConnectionString elements, followed by
            // ServiceUrl, SoapAction and an empty Query, in that order.
            xml = doc.CreateElement(_udcPrefix, "ListId", _udcUrl);
            typeStep34b.AppendChild(xml);
            xml = doc.CreateElement(_udcPrefix, "WebUrl", _udcUrl);
            typeStep34b.AppendChild(xml);
            xml = doc.CreateElement(_udcPrefix, "ConnectionString", _udcUrl);
            typeStep34b.AppendChild(xml);

            XmlElement typeStep34b1 = doc.CreateElement(_udcPrefix, "ServiceUrl", _udcUrl);
            typeStep34b.AppendChild(typeStep34b1);

            // Only write-only connections get the service URL as text; read-only ones leave
            // ServiceUrl empty.
            if (type == WebServiceType.WriteOnly)
            {
                typeStep34b1.InnerText = infoPathServiceUrl;
            }
            attr = doc.CreateAttribute("UseFormsServiceProxy");

            bool useFormsServiceProxy = false;

            // The flag is true only when the web application's policies use forms authentication.
            // It is written as lower-case true or false on both ServiceUrl elements and also
            // decides whether an SSO Authentication section is tried below.
            useFormsServiceProxy = spObject.SPSite.WebApplication.Policies.AuthenticationMode.Equals(System.Web.Configuration.AuthenticationMode.Forms);

            attr.Value = useFormsServiceProxy.ToString().ToLower();

            typeStep34b1.Attributes.Append(attr);

            XmlElement typeStep34b2 = doc.CreateElement(_udcPrefix, "SoapAction", _udcUrl);
                       
            typeStep34b.AppendChild(typeStep34b2);

            // SoapAction likewise stays empty unless the connection is WriteOnly.
            if (type == WebServiceType.WriteOnly)
            {
                typeStep34b2.InnerText = Shared.CombineWebPaths(_infoPathServiceNamespace, webServiceOperationName);
            }

            xml = doc.CreateElement(_udcPrefix, "Query", _udcUrl);
            typeStep34b.AppendChild(xml);

            // step 3.4c
            XmlElement typeStep34c = doc.CreateElement(_udcPrefix, "UpdateCommand", _udcUrl);
            // UpdateCommand mirrors the select part with a ServiceUrl carrying the proxy flag and
            // a SoapAction. These are followed by Submit, a FileName holding placeholder text and
            // an empty FolderName.
            typeStep3.AppendChild(typeStep34c);

            XmlElement typeStep34c1 = doc.CreateElement(_udcPrefix, "ServiceUrl", _udcUrl);
            typeStep34c.AppendChild(typeStep34c1);
            if (type == WebServiceType.WriteOnly)
            {
                typeStep34c1.InnerText = infoPathServiceUrl;
            }
            attr = doc.CreateAttribute("UseFormsServiceProxy");
            attr.Value = useFormsServiceProxy.ToString().ToLower();
            typeStep34c1.Attributes.Append(attr);

            XmlElement typeStep34c2 = doc.CreateElement(_udcPrefix, "SoapAction", _udcUrl);
            typeStep34c.AppendChild(typeStep34c2);
            if (type == WebServiceType.WriteOnly)
            {
                typeStep34c2.InnerText = Shared.CombineWebPaths(_infoPathServiceNamespace, webServiceOperationName);
            }

            xml = doc.CreateElement(_udcPrefix, "Submit", _udcUrl);
            typeStep34c.AppendChild(xml);
            xml = doc.CreateElement(_udcPrefix, "FileName", _udcUrl);
            xml.InnerText = "Specify a filename or formula";
            typeStep34c.AppendChild(xml);
            xml = doc.CreateElement(_udcPrefix, "FolderName", _udcUrl);
            typeStep34c.AppendChild(xml);

            // step 3.5

            bool insertSecureComment = true;
            // insertSecureComment stays true unless an SSO Authentication element is written in
            // this branch.
            if (useFormsServiceProxy)
            {
                // if using forms proxy we need to get list un listdata.asmx by setting the 
                // applicationID for SSO.
                string appID = string.Empty;

                // we need to get the current site to deduce the forms proxy applicationID to the site.


                Settings.ConnectionSettings settings = new Settings.ConnectionSettings(spObject.SPWeb.Url);
                // Settings are loaded for the URL of spObject.SPWeb. Only a non-empty
                // ApplicationID leads to an SSO element; a null or empty id falls back to the
                // comment.
                settings.LoadCurrentSettings();
                if (settings != null && settings.ApplicationID!= null)
                {
                    appID = settings.ApplicationID;
                }
                
                if (String.IsNullOrEmpty(appID) == false)
                {
                    typeStep34c = doc.CreateElement(_udcPrefix, "Authentication", _udcUrl);
                    XmlElement sso = doc.CreateElement(_udcPrefix, "SSO", _udcUrl);
                    attr = doc.CreateAttribute("AppId");
                    attr.Value = appID;
                    sso.Attributes.Append(attr);
                    // The credential type depends on the IIS settings for the site's zone, with
                    // fallback: Windows integrated authentication gives NTLM, and anything else
                    // gives Kerberos.
                    SPUrlZone currentZone = spObject.SPSite.Zone;
                    SPIisSettings iisSettings = spObject.SPSite.WebApplication.GetIisSettingsWithFallback(currentZone);

                    string credentialType = "Kerberos";
                    if (iisSettings.UseWindowsIntegratedAuthentication == true)
                    {
                        credentialType = "NTLM";
                    }

                    attr = doc.CreateAttribute("CredentialType");
                    attr.Value = credentialType;
                    sso.Attributes.Append(attr);
                    typeStep34c.AppendChild(sso);
                    // The Authentication element is appended to ConnectionInfo after
                    // UpdateCommand.
                    typeStep3.AppendChild(typeStep34c);
                    insertSecureComment = false;
                }
            }

            if (insertSecureComment)
            {
                // Without SSO, a comment holding sample Authentication markup takes the same place
                // in ConnectionInfo.
                XmlComment securityNotice = doc.CreateComment(@"<udc:Authentication><udc:SSO AppId='K2' CredentialType='NTLM|Kerberos' /></udc:Authentication>");
                typeStep3.AppendChild(securityNotice);
            }

            // OuterXml includes the declaration and the processing instruction, so the returned
            // string is a complete document.
            return doc.OuterXml;
        }

        /// <summary>
        /// Ensures the URL ends with a WSDL query. A URL that already contains ?wsdl in any case is
        /// returned unchanged; otherwise one trailing slash is removed and ?WSDL is appended, so
        /// service.asmx/ becomes service.asmx?WSDL. Null or empty input gives an empty string.
        /// </summary>
        private static string AddWsdlToUrlQueryString(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            if (url.ToLower().Contains(@"?wsdl") == false)
            {
                if (url.LastIndexOf('/') == url.Length - 1)
                {
                    url = url.Remove(url.Length - 1);
                }
                url += @"?WSDL";
            }

            return url;
        }

        /// <summary>
        /// Checks if the form template exists in the shell
        /// </summary>
        /// <param name="URN"></param>
        /// <returns></returns>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static bool FormTemplateExists(SPObject spObject, string URN, bool WorkflowEnabled)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }

            if (spObject == null)
                throw new ArgumentNullException("spObject");

            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");
            
            if (Administration.Management.ServiceExists(Administration.SPServicesTypes.FormsService) == false)
            {
                throw new Exception(Resources.Resource.errorFormsServiceNotFound);
            }

            // Each loop below walks the whole collection and returns on the first match.
            FormsService fSvc = Administration.Management.GetSPService(Administration.SPServicesTypes.FormsService) as FormsService;

            // With WorkflowEnabled true, a template must match the URN and also be workflow
            // enabled. With false, any template whose Name equals URN counts, whether or not
            // workflow is enabled. Names are compared with ==, so case matters.
            if (WorkflowEnabled)
            {
                foreach (FormTemplate form in fSvc.FormTemplates)
                {
                    if (form.Name == URN && form.WorkflowEnabled)
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (FormTemplate form in fSvc.FormTemplates)
                {
                    if (form.Name == URN)
                    {
                        return true;
                    }
                }
            }

            // Also reached when the collection is empty.
            return false;
        }

        /// <summary>
        /// Gets the list of FormTemplates known to the form service
        /// </summary>
        /// <returns></returns>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static List<K2SPFormTemplate> GetAllFormTemplates(SPObject spObject)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }
            // GetSPFormTemplates repeats the Forms Services check and validates spObject; its
            // collection is walked in its own order.
            FormTemplateCollection formTemplates = GetSPFormTemplates(spObject);
            List<K2SPFormTemplate> retVal = new List<K2SPFormTemplate>();
            foreach (FormTemplate item in formTemplates)
            {
                retVal.Add(K2SPFormTemplate.CreateObject(item));
            }
            return retVal;
        }

        /// <summary>
        /// Gets the lisf of workflow enabled FormTemplates
        /// </summary>
        /// <returns></returns>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static List<K2SPFormTemplate> GetWorkflowEnabledFormTemplates(SPObject spObject)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }
            FormTemplateCollection formTemplates = GetSPFormTemplates(spObject);
            List<K2SPFormTemplate> retVal = new List<K2SPFormTemplate>();
            foreach (FormTemplate item in formTemplates)
            {
                // Keeps only workflow-enabled templates. The non-workflow method below keeps the
                // rest, so together the two return the same templates as GetAllFormTemplates.
                if (item.WorkflowEnabled)
                {
                    retVal.Add(K2SPFormTemplate.CreateObject(item));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets a list on non workflow enabled form templates
        /// </summary>
        /// <returns></returns>
        /// [NEW METHOD ADDED FOR MOSS 2007]
        public static List<K2SPFormTemplate> GetNonWorkflowEnabledFormTemplates(SPObject spObject)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }
            FormTemplateCollection formTemplates = GetSPFormTemplates(spObject);
            List<K2SPFormTemplate> retVal = new List<K2SPFormTemplate>();
            foreach (FormTemplate item in formTemplates)
            {
                if (!item.WorkflowEnabled)
                {
                    retVal.Add(K2SPFormTemplate.CreateObject(item));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Shared lookup for the three list methods. It checks the service, validates spObject and
        /// returns the FormTemplates collection of the service obtained from
        /// Administration.Management.GetSPService.
        /// </summary>
        private static FormTemplateCollection GetSPFormTemplates(SPObject spObject)
        {
            if (HasFormsServices() == false)
            {
                throw new Exception(Resources.Resource.errorFormsServicesUnavailable);
            }

            if (spObject == null)
                throw new ArgumentNullException("spObject");
            
            if (spObject.SPWeb == null)
                throw new ArgumentNullException("spObject.SPWeb");
            
            if (Administration.Management.ServiceExists(Administration.SPServicesTypes.FormsService) == false)
            {
                throw new Exception(Resources.Resource.errorFormsServiceNotFound);
            }

            FormsService fSvc = Administration.Management.GetSPService(Administration.SPServicesTypes.FormsService) as FormsService;
            return fSvc.FormTemplates;
        }

        /// <summary>
        /// Returns the Real username depending on the authentication mode of the web site.
        /// </summary>
        /// <param name="userName">Username could be either provider:username or just username in the case of forms</param>
        /// <returns>a provider:username</returns>
        public static string ResolveFormsServicesUser(string userName)
        {
            // The name is first turned into an encoded user identifier claim by the local
            // SPClaimProviderManager.
            string encoded = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.GetUserIdentifierEncodedClaim(userName);

            // When the result is an encoded claim, it is decoded and rebuilt as OriginalIssuer, a
            // pipe character, then the claim value. Otherwise the value from
            // GetUserIdentifierEncodedClaim is returned as it is.
            if (Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.IsEncodedClaim(encoded))
            {
                encoded = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.DecodeClaim(encoded).OriginalIssuer + "|" + Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.DecodeClaim(encoded).Value;
            }

            return encoded;
        }

        public static void BrowserEnableInfoPathFormTemplate(SPObject spObject, string fullFileUrl)
        {
            // Unlike most public methods here, a farm without Forms Services makes this a silent
            // no-op instead of an exception.
            if (HasFormsServices())
            {
                BrowserEnableFormTemplate(fullFileUrl);
            }
        }
        #endregion
    }
}
