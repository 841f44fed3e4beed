/*
 * Opens and caches a host server connection, impersonating the configured user unless the current
 * thread principal is a federated claims identity, and builds label-qualified user names.
 * CheckAccess parses the XML input and sends it either to a SharePoint site check or to a
 * server-permission check. Both checks return an empty string when access is granted and a message
 * otherwise. CollectDesignerAddins builds a DesignData XML document listing designer plugins,
 * picking the form plugin, process settings and pre-load and deploy handlers from the workflow
 * start type, the forms-in-category flag and the auto-configure flag. UserName and
 * HostServerConnectionString are shared by every path, so they must be set before any method is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using SourceCode.HostClientAPI.BaseAPICall;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.WorkflowIntegration;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Interfaces;
using SourceCode.Workflow.Design.Properties;
using SourceCode.Workflow.Management;

namespace SourceCode.WebDesigner.Framework.Forms
{
    public partial class Implementation
    {
        /// <summary>
        /// Backing field for HostServerConnection; it stays null until the getter first runs, and
        /// it is replaced whenever the cached connection reports it is no longer connected.
        /// </summary>
        private BaseAPIConnection _hostServerConnection;
        public string DefaultLabel { get; set; }
        public string SqlConnectionString { get; set; }
        /// <summary>
        /// Used to open the cached connection, the SharePoint integration manager and the workflow
        /// management server connection.
        /// </summary>
        public string HostServerConnectionString { get; set; }
        public string LocalHostServerConnectionString { get; set; }
        /// <summary>
        /// May hold a label-qualified name such as "LBL:jdoe". CreateConnection compares only the
        /// part after the colon with the Windows identity, and the access checks pass the full
        /// value.
        /// </summary>
        public string UserName { get; set; }
        public string SessionCookie { get; set; }

        public IServerMarshaling ServerMarshaling { get; set; }

        /// <summary>
        /// Every read can open a new connection, so a caller that keeps the returned object will
        /// not see it replaced after a drop.
        /// </summary>
        public BaseAPIConnection HostServerConnection
        {
            get
            {
                if (_hostServerConnection == null)
                {
                    CreateConnection();
                }

                // This also runs straight after a first-time creation, so a connection that opened
                // but reports not connected is built a second time in the same call.
                if (_hostServerConnection != null && !_hostServerConnection.IsConnected)
                {
                    CreateConnection(); // a connection was lost, re-create one.
                }

                return _hostServerConnection;
            }
        }

        /// <summary>
        /// The connection is opened before any impersonation, and impersonation is then applied to
        /// the already-open connection.
        /// </summary>
        private void CreateConnection()
        {
            BaseAPI _baseAPI = new BaseAPI();

            _hostServerConnection = _baseAPI.CreateConnection();
            _hostServerConnection.Open(HostServerConnectionString);

            IPrincipal user = Thread.CurrentPrincipal;
            // Federated claims principals return early, so no impersonation is attempted for them.
            if (user != null && user.Identity != null && IsClaimsIdentity(user.Identity))
            {
                return;
            }

            using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
            {
                // For "LBL:jdoe" the Windows name is compared with "jdoe"; for "a:b:c" only "b" is
                // used. Impersonation happens only when UserName is set and the names differ; the
                // WindowsIdentity is disposed when the using block ends.
                if (UserName != null && !wi.Name.Equals(UserName.Contains(":") ? UserName.Split(':')[1] : UserName))
                {
                    ImpersonateUser(UserName, _hostServerConnection);
                }
            }
        }

        /// <summary>
        /// A principal counts as claims-based only when its authentication type is "Federation", in
        /// any letter case, and it is not a WindowsIdentity.
        /// </summary>
        private static bool IsClaimsIdentity(IIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            // AuthenticationType must be non-null here, or the Equals call throws.
            return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase) && !(identity is WindowsIdentity);
        }

        /// <summary>
        /// Returns UserName unchanged whenever it is set, so the userName argument is used only
        /// when UserName is null.
        /// </summary>
        public string GetLoggedInUserName(string userName, string queryString)
        {
            if (UserName != null)
                return UserName;

            try
            {
                // A name that already contains a colon is taken to be label-qualified and is
                // returned as is.
                if (userName.Contains(":"))
                    return userName;
                if (DefaultLabel != string.Empty)
                {
                    // The connection's own security label wins over DefaultLabel, so with label
                    // "LBL" the name "jdoe" becomes "LBL:jdoe". Reading HostServerConnection here
                    // may open a connection.
                    if (!string.IsNullOrEmpty(HostServerConnection.SecurityLabelName))
                        return userName = HostServerConnection.SecurityLabelName + ":" + userName;
                    return userName = DefaultLabel + ":" + userName;
                }
                // This exception, like any other in the block, including a null userName, is
                // rethrown by the catch below with the "[GetLoggedInUserName]:" prefix, and the
                // original stack trace is not kept.
                throw new Exception("The Default CALRELIO security Label was not found");

            }
            catch (Exception ex)
            {
                throw new Exception("[GetLoggedInUserName]:" + ex.Message.ToString());
            }
        }

        #region CheckAccess


        /// <summary>
        /// An empty return string means access is granted. Any other value is an error or
        /// permission message.
        /// </summary>
        public string CheckAccess(string userName, string InputData)
        {
            // This default is only returned if the catch runs and replaces it with
            // BuildErrorFromException's text, so in practice the error builder decides the
            // message.
            string result = Resources.CheckAccessReadError;

            try
            {
                var inputDataElement = XElement.Parse(InputData);
                var inputIsSharepoint2013 = Helpers.ReadInputData(inputDataElement, "IsSharepoint2013ProcessEnabled");

                bool result2013Site;
                // Only a value that parses as "true" routes to the SharePoint check. A missing,
                // false or unparseable flag falls through to the server-permission check.
                if (bool.TryParse(inputIsSharepoint2013, out result2013Site))
                {
                    if (result2013Site)
                    {
                        return CheckAccessforSP(inputDataElement);
                    }
                }

                // Malformed InputData has already thrown in XElement.Parse above and ends in the
                // catch, so it never reaches this call.
                return CheckAccessforForms(UserName, InputData);
            }
            catch (Exception ex)
            {
                result = BuildErrorFromException(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string when the manager grants UserName access to the site, and the
        /// SharePoint group-permissions message when it refuses or when no SharePointSiteURL is
        /// present.
        /// </summary>
        public string CheckAccessforSP(XElement inputDataElement)
        {
            string result = Resources.SharepointGroupPermissionsError2013;

            var siteURL = Helpers.ReadInputData(inputDataElement, "SharePointSiteURL");
            string returnString;

            if (siteURL != null)
            {
                // The integration manager is opened per call with the host server connection
                // string and disposed once the check returns.
                using (WorkflowIntegrationManager manager = new WorkflowIntegrationManager(HostServerConnectionString))
                {
                    returnString = manager.CheckAccess(siteURL, UserName) ? string.Empty : result;
                }
            }
            else
            {
                return result;
            }

            return returnString;
        }


        /// <summary>
        /// The result starts as the export-permission message and is cleared only when the server
        /// grants Export or Admin rights.
        /// </summary>
        private string CheckAccessforForms(string HttpContextUserName, string InputData)
        {
            string result = Resources.ExportPer;
            WorkflowManagementServer wms = null;
            try
            {
                XmlDocument xml = new XmlDocument();
                // LoadXml throws on malformed input, and that path returns
                // BuildErrorFromException's text instead of a permission result.
                xml.LoadXml(InputData);
                wms = new WorkflowManagementServer();
                wms.CreateConnection();
                wms.Connection.Open(HostServerConnectionString);
                // The using block disposes the management connection after the permission query.
                // If Open throws, the exception reaches the catch before the using block starts.
                using (wms.Connection)
                {
                    AdminPermission perm = wms.GetServerPermissions(UserName);
                    if (perm.Export || perm.Admin)
                        result = "";
                }
            }
            catch (Exception ex)
            {
                result = BuildErrorFromException(ex);
            }
            return result;
        }

        #endregion

        #region CollectDesignerAddins

        /// <summary>
        /// ContextType and AutoConfigure are read before the try block, so a missing key or a
        /// non-boolean AutoConfigure throws to the caller instead of producing an Error document.
        /// </summary>
        public string CollectDesignerAddins(Dictionary<string, string> parameters)
        {
            string contextType = parameters["ContextType"];
            string result = "";
            XElement doc = null;

            // A missing WorkflowStartType becomes an empty string, which leaves both flags false
            // and selects the plain forms path.
            string startType = parameters.ContainsKey("WorkflowStartType") ? parameters["WorkflowStartType"] : "";
            bool isEvent = startType.Equals("Events", StringComparison.OrdinalIgnoreCase);
            bool isManual = startType.Equals("Manual", StringComparison.OrdinalIgnoreCase);
            // "EventAndManual" sets both flags, and the rest of the method treats it the same as
            // "Events" or "Manual" alone, since it only tests whether either flag is set.
            if (startType.Equals("EventAndManual", StringComparison.OrdinalIgnoreCase))
            {
                isEvent = true;
                isManual = true;
            }
            bool isAutoConfigure = bool.Parse(parameters["AutoConfigure"]);
            XElement formPlugin;
            try
            {
                doc = new XElement("DesignData");

                XElement dependencies = new XElement("Dependencies", new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.General.bin"));
                doc.Add(dependencies);

                // The field is null when the parameter is absent. Only an explicit "false" selects
                // the SharePoint user-task plugin; "true" or absence selects the forms user-task
                // plugin. A non-boolean value throws and is returned as an Error document.
                this.isAnyFormsInCategory = parameters.ContainsKey("IsAnyFormsInCategory") ? bool.Parse(parameters["IsAnyFormsInCategory"]) : (bool?)null;
                if (this.isAnyFormsInCategory.HasValue && !this.isAnyFormsInCategory.Value)
                {
                    XElement sPFormPlugin = new XElement("FormPlugin");
                    sPFormPlugin.Add(new XElement("Name", Resources.SharePointUserTask_Name));
                    sPFormPlugin.Add(new XElement("Description", Resources.SharePointUserTask_Description));
                    sPFormPlugin.Add(new XElement("Target", "Activity"));
                    sPFormPlugin.Add(new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.SharePointClientEvent.bin"));
                    XElement sPPopupPlugins = new XElement("PopupPlugins");
                    sPPopupPlugins.Add(new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.SharePointClientEvent.Page1"));
                    sPFormPlugin.Add(sPPopupPlugins);
                    sPFormPlugin.Add(new XElement("Validator"));
                    sPFormPlugin.Add(new XElement("InitData"));
                    XElement sPEventWizard = new XElement("EventWizard");
                    XElement sPAssembly = new XElement("Assembly", "SourceCode.WebDesigner.Authoring.ClientEventForms, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d");
                    XElement sPClass = new XElement("Class", "SourceCode.WebDesigner.Authoring.ClientEvent.DefaultClientEvent");
                    sPEventWizard.Add(sPAssembly);
                    sPEventWizard.Add(sPClass);
                    sPFormPlugin.Add(sPEventWizard);
                    XElement sPImages = new XElement("Images");
                    sPImages.Add(new XElement("Wizard", "SharePointTask64.png"));
                    sPImages.Add(new XElement("Default", "SharePointTask32_Orange.png"));
                    sPImages.Add(new XElement("Originator", "SharePointTask32_Green.png"));
                    sPImages.Add(new XElement("Manager", "SharePointTask32_Red.png"));
                    sPFormPlugin.Add(sPImages);
                    doc.Add(sPFormPlugin);
                }
                else
                {
                    formPlugin = new XElement("FormPlugin");
                    formPlugin.Add(new XElement("Target", "Activity"));
                    formPlugin.Add(new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.Forms.bin"));
                    XElement popupPlugins = new XElement("PopupPlugins");
                    popupPlugins.Add(new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Page1"));
                    popupPlugins.Add(new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Page2"));
                    formPlugin.Add(popupPlugins);
                    formPlugin.Add(new XElement("Validator", "SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Validator"));
                    formPlugin.Add(new XElement("InitData"));
                    formPlugin.Add(new XElement("Name", Resources.SmartFormsUserTask_Name));
                    formPlugin.Add(new XElement("Description", Resources.SmartFormsUserTask_Description));
                    XElement images = new XElement("Images");
                    images.Add(new XElement("Wizard", "FormsUserTask64_orange.png"));
                    images.Add(new XElement("Default", "FormsUserTask32_orange.png"));
                    images.Add(new XElement("Originator", "FormsUserTask32_green.png"));
                    images.Add(new XElement("Manager", "FormsUserTask32_red.png"));
                    formPlugin.Add(images);
                    doc.Add(formPlugin);
                }

                // The process Settings plugin is added only when the workflow is neither
                // event-started nor manual. Its AutoConfigure child, when present, comes before
                // InitData.
                if (!isEvent && !isManual)
                {
                    XElement settings = new XElement("Settings");
                    settings.Add(new XElement("Target", "Process"));
                    settings.Add(new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.Forms.bin"));
                    XElement popupPlugins2 = new XElement("PopupPlugins");
                    popupPlugins2.Add(new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins.Page1"));
                    popupPlugins2.Add(new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins.Page2"));
                    settings.Add(popupPlugins2);
                    settings.Add(new XElement("Validator", "SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins.Validator"));
                    if (isAutoConfigure)
                        settings.Add(new XElement("AutoConfigure", "SourceCode.WebDesigner.DesignerPlugin.Forms.AutoConfigure.SettingsPluginAutoConfigure"));
                    settings.Add(new XElement("InitData"));
                    doc.Add(settings);
                }

                // Both event and manual starts pass the fixed "Events" value, so the SharePoint
                // helper cannot tell them apart from this call.
                if (isEvent || isManual)
                {
                    SharePoint15.Implementation.CollectDesignerAddinsForSharePoint(doc, contextType, "Events", isAutoConfigure);
                }
                else
                {
                    XElement mainElement = new XElement("MainScreenSettings",
                                                        new XElement("Target", "Process"), new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.Forms.bin"),
                                                        new XElement("PopupPlugins", new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.Forms.MainScreenSettingsPluginControl")),
                                                        new XElement("Validator", "SourceCode.WebDesigner.DesignerPlugin.Forms.MainScreenSettingsValidator"));

                    if (isAutoConfigure)
                        mainElement.Add(new XElement("AutoConfigure", "SourceCode.WebDesigner.DesignerPlugin.Forms.AutoConfigure.MainSettingsPluginAutoConfigure"));

                    // The designer context type is passed to the main-screen plugin as an
                    // attribute on its empty InitData element.
                    XElement initDataMainElement = new XElement("InitData", "");
                    XAttribute contextTypeAtt = new XAttribute("contextType", contextType);
                    initDataMainElement.Add(contextTypeAtt);
                    mainElement.Add(initDataMainElement);
                    doc.Add(mainElement);
                }

                // The escalation email, client email, process rights and escalation plugins are
                // added on every path. Unlike the blocks above, they carry Target as an attribute
                // rather than as a child element.
                XElement escEmail = new XElement("EscalationEmail", new XAttribute("Target", "Process"),
                                                 new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.General.bin"), new XElement("PopupPlugins", new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.General.Client.EscalationEmail")),
                                                 new XElement("Validator", ""), new XElement("InitData", ""));
                doc.Add(escEmail);

                XElement emailNotifications = new XElement("ClientEmail", new XAttribute("Target", "Process"),
                                                           new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.General.bin"), new XElement("PopupPlugins", new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.General.Client.EmailNotifications")),
                                                           new XElement("Validator", ""), new XElement("InitData", ""));

                doc.Add(emailNotifications);

                XElement procRights = new XElement("ProcessRights", new XAttribute("Target", "Process"),
                                                   new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.General.bin"), new XElement("PopupPlugins", new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.General.ProcessRights.ProcessRightsControl")));

                // AutoConfigure is added before Validator and InitData, so with auto-configure on,
                // the child order is File, PopupPlugins, AutoConfigure, Validator, InitData.
                if (isAutoConfigure)
                    procRights.Add(new XElement("AutoConfigure", "SourceCode.WebDesigner.DesignerPlugin.General.ProcessRights.ProcessRightsAutoConfigure"));

                procRights.Add(new XElement("Validator", "SourceCode.WebDesigner.DesignerPlugin.General.ProcessRights.ProcessRightsValidator"), new XElement("InitData", ""));
                doc.Add(procRights);

                XElement escalations = new XElement("Escalations", new XAttribute("Target", "Process"),
                                                    new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.General.bin"), new XElement("PopupPlugins", new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.General.Escalations.AddEscalations")),
                                                    new XElement("Validator", ""), new XElement("InitData", ""));
                doc.Add(escalations);

                // The load preprocessor and deploy validator come from the forms binary on the
                // plain path and from the SharePoint15 binary when the workflow is event-started
                // or manual.
                if (!isEvent && !isManual)
                {
                    XElement lpp = new XElement("ProcessLoadPreprocessor");
                    lpp.Add(new XElement("Target", "Process"));
                    lpp.Add(new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.Forms.bin"));
                    lpp.Add(new XElement("PopupPlugins", new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.Forms.LoadPreProcessor.LoadPreProcessor")));
                    lpp.Add(new XElement("Validator"));
                    lpp.Add(new XElement("InitData"));
                    doc.Add(lpp);

                    XElement pdv = new XElement("ProcessDeployValidation");
                    pdv.Add(new XElement("Target", "Process"));
                    pdv.Add(new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.Forms.bin"));
                    pdv.Add(new XElement("PopupPlugins"));
                    pdv.Add(new XElement("Validator", "SourceCode.WebDesigner.DesignerPlugin.Forms.DeployValidator"));
                    pdv.Add(new XElement("InitData"));
                    doc.Add(pdv);
                }
                else
                {
                    XElement lpp = new XElement("ProcessLoadPreprocessor");
                    lpp.Add(new XElement("Target", "Process"));
                    lpp.Add(new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.bin"));
                    lpp.Add(new XElement("PopupPlugins", new XElement("PopupPlugin", "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.LoadPreProcessor")));
                    lpp.Add(new XElement("Validator"));
                    lpp.Add(new XElement("InitData"));
                    doc.Add(lpp);

                    XElement pdv = new XElement("ProcessDeployValidation");
                    pdv.Add(new XElement("Target", "Process"));
                    pdv.Add(new XElement("File", "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.bin"));
                    pdv.Add(new XElement("PopupPlugins"));
                    pdv.Add(new XElement("Validator", "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.DeployValidator"));
                    pdv.Add(new XElement("InitData"));
                    doc.Add(pdv);
                }

                result = doc.ToString();
            }
            catch (Exception ex)
            {
                // Setting InnerText through XmlDocument escapes characters such as "<" or "&" in
                // the message, so the error stays well-formed XML.
                XmlDocument xResult = new XmlDocument();
                xResult.LoadXml("<Error></Error>");
                xResult.SelectSingleNode("/Error").InnerText = ex.Message.ToString();
                result = xResult.OuterXml;
            }
            finally
            {
                doc = null;
            }
            return result;
        }

        #endregion
    }
}
