using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// Used by the InfoPath design constructs to store deployment information
    /// </summary>
    public class FormTemplateObject : IDisposable
    {

        private bool _isLoaded = false;
        private FormTemplateLocations _location = FormTemplateLocations.NotSet;
        private string _path = String.Empty;
        private string _spSiteUrl = string.Empty;
        private string _formLibraryTitle = string.Empty;
        private string _contentTypeName = string.Empty;
        private bool _deployElsewhere = false;
        private FormTemplateLocations _deploymentLocation = FormTemplateLocations.NotSet;
        private string _deploymentPath = String.Empty;
        private string _deploymentSPSiteUrl = string.Empty;
        private string _deploymentSPSiteUrlDescription = string.Empty;
        private string _deploymentFormLibraryTitle = string.Empty;
        private bool _deployBrowserEnable = false;
        private bool _addAsContentType = false;
        private bool _openAsWebPage = false;
        private string _deploymentFileVersion = string.Empty;
        private bool _useTaskPane = false;
        private bool _showViewProcessFlowLink = false;
        private bool _showCachedFlow = false;
        private bool _disableSubmitButton = false;
        private string _defaultView = string.Empty;
        private string _processName = string.Empty;
        private string _projectName = String.Empty;
        private string _folioField = string.Empty;
        private string _xmlFieldName = String.Empty;
        private string _k2Server = string.Empty;
        private string _k2ServerDescription = string.Empty;
        private string _sharePointEnvironmentLibraryUrl = string.Empty;
        private string _sharePoinEnvironmentLibraryUrlDescription = string.Empty;
        private InfoPathWebService _service = null;
        private string _infoPathWebServiceSiteUrlFieldDescription = string.Empty;
        private bool _clearWorkflowActionsOnOpen = false;
        private bool _useSmartObjects = false;
        private InfoPathSOMethodCollection _currentSOMethods = null;
        private InfoPathSOMethodCollection _soMethods = null;
        private List<TaskActionControlObject> _taskActionControls = null;
        private string _soServer = string.Empty;
        private int _soPort = -1;
        private string _name = string.Empty;
        private CredentialCache _credentials = null;
        private FormTemplateItem _fti = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTemplateObject"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public FormTemplateObject(FormTemplateItem item) {
            // The item is kept only for the Item property. Objects built from XML leave Item null.
            _fti = item;
            LoadData(item);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTemplateObject"/> class.
        /// </summary>
        /// <param name="itemAsXml">The item AS XML.</param>
        /// <param name="credentials">The credentials.</param>
        public FormTemplateObject(XmlElement itemAsXml, CredentialCache credentials) {
            // Settings come only from the XML and the given credentials. Item stays null.
            LoadData(itemAsXml, credentials);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is loaded.
        /// </summary>
        /// <value><c>true</c> if this instance is loaded; otherwise, <c>false</c>.</value>
        public bool IsLoaded {
            get { return _isLoaded; }
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>The location.</value>
        public FormTemplateLocations Location {
            get { return _location; }
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path {
            get { return _path; }
        }

        /// <summary>
        /// Gets the SP site URL.
        /// </summary>
        /// <value>The SP site URL.</value>
        public string SPSiteUrl {
            get { return _spSiteUrl; }
        }

        /// <summary>
        /// Gets the title of the form library.
        /// </summary>
        /// <value>The title of the form library.</value>
        public string FormLibraryTitle {
            get { return _formLibraryTitle; }
        }

        /// <summary>
        /// Gets the name of the content type.
        /// </summary>
        /// <value>The name of the content type.</value>
        public string ContentTypeName {
            get { return _contentTypeName; }
        }

        /// <summary>
        /// Gets the deployment file version.
        /// </summary>
        /// <value>The deployment file version.</value>
        public string DeploymentFileVersion {
            get { return _deploymentFileVersion; }
        }

        /// <summary>
        /// Gets a value indicating whether [deploy else where].
        /// </summary>
        /// <value><c>true</c> if [deploy else where]; otherwise, <c>false</c>.</value>
        public bool DeployElseWhere {
            get { return _deployElsewhere; }
        }

        /// <summary>
        /// Gets the deployment location.
        /// </summary>
        /// <value>The deployment location.</value>
        public FormTemplateLocations DeploymentLocation {
            get { return _deploymentLocation; }
        }

        /// <summary>
        /// Gets the deployment path.
        /// </summary>
        /// <value>The deployment path.</value>
        public string DeploymentPath {
            get { return _deploymentPath; }
        }

        /// <summary>
        /// Gets the deployment SP site URL.
        /// </summary>
        /// <value>The deployment SP site URL.</value>
        public string DeploymentSPSiteUrl {
            get { return _deploymentSPSiteUrl; }
        }

        /// <summary>
        /// Gets the deployment SP site URL description.
        /// </summary>
        /// <value>The deployment SP site URL description.</value>
        public string DeploymentSPSiteUrlDescription {
            get { return _deploymentSPSiteUrlDescription; }
        }

        /// <summary>
        /// Gets the title of the deployment form library.
        /// </summary>
        /// <value>The title of the deployment form library.</value>
        public string DeploymentFormLibraryTitle {
            get { return _deploymentFormLibraryTitle; }
        }

        /// <summary>
        /// Gets a value indicating whether [deploy browser enable].
        /// </summary>
        /// <value><c>true</c> if [deploy browser enable]; otherwise, <c>false</c>.</value>
        public bool DeployBrowserEnable {
            get { return _deployBrowserEnable; }
        }

        /// <summary>
        /// Gets a value indicating whether [add as content type].
        /// </summary>
        /// <value><c>true</c> if [add as content type]; otherwise, <c>false</c>.</value>
        public bool AddAsContentType {
            get { return _addAsContentType; }
        }

        /// <summary>
        /// Gets a value indicating whether [open as web page].
        /// </summary>
        /// <value><c>true</c> if [open as web page]; otherwise, <c>false</c>.</value>
        public bool OpenAsWebPage {
            get { return _openAsWebPage; }
        }

        /// <summary>
        /// Gets a value indicating whether [use task pane].
        /// </summary>
        /// <value><c>true</c> if [use task pane]; otherwise, <c>false</c>.</value>
        public bool UseTaskPane {
            get { return _useTaskPane; }
        }

        /// <summary>
        /// Gets a value indicating whether [show view process flow link].
        /// </summary>
        /// <value><c>true</c> if [show view process flow link]; otherwise, <c>false</c>.</value>
        public bool ShowViewProcessFlowLink {
            get { return _showViewProcessFlowLink; }
        }

        /// <summary>
        /// Gets a value indicating whether [show cached flow].
        /// </summary>
        /// <value><c>true</c> if [show cached flow]; otherwise, <c>false</c>.</value>
        public bool ShowCachedFlow {
            get { return _showCachedFlow; }
        }

        /// <summary>
        /// Gets a value indicating whether [disable submit button].
        /// </summary>
        /// <value><c>true</c> if [disable submit button]; otherwise, <c>false</c>.</value>
        public bool DisableSubmitButton {
            get { return _disableSubmitButton; }
        }

        /// <summary>
        /// Gets the default view.
        /// </summary>
        /// <value>The default view.</value>
        public string DefaultView {
            get { return _defaultView; }
        }

        /// <summary>
        /// Gets the name of the process.
        /// </summary>
        /// <value>The name of the process.</value>
        public string ProcessName {
            get { return _processName; }
        }

        /// <summary>
        /// Gets the name of the project.
        /// </summary>
        /// <value>The name of the project.</value>
        public string ProjectName {
            get { return _projectName; }
        }

        /// <summary>
        /// Gets the folio field.
        /// </summary>
        /// <value>The folio field.</value>
        public string FolioField {
            get { return _folioField; }
        }

        /// <summary>
        /// Gets the name of the XML field.
        /// </summary>
        /// <value>The name of the XML field.</value>
        public string XmlFieldName {
            get { return _xmlFieldName; }
        }

        /// <summary>
        /// Gets the CALRELIO server.
        /// </summary>
        /// <value>The CALRELIO server.</value>
        public string K2Server {
            get { return _k2Server; }
        }

        /// <summary>
        /// Gets the CALRELIO server description.
        /// </summary>
        /// <value>The CALRELIO server description.</value>
        public string K2ServerDescription {
            get { return _k2ServerDescription; }
        }

        /// <summary>
        /// Gets the share point environment library URL.
        /// </summary>
        /// <value>The share point environment library URL.</value>
        public string SharePointEnvironmentLibraryUrl {
            get { return _sharePointEnvironmentLibraryUrl; }
        }

        /// <summary>
        /// Gets the share point environment library URL description.
        /// </summary>
        /// <value>The share point environment library URL description.</value>
        public string SharePointEnvironmentLibraryUrlDescription {
            get { return _sharePoinEnvironmentLibraryUrlDescription; }
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <value>The service.</value>
        public InfoPathWebService Service {
            get { return _service; }
        }

        /// <summary>
        /// Gets the info path web service site URL field description.
        /// </summary>
        /// <value>The info path web service site URL field description.</value>
        public string InfoPathWebServiceSiteUrlFieldDescription {
            get { return _infoPathWebServiceSiteUrlFieldDescription; }
        }

        /// <summary>
        /// Gets a value indicating whether [clear workflow actions on open].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [clear workflow actions on open]; otherwise, <c>false</c>.
        /// </value>
        public bool ClearWorkflowActionsOnOpen {
            get { return _clearWorkflowActionsOnOpen; }
        }

        /// <summary>
        /// Gets a value indicating whether [use smart objects].
        /// </summary>
        /// <value><c>true</c> if [use smart objects]; otherwise, <c>false</c>.</value>
        public bool UseSmartObjects {
            get { return _useSmartObjects; }
        }

        /// <summary>
        /// Gets the SO server.
        /// </summary>
        /// <value>The SO server.</value>
        public string SOServer {
            get { return _soServer; }
        }

        /// <summary>
        /// Gets the SO port.
        /// </summary>
        /// <value>The SO port.</value>
        public int SOPort {
            get { return _soPort; }
        }

        /// <summary>
        /// Gets the current SO methods.
        /// </summary>
        /// <value>The current SO methods.</value>
        public InfoPathSOMethodCollection CurrentSOMethods {
            get { return _currentSOMethods; }
        }

        /// <summary>
        /// Gets the SO methods.
        /// </summary>
        /// <value>The SO methods.</value>
        public InfoPathSOMethodCollection SOMethods {
            get { return _soMethods; }
        }

        /// <summary>
        /// Gets the task action controls.
        /// </summary>
        /// <value>The task action controls.</value>
        public List<TaskActionControlObject> TaskActionControls {
            get { return _taskActionControls; }
        }

        /// <summary>
        /// Gets the name as set inside the XML.
        /// </summary>
        /// <value>The name.</value>
        public string Name {
            get { return _name; }
        }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <value>The credentials.</value>
        public CredentialCache Credentials {
            get { return _credentials; }
        }

        /// <summary>
        /// Gets the FormTemplateItem underlying this FormTemplateObject
        /// </summary>
        public FormTemplateItem Item {
            get { return _fti; }
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="item">The item.</param>
        private void LoadData(FormTemplateItem item) {
            // The flag is cleared first, so if loading throws partway, IsLoaded reports false.
            _isLoaded = false;
            if (item == null) {
                throw new ArgumentNullException("item");
            }

            // Credentials come from the item here, while the XML constructor requires them to be
            // passed in and rejects null.
            _credentials = item.Credentials;

            _location = item.Location;
            // The literal "NotSet" is treated as no value, so the field keeps its empty-string
            // default instead of storing that word.
            if (item.Path != null && item.Path.DesignTimeValue.CompareTo("NotSet") != 0) {
                _path = item.Path.DesignTimeValue.Trim();
            }
            if (item.SPSiteUrl != null && item.SPSiteUrl.DesignTimeValue.CompareTo("NotSet") != 0) {
                _spSiteUrl = item.SPSiteUrl.DesignTimeValue.Trim();
            }
            if (item.FormLibraryTitle != null && item.FormLibraryTitle.DesignTimeValue.CompareTo("NotSet") != 0) {
                _formLibraryTitle = item.FormLibraryTitle.DesignTimeValue.Trim();
            }
            if (item.ContentTypeName != null && item.ContentTypeName.DesignTimeValue.CompareTo("NotSet") != 0) {
                _contentTypeName = item.ContentTypeName.DesignTimeValue.Trim();
            }
            if (item.DeploymentFileVersion != null) {
                _deploymentFileVersion = item.DeploymentFileVersion;
            }
            _deployElsewhere = item.DeployElsewhere;
            _deploymentLocation = item.DeploymentLocation;
            // Unlike the source settings above, the deployment values have no "NotSet" check and
            // are copied whenever the field exists.
            if (item.DeploymentPath != null) {
                _deploymentPath = item.DeploymentPath.DesignTimeValue.Trim();
            }
            if (item.DeploymentSPSiteUrl != null) {
                _deploymentSPSiteUrl = item.DeploymentSPSiteUrl.DesignTimeValue;
                // The description records the field's parts as XML, so the makeup of the URL is
                // kept alongside its design-time value.
                _deploymentSPSiteUrlDescription = GetK2FieldTypedValuePairsAsXml(item.DeploymentSPSiteUrl);
            }
            if (item.DeploymentFormLibraryTitle != null) {
                _deploymentFormLibraryTitle = item.DeploymentFormLibraryTitle.DesignTimeValue.Trim();
            }
            _deployBrowserEnable = item.DeployBrowserEnable;
            _addAsContentType = item.AddAsContentType;
            _openAsWebPage = item.OpenAsWebPage;
            _useTaskPane = item.UseTaskPane;
            _showViewProcessFlowLink = item.ShowViewProcessFlowLink;
            _showCachedFlow = item.ShowCachedFlow;
            _disableSubmitButton = item.DisableSubmitButton;
            _defaultView = item.DefaultView;
            _processName = item.ProcessName;
            _projectName = item.ProjectName;
            _folioField = item.FolioField;
            _xmlFieldName = item.XmlFieldName;

            string siteUrlValue = string.Empty;
            // This starts as an empty field, so the description written below has no parts unless
            // one of the branches fills it in.
            K2Field infoPathWebServiceSiteUrl = new K2Field();

            // Only a custom location or the InfoPath 2007 template location takes the web service
            // site URL straight from the item. Every other location derives it from the deployment
            // site URL, unless that URL is empty.
            if (item.DeploymentLocation == FormTemplateLocations.UseCustom || item.DeploymentLocation == FormTemplateLocations.InfoPath2007Template) {
                if (item.InfoPathWebServiceSiteUrl != null) {
                    siteUrlValue = item.InfoPathWebServiceSiteUrl.DesignTimeValue;
                }
                infoPathWebServiceSiteUrl = item.InfoPathWebServiceSiteUrl;
            }
            else {
                if (string.IsNullOrEmpty(_deploymentSPSiteUrl)) {
                    siteUrlValue = item.InfoPathWebServiceSiteUrl.DesignTimeValue;
                    infoPathWebServiceSiteUrl = item.InfoPathWebServiceSiteUrl;
                }
                else {
                    // The suffix goes on the deployment site URL as stored, without trimming. For
                    // example, a deployment site value S gives a service URL of S +
                    // "/_layouts/CALRELIO".
                    siteUrlValue = _deploymentSPSiteUrl + "/_layouts/CALRELIO";
                    // The description field is built from the same parts plus a literal suffix
                    // part, so the saved description describes the derived URL and not the item's
                    // own service URL field.
                    infoPathWebServiceSiteUrl.Parts.AddRange(item.DeploymentSPSiteUrl.Parts.ToArray());
                    infoPathWebServiceSiteUrl.Parts.Add(new ValueTypePart("/_layouts/CALRELIO"));
                }
            }

            // A service object is always created, even with an empty URL, so GetAsXml can read its
            // SiteUrl after any successful load.
            _service = new InfoPathWebService(siteUrlValue);
            _infoPathWebServiceSiteUrlFieldDescription = GetK2FieldTypedValuePairsAsXml(infoPathWebServiceSiteUrl);
            if (item.K2Server != null) {
                _k2Server = item.K2Server.DesignTimeValue;
                // The server description is stored in the same part XML format as the other
                // descriptions.
                _k2ServerDescription = GetK2FieldTypedValuePairsAsXml(item.K2Server);
            }
            if (item.SharePointEnvironmentLibraryUrl != null) {
                _sharePointEnvironmentLibraryUrl = item.SharePointEnvironmentLibraryUrl.DesignTimeValue;
                _sharePoinEnvironmentLibraryUrlDescription = GetK2FieldTypedValuePairsAsXml(item.SharePointEnvironmentLibraryUrl);
            }
            _clearWorkflowActionsOnOpen = item.ClearWorkflowActionsOnOpen;
            _useSmartObjects = item.UseSmartObjects;
            if (item.SmartObjectServerName != null) {
                _soServer = item.SmartObjectServerName.DesignTimeValue.Trim();
            }
            // If the port field is absent, _soPort stays at -1. If it is present but not an
            // integer, TryParse leaves 0, which is then replaced by 5555. For example, "8080"
            // gives 8080 and "abc" gives 5555.
            if (item.SmartObjectServerPort != null && !int.TryParse(item.SmartObjectServerPort.DesignTimeValue.Trim(), out _soPort)) {
                _soPort = 5555;
            }
            // The current SmartObject methods always start as a new empty collection owned by this
            // object. Only SOMethods carries loaded data.
            _currentSOMethods = new InfoPathSOMethodCollection();
            _soMethods = item.SOMethods;

            // Each designer control is wrapped in a new object, so later changes to this list do
            // not touch the item's collection.
            _taskActionControls = new List<TaskActionControlObject>();
            foreach (TaskActionControl tac in item.TaskActionControls) {
                _taskActionControls.Add(new TaskActionControlObject(tac));
            }
            _name = item.Name;

            _isLoaded = true;
        }

        /// <summary>
        /// Gets the field parts as XML.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        private String GetK2FieldTypedValuePairsAsXml(K2Field field) {
            // This produces <K2Field> holding one <K2FieldPart> per part, each with the part's
            // full runtime type name and its text. A field with no parts gives an empty
            // <K2Field/>.
            StringWriter sw = new StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(sw);
            xtw.WriteStartElement("K2Field");
            foreach (K2FieldPart fp in field.Parts) {
                xtw.WriteStartElement("K2FieldPart");
                    xtw.WriteElementString("Type", fp.GetType().ToString());
                    xtw.WriteElementString("Value", fp.Text);
                xtw.WriteEndElement();
            }
            xtw.WriteEndElement();
            return sw.ToString();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="itemAsXml">The item as XML.</param>
        /// <param name="credentials">The credentials.</param>
        private void LoadData(XmlNode itemAsXml, CredentialCache credentials) {
            // The flag is cleared first, so a failed load leaves IsLoaded false.
            _isLoaded = false;
            if (itemAsXml == null) {
                throw new ArgumentNullException("itemAsXml");
            }
            if (credentials == null) {
                throw new ArgumentNullException("credentials");
            }
            _credentials = credentials;

            XmlDocument xmlDoc = new XmlDocument();
            // The node is imported into a fresh document so that tag searches and DocumentElement
            // cover only this item and not the document it came from.
            xmlDoc.AppendChild(xmlDoc.ImportNode(itemAsXml, true));

            // Location is read through the helper, so a missing, repeated or unrecognised value
            // becomes NotSet instead of throwing.
            _location = GetLocationFromString(LoadStringFromElement(xmlDoc, "location"));

            // GetElementsByTagName searches every descendant, so each setting is read only when
            // its tag occurs exactly once anywhere in the imported tree. A missing or repeated tag
            // leaves the field at its default.
            XmlNodeList xml = xmlDoc.GetElementsByTagName("path");
            if (xml != null && xml.Count == 1) {
                _path = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("spSiteUrl");
            if (xml != null && xml.Count == 1) {
                _spSiteUrl = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("formLibraryTitle");
            if (xml != null && xml.Count == 1) {
                _formLibraryTitle = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("contentTypeName");
            if (xml != null && xml.Count == 1) {
                _contentTypeName = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("deploymentLocation");
            if (xml != null && xml.Count == 1) {
                // The deployment location follows the same name-only parsing rule as the location
                // above.
                _deploymentLocation = GetLocationFromString(xml[0].InnerText);
            }
            xml = xmlDoc.GetElementsByTagName("deployElsewhere");
            if (xml != null && xml.Count == 1) {
                // When the text is not "True" or "False" (in any case), Boolean.TryParse writes
                // false. A malformed flag therefore resets to false rather than keeping its
                // previous value.
                Boolean.TryParse(xml[0].InnerText, out _deployElsewhere);
            }
            xml = xmlDoc.GetElementsByTagName("deploymentPath");
            if (xml != null && xml.Count == 1) {
                _deploymentPath = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("deploymentSPSiteUrl");
            if (xml != null && xml.Count == 1) {
                _deploymentSPSiteUrl = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("deploymentSPSiteUrlDescription");
            if (xml != null && xml.Count == 1) {
                _deploymentSPSiteUrlDescription = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("deploymentFormLibraryTitle");
            if (xml != null && xml.Count == 1) {
                _deploymentFormLibraryTitle = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("deployBrowserEnable");
            if (xml != null && xml.Count == 1) {
                Boolean.TryParse(xml[0].InnerText, out _deployBrowserEnable);
            }
            xml = xmlDoc.GetElementsByTagName("addAsContentType");
            if (xml != null && xml.Count == 1) {
                Boolean.TryParse(xml[0].InnerText, out _addAsContentType);
            }
            xml = xmlDoc.GetElementsByTagName("openAsWebPage");
            if (xml != null && xml.Count == 1) {
                Boolean.TryParse(xml[0].InnerText, out _openAsWebPage);
            }
            xml = xmlDoc.GetElementsByTagName("deploymentFileVersion");
            if (xml != null && xml.Count == 1) {
                _deploymentFileVersion = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("useTaskPane");
            if (xml != null && xml.Count == 1) {
                Boolean.TryParse(xml[0].InnerText, out _useTaskPane);
            }
            xml = xmlDoc.GetElementsByTagName("showViewProcessFlowLink");
            if (xml != null && xml.Count == 1) {
                Boolean.TryParse(xml[0].InnerText, out _showViewProcessFlowLink);
            }
            xml = xmlDoc.GetElementsByTagName("showCachedFlow");
            if (xml != null && xml.Count == 1) {
                Boolean.TryParse(xml[0].InnerText, out _showCachedFlow);
            }
            xml = xmlDoc.GetElementsByTagName("disableSubmitButton");
            if (xml != null && xml.Count == 1) {
                Boolean.TryParse(xml[0].InnerText, out _disableSubmitButton);
            }
            xml = xmlDoc.GetElementsByTagName("defaultView");
            if (xml != null && xml.Count == 1) {
                _defaultView = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("k2Server");
            if (xml != null && xml.Count == 1) {
                _k2Server = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("k2ServerDescription");
            if (xml != null && xml.Count == 1) {
                _k2ServerDescription = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("sharePointEnvironmentLibraryUrl");
            if (xml != null && xml.Count == 1) {
                _sharePointEnvironmentLibraryUrl = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("sharePoinEnvironmentLibraryUrlDescription");
            if (xml != null && xml.Count == 1) {
                _sharePoinEnvironmentLibraryUrlDescription = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("processName");
            if (xml != null && xml.Count == 1) {
                _processName = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("projectName");
            if (xml != null && xml.Count == 1) {
                _projectName = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("folioField");
            if (xml != null && xml.Count == 1) {
                _folioField = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("xmlFieldName");
            if (xml != null && xml.Count == 1) {
                _xmlFieldName = xml[0].InnerText;
            }
            // The description is read only when the URL element is present. Without the URL, the
            // service gets an empty site URL and the description stays empty.
            xml = xmlDoc.GetElementsByTagName("infoPathWebServiceSiteUrl");
            if (xml != null && xml.Count == 1) {
                _service = new InfoPathWebService(xml[0].InnerText);
                xml = xmlDoc.GetElementsByTagName("infoPathWebServiceSiteUrlDescription");
                if (xml != null && xml.Count == 1) {
                    _infoPathWebServiceSiteUrlFieldDescription = xml[0].InnerText;
                }
            }
            else {
                // An empty site URL keeps _service non-null for the same reason as in the item
                // loader.
                _service = new InfoPathWebService(string.Empty);
            }
            xml = xmlDoc.GetElementsByTagName("clearWorkflowActionsOnOpen");
            if (xml != null && xml.Count == 1) {
                Boolean.TryParse(xml[0].InnerText, out _clearWorkflowActionsOnOpen);
            }
            xml = xmlDoc.GetElementsByTagName("useSmartObjects");
            if (xml != null && xml.Count == 1) {
                Boolean.TryParse(xml[0].InnerText, out _useSmartObjects);
            }
            xml = xmlDoc.GetElementsByTagName("soServer");
            if (xml != null && xml.Count == 1) {
                _soServer = xml[0].InnerText;
            }
            xml = xmlDoc.GetElementsByTagName("soPort");
            // This uses the same port rule as the item loader: a missing element keeps -1, and
            // unparsable text becomes 5555. Unlike the item path, the text is not trimmed first,
            // so " 8080 " fails to parse and gives 5555.
            if (xml != null && xml.Count == 1 && !int.TryParse(xml[0].InnerText, out _soPort)) {
                _soPort = 5555;
            }
            // The current methods are always reset to empty, whatever the XML holds.
            _currentSOMethods = new InfoPathSOMethodCollection();
            // When soMethods is absent, _soMethods stays null. An empty element also yields null,
            // which matches GetAsString writing an empty string for null, so a null collection
            // survives a save and reload.
            xml = xmlDoc.GetElementsByTagName("soMethods");
            if (xml != null && xml.Count == 1) {
                _soMethods = GetSOMethodsFromString(xml[0].InnerText);
            }

            // Only element children become controls; text, whitespace and comment nodes between
            // them are skipped. Without this element, _taskActionControls is left as it was.
            xml = xmlDoc.GetElementsByTagName("taskActionControls");
            if (xml != null && xml.Count == 1) {
                _taskActionControls = new List<TaskActionControlObject>();
                foreach (XmlNode node in xml[0].ChildNodes) {
                    if (node is XmlElement) {
                        _taskActionControls.Add(new TaskActionControlObject(node as XmlElement));
                    }
                }
            }
            // The name is read from the root of the imported tree, the same place GetAsXml writes
            // it.
            XmlAttribute xmlAttributeHolder = xmlDoc.DocumentElement.Attributes["name"];
            if (xmlAttributeHolder != null) {
                _name = xmlAttributeHolder.Value;
            }

            _isLoaded = true;
        }

        /// <summary>
        /// Loads the string from element.
        /// </summary>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <returns></returns>
        private string LoadStringFromElement(XmlDocument xmlDoc, string nodeName) {
            // This returns an empty string when the tag is missing or occurs more than once, and
            // GetLocationFromString maps that to NotSet.
            string retVal = "";
            LoadFromElement(xmlDoc, nodeName
                , delegate(XmlNodeList elems) {
                retVal = elems[0].InnerText;
            }
            );
            return retVal;
        }

        /// <summary>
        /// Loads from element.
        /// </summary>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="action">The action.</param>
        private void LoadFromElement(XmlDocument xmlDoc, string tagName, Action<XmlNodeList> action) {
            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(tagName);
            // The action runs only for exactly one match, so it may always index the first
            // element.
            if (xmlNodeList != null && xmlNodeList.Count == 1) {
                action(xmlNodeList);
            }
        }

        /// <summary>
        /// Gets as string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string GetAsString(PersistableObject value) {
            // A null collection is written as an empty string, which GetSOMethodsFromString maps
            // back to null.
            if (value == null) {
                return string.Empty;
            }
            using (MemoryStream ms = new MemoryStream()) {
                SerializationInfoProvider sip = new SerializationInfoProvider();
                sip.Save(value, ms);
                // The stream must be rewound after saving, or the reader would start at the end
                // and return an empty string.
                ms.Position = 0;
                using (StreamReader sr = new StreamReader(ms)) {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Gets the SO methods from string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private InfoPathSOMethodCollection GetSOMethodsFromString(string value) {
            // Empty or missing text means no SmartObject methods were saved.
            if (string.IsNullOrEmpty(value)) {
                return null;
            }
            // The serialized text is turned into bytes with ASCII, so only characters in the ASCII
            // range come through unchanged.
            byte[] buf = Encoding.ASCII.GetBytes(value);

            using (MemoryStream ms = new MemoryStream(buf, 0, buf.Length)) {
                SerializationInfoProvider sip = new SerializationInfoProvider();
                // Anything that does not load as an InfoPathSOMethodCollection comes back as null
                // instead of throwing a cast error.
                return sip.Load(ms) as InfoPathSOMethodCollection;
            }
        }

        /// <summary>
        /// Gets as string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private string GetAsString(FormTemplateLocations value) {
            // This writes the member name, which is the form GetLocationFromString accepts when
            // the XML is loaded back.
            return Enum.GetName(typeof(FormTemplateLocations), value);
        }

        /// <summary>
        /// Gets the location from string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private FormTemplateLocations GetLocationFromString(string value) {
            // IsDefined with a string is case-sensitive and accepts only member names. So
            // "UseCustom" parses, while "usecustom" or a numeric string gives NotSet. This check
            // also keeps Enum.Parse from throwing.
            if (string.IsNullOrEmpty(value) || !Enum.IsDefined(typeof(FormTemplateLocations), value)) {
                return FormTemplateLocations.NotSet;
            }
            return (FormTemplateLocations)Enum.Parse(typeof(FormTemplateLocations), value);
        }

        /// <summary>
        /// Gets the XML for form template.
        /// </summary>
        /// <returns></returns>
        public XmlElement GetAsXml() {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.AppendChild(doc.CreateElement("formTemplate")) as XmlElement;
            // Elements are created with no namespace so that loading can find them by their plain
            // tag names.
            XmlNode keyNode = doc.CreateNode(XmlNodeType.Element, "location", string.Empty);
            keyNode.InnerText = GetAsString(_location);
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "path", string.Empty);
            keyNode.InnerText = _path;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "spSiteUrl", string.Empty);
            keyNode.InnerText = _spSiteUrl;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "formLibraryTitle", string.Empty);
            keyNode.InnerText = _formLibraryTitle;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "contentTypeName", string.Empty);
            keyNode.InnerText = _contentTypeName;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "deployElsewhere", string.Empty);
            // Booleans are written as "True" or "False", which Boolean.TryParse reads back.
            keyNode.InnerText = _deployElsewhere.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "deploymentLocation", string.Empty);
            keyNode.InnerText = GetAsString(_deploymentLocation);
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "deploymentPath", string.Empty);
            keyNode.InnerText = _deploymentPath;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "deploymentSPSiteUrl", string.Empty);
            keyNode.InnerText = _deploymentSPSiteUrl;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "deploymentFormLibraryTitle", string.Empty);
            keyNode.InnerText = _deploymentFormLibraryTitle;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "deploymentSPSiteUrlDescription", string.Empty);
            keyNode.InnerText = _deploymentSPSiteUrlDescription;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "deployBrowserEnable", string.Empty);
            keyNode.InnerText = _deployBrowserEnable.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "addAsContentType", string.Empty);
            keyNode.InnerText = _addAsContentType.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "openAsWebPage", string.Empty);
            keyNode.InnerText = _openAsWebPage.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "deploymentFileVersion", string.Empty);
            keyNode.InnerText = _deploymentFileVersion;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "useTaskPane", string.Empty);
            keyNode.InnerText = _useTaskPane.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "showCachedFlow", string.Empty);
            keyNode.InnerText = _showCachedFlow.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "showViewProcessFlowLink", string.Empty);
            keyNode.InnerText = _showViewProcessFlowLink.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "disableSubmitButton", string.Empty);
            keyNode.InnerText = _disableSubmitButton.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "defaultView", string.Empty);
            keyNode.InnerText = _defaultView;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "folioField", string.Empty);
            keyNode.InnerText = _folioField;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "xmlFieldName", string.Empty);
            keyNode.InnerText = _xmlFieldName;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "k2Server", string.Empty);
            keyNode.InnerText = _k2Server;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "k2ServerDescription", string.Empty);
            keyNode.InnerText = _k2ServerDescription;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "sharePointEnvironmentLibraryUrl", string.Empty);
            keyNode.InnerText = _sharePointEnvironmentLibraryUrl;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "sharePoinEnvironmentLibraryUrlDescription", string.Empty);
            keyNode.InnerText = _sharePoinEnvironmentLibraryUrlDescription;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "processName", string.Empty);
            keyNode.InnerText = _processName;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "projectName", string.Empty);
            keyNode.InnerText = _projectName;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "infoPathWebServiceSiteUrl", string.Empty);
            // The service's current site URL is persisted, including any derived suffix. The XML
            // loader uses it as is and does not derive it again.
            keyNode.InnerText = _service.SiteUrl;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "infoPathWebServiceSiteUrlDescription", string.Empty);
            keyNode.InnerText = _infoPathWebServiceSiteUrlFieldDescription;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "clearWorkflowActionsOnOpen", string.Empty);
            keyNode.InnerText = _clearWorkflowActionsOnOpen.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "useSmartObjects", string.Empty);
            keyNode.InnerText = _useSmartObjects.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "soServer", string.Empty);
            keyNode.InnerText = _soServer;
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "soPort", string.Empty);
            // The port is written as is, so -1 round-trips as "-1" and is parsed back unchanged.
            keyNode.InnerText = _soPort.ToString();
            root.AppendChild(keyNode);
            keyNode = doc.CreateNode(XmlNodeType.Element, "soMethods", string.Empty);
            keyNode.InnerText = GetAsString(_soMethods);
            root.AppendChild(keyNode);
            // The taskActionControls element is always written, even when there are no controls,
            // so a reload finds exactly one such tag.
            XmlElement taskActionControlsElem = root.AppendChild(doc.CreateElement("taskActionControls")) as XmlElement;
            foreach (TaskActionControlObject tao in _taskActionControls) {
                // Each control's XML belongs to another document, so it must be imported before it
                // can be appended here.
                taskActionControlsElem.AppendChild(doc.ImportNode(tao.GetAsXml(), true));
            }
            // The name goes on the root element as an attribute, which is where the XML loader
            // reads it.
            XmlAttribute xmlAttr = doc.CreateAttribute("name");
            xmlAttr.Value = _name;
            root.Attributes.Append(xmlAttr);
            return root;
        }

        /// <summary>
        /// Regenerates the deployment file version.
        /// </summary>
        public void RegenerateDeploymentFileVersion() {
            // This replaces the version with a newly generated value. Call it when a new
            // deployment file version is wanted, then save with GetAsXml to persist it.
            _deploymentFileVersion = Utilities.CreateUniqueUrnPart();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="FormTemplateObject"/> class.
        /// </summary>
        ~FormTemplateObject() {
            // From the finalizer, only references are cleared. Owned objects are not disposed,
            // because they may already have been finalized.
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose() {
            // Repeated calls do nothing after the first, so Dispose may be called more than once.
            if (_isDisposed) {
                return;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            // Only the SmartObject method collection and the web service are disposed, because
            // this object created both of them while loading. The loaded SOMethods collection and
            // the item are only dropped.
            if (disposing) {
                if (_currentSOMethods != null) {
                    _currentSOMethods.Dispose();
                }
                if (_service != null) {
                    _service.Dispose();
                }
            }
            // After this, most properties return null. Callers must not use the object for
            // GetAsXml once it is disposed.
            _credentials = null;
            _currentSOMethods = null;
            _fti = null;
            _service = null;
            _soMethods = null;
            _taskActionControls = null;
        }

        /// <summary>
        /// This is set by both Dispose and the finalizer, and it guards Dispose against running
        /// twice.
        /// </summary>
        private bool _isDisposed;

        public bool IsDisposed {
            get { return _isDisposed; }
        }
    }
}
