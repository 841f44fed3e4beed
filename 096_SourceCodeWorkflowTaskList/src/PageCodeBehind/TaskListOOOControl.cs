/*
 * Draws an out-of-office panel as hand-built HTML and answers the page's client callbacks. The
 * callbacks load, save and delete a user's out-of-office worklist share and fill a process and
 * activity tree used for exception rules. RaiseCallbackEvent turns the callback argument into a
 * dictionary, PerformOOOAction dispatches on its GenericAction entry, and each branch leaves its
 * reply in _returnResult for GetCallbackResult. Loads render the server's share as a Users/User
 * XML document, and saves read that same shape back and merge it into the share by ID attributes.
 * Tree levels are built as small node documents and run through one shared, lazily compiled XSLT
 * transform.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web.UI.WebControls;
using System.Web.UI;
using SourceCode.Workflow.Management;
using WCField = SourceCode.Workflow.Client.WCField;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Web;
using System.Xml.Xsl;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    /// <summary>
    /// Implements ICallbackEventHandler, so for a client callback aimed at this control ASP.NET
    /// calls RaiseCallbackEvent and then GetCallbackResult on the same instance, with the reply
    /// carried between them in _returnResult. Apart from the static compiled stylesheet, every
    /// field belongs to the instance. Callback parameters copied into fields, such as UserName or
    /// _treeIndent, therefore last only for the request that set them. Properties the page assigns
    /// before rendering (hosts, port, paths, flags) must also be assigned on callback requests,
    /// because the callback branches read them.
    /// </summary>
    public class TaskListOOOControl : CompositeControl, ICallbackEventHandler
    {
        /// <summary>
        /// Server name passed to the workflow client Connection and to WorkflowClient in
        /// LoadOOOSettings and SaveOOOSettings. The management-side helpers and the tree loaders
        /// use _K2HostServer and _K2HostServerPort instead, so these two settings can point at
        /// different endpoints and both may need to be set.
        /// </summary>
        private string _K2Server;
        private string _ImagePath;
        /// <summary>
        /// Opaque value written into the markup as format argument {2} and passed as the second
        /// argument of client handlers such as ShowFilerConfig, addOOOException and
        /// editOOOExceptionSelectedRow. Nothing in this class reads it back.
        /// </summary>
        private string _StateObject;
        /// <summary>
        /// When this is empty, the client-API load and save connect with K2Server alone and work
        /// out the user from the request identity. When it is set, it is passed to Connection.Open
        /// or to the WorkflowClient constructor and no identity lookup happens in those methods.
        /// </summary>
        private string _ConnectionString;
        /// <summary>
        /// Reply text for the current callback. PerformOOOAction assigns it on every path,
        /// including the empty reply for an unknown action, and GetCallbackResult returns it
        /// unchanged.
        /// </summary>
        private string _returnResult;
        /// <summary>
        /// Prefix for client element ids and the ClientID in each reply envelope. It is read
        /// through ParentUniqueId, which substitutes this control's UniqueID while the field is
        /// empty.
        /// </summary>
        private string _ParentUniqueId;
        /// <summary>
        /// Label placed in front of Windows account names by GetUserNameFromIdentity, joined with a
        /// colon. Callbacks may fill it from their securityLabel parameter when it is empty.
        /// </summary>
        private string _SecurityLabel;
        /// <summary>
        /// Host used with _K2HostServerPort for every WorkflowManagementClient built here: the
        /// admin check, the management load and save, delete, and the admin, Windows and Claims
        /// paths of the tree loaders.
        /// </summary>
        private string _K2HostServer;
        private uint _K2HostServerPort;
        /// <summary>
        /// Compared case-insensitively with "Windows" and "Claims" by the tree loaders when the
        /// user is not an administrator. The constructor leaves it null, and those branches call
        /// Equals on it, so it must be assigned before a tree request from a non-administrator.
        /// </summary>
        private string _AuthentificationMode;
        /// <summary>
        /// When non-empty, the markup gains divider, column-edge and toolbar-end image cells. The
        /// constructor sets it to empty and nothing here changes it, so by default those cells are
        /// left out of both renderings.
        /// </summary>
        private string _TableHeaderCellDivider;
        private bool _RenderTabs;
        private string _XmlStringSettings;
        private string _StyleSheetPath;
        private string _JavascriptPath;
        private string _UserName;
        /// <summary>
        /// Indent in pixels, kept as text, for the tree level being built. Each tree callback sets
        /// it from its treeIndent parameter, and LoadProcessTree raises it by 20 per deeper level.
        /// BuildElementXsl parses it with int.Parse, so it must hold an integer string whenever any
        /// tree level is built.
        /// </summary>
        private string _treeIndent;
        private bool _renderLayoutTab;
        private bool _canEdit = true;
        /// <summary>
        /// Cache for UserHasAdminRights holding "True" or "False". Null or empty means the server
        /// has not been asked yet by this instance.
        /// </summary>
        private string _userHasAdminRights;
        private InstallationTypes _installedProduct;
        /// <summary>
        /// Static field, so the compiled search-tree stylesheet is shared by every instance in the
        /// application domain and compiled once. The Xslt property fills it on first use.
        /// </summary>
        private static System.Xml.Xsl.XslCompiledTransform _xslt;
        private bool _isinSP;
        /// <summary>
        /// Runtime type of the request identity, written by GetUserNameFromIdentity.
        /// LoadOOOSettings compares it with WindowsIdentity and FormsIdentity to choose how to open
        /// and impersonate on its connection.
        /// </summary>
        private Type _identitytype;
        /// <summary>
        /// Request user name from GetUserNameFromIdentity. It is compared with the requested user
        /// to detect a request about the signed-in user, and LoadOOOSettings passes it to
        /// ImpersonateUser for forms and claims identities.
        /// </summary>
        private string _identityname = string.Empty;
        /// <summary>
        /// Set by LoadOOOSettings when it asked the server connection to impersonate a user. Its
        /// finally block reads the flag so that RevertUser is called before the connection closes,
        /// and is skipped when no such impersonation started.
        /// </summary>
        private bool _clientimpersonation;

        /// <summary>
        /// On first access this compiles the renderSearchTree resource into an
        /// XslCompiledTransform, and after that it returns the cached instance.
        /// WriteSearchTreeXslToString calls it once for each tree level built. Compiling only once
        /// spares every tree callback a parse and compile of the stylesheet.
        /// </summary>
        private System.Xml.Xsl.XslCompiledTransform Xslt
        {
            get
            {
                if (_xslt == null)
                {
                    _xslt = new System.Xml.Xsl.XslCompiledTransform();
                    // The stylesheet text comes from a resource property rather than a file, so it
                    // is read through a StringReader wrapped in an XmlTextReader. Both readers are
                    // disposed as soon as Load has consumed them.
                    using (TextReader reader = new StringReader(SourceCode.Workflow.TaskList.Properties.TaskList.renderSearchTree.ToString()))
                    {
                        using (XmlTextReader xmlreader = new XmlTextReader(reader))
                        {
                            _xslt.Load(xmlreader);
                        }
                    }
                }
                return _xslt;
            }
        }

        #region Public Properties
        /// <summary>
        /// Set to true by the constructor. When true, the tab strip gains the layout tab and the
        /// popup and panel heights take their shorter values. For example, the exception popup is
        /// 350px high instead of 364px in the IsInSharePoint markup and 365px in the standalone
        /// markup.
        /// </summary>
        public bool RenderLayoutTab
        {
            get { return _renderLayoutTab; }
            set { _renderLayoutTab = value; }
        }
        /// <summary>
        /// Asks the management server whether the current user is an administrator the first time
        /// it is read, then answers from the cached text. The tree loaders read it first to decide
        /// which connection to use, so a true value bypasses all of the AuthentificationMode
        /// branches.
        /// </summary>
        public bool UserHasAdminRights
        {
            get
            {
                if (string.IsNullOrEmpty(_userHasAdminRights))
                {
                    try
                    {
                        using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort))
                        {
                            // IsCurrentUserAdmin is asked of the host in _K2HostServer and
                            // _K2HostServerPort, so those must be set before the first read. The
                            // bool is stored as its ToString text, "True" or "False".
                            _userHasAdminRights = wmc.IsCurrentUserAdmin().ToString();
                        }
                    }
                    catch
                    {
                        // Any failure, including an unreachable host, is cached as not-admin for
                        // the rest of this instance. Later tree requests then go to the
                        // AuthentificationMode branches without retrying the check.
                        _userHasAdminRights = false.ToString();
                    }
                }
                // Convert.ToBoolean parses the cached text back. The only values ever written are
                // the ToString forms of a bool, so the parse cannot fail.
                return Convert.ToBoolean(_userHasAdminRights);
            }
        }

        /// <summary>
        /// Compared with InstallationTypes.k2blackpoint. That value enlarges the forward-all list
        /// to 260px instead of 90px, and in the IsInSharePoint markup it also resizes the
        /// forward-all group box and hides the exception-rule group box.
        /// </summary>
        public InstallationTypes InstalledProduct
        {
            get { return _installedProduct; }
            set { _installedProduct = value; }
        }

        /// <summary>
        /// Chooses between two renderings. True uses DoSPStyles, adds no TaskListUserControl child
        /// and registers no script includes or stylesheet links. False renders the standalone
        /// markup and registers those resources in OnPreRender. The resource-string script block is
        /// registered in both cases.
        /// </summary>
        public bool IsInSharePoint
        {
            get { return _isinSP; }
            set { _isinSP = value; }
        }

        /// <summary>
        /// Defaults to true. Only DoSPStyles reads it: when false, both status radio buttons are
        /// rendered disabled and the forward-all add and delete cells get no onclick handler or
        /// hand cursor.
        /// </summary>
        public bool CanEdit
        {
            get { return _canEdit; }
            set { _canEdit = value; }
        }

        /// <summary>
        /// User whose share the load and save actions work on. Callbacks may overwrite it from
        /// their UserName parameter, and the load paths fill it from the request identity when it
        /// is empty. Its final value is echoed back at the end of the load replies.
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        /// <summary>
        /// Prefix joined directly to script file names in OnPreRender, so it needs its trailing
        /// separator. For example, "js/" yields "js/TaskListOOOControl.js?V=2".
        /// </summary>
        public string JavascriptPath
        {
            get { return _JavascriptPath; }
            set { _JavascriptPath = value; }
        }

        /// <summary>
        /// Prefix joined directly to Default.css and Bindercalendar.css in OnPreRender, so it needs
        /// its trailing separator, as JavascriptPath does.
        /// </summary>
        public string StyleSheetPath
        {
            get { return _StyleSheetPath; }
            set { _StyleSheetPath = value; }
        }
        public string XmlStringSettings
        {
            get { return _XmlStringSettings; }
            set { _XmlStringSettings = value; }
        }

        /// <summary>
        /// Adds the tab strip (filters, an optional layout tab and the selected out-of-office tab)
        /// above the panel, plus the bottom border row written after it. It also changes the
        /// panel's width and height values in both renderings.
        /// </summary>
        public bool RenderTabs
        {
            get { return _RenderTabs; }
            set { _RenderTabs = value; }
        }

        public string AuthentificationMode
        {
            get { return _AuthentificationMode; }
            set { _AuthentificationMode = value; }
        }

        /// <summary>
        /// Port as an unsigned number. CreateChildControls converts it to int for the child
        /// control, which throws OverflowException only for values above 2147483647.
        /// </summary>
        public uint K2HostServerPort
        {
            get { return _K2HostServerPort; }
            set { _K2HostServerPort = value; }
        }

        public string K2HostServer
        {
            get { return _K2HostServer; }
            set { _K2HostServer = value; }
        }

        public string SecurityLabel
        {
            get { return _SecurityLabel; }
            set { _SecurityLabel = value; }
        }

        /// <summary>
        /// The getter treats an empty field as "no parent id given" and falls back to this
        /// control's UniqueID. The constructor starts the field empty, so unless the page assigns a
        /// value, element ids and reply ClientIDs carry this control's own UniqueID. That also
        /// keeps them equal to the tree container id that BuildElementXsl passes to the stylesheet.
        /// </summary>
        public string ParentUniqueId
        {
            get
            {
                if (_ParentUniqueId == "")
                {
                    return UniqueID;
                }
                else
                {
                    return _ParentUniqueId;
                }
            }
            set { _ParentUniqueId = value; }
        }

        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }

        public string StateObject
        {
            get { return _StateObject; }
            set { _StateObject = value; }
        }

        /// <summary>
        /// Prefix joined directly to image file names throughout the markup and the tree nodes,
        /// e.g. "img/" + "spacer.gif". It therefore needs its trailing separator, and an empty
        /// value leaves the image names relative to the page.
        /// </summary>
        public string ImagePath
        {
            get { return _ImagePath; }
            set { _ImagePath = value; }
        }

        public string K2Server
        {
            get { return _K2Server; }
            set { _K2Server = value; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Starts the string settings as empty strings rather than null because later code compares
        /// them with "" or calls Equals on them. ConnectionString.Equals(string.Empty) in the
        /// client-API load and save, for example, would throw on null. RenderLayoutTab starts true
        /// and the port starts at 0. AuthentificationMode and XmlStringSettings are not set here
        /// and stay null until assigned.
        /// </summary>
        public TaskListOOOControl()
        {
            _K2Server = "";
            _StateObject = "";
            _ImagePath = "";
            _ParentUniqueId = "";
            _SecurityLabel = "";
            _K2HostServer = "";
            _K2HostServerPort = 0;
            _TableHeaderCellDivider = "";
            _RenderTabs = false;
            _renderLayoutTab = true;
            _JavascriptPath = "";
            _StyleSheetPath = "";
            _ConnectionString = "";
            _ParentUniqueId = "";
            _UserName = "";
        }

        /// <summary>
        /// Overridden with an empty body, so calling DataBind on this control binds neither the
        /// control nor its children and raises no DataBinding event for them.
        /// </summary>
        public override void DataBind()
        {
        }

        /// <summary>
        /// When IsInSharePoint is false, adds one TaskListUserControl configured with this
        /// control's image path, script path, host and port, and with this control's UniqueID as
        /// its ControlID. When it is true, no child is added. Render later writes the out-of-office
        /// markup first and then lets the base class render this child after it.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (!IsInSharePoint)
            {
                TaskListUserControl userControl = new TaskListUserControl();
                userControl.ImagePath = this.ImagePath;
                userControl.ControlID = this.UniqueID;
                userControl.JavascriptPath = this.JavascriptPath;
                userControl.HostServerName = this.K2HostServer;
                // The child takes an int port. Convert.ToInt32 of the uint property throws
                // OverflowException above int.MaxValue, which ordinary port numbers never reach.
                userControl.HostServerPort = Convert.ToInt32(this.K2HostServerPort);
                Controls.Add(userControl);
            }

            base.CreateChildControls();
        }

        /// <summary>
        /// Builds the error marker text used in generic and ShowError replies. For message "Bad
        /// input" and type "error" the result is "[pageexceptionthrown]~|~Bad input~|~error". The
        /// message is inserted as-is, so any "~|~" inside it adds further fields.
        /// </summary>
        private string packException(string exMessage, string exType)
        {
            return "[pageexceptionthrown]" + "~|~" + exMessage + "~|~" + exType;
        }
        /// <summary>
        /// Wraps a payload in the reply envelope: Info/Load carries the XMLKey "Info/Data", the
        /// ReturnType given as Definition and ParentUniqueId as ClientID, and Info/Data holds the
        /// payload in a CDATA section. The pipe-delimited text and XML inside the payload therefore
        /// need no escaping. With Definition "DeleteOOOSettings" and data "Success|true|Success",
        /// the Data element reads &lt;![CDATA[Success|true|Success]]&gt;.
        /// </summary>
        private string ConstructReturnResult(string Definition, string Data)
        {
            StringBuilder returnString = new StringBuilder();
            returnString.Append(string.Format("<Info><Load><XMLKey>Info/Data</XMLKey><ReturnType>{0}</ReturnType><ClientID>{1}</ClientID></Load><Data><![CDATA[", Definition, ParentUniqueId));
            returnString.Append(Data);
            returnString.Append("]]></Data></Info>");

            return returnString.ToString();
        }
        /// <summary>
        /// Dispatches one callback on its GenericAction value and stores the reply in
        /// _returnResult. Each action has its own try/catch, so failures become replies rather than
        /// exceptions. Tree and delete actions answer "Success|true|Success|payload" or
        /// "Success|false|System exception|Runtime - Action|message" inside ConstructReturnResult,
        /// while the save and load actions answer ShowError with a packException payload on
        /// failure. Missing keys fall back to "" or to the matching property, so absent parameters
        /// show up as empty values rather than KeyNotFoundException.
        /// </summary>
        private void PerformOOOAction(System.Collections.Generic.Dictionary<string, string> nameValueTable)
        {
            // Holds the "Success|true" or "Success|false" prefix of a reply. The save and load
            // actions append to its empty starting value and the tree and delete actions assign
            // it, so either way it holds exactly one prefix when the reply is built.
            string SystemExceptionMessages = string.Empty;
            // Message text for the generic error replies built in the default branch and the two
            // outer catch blocks.
            string generex = string.Empty;
            try
            {
                try
                {
                //Get Parameter Values
                string genericAction = nameValueTable.ContainsKey("GenericAction") ? nameValueTable["GenericAction"] : "";
                string Action = nameValueTable.ContainsKey("Action") ? nameValueTable["Action"] : "";
                string k2Server = nameValueTable.ContainsKey("K2Server") ? nameValueTable["K2Server"] : "";
                // Falls back to the SecurityLabel property itself. The "if SecurityLabel is empty"
                // assignments below therefore change nothing unless the callback carries a
                // securityLabel key.
                string securityLabel = nameValueTable.ContainsKey("securityLabel") ? nameValueTable["securityLabel"] : SecurityLabel;

                switch (genericAction)
                {
                    // Management-side save. It parses OOOsharingSettings, writes it with
                    // SaveOOOSettingsManagement, then reads the share back with
                    // LoadOOOSettingsManagement. The client thus receives the share as stored on
                    // the server, with the server's ID attributes on its work types and
                    // destinations, under ReturnType SaveSettingConfirmation.
                    case "SaveSettingOOO":
                        try
                        {
                            //Temp String
                            string tmpString2 = nameValueTable.ContainsKey("OOOsharingSettings") ? nameValueTable["OOOsharingSettings"] : "";
                            // A UserName key in the request replaces the property; without the key
                            // the property keeps the value the page gave it. This value is what
                            // the management load reads back after the save.
                            UserName = nameValueTable.ContainsKey("UserName") ? nameValueTable["UserName"] : UserName;
                            //Attach sec label to username if not supplied.
                            if (SecurityLabel == "")
                            {
                                // This matters because GetUserNameFromIdentity builds Windows
                                // names as SecurityLabel + ":" + account. The save falls back to
                                // that name when the document carries no user name, and the reload
                                // falls back to it when UserName is empty.
                                SecurityLabel = securityLabel;
                            }
                            // Auth mode, password and label are forwarded to the management save
                            // and load helpers as received; a missing key becomes an empty string.
                            string TmpauthMode = nameValueTable.ContainsKey("AuthMode") ? nameValueTable["AuthMode"] : "";
                            string TmpPassWord = nameValueTable.ContainsKey("Password") ? nameValueTable["Password"] : "";
                            string TmpSecLabel = nameValueTable.ContainsKey("SecLabel") ? nameValueTable["SecLabel"] : "";

                            //SavingCode
                            System.Xml.XmlDocument OOOxmlDoc = new System.Xml.XmlDocument();
                            // With no XmlResolver, LoadXml does not fetch external DTDs or
                            // entities that the posted text refers to. Only the text of the
                            // callback argument itself is parsed.
                            OOOxmlDoc.XmlResolver = null;
                            // LoadXml throws XmlException for an empty or malformed
                            // OOOsharingSettings value. The catch below turns that into a
                            // ShowError reply, and nothing has been saved at that point.
                            OOOxmlDoc.LoadXml(tmpString2);
                            // Writes the share for the user named in the document's
                            // Users/User/UserName, falling back to the request identity. The merge
                            // rules for IDs and Deleted markers are the same as in
                            // SaveOOOSettings.
                            SaveOOOSettingsManagement(OOOxmlDoc,
                                                    TmpauthMode,
                                                    UserName,
                                                    TmpPassWord,
                                                    TmpSecLabel);


                            //Return Result
                            SystemExceptionMessages += "Success|true";
                            // The reply payload is "Success|true|Success|" followed by the
                            // reloaded settings XML. The save and the reload both run inside this
                            // try, so a reload failure after a successful save still yields a
                            // ShowError reply.
                            _returnResult = ConstructReturnResult("SaveSettingConfirmation", SystemExceptionMessages + "|Success|" + LoadOOOSettingsManagement(TmpauthMode,
                                                                                                                                                                        UserName,
                                                                                                                                                                        TmpPassWord,
                                                                                                                                                                        TmpSecLabel));
                        }
                        catch (Exception tmpex)
                        {
                            //Return Result
                            SystemExceptionMessages += "Success|false";
                            // Any failure in parsing, saving or reloading becomes a ShowError
                            // reply whose payload is packException(message, "error"). The
                            // "Success|false" text added to SystemExceptionMessages does not
                            // appear in it.
                            _returnResult = ConstructReturnResult("ShowError", packException(tmpex.Message, "error"));
                        }

                        break;
                    // Client-API save: SaveOOOSettings and LoadOOOSettings work through a workflow
                    // client connection opened with K2Server, either as the request user or with
                    // ConnectionString. This differs from the management host used by
                    // SaveSettingOOO, and unlike that action, this one does not read UserName or
                    // securityLabel from the request.
                    case "SaveSetting":
                        try
                        {
                            //Temp String
                            string tmpString2 = nameValueTable.ContainsKey("OOOsharingSettings") ? nameValueTable["OOOsharingSettings"] : "";

                            //SavingCode
                            System.Xml.XmlDocument OOOxmlDoc = new System.Xml.XmlDocument();
                            OOOxmlDoc.XmlResolver = null;
                            OOOxmlDoc.LoadXml(tmpString2);
                            // Merges the document into the user's share through the workflow
                            // client. SaveOOOSettings describes the ID, Deleted and empty-document
                            // rules it follows.
                            SaveOOOSettings(OOOxmlDoc);

                            //Return Result
                            string result = LoadOOOSettings();
                            // The reply is the bare XML text from LoadOOOSettings without the
                            // ConstructReturnResult envelope, unlike every other success reply
                            // here. Failures still use the ShowError envelope.
                            _returnResult = result;
                        }
                        catch (Exception tmpex)
                        {
                            //Return Result
                            SystemExceptionMessages += "Success|false";
                            _returnResult = ConstructReturnResult("ShowError", packException(tmpex.Message, "error"));
                        }

                        break;
                    // Loads the share through the client-API connection and answers
                    // "Success|true|Success|xml|UserName" under ReturnType LoadOOOSettings. The
                    // trailing UserName is read after LoadOOOSettings ran, so an empty name has by
                    // then been replaced by the request identity name where one was found.
                    case "LoadOOOSettings":
                        try
                        {
                            UserName = nameValueTable.ContainsKey("UserName") ? nameValueTable["UserName"] : UserName;
                            //Attach sec label to username if not supplied.
                            if (SecurityLabel == "")
                            {
                                SecurityLabel = securityLabel;
                            }
                            //LoadingCode
                            string result = LoadOOOSettings();

                            //Return Result
                            SystemExceptionMessages += "Success|true";
                            _returnResult = ConstructReturnResult("LoadOOOSettings", SystemExceptionMessages + "|Success|" + result + "|" + UserName);
                        }
                        catch (Exception tmpex)
                        {
                            //Return Result
                            SystemExceptionMessages += "Success|false";
                            _returnResult = ConstructReturnResult("ShowError", packException(tmpex.Message, "error"));
                        }

                        break;
                    // Loads the share through the management host and answers with the same
                    // ReturnType, "LoadOOOSettings", and the same
                    // "Success|true|Success|xml|UserName" layout as the client-API load. The two
                    // actions' replies therefore have one shape.
                    case "LoadOOOSettingsManagement":
                        try
                        {
                            UserName = nameValueTable.ContainsKey("UserName") ? nameValueTable["UserName"] : UserName;
                            //Attach sec label to username if not supplied.
                            if (SecurityLabel == "")
                            {
                                SecurityLabel = securityLabel;
                            }
                            // LocalUserName is "" when the key is missing, whereas the UserName
                            // property keeps its earlier value in that case. The helper queries
                            // the property, explicitly referenced as this.UserName inside it.
                            string LocalUserName = nameValueTable.ContainsKey("UserName") ? nameValueTable["UserName"] : "";

                            string TmpauthMode = nameValueTable.ContainsKey("AuthMode") ? nameValueTable["AuthMode"] : "";
                            string TmpPassWord = nameValueTable.ContainsKey("Password") ? nameValueTable["Password"] : "";
                            string TmpSecLabel = nameValueTable.ContainsKey("SecLabel") ? nameValueTable["SecLabel"] : "";

                            //LoadingCode
                            string result = LoadOOOSettingsManagement(TmpauthMode, LocalUserName, TmpPassWord, TmpSecLabel);

                            //Return Result
                            SystemExceptionMessages += "Success|true";
                            // The trailing UserName is the property value after this action's
                            // assignment, not a name taken from the loaded XML.
                            _returnResult = ConstructReturnResult("LoadOOOSettings", SystemExceptionMessages + "|Success|" + result + "|" + UserName);
                        }
                        catch (Exception tmpex)
                        {
                            //Return Result
                            SystemExceptionMessages += "Success|false";
                            _returnResult = ConstructReturnResult("ShowError", packException(tmpex.Message, "error"));
                        }

                        break;

                    // Builds the exception-rule tree in one reply. It always contains a root level
                    // with one node per process folder. When processFullName is given it adds the
                    // process level for that process's folder and the activity level for that
                    // process, so a popup can reopen with a stored selection already expanded.
                    case "LoadProcessTree":
                        #region LoadProcessTree
                        try
                        {
                            #region Get parameters

                            string hostServerName = nameValueTable.ContainsKey("HostServerName") ? nameValueTable["HostServerName"] : "";
                            string hostServerPort = nameValueTable.ContainsKey("HostServerPort") ? nameValueTable["HostServerPort"] : "";
                            string authMode = nameValueTable.ContainsKey("AuthMode") ? nameValueTable["AuthMode"] : "";
                            string localUserName = nameValueTable.ContainsKey("UserName") ? nameValueTable["UserName"] : "";
                            string password = nameValueTable.ContainsKey("Password") ? nameValueTable["Password"] : "";
                            string secLabel = nameValueTable.ContainsKey("SecLabel") ? nameValueTable["SecLabel"] : "";
                            // UserNameSearch defaults to the request's UserName, so a request that
                            // sends only UserName lists the processes that user takes part in. If
                            // neither key is present, the search name is empty.
                            string userNameSearch = nameValueTable.ContainsKey("UserNameSearch") ? nameValueTable["UserNameSearch"] : localUserName;
                            // treeIndent must be an integer string. With the key absent,
                            // _treeIndent becomes "" and the int.Parse in BuildElementXsl throws
                            // FormatException, which the catch below reports as a LoadProcessTree
                            // failure.
                            _treeIndent = nameValueTable.ContainsKey("treeIndent") ? nameValueTable["treeIndent"] : "";
                            string processFullName = nameValueTable.ContainsKey("processFullName") ? nameValueTable["processFullName"] : "";
                            string activityName = nameValueTable.ContainsKey("activityName") ? nameValueTable["activityName"] : "";
                            string processXsl = "";
                            #endregion

                            // Null means the server reported no participating processes. This is
                            // distinct from an exception, which LoadOOFProcessList raises with a
                            // hint about missing rights.
                            System.Collections.IEnumerable userProcessSets = LoadOOFProcessList(userNameSearch);
                            if (userProcessSets == null)
                            {
                                SystemExceptionMessages = "Success|false";
                                // No processes gives a failure reply carrying the
                                // ErrorOOONoProcesses resource text. The break leaves the switch
                                // at once, so no tree is built.
                                _returnResult = ConstructReturnResult("LoadProcessTree", SystemExceptionMessages + "|System exception|Runtime - LoadProcessTree|" + Resources.GetAvailableResources().GetString("ErrorOOONoProcesses"));
                                break;
                            }

                            // Keeps the first ProcessSet seen for each Folder, so procSets holds
                            // one entry per folder for the root level. Sets in folders A, B, A
                            // give root nodes A and B. The lookup is a linear scan, so the work
                            // grows with the square of the number of folders.
                            List<ProcessSet> procSets = new List<ProcessSet>();
                            foreach (ProcessSet p in userProcessSets)
                            {
                                bool found = false;
                                for (int i = 0; i < procSets.Count && !found; i++)
                                {
                                    if (procSets[i].Folder == p.Folder)
                                        found = true;
                                }
                                if (!found)
                                    procSets.Add(p);
                            }

                            #region Building tree

                            // The root level uses _treeIndent exactly as the client sent it. Only
                            // the deeper levels built below are indented further.
                            processXsl = BuildProcessTreeRoot(procSets);

                            // An empty processFullName stops here, so the payload is just the root
                            // level with no separators after it.
                            if (processFullName != "")
                            {
                                int procId = 0;
                                string processFolder = "";

                                // There is no break, so if several sets share the full name, the
                                // last match supplies procId and folder. With no match, procId
                                // stays 0 and the folder stays "", so the process level lists only
                                // sets whose Folder is empty.
                                foreach (ProcessSet p in userProcessSets)
                                {
                                    if (processFullName == p.FullName)
                                    {
                                        procId = p.ProcID;
                                        processFolder = p.Folder;
                                    }
                                }

                                // Each deeper level is indented 20 pixels more than its parent.
                                // treeIndent "0" gives the root at 0, the process level at 20 and
                                // the activity level at 40, because the value is raised again
                                // before the activities are built.
                                _treeIndent = (Convert.ToInt32(_treeIndent) + 20).ToString();
                                processXsl = processXsl + "\u263A" + processFolder + "\u263A" + BuildProcessTree(userProcessSets, processFolder);

                                // Activities are looked up by the search user and procId.
                                // processFullName is passed along but LoadOOFActivityList does not
                                // use it in any of its branches.
                                System.Collections.IEnumerable activities = LoadOOFActivityList(userNameSearch, procId, processFullName);
                                _treeIndent = (Convert.ToInt32(_treeIndent) + 20).ToString();
                                // Passing activityName makes BuildActivityTree mark the node with
                                // that Name as expanded, and the name is repeated as the last
                                // segment for the client.
                                processXsl = processXsl + "\u263A" + processFullName + "\u263A" + BuildActivityTree(activities, activityName) + "\u263A" + activityName;
                            }
                            #endregion

                            //Return Result
                            SystemExceptionMessages = "Success|true";
                            _returnResult = ConstructReturnResult("LoadProcessTree", SystemExceptionMessages + "|Success|" + processXsl);
                        }
                        catch (Exception ex)
                        {
                            //Return Result
                            SystemExceptionMessages = "Success|false";
                            // Any exception, including a FormatException from treeIndent or a
                            // rights error from the loaders, becomes "Success|false|System
                            // exception|Runtime - LoadProcessTree|message".
                            _returnResult = ConstructReturnResult("LoadProcessTree", SystemExceptionMessages + "|System exception|Runtime - LoadProcessTree|" + ex.Message);
                        }
                        #endregion
                        break;

                    // Expands one node on demand. QueryType GetProcesses lists the processes in
                    // the folder named by TreeNodeName, and GetActivities lists the activities of
                    // the process whose FullName is TreeNodeName. These are the same strings that
                    // BuildProcessTreeRoot and BuildProcessTree write as node types. Any other
                    // QueryType leaves the payload empty but still answers Success|true.
                    case "TreeNodeClicked":
                        #region TreeNodeClicked
                        try
                        {
                            #region Get parameters

                            string hostServerName = nameValueTable.ContainsKey("HostServerName") ? nameValueTable["HostServerName"] : "";
                            string hostServerPort = nameValueTable.ContainsKey("HostServerPort") ? nameValueTable["HostServerPort"] : "";
                            string authMode = nameValueTable.ContainsKey("AuthMode") ? nameValueTable["AuthMode"] : "";
                            string localUserName = nameValueTable.ContainsKey("UserName") ? nameValueTable["UserName"] : "";
                            string password = nameValueTable.ContainsKey("Password") ? nameValueTable["Password"] : "";
                            string secLabel = nameValueTable.ContainsKey("SecLabel") ? nameValueTable["SecLabel"] : "";
                            string userNameSearch = nameValueTable.ContainsKey("UserNameSearch") ? nameValueTable["UserNameSearch"] : localUserName;
                            string treeNodeName = nameValueTable.ContainsKey("TreeNodeName") ? nameValueTable["TreeNodeName"] : "";
                            string queryType = nameValueTable.ContainsKey("QueryType") ? nameValueTable["QueryType"] : "";
                            // The indent comes straight from the client for the level being
                            // expanded; unlike LoadProcessTree, nothing here adds 20 to it.
                            _treeIndent = nameValueTable.ContainsKey("treeIndent") ? nameValueTable["treeIndent"] : "";
                            string treeInnerTagReturn = "";
                            #endregion

                            // The process list is fetched again on each click, since the instance
                            // holds nothing between callbacks. A null result from this call means
                            // the user has no participating processes.
                            System.Collections.IEnumerable userProcessSets = LoadOOFProcessList(userNameSearch);

                            switch (queryType)
                            {
                                case "GetProcesses":
                                    #region Processes clicked
                                    // TreeNodeName is a folder name here, matched exactly against
                                    // each set's Folder.
                                    treeInnerTagReturn = BuildProcessTree(userProcessSets, treeNodeName);
                                    #endregion
                                    break;
                                case "GetActivities":
                                    #region Activities clicked
                                    // Unlike LoadProcessTree, the first set whose FullName matches
                                    // wins because of the break. An unmatched name leaves procId
                                    // at 0.
                                    int procId = 0;
                                    foreach (ProcessSet p in userProcessSets)
                                    {
                                        if (treeNodeName == p.FullName)
                                        {
                                            procId = p.ProcID;
                                            break;
                                        }
                                    }
                                    System.Collections.IEnumerable activities = LoadOOFActivityList(userNameSearch, procId, treeNodeName);
                                    // An empty activityName means no activity node is marked as
                                    // expanded.
                                    treeInnerTagReturn = BuildActivityTree(activities, "");
                                    #endregion
                                    break;
                            }
                            SystemExceptionMessages = "Success|true";
                            _returnResult = ConstructReturnResult("TreeNodeClicked", SystemExceptionMessages + "|Success|" + treeInnerTagReturn);
                        }
                        catch (Exception ex)
                        {
                            SystemExceptionMessages = "Success|false";
                            // Failures answer "Success|false|System exception|Runtime -
                            // TreeNodeClicked|message".
                            _returnResult = ConstructReturnResult("TreeNodeClicked", SystemExceptionMessages + "|System exception|Runtime - TreeNodeClicked|" + ex.Message);
                        }
                        #endregion
                        break;
                    // Removes a user's out-of-office share through the management host. Only the
                    // first share returned for UserName is unshared. With no share, the action
                    // answers failure with the ErrorOOONoSharesOnDelete resource text instead of
                    // throwing.
                    case "DeleteOOOSettings":
                        #region DeleteOOOSettings
                        try
                        {
                            #region Get parameters
                            // Unlike the load actions, a missing UserName key sets the property to
                            // "" rather than keeping its earlier value, so the server is then
                            // asked about an empty name.
                            UserName = nameValueTable.ContainsKey("UserName") ? nameValueTable["UserName"] : "";

                            string hostServerName = nameValueTable.ContainsKey("HostServerName") ? nameValueTable["HostServerName"] : "";
                            string hostServerPort = nameValueTable.ContainsKey("HostServerPort") ? nameValueTable["HostServerPort"] : "";
                            string authMode = nameValueTable.ContainsKey("AuthMode") ? nameValueTable["AuthMode"] : "";
                            string localUserName = nameValueTable.ContainsKey("UserName") ? nameValueTable["UserName"] : "";
                            string password = nameValueTable.ContainsKey("Password") ? nameValueTable["Password"] : "";
                            string secLabel = nameValueTable.ContainsKey("SecLabel") ? nameValueTable["SecLabel"] : "";
                            string userNameSearch = nameValueTable.ContainsKey("UserNameSearch") ? nameValueTable["UserNameSearch"] : "";
                            string treeNodeName = nameValueTable.ContainsKey("TreeNodeName") ? nameValueTable["TreeNodeName"] : "";
                            string queryType = nameValueTable.ContainsKey("QueryType") ? nameValueTable["QueryType"] : "";
                            _treeIndent = nameValueTable.ContainsKey("treeIndent") ? nameValueTable["treeIndent"] : "";
                            #endregion

                            // Connects with the host and port properties, not with the
                            // HostServerName and HostServerPort values read from the request
                            // above.
                            using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort))
                            {
                                WorklistShares currentSharingSettings = wmc.GetCurrentSharingSettings(UserName);
                                // A count of zero means there is nothing to remove. The else
                                // branch reports it as a failure so the client can show the
                                // resource message.
                                if (currentSharingSettings.Count > 0)
                                {
                                    // UnShare is given the same first share object the query
                                    // returned, so any further shares for the user stay in place.
                                    wmc.UnShare(UserName, currentSharingSettings[0]);
                                    SystemExceptionMessages = "Success|true";
                                    _returnResult = ConstructReturnResult("DeleteOOOSettings", SystemExceptionMessages + "|Success");
                                }
                                else
                                {
                                    SystemExceptionMessages = "Success|false";
                                    // Example reply payload: "Success|false|System
                                    // exception|Runtime - DeleteOOOSettings|" followed by the
                                    // ErrorOOONoSharesOnDelete text.
                                    _returnResult = ConstructReturnResult("DeleteOOOSettings", SystemExceptionMessages + "|System exception|Runtime - DeleteOOOSettings|" + Resources.GetAvailableResources().GetString("ErrorOOONoSharesOnDelete"));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            SystemExceptionMessages = "Success|false";
                            // Connection or server errors become the same failure layout with the
                            // exception message as the last field.
                            _returnResult = ConstructReturnResult("DeleteOOOSettings", SystemExceptionMessages + "|System exception|Runtime - DeleteOOOSettings|" + ex.Message);
                        }
                        #endregion
                        break;
                    default:
                        //Return Result
                        try
                        {
                            // A missing or unknown GenericAction produces an empty reply. Because
                            // _returnResult is reassigned here, no reply from an earlier action
                            // can leak through.
                            _returnResult = "";
                        }
                        catch (Exception tmpex)
                        {
                            generex = tmpex.Message.ToString().Replace("\\n", "<br>");

                            //Return Result
                            _returnResult = packException(generex, "error");
                        }
                        break;
                }

                }
                catch (Exception tmpex)
                {
                    // Exceptions that escape a branch's own handler are reported with the
                    // feIncorrectParameters resource text followed by the original message in
                    // parentheses.
                    generex = Resources.GetAvailableResources().GetString("feIncorrectParameters") + " (" + tmpex.Message.ToString() + ")";

                    //Return Result
                    _returnResult = packException(generex, "error");
                }
            }
            catch (Exception tmpex)
            {
                // The outermost handler catches anything the inner handler itself throws, for
                // example while looking up resource text, and reports it with the feError resource
                // text.
                generex = Resources.GetAvailableResources().GetString("feError") + " (" + tmpex.Message.ToString() + ")";

                //Return Result
                _returnResult = packException(generex, "error");
            }
        }

    /// <summary>
    /// Resolves the current request's user name and reports the identity's runtime type through
    /// identitytype, which is null when there is no context, user or identity. Windows identities
    /// get SecurityLabel and a colon in front, forms identities return Name unchanged, and claims
    /// identities use the value Utils.GetClaimsNameFromIdentity gives for "nameidentifier". Any
    /// other case returns string.Empty.
    /// </summary>
    private string GetUserNameFromIdentity(out Type identitytype)
    {
        identitytype = null;

        if (HttpContext.Current != null &&
            HttpContext.Current.User != null &&
            HttpContext.Current.User.Identity != null)
        {
            // The type is reported before the branch tests, so callers get it even when the
            // identity is of a kind that yields string.Empty.
            identitytype = HttpContext.Current.User.Identity.GetType();
            // The test uses exact type equality, so a class derived from WindowsIdentity does not
            // take this branch and falls through to the later checks.
            if (HttpContext.Current.User.Identity.GetType() == typeof(WindowsIdentity))
            {
                WindowsIdentity identity = (WindowsIdentity)HttpContext.Current.User.Identity;
                return SecurityLabel + @":" + identity.Name;
            }
            else if (HttpContext.Current.User.Identity.GetType() == typeof(System.Web.Security.FormsIdentity))
            {
                // Forms names carry no label prefix, unlike Windows names.
                return ((System.Web.Security.FormsIdentity)HttpContext.Current.User.Identity).Name;
            }
            else if (Utils.IsClaimsAuthentication())
            {
                // The claims branch is chosen by Utils.IsClaimsAuthentication() rather than by the
                // identity's type.
                return Utils.GetClaimsNameFromIdentity(HttpContext.Current.User.Identity, "nameidentifier");
            }
        }
        // An empty result makes callers treat the user as unknown. SaveOOOSettingsManagement then
        // passes "" to the server, and LoadOOOSettingsManagement writes an empty UserName element.
        return string.Empty;
    }
    /// <summary>
    /// Writes an out-of-office (OOF) share through the workflow client API from a Users/User
    /// document. An existing share is edited in place: entries whose ID the XML repeats are kept
    /// and updated, and entries without an ID are created. With no share, a new one is built from
    /// the XML alone. It then sets the user status. Exceptions are rethrown for PerformOOOAction to
    /// report, and the client is disposed in finally.
    /// </summary>
    private void SaveOOOSettings(System.Xml.XmlDocument OOOxmlDoc)
    {
        WorkflowClient wmc = null;
        string UserNameFromXml = "";

        bool foreignUser = false;
        bool emptyXML = false;
        // The document must contain Users/User/UserName. Without it SelectSingleNode returns null
        // and the call throws. An empty <UserName/> has no child nodes and leaves UserNameFromXml
        // as "".
        if (OOOxmlDoc.SelectSingleNode("Users/User/UserName").HasChildNodes)
        {
            UserNameFromXml = OOOxmlDoc.SelectSingleNode("Users/User/UserName").ChildNodes[0].Value;
        }
        try
        {
            //Types connectionstrings are used for.
            if (ConnectionString.Equals(string.Empty))
            {
                // Only the empty-ConnectionString path looks at the request identity. The out
                // parameter also refreshes _identitytype as a side effect.
                _identityname = GetUserNameFromIdentity(out _identitytype);
                // foreignUser becomes true when the XML names the signed-in identity itself. The
                // share and status calls below then use the overloads without a user name, which
                // act for the connection's own user.
                if (UserNameFromXml == _identityname)
                {
                    foreignUser = true;
                }
                else
                {
                    // When the XML names someone else, or nobody, the UserName property is
                    // replaced with the identity name.
                    UserName = _identityname;
                }
                // The client is created with K2Server only, so the connection's user is whatever
                // account the request runs under.
                wmc = new WorkflowClient(K2Server);
            }
            else
            {
                // With a connection string, foreignUser stays false. A non-empty UserNameFromXml
                // therefore always selects the overloads that take a user name.
                wmc = new WorkflowClient(K2Server, ConnectionString);
            }
            //OOO/OOF.
            SourceCode.Workflow.Client.WorklistShares currentSharingSettings = new SourceCode.Workflow.Client.WorklistShares();
            // A named user other than the signed-in one is addressed explicitly. An empty name, or
            // the signed-in user's own name, uses the connection's own share.
            if (UserNameFromXml != "" && !foreignUser)
            {
                currentSharingSettings = wmc.GetCurrentSharingSettings(UserNameFromXml, SourceCode.Workflow.Client.ShareType.OOF);
            }
            else
            {
                currentSharingSettings = wmc.GetCurrentSharingSettings(SourceCode.Workflow.Client.ShareType.OOF);
            }
            SourceCode.Workflow.Client.WorklistShare currentShare;
            // An existing share is edited rather than replaced, so its ID and the IDs of its work
            // types, destinations and exceptions survive the save.
            if (currentSharingSettings.Count > 0)
            {
                currentShare = currentSharingSettings[0];

                // The share type is forced to OOF whatever the server returned.
                currentShare.ShareType = SourceCode.Workflow.Client.ShareType.OOF;
                System.Xml.XmlNode oofNode = OOOxmlDoc.SelectSingleNode("Users/User/ShareSettings");
                // ShareSettings, StartDate and EndDate must all exist in the document, or
                // SelectSingleNode returns null and the access throws.
                string tmpStartDate = oofNode.SelectSingleNode("StartDate").InnerText;
                string tmpEndDate = oofNode.SelectSingleNode("EndDate").InnerText;

                DateTime startDate = DateTime.MinValue;
                DateTime endDate = DateTime.MinValue;


                // DateTime.TryParse uses the current culture. Empty or unparsable text stores
                // DateTime.MinValue, which the load methods write back as an empty date.
                if (DateTime.TryParse(tmpStartDate, out startDate))
                {
                    currentShare.StartDate = startDate;
                }
                else
                {
                    currentShare.StartDate = DateTime.MinValue;
                }
                if (DateTime.TryParse(tmpEndDate, out endDate))
                {
                    currentShare.EndDate = endDate;
                }
                else
                {
                    currentShare.EndDate = DateTime.MinValue;

                }
                // This holds a reference to the share's own collection, so adding a WorkType below
                // changes the share directly; it is assigned back to the share at the end.
                SourceCode.Workflow.Client.WorkTypes normalWorkTypesOOO = currentShare.WorkTypes;


                // Each normal WorkType node is applied to the share's first WorkType, created if
                // missing. With several normal nodes, they all edit that same WorkType and the
                // last node's destinations and exception rules remain.
                XmlNodeList normalWorkTypesList = OOOxmlDoc.SelectNodes("Users/User/ShareSettings/WorkTypes/WorkType[@type='normal']");
                foreach (XmlNode normalWorkType in normalWorkTypesList)
                {

                    SourceCode.Workflow.Client.WorkType normalWorkTypeToSaveOOO;
                    if (normalWorkTypesOOO.Count > 0)
                    {
                        normalWorkTypeToSaveOOO = normalWorkTypesOOO[0];
                    }
                    else
                    {
                        normalWorkTypeToSaveOOO = new SourceCode.Workflow.Client.WorkType();
                        normalWorkTypesOOO.Add(normalWorkTypeToSaveOOO);
                    }

                    // The normal WorkType is always saved with an empty Name.
                    normalWorkTypeToSaveOOO.Name = "";

                    // Rebuilds the destination list from the XML, in XML order. A node with an ID
                    // not marked Deleted="Deleted" updates the existing destination with that ID.
                    // A node with an ID that is marked deleted, or that matches nothing, is
                    // dropped. A node without an ID becomes a new destination. Existing IDs 1 and
                    // 2 with XML [ID 1, ID 2 Deleted, new] yield [1 updated, new].
                    XmlNodeList destinations = normalWorkType.SelectNodes("Destinations/Destination");
                    SourceCode.Workflow.Client.Destinations newDestinationsOOO = new SourceCode.Workflow.Client.Destinations();
                    foreach (XmlNode destination in destinations)
                    {
                        string userName = destination.SelectSingleNode("UserName").InnerText;
                        string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                        // Enum.Parse is case-sensitive here, so the DestinationType text must
                        // match an enum member name exactly; anything else throws
                        // ArgumentException and aborts the whole save.
                        SourceCode.Workflow.Client.DestinationType enumDestinationType = (SourceCode.Workflow.Client.DestinationType)Enum.Parse(typeof(SourceCode.Workflow.Client.DestinationType), destinationType);

                        if (destination.Attributes["ID"] != null)
                        {

                            if ((destination.Attributes["Deleted"] == null) ||
                                (destination.Attributes["Deleted"].Value != "Deleted"))
                            {
                                foreach (SourceCode.Workflow.Client.Destination existingDestination in normalWorkTypeToSaveOOO.Destinations)
                                {
                                    // IDs are compared as text, so the XML's ID attribute must be
                                    // the exact ToString form of the server ID that the load
                                    // methods wrote.
                                    if (existingDestination.ID.ToString() == destination.Attributes["ID"].Value)
                                    {
                                        existingDestination.DestinationType = enumDestinationType;
                                        existingDestination.Name = userName;
                                        newDestinationsOOO.Add(existingDestination);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A destination without an ID is always added, even when the same user
                            // name is already present.
                            newDestinationsOOO.Add(new SourceCode.Workflow.Client.Destination(userName, enumDestinationType));
                        }
                    }
                    // Replacing the collection drops every existing destination that the XML did
                    // not mention.
                    normalWorkTypeToSaveOOO.Destinations = newDestinationsOOO;


                    // The exception rules are rebuilt from scratch for each normal node. The
                    // exception nodes are read from the whole document, not from inside the normal
                    // node, matching the flat sibling layout the load methods write.
                    SourceCode.Workflow.Client.WorkTypeExceptions newWorkTypeExceptionsOOO = new SourceCode.Workflow.Client.WorkTypeExceptions();
                    XmlNodeList workTypeExceptionsList = OOOxmlDoc.SelectNodes("Users/User/ShareSettings/WorkTypes/WorkType[@type='exception']");
                    foreach (XmlNode workTypeExceptions in workTypeExceptionsList)
                    {
                        string name = workTypeExceptions.SelectSingleNode("Name").InnerText;
                        XmlNodeList workTypeExceptionsDestinations = workTypeExceptions.SelectNodes("Destinations/Destination");
                        SourceCode.Workflow.Client.Destinations newWorkTypeExceptionDestinations;
                        SourceCode.Workflow.Client.WorkTypeException newWorkTypeExceptionOOO;

                        // Exception rules follow the same rules as destinations. With an ID and no
                        // Deleted marker, the existing rule with that ID is updated; with a
                        // deleted marker or an unmatched ID, it is dropped; without an ID, a new
                        // rule is created.
                        if (workTypeExceptions.Attributes["ID"] != null)
                        {

                            if ((workTypeExceptions.Attributes["Deleted"] == null) ||
                                (workTypeExceptions.Attributes["Deleted"].Value != "Deleted"))
                            {
                                foreach (SourceCode.Workflow.Client.WorkTypeException existingWorkTypeExceptionOOO in normalWorkTypeToSaveOOO.WorkTypeExceptions)
                                {
                                    // A matched rule keeps its server ID, but its Name is not
                                    // updated from the XML here; only its destinations and filter
                                    // criteria are rebuilt.
                                    if (existingWorkTypeExceptionOOO.ID.ToString() == workTypeExceptions.Attributes["ID"].Value)
                                    {
                                        // The rule's destinations follow the same ID and Deleted
                                        // rules as the normal destinations above, matched against
                                        // the rule's own existing destinations.
                                        newWorkTypeExceptionDestinations = new SourceCode.Workflow.Client.Destinations();
                                        foreach (XmlNode destination in workTypeExceptionsDestinations)
                                        {
                                            string userName = destination.SelectSingleNode("UserName").InnerText;
                                            string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                                            SourceCode.Workflow.Client.DestinationType enumDestinationType = (SourceCode.Workflow.Client.DestinationType)Enum.Parse(typeof(SourceCode.Workflow.Client.DestinationType), destinationType);
                                            if (destination.Attributes["ID"] != null)
                                            {
                                                if ((destination.Attributes["Deleted"] == null) ||
                                                    (destination.Attributes["Deleted"].Value != "Deleted"))
                                                {
                                                    foreach (SourceCode.Workflow.Client.Destination existingDestination in existingWorkTypeExceptionOOO.Destinations)
                                                    {
                                                        if (existingDestination.ID.ToString() == destination.Attributes["ID"].Value)
                                                        {
                                                            existingDestination.DestinationType = enumDestinationType;
                                                            existingDestination.Name = userName;
                                                            newWorkTypeExceptionDestinations.Add(existingDestination);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                newWorkTypeExceptionDestinations.Add(new SourceCode.Workflow.Client.Destination(userName, enumDestinationType));
                                            }
                                        }
                                        existingWorkTypeExceptionOOO.Destinations = newWorkTypeExceptionDestinations;

                                        // The criteria object is replaced before the XML's filter
                                        // fields are added, so filters of the earlier version do
                                        // not accumulate.
                                        existingWorkTypeExceptionOOO.WorklistCriteria = new SourceCode.Workflow.Client.WorklistCriteria();
                                        foreach (XmlNode fields in workTypeExceptions.SelectNodes("WorklistCriteria/FilterField"))
                                        {
                                            string nodeText = fields.SelectSingleNode("WCField").InnerText;
                                            SourceCode.Workflow.Client.WCField wcfield = (SourceCode.Workflow.Client.WCField)Enum.Parse(typeof(SourceCode.Workflow.Client.WCField), nodeText);
                                            string nodeCompare = fields.SelectSingleNode("WCCompare").InnerText;
                                            SourceCode.Workflow.Client.WCCompare wccompare = (SourceCode.Workflow.Client.WCCompare)Enum.Parse(typeof(SourceCode.Workflow.Client.WCCompare), nodeCompare);
                                            string nodeValue = fields.SelectSingleNode("Value").InnerText;

                                            // WCLogical is optional. Without it, the
                                            // three-argument AddFilterField is used. The load
                                            // methods always write WCLogical, so rules that
                                            // round-trip through them take the four-argument
                                            // overload.
                                            if (fields.SelectSingleNode("WCLogical") != null)
                                            {
                                                string nodeLogical = fields.SelectSingleNode("WCLogical").InnerText;
                                                SourceCode.Workflow.Client.WCLogical wclogical = (SourceCode.Workflow.Client.WCLogical)Enum.Parse(typeof(SourceCode.Workflow.Client.WCLogical), nodeLogical);
                                                existingWorkTypeExceptionOOO.WorklistCriteria.AddFilterField(wclogical, wcfield, wccompare, nodeValue);
                                            }
                                            else
                                            {
                                                existingWorkTypeExceptionOOO.WorklistCriteria.AddFilterField(wcfield, wccompare, nodeValue);
                                            }
                                        }
                                        // Only matched rules are added. A rule whose ID no longer
                                        // exists on the server silently disappears from the saved
                                        // share.
                                        newWorkTypeExceptionsOOO.Add(existingWorkTypeExceptionOOO);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A new rule takes its Name from the XML, and all of its destinations
                            // are created fresh, since it has no existing ones to match.
                            newWorkTypeExceptionDestinations = new SourceCode.Workflow.Client.Destinations();
                            newWorkTypeExceptionOOO = new SourceCode.Workflow.Client.WorkTypeException();
                            newWorkTypeExceptionOOO.Name = name;
                            foreach (XmlNode destination in workTypeExceptionsDestinations)
                            {
                                string userName = destination.SelectSingleNode("UserName").InnerText;
                                string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                                SourceCode.Workflow.Client.DestinationType enumDestinationType = (SourceCode.Workflow.Client.DestinationType)Enum.Parse(typeof(SourceCode.Workflow.Client.DestinationType), destinationType);

                                newWorkTypeExceptionDestinations.Add(new SourceCode.Workflow.Client.Destination(userName, enumDestinationType));
                            }
                            newWorkTypeExceptionOOO.Destinations = newWorkTypeExceptionDestinations;

                            foreach (XmlNode fields in workTypeExceptions.SelectNodes("WorklistCriteria/FilterField"))
                            {
                                string nodeText = fields.SelectSingleNode("WCField").InnerText;
                                SourceCode.Workflow.Client.WCField wcfield = (SourceCode.Workflow.Client.WCField)Enum.Parse(typeof(SourceCode.Workflow.Client.WCField), nodeText);
                                string nodeCompare = fields.SelectSingleNode("WCCompare").InnerText;
                                SourceCode.Workflow.Client.WCCompare wccompare = (SourceCode.Workflow.Client.WCCompare)Enum.Parse(typeof(SourceCode.Workflow.Client.WCCompare), nodeCompare);
                                string nodeValue = fields.SelectSingleNode("Value").InnerText;

                                if (fields.SelectSingleNode("WCLogical") != null)
                                {
                                    string nodeLogical = fields.SelectSingleNode("WCLogical").InnerText;
                                    SourceCode.Workflow.Client.WCLogical wclogic = (SourceCode.Workflow.Client.WCLogical)Enum.Parse(typeof(SourceCode.Workflow.Client.WCLogical), nodeLogical);
                                    newWorkTypeExceptionOOO.WorklistCriteria.AddFilterField(wclogic, wcfield, wccompare, nodeValue);
                                }
                                else
                                {
                                    newWorkTypeExceptionOOO.WorklistCriteria.AddFilterField(wcfield, wccompare, nodeValue);
                                }
                            }
                            // New rules go into the same rebuilt collection as updated ones, in
                            // document order.
                            newWorkTypeExceptionsOOO.Add(newWorkTypeExceptionOOO);
                        }
                    }
                    // Replacing the exception collection drops every existing rule the XML did not
                    // mention or marked as deleted.
                    normalWorkTypeToSaveOOO.WorkTypeExceptions = newWorkTypeExceptionsOOO;
                }

                currentShare.WorkTypes = normalWorkTypesOOO;
            }
            else
            {
                // With no existing share, everything is built new from the XML, and ID and Deleted
                // attributes are ignored entirely.
                currentShare = new SourceCode.Workflow.Client.WorklistShare();
                currentShare.ShareType = SourceCode.Workflow.Client.ShareType.OOF;
                System.Xml.XmlNode oofNode = OOOxmlDoc.SelectSingleNode("Users/User/ShareSettings");
                string tmpStartDate = oofNode.SelectSingleNode("StartDate").InnerText;
                string tmpEndDate = oofNode.SelectSingleNode("EndDate").InnerText;

                DateTime startDate = DateTime.MinValue;
                DateTime endDate = DateTime.MinValue;

                if (DateTime.TryParse(tmpStartDate, out startDate))
                {
                    currentShare.StartDate = startDate;
                }
                else
                {
                    currentShare.StartDate = DateTime.MinValue;
                }
                if (DateTime.TryParse(tmpEndDate, out endDate))
                {
                    currentShare.EndDate = endDate;
                }
                else
                {
                    currentShare.EndDate = DateTime.MinValue;
                }

                SourceCode.Workflow.Client.WorkTypes normalWorkTypesOOO = new SourceCode.Workflow.Client.WorkTypes();
                XmlNodeList normalWorkTypesList = OOOxmlDoc.SelectNodes("Users/User/ShareSettings/WorkTypes/WorkType[@type='normal']");
                // emptyXML is only computed in this branch. An existing share is always written
                // back, even with no normal WorkType in the document.
                if (normalWorkTypesList.Count == 0)
                {
                    emptyXML = true;
                }
                // Here each normal node becomes its own new WorkType, unlike the existing-share
                // branch, which funnels every node into the first one.
                foreach (XmlNode normalWorkType in normalWorkTypesList)
                {
                    SourceCode.Workflow.Client.WorkType normalWorkTypeToSaveOOO = new SourceCode.Workflow.Client.WorkType();
                    normalWorkTypeToSaveOOO.Name = "";

                    XmlNodeList destinations = normalWorkType.SelectNodes("Destinations/Destination");
                    SourceCode.Workflow.Client.Destinations newDestinationsOOO = new SourceCode.Workflow.Client.Destinations();
                    foreach (XmlNode destination in destinations)
                    {
                        string userName = destination.SelectSingleNode("UserName").InnerText;
                        string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                        SourceCode.Workflow.Client.DestinationType enumDestinationType = (SourceCode.Workflow.Client.DestinationType)Enum.Parse(typeof(SourceCode.Workflow.Client.DestinationType), destinationType);

                        newDestinationsOOO.Add(new SourceCode.Workflow.Client.Destination(userName, enumDestinationType));
                    }
                    normalWorkTypeToSaveOOO.Destinations = newDestinationsOOO;


                    SourceCode.Workflow.Client.WorkTypeExceptions newWorkTypeExceptionsOOO = new SourceCode.Workflow.Client.WorkTypeExceptions();
                    XmlNodeList workTypeExceptionsList = OOOxmlDoc.SelectNodes("Users/User/ShareSettings/WorkTypes/WorkType[@type='exception']");
                    foreach (XmlNode workTypeExceptions in workTypeExceptionsList)
                    {
                        // Every exception node in the document is attached to every new normal
                        // WorkType, since the exception list is read from the whole document each
                        // time.
                        SourceCode.Workflow.Client.WorkTypeException newWorkTypeExceptionOOO = new SourceCode.Workflow.Client.WorkTypeException();
                        newWorkTypeExceptionOOO.Name = workTypeExceptions.SelectSingleNode("Name").InnerText;
                        XmlNodeList workTypeExceptionsDestinations = workTypeExceptions.SelectNodes("Destinations/Destination");
                        SourceCode.Workflow.Client.Destinations newWorkTypeExceptionDestinations = new SourceCode.Workflow.Client.Destinations();
                        foreach (XmlNode destination in workTypeExceptionsDestinations)
                        {
                            string userName = destination.SelectSingleNode("UserName").InnerText;
                            string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                            SourceCode.Workflow.Client.DestinationType enumDestinationType = (SourceCode.Workflow.Client.DestinationType)Enum.Parse(typeof(SourceCode.Workflow.Client.DestinationType), destinationType);

                            newWorkTypeExceptionDestinations.Add(new SourceCode.Workflow.Client.Destination(userName, enumDestinationType));
                        }
                        newWorkTypeExceptionOOO.Destinations = newWorkTypeExceptionDestinations;

                        foreach (XmlNode fields in workTypeExceptions.SelectNodes("WorklistCriteria/FilterField"))
                        {
                            string nodeText = fields.SelectSingleNode("WCField").InnerText;
                            SourceCode.Workflow.Client.WCField wcfield = (SourceCode.Workflow.Client.WCField)Enum.Parse(typeof(SourceCode.Workflow.Client.WCField), nodeText);
                            string nodeCompare = fields.SelectSingleNode("WCCompare").InnerText;
                            SourceCode.Workflow.Client.WCCompare wccompare = (SourceCode.Workflow.Client.WCCompare)Enum.Parse(typeof(SourceCode.Workflow.Client.WCCompare), nodeCompare);
                            string nodeValue = fields.SelectSingleNode("Value").InnerText;
                            
                            if (fields.SelectSingleNode("WCLogical") != null)
                            {
                                string nodeLogical = fields.SelectSingleNode("WCLogical").InnerText;
                                SourceCode.Workflow.Client.WCLogical wclogical = (SourceCode.Workflow.Client.WCLogical)Enum.Parse(typeof(SourceCode.Workflow.Client.WCLogical), nodeLogical);
                                newWorkTypeExceptionOOO.WorklistCriteria.AddFilterField(wclogical, wcfield, wccompare, nodeValue);
                            }
                            else
                            {
                                newWorkTypeExceptionOOO.WorklistCriteria.AddFilterField(wcfield, wccompare, nodeValue);
                            }
                        }
                        // Platform "ASP" is set only on exception rules created in this new-share
                        // branch, not on rules created or updated inside an existing share.
                        newWorkTypeExceptionOOO.WorklistCriteria.Platform = "ASP";

                        newWorkTypeExceptionsOOO.Add(newWorkTypeExceptionOOO);
                    }
                    normalWorkTypeToSaveOOO.WorkTypeExceptions = newWorkTypeExceptionsOOO;

                    normalWorkTypesOOO.Add(normalWorkTypeToSaveOOO);
                }

                currentShare.WorkTypes = normalWorkTypesOOO;
            }

            //Setting user status
            string UserStatus = OOOxmlDoc.SelectSingleNode("Users/User/UserStatus").InnerText;
            // UserStatus must name a UserStatuses member exactly. A missing element throws on
            // InnerText, and unknown text makes Enum.Parse throw ArgumentException.
            SourceCode.Workflow.Client.UserStatuses enumUserStatus = (SourceCode.Workflow.Client.UserStatuses)Enum.Parse(typeof(SourceCode.Workflow.Client.UserStatuses), UserStatus);
            // The write is skipped only when a new share would have no normal WorkType and the
            // status is Available. In that case neither the share nor the status reaches the
            // server. An empty document with any other status still writes an empty share and that
            // status.
            if ((emptyXML && (enumUserStatus != SourceCode.Workflow.Client.UserStatuses.Available)) || (!emptyXML))
            {
                if (UserNameFromXml != "" && !foreignUser)
                {
                    // The share is written before the status, so a failure in ShareWorkList leaves
                    // the user's status unchanged.
                    wmc.ShareWorkList(UserNameFromXml, currentShare);
                    wmc.SetUserStatus(UserNameFromXml, enumUserStatus);
                }
                else
                {
                    // These overloads act for the connection's own user, which covers both an
                    // empty XML user name and the signed-in user's own name.
                    wmc.ShareWorkList(currentShare);
                    wmc.SetUserStatus(enumUserStatus);
                }
            }
            return;
        }
        catch (Exception tmpex)
        {
            throw tmpex;
        }
        finally
        {
            // The client is disposed on every exit path, including after a rethrown exception.
            if (wmc != null)
            {
                wmc.Dispose();
            }
        }
    }


    /// <summary>
    /// Reads a user's share through the management host and renders it as the Users/User XML that
    /// the save methods accept. It queries the UserName property, which the UserName parameter
    /// shadows; that is why this. is written explicitly. With no share, it returns a default
    /// document in the same shape.
    /// </summary>
    private string LoadOOOSettingsManagement(string authMode, string UserName, string Password, string SecLabel)
    {
        // An empty property is filled from the request identity before the query. A Windows user
        // therefore appears as "label:account" in both the query and the output.
        if (this.UserName == "")
          this.UserName = GetUserNameFromIdentity(out _identitytype);

        try
        {

            System.Xml.XmlDocument xmloutOfOffice = new System.Xml.XmlDocument();
            using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort))
            {
                // Only the first share returned is rendered; any further shares are not shown.
                WorklistShares currentSharingSettings = wmc.GetCurrentSharingSettings(this.UserName);
                if (currentSharingSettings.Count > 0)
                {
                    WorklistShare currentShare = currentSharingSettings[0];
                    // The status is read from the server only when a share exists. With no share,
                    // the else branch writes Available whatever the server holds.
                    UserStatuses userStatus = wmc.GetUserStatus(this.UserName);

                    // Element order is Users/User/UserStatus, UserName, ShareSettings. The save
                    // methods read these by XPath, so their order matters only to the client.
                    XmlNode node = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Users", "");
                    xmloutOfOffice.AppendChild(node);

                    XmlNode NodeUsers = xmloutOfOffice.CreateNode(XmlNodeType.Element, "User", "");
                    node.AppendChild(NodeUsers);

                    XmlNode NodeUserStatus = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserStatus", "");
                    XmlNode NodeUserStatusText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    NodeUserStatusText.Value = userStatus.ToString();
                    NodeUserStatus.AppendChild(NodeUserStatusText);
                    NodeUsers.AppendChild(NodeUserStatus);

                    //Write Current Logged in User.
                    XmlNode NodeHostUserName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserName", "");
                    XmlNode NodeHostUserNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    NodeHostUserNameText.Value = this.UserName;
                    NodeHostUserName.AppendChild(NodeHostUserNameText);

                    NodeUsers.AppendChild(NodeHostUserName);


                    XmlNode NodeShareSettings = xmloutOfOffice.CreateNode(XmlNodeType.Element, "ShareSettings", "");
                    // The share's ID is carried as an attribute on ShareSettings. The save methods
                    // do not read it and find the share by user name instead.
                    XmlAttribute attribute = xmloutOfOffice.CreateAttribute("ID");
                    attribute.Value = currentShare.ID.ToString();
                    NodeShareSettings.Attributes.Append(attribute);

                    NodeUsers.AppendChild(NodeShareSettings);

                    XmlNode NodeStartDate = xmloutOfOffice.CreateNode(XmlNodeType.Element, "StartDate", "");
                    XmlNode NodeStartDateText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    // The date is turned to text and back to a DateTime, and DateTime.MinValue
                    // then marks an unset date and yields empty text. This matches the MinValue
                    // the save methods store for an empty date.
                    DateTime StartDateTmpOOF = Convert.ToDateTime(currentShare.StartDate.ToString());
                    string StartDateValueOOF = "";
                    if (StartDateTmpOOF != DateTime.MinValue)
                    {
                        // Set dates are written with the custom format yyyy/MM/dd. In .NET custom
                        // formats the "/" is replaced by the current culture's date separator, and
                        // TryParse on save reads the text back under the same culture.
                        StartDateValueOOF = StartDateTmpOOF.ToString("yyyy/MM/dd");
                    }
                    NodeStartDateText.Value = StartDateValueOOF;
                    NodeStartDate.AppendChild(NodeStartDateText);
                    NodeShareSettings.AppendChild(NodeStartDate);


                    XmlNode NodeEndDate = xmloutOfOffice.CreateNode(XmlNodeType.Element, "EndDate", "");
                    XmlNode NodeEndDateText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    DateTime EndDateTmpOOF = Convert.ToDateTime(currentShare.EndDate.ToString());
                    string EndDateValueOOF = "";
                    if (EndDateTmpOOF != DateTime.MinValue)
                    {
                        EndDateValueOOF = EndDateTmpOOF.ToString("yyyy/MM/dd");
                    }
                    NodeEndDateText.Value = EndDateValueOOF;
                    NodeEndDate.AppendChild(NodeEndDateText);
                    NodeShareSettings.AppendChild(NodeEndDate);

                    XmlNode NodeShareType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "ShareType", "");
                    XmlNode NodeShareTypeText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    NodeShareTypeText.Value = currentShare.ShareType.ToString();
                    NodeShareType.AppendChild(NodeShareTypeText);
                    NodeShareSettings.AppendChild(NodeShareType);

                    XmlNode NodeWorkTypes = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorkTypes", "");
                    NodeShareSettings.AppendChild(NodeWorkTypes);

                    // Each WorkType is written with type="normal" and its ID. Its exception rules
                    // follow as sibling WorkType elements with type="exception" directly under
                    // WorkTypes, not nested inside it. This matches the
                    // WorkTypes/WorkType[@type='exception'] path that the save methods read.
                    foreach (WorkType workType in currentShare.WorkTypes)
                    {
                        XmlNode NodeWorkType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorkType", "");
                        XmlAttribute attributeWorkType = xmloutOfOffice.CreateAttribute("type");
                        attributeWorkType.Value = "normal";
                        NodeWorkType.Attributes.Append(attributeWorkType);

                        XmlAttribute attributeWorkTypeID = xmloutOfOffice.CreateAttribute("ID");
                        attributeWorkTypeID.Value = workType.ID.ToString();
                        NodeWorkType.Attributes.Append(attributeWorkTypeID);

                        NodeWorkTypes.AppendChild(NodeWorkType);

                        XmlNode NodeWorkTypeName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Name", "");
                        XmlNode NodeWorkTypeNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                        NodeWorkTypeNameText.Value = workType.Name;
                        NodeWorkTypeName.AppendChild(NodeWorkTypeNameText);
                        NodeWorkType.AppendChild(NodeWorkTypeName);

                        XmlNode NodeDestinations = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Destinations", "");
                        NodeWorkType.AppendChild(NodeDestinations);

                        foreach (Destination destinationDefinition in workType.Destinations)
                        {
                            XmlNode NodeDestination = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Destination", "");

                            NodeDestinations.AppendChild(NodeDestination);

                            XmlAttribute attributeID = xmloutOfOffice.CreateAttribute("ID");
                            attributeID.Value = destinationDefinition.ID.ToString();
                            NodeDestination.Attributes.Append(attributeID);

                            // UpperUserName holds an upper-case copy of the destination name next
                            // to the original; the save methods never read it.
                            XmlAttribute attributeUpperUserName = xmloutOfOffice.CreateAttribute("UpperUserName");
                            attributeUpperUserName.Value = destinationDefinition.Name.ToUpper();
                            NodeDestination.Attributes.Append(attributeUpperUserName);


                            XmlNode NodeUserName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserName", "");
                            XmlNode NodeUserNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                            NodeUserNameText.Value = destinationDefinition.Name;
                            NodeUserName.AppendChild(NodeUserNameText);
                            NodeDestination.AppendChild(NodeUserName);

                            XmlNode NodeDestinationType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "DestinationType", "");
                            XmlNode NodeDestinationTypeText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                            NodeDestinationTypeText.Value = destinationDefinition.DestinationType.ToString();
                            NodeDestinationType.AppendChild(NodeDestinationTypeText);
                            NodeDestination.AppendChild(NodeDestinationType);
                        }
                        foreach (WorkTypeException workTypeException in workType.WorkTypeExceptions)
                        {
                            // Exception rules reuse the WorkType element name, and only the type
                            // attribute tells them apart from normal work types.
                            XmlNode NodeWorkTypeException = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorkType", "");
                            XmlAttribute attributeWTexceptionType = xmloutOfOffice.CreateAttribute("type");
                            attributeWTexceptionType.Value = "exception";
                            NodeWorkTypeException.Attributes.Append(attributeWTexceptionType);

                            XmlAttribute attributeWorkTypeExceptionID = xmloutOfOffice.CreateAttribute("ID");
                            attributeWorkTypeExceptionID.Value = workTypeException.ID.ToString();
                            NodeWorkTypeException.Attributes.Append(attributeWorkTypeExceptionID);

                            // UpperWorkTypeName holds an upper-case copy of the rule name, which
                            // the save methods also ignore.
                            XmlAttribute attributeWTexceptionName = xmloutOfOffice.CreateAttribute("UpperWorkTypeName");
                            attributeWTexceptionName.Value = workTypeException.Name.ToUpper();
                            NodeWorkTypeException.Attributes.Append(attributeWTexceptionName);

                            NodeWorkTypes.AppendChild(NodeWorkTypeException);

                            XmlNode NodeWorkTypeExceptionName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Name", "");
                            XmlNode NodeWorkTypeExceptionNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                            NodeWorkTypeExceptionNameText.Value = workTypeException.Name;
                            NodeWorkTypeExceptionName.AppendChild(NodeWorkTypeExceptionNameText);
                            NodeWorkTypeException.AppendChild(NodeWorkTypeExceptionName);

                            XmlNode NodeWTExceptionsDestinations = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Destinations", "");
                            NodeWorkTypeException.AppendChild(NodeWTExceptionsDestinations);

                            foreach (Destination destinationWTExceptions in workTypeException.Destinations)
                            {
                                XmlNode NodeWTExceptionDestination = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Destination", "");

                                NodeWTExceptionsDestinations.AppendChild(NodeWTExceptionDestination);

                                XmlAttribute attributeWTExceptionDestinationID = xmloutOfOffice.CreateAttribute("ID");
                                attributeWTExceptionDestinationID.Value = destinationWTExceptions.ID.ToString();
                                NodeWTExceptionDestination.Attributes.Append(attributeWTExceptionDestinationID);

                                XmlAttribute attributeWTExceptionDestinationUpperUserName = xmloutOfOffice.CreateAttribute("UpperUserName");
                                attributeWTExceptionDestinationUpperUserName.Value = destinationWTExceptions.Name.ToUpper();
                                NodeWTExceptionDestination.Attributes.Append(attributeWTExceptionDestinationUpperUserName);

                                XmlNode NodeWTExceptionUserName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserName", "");
                                XmlNode NodeWTExceptionUserNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                                NodeWTExceptionUserNameText.Value = destinationWTExceptions.Name;
                                NodeWTExceptionUserName.AppendChild(NodeWTExceptionUserNameText);
                                NodeWTExceptionDestination.AppendChild(NodeWTExceptionUserName);

                                XmlNode NodeWTExceptionDestinationType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "DestinationType", "");
                                XmlNode NodeWTExceptionDestinationTypeText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                                NodeWTExceptionDestinationTypeText.Value = destinationWTExceptions.DestinationType.ToString();
                                NodeWTExceptionDestinationType.AppendChild(NodeWTExceptionDestinationTypeText);
                                NodeWTExceptionDestination.AppendChild(NodeWTExceptionDestinationType);
                            }


                            // A WorklistCriteria element is always written, even for a rule
                            // without filters, in which case it is empty.
                            XmlNode NodeWorklistCriteria = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorklistCriteria", "");
                            NodeWorkTypeException.AppendChild(NodeWorklistCriteria);

                            foreach (WCFilter filterDefinition in workTypeException.WorklistCriteria.Filters)
                            {
                                XmlNode NodeFilterField = xmloutOfOffice.CreateNode(XmlNodeType.Element, "FilterField", "");
                                NodeWorklistCriteria.AppendChild(NodeFilterField);

                                XmlNode NodeFilterFieldField = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WCField", "");
                                XmlNode NodeFilterFieldFieldText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                                NodeFilterFieldFieldText.Value = filterDefinition.Field.ToString();
                                NodeFilterFieldField.AppendChild(NodeFilterFieldFieldText);
                                NodeFilterField.AppendChild(NodeFilterFieldField);

                                XmlNode NodeFilterFieldCompare = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WCCompare", "");
                                XmlNode NodeFilterFieldCompareText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                                NodeFilterFieldCompareText.Value = filterDefinition.Compare.ToString();
                                NodeFilterFieldCompare.AppendChild(NodeFilterFieldCompareText);
                                NodeFilterField.AppendChild(NodeFilterFieldCompare);


                                // WCLogical is written for every filter, including the first.
                                // Saving the document back therefore always uses the four-argument
                                // AddFilterField overload.
                                XmlNode NodeFilterFieldLogical = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WCLogical", "");
                                XmlNode NodeFilterFieldLogicalText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                                NodeFilterFieldLogicalText.Value = filterDefinition.Logical.ToString();
                                NodeFilterFieldLogical.AppendChild(NodeFilterFieldLogicalText);
                                NodeFilterField.AppendChild(NodeFilterFieldLogical);


                                XmlNode NodeFilterFieldValue = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Value", "");
                                XmlNode NodeFilterFieldValueValue = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                                NodeFilterFieldValueValue.Value = filterDefinition.Value.ToString();
                                NodeFilterFieldValue.AppendChild(NodeFilterFieldValueValue);
                                NodeFilterField.AppendChild(NodeFilterFieldValue);

                            }
                        }
                    }

                }
                else
                {
                    // With no share, a default document is written with status Available, empty
                    // dates, share type OOF, an empty WorkTypes element and no ID on
                    // ShareSettings. The client thus always gets the same element layout.
                    XmlNode node = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Users", "");
                    xmloutOfOffice.AppendChild(node);

                    XmlNode NodeUsers = xmloutOfOffice.CreateNode(XmlNodeType.Element, "User", "");
                    node.AppendChild(NodeUsers);

                    XmlNode NodeUserStatus = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserStatus", "");
                    XmlNode NodeUserStatusText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    NodeUserStatusText.Value = SourceCode.Workflow.Client.UserStatuses.Available.ToString();
                    NodeUserStatus.AppendChild(NodeUserStatusText);
                    NodeUsers.AppendChild(NodeUserStatus);

                    //Write Current Logged in User.
                    XmlNode NodeHostUserName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserName", "");
                    XmlNode NodeHostUserNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    NodeHostUserNameText.Value = this.UserName;
                    NodeHostUserName.AppendChild(NodeHostUserNameText);

                    NodeUsers.AppendChild(NodeHostUserName);

                    XmlNode NodeShareSettings = xmloutOfOffice.CreateNode(XmlNodeType.Element, "ShareSettings", "");

                    NodeUsers.AppendChild(NodeShareSettings);

                    XmlNode NodeStartDate = xmloutOfOffice.CreateNode(XmlNodeType.Element, "StartDate", "");
                    XmlNode NodeStartDateText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    NodeStartDateText.Value = "";
                    NodeStartDate.AppendChild(NodeStartDateText);
                    NodeShareSettings.AppendChild(NodeStartDate);


                    XmlNode NodeEndDate = xmloutOfOffice.CreateNode(XmlNodeType.Element, "EndDate", "");
                    XmlNode NodeEndDateText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    NodeEndDateText.Value = "";
                    NodeEndDate.AppendChild(NodeEndDateText);
                    NodeShareSettings.AppendChild(NodeEndDate);

                    XmlNode NodeShareType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "ShareType", "");
                    XmlNode NodeShareTypeText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    NodeShareTypeText.Value = SourceCode.Workflow.Client.ShareType.OOF.ToString();
                    NodeShareType.AppendChild(NodeShareTypeText);
                    NodeShareSettings.AppendChild(NodeShareType);

                    XmlNode NodeWorkTypes = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorkTypes", "");
                    NodeShareSettings.AppendChild(NodeWorkTypes);
                }

            }

            // Serializes with attribute values in single quotes. Existing apostrophes are first
            // escaped as &apos;, then every double quote becomes a single quote, so
            // UpperUserName="O'NEIL" ends up as UpperUserName='O&apos;NEIL'. The empty "<WorkTypes
            // />" that OuterXml writes is shortened to "<WorkTypes/>".
            string retVal = xmloutOfOffice.OuterXml.Replace("'", "&apos;").Replace('"', '\'').Replace("<WorkTypes />", "<WorkTypes/>");

            return retVal;
        }
        catch (Exception tmpex)
        {
            throw tmpex;
        }
    }

    /// <summary>
    /// Management-host counterpart of SaveOOOSettings, applying the same merge rules for dates,
    /// destinations and exception rules. It always addresses a named user: the XML's UserName, or
    /// the request identity when that is empty. It always writes the share and the status, because
    /// it has no empty-document check. The auth mode, password and label arguments come from the
    /// callback.
    /// </summary>
    private void SaveOOOSettingsManagement(System.Xml.XmlDocument OOOxmlDoc, string authMode, string UserName, string Password, string SecLabel)
    {
        string UserNameFromXml = "";


        // As in SaveOOOSettings, the document must contain Users/User/UserName. An empty element
        // leaves the name as "".
        if (OOOxmlDoc.SelectSingleNode("Users/User/UserName").HasChildNodes)
        {
            UserNameFromXml = OOOxmlDoc.SelectSingleNode("Users/User/UserName").ChildNodes[0].Value;
        }

        if (UserNameFromXml == "")
            UserNameFromXml = GetUserNameFromIdentity(out _identitytype);
       
        try
        {
            // The client is created inside using, so it is disposed on every path. There is
            // therefore no finally block, unlike SaveOOOSettings.
            using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort))
            {
                //OOO/OOF.
                WorklistShares currentSharingSettings = wmc.GetCurrentSharingSettings(UserNameFromXml);
                WorklistShare currentShare;
                // An existing share is edited in place, keeping its ID and the IDs of any entries
                // the XML repeats.
                if (currentSharingSettings.Count > 0)
                {
                    currentShare = currentSharingSettings[0];

                    // The share type is forced to OOF, as in the client-API save.
                    currentShare.ShareType = ShareType.OOF;
                    System.Xml.XmlNode oofNode = OOOxmlDoc.SelectSingleNode("Users/User/ShareSettings");
                    string tmpStartDate = oofNode.SelectSingleNode("StartDate").InnerText;
                    string tmpEndDate = oofNode.SelectSingleNode("EndDate").InnerText;

                    DateTime startDate = DateTime.MinValue;
                    DateTime endDate = DateTime.MinValue;

                    // Empty or unparsable dates store DateTime.MinValue, which the load methods
                    // render as empty text.
                    if (DateTime.TryParse(tmpStartDate, out startDate))
                    {
                        currentShare.StartDate = startDate;
                    }
                    else
                    {
                        currentShare.StartDate = DateTime.MinValue;
                    }
                    if (DateTime.TryParse(tmpEndDate, out endDate))
                    {
                        currentShare.EndDate = endDate;
                    }
                    else
                    {
                        currentShare.EndDate = DateTime.MinValue;
                    }
                    // This refers to the share's own collection, so a WorkType added to it below
                    // is part of the share before the final assignment.
                    WorkTypes normalWorkTypesOOF = currentShare.WorkTypes;


                    XmlNodeList normalWorkTypesList = OOOxmlDoc.SelectNodes("Users/User/ShareSettings/WorkTypes/WorkType[@type='normal']");
                    foreach (XmlNode normalWorkType in normalWorkTypesList)
                    {
                        WorkType normalWorkTypeToSaveOOF;
                        // Every normal node edits the first WorkType, so with several normal nodes
                        // the last one wins, as in SaveOOOSettings.
                        if (normalWorkTypesOOF.Count > 0)
                        {
                            normalWorkTypeToSaveOOF = normalWorkTypesOOF[0];
                        }
                        else
                        {
                            normalWorkTypeToSaveOOF = new WorkType();
                            normalWorkTypesOOF.Add(normalWorkTypeToSaveOOF);
                        }
                        // The normal WorkType's Name is cleared on every save.
                        normalWorkTypeToSaveOOF.Name = "";

                        XmlNodeList destinations = normalWorkType.SelectNodes("Destinations/Destination");
                        Destinations newDestinationsOOF = new Destinations();
                        foreach (XmlNode destination in destinations)
                        {
                            string userName = destination.SelectSingleNode("UserName").InnerText;
                            string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                            DestinationType enumDestinationType = (DestinationType)Enum.Parse(typeof(DestinationType), destinationType);

                            // The ID and Deleted rules here are the same as in SaveOOOSettings:
                            // update on a matched ID, drop on Deleted or an unmatched ID, create
                            // when there is no ID. The list is replaced afterwards, which drops
                            // any destination not mentioned.
                            if (destination.Attributes["ID"] != null)
                            {
                                if ((destination.Attributes["Deleted"] == null) ||
                                    (destination.Attributes["Deleted"].Value != "Deleted"))
                                {
                                    foreach (Destination existingDestination in normalWorkTypeToSaveOOF.Destinations)
                                    {
                                        if (existingDestination.ID.ToString() == destination.Attributes["ID"].Value)
                                        {
                                            existingDestination.DestinationType = enumDestinationType;
                                            existingDestination.Name = userName;
                                            newDestinationsOOF.Add(existingDestination);
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                newDestinationsOOF.Add(new Destination(userName, enumDestinationType));
                            }
                        }
                        normalWorkTypeToSaveOOF.Destinations = newDestinationsOOF;

                        WorkTypeExceptions newWorkTypeExceptionsOOF = new WorkTypeExceptions();
                        XmlNodeList workTypeExceptionsList = OOOxmlDoc.SelectNodes("Users/User/ShareSettings/WorkTypes/WorkType[@type='exception']");
                        foreach (XmlNode workTypeExceptions in workTypeExceptionsList)
                        {
                            string name = workTypeExceptions.SelectSingleNode("Name").InnerText;
                            XmlNodeList workTypeExceptionsDestinations = workTypeExceptions.SelectNodes("Destinations/Destination");
                            Destinations newWorkTypeExceptionDestinations;
                            WorkTypeException newWorkTypeExceptionOOF;

                            // Exception rules with an ID must match an existing rule on this
                            // WorkType. Unmatched or deleted ones are omitted from the rebuilt
                            // collection and so removed from the share.
                            if (workTypeExceptions.Attributes["ID"] != null)
                            {
                                if ((workTypeExceptions.Attributes["Deleted"] == null) ||
                                    (workTypeExceptions.Attributes["Deleted"].Value != "Deleted"))
                                {
                                    foreach (WorkTypeException existingWorkTypeExceptionOOF in normalWorkTypeToSaveOOF.WorkTypeExceptions)
                                    {
                                        if (existingWorkTypeExceptionOOF.ID.ToString() == workTypeExceptions.Attributes["ID"].Value)
                                        {
                                            newWorkTypeExceptionDestinations = new Destinations();
                                            foreach (XmlNode destination in workTypeExceptionsDestinations)
                                            {
                                                string userName = destination.SelectSingleNode("UserName").InnerText;
                                                string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                                                DestinationType enumDestinationType = (DestinationType)Enum.Parse(typeof(DestinationType), destinationType);
                                                if (destination.Attributes["ID"] != null)
                                                {
                                                    if ((destination.Attributes["Deleted"] == null) ||
                                                        (destination.Attributes["Deleted"].Value != "Deleted"))
                                                    {
                                                        foreach (Destination existingDestination in existingWorkTypeExceptionOOF.Destinations)
                                                        {
                                                            if (existingDestination.ID.ToString() == destination.Attributes["ID"].Value)
                                                            {
                                                                existingDestination.DestinationType = enumDestinationType;
                                                                existingDestination.Name = userName;
                                                                newWorkTypeExceptionDestinations.Add(existingDestination);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    newWorkTypeExceptionDestinations.Add(new Destination(userName, enumDestinationType));
                                                }
                                            }
                                            existingWorkTypeExceptionOOF.Destinations = newWorkTypeExceptionDestinations;

                                            // The old criteria are replaced, so only the XML's
                                            // filter fields remain on the updated rule.
                                            existingWorkTypeExceptionOOF.WorklistCriteria = new WorklistCriteria();
                                            foreach (XmlNode fields in workTypeExceptions.SelectNodes("WorklistCriteria/FilterField"))
                                            {
                                                string nodeText = fields.SelectSingleNode("WCField").InnerText;
                                                WCField wcfield = (WCField)Enum.Parse(typeof(WCField), nodeText);
                                                string nodeCompare = fields.SelectSingleNode("WCCompare").InnerText;
                                                WCCompare wccompare = (WCCompare)Enum.Parse(typeof(WCCompare), nodeCompare);
                                                string nodeValue = fields.SelectSingleNode("Value").InnerText;

                                                if (fields.SelectSingleNode("WCLogical") != null)
                                                {
                                                    string nodeLogical = fields.SelectSingleNode("WCLogical").InnerText;
                                                    WCLogical wclogical = (WCLogical)Enum.Parse(typeof(WCLogical), nodeLogical);
                                                    existingWorkTypeExceptionOOF.WorklistCriteria.AddFilterField(wclogical, wcfield, wccompare, nodeValue);
                                                }
                                                else
                                                {
                                                    existingWorkTypeExceptionOOF.WorklistCriteria.AddFilterField(wcfield, wccompare, nodeValue);
                                                }
                                            }
                                            newWorkTypeExceptionsOOF.Add(existingWorkTypeExceptionOOF);
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                newWorkTypeExceptionDestinations = new Destinations();
                                newWorkTypeExceptionOOF = new WorkTypeException();
                                newWorkTypeExceptionOOF.Name = name;
                                foreach (XmlNode destination in workTypeExceptionsDestinations)
                                {
                                    string userName = destination.SelectSingleNode("UserName").InnerText;
                                    string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                                    DestinationType enumDestinationType = (DestinationType)Enum.Parse(typeof(DestinationType), destinationType);

                                    newWorkTypeExceptionDestinations.Add(new Destination(userName, enumDestinationType));
                                }
                                newWorkTypeExceptionOOF.Destinations = newWorkTypeExceptionDestinations;

                                foreach (XmlNode fields in workTypeExceptions.SelectNodes("WorklistCriteria/FilterField"))
                                {
                                    string nodeText = fields.SelectSingleNode("WCField").InnerText;
                                    WCField wcfield = (WCField)Enum.Parse(typeof(WCField), nodeText);
                                    string nodeCompare = fields.SelectSingleNode("WCCompare").InnerText;
                                    WCCompare wccompare = (WCCompare)Enum.Parse(typeof(WCCompare), nodeCompare);
                                    string nodeValue = fields.SelectSingleNode("Value").InnerText;

                                    if (fields.SelectSingleNode("WCLogical") != null)
                                    {
                                        string nodeLogical = fields.SelectSingleNode("WCLogical").InnerText;
                                        WCLogical wclogic = (WCLogical)Enum.Parse(typeof(WCLogical), nodeLogical);
                                        newWorkTypeExceptionOOF.WorklistCriteria.AddFilterField(wclogic, wcfield, wccompare, nodeValue);
                                    }
                                    else
                                    {
                                        newWorkTypeExceptionOOF.WorklistCriteria.AddFilterField(wcfield, wccompare, nodeValue);
                                    }
                                }
                                newWorkTypeExceptionsOOF.Add(newWorkTypeExceptionOOF);
                            }
                        }
                        normalWorkTypeToSaveOOF.WorkTypeExceptions = newWorkTypeExceptionsOOF;
                    }

                    currentShare.WorkTypes = normalWorkTypesOOF;
                }
                else
                {
                    // With no share for the user, a new one is built from the XML alone, and any
                    // ID or Deleted attributes are ignored.
                    currentShare = new WorklistShare();
                    currentShare.ShareType = ShareType.OOF;
                    System.Xml.XmlNode oofNode = OOOxmlDoc.SelectSingleNode("Users/User/ShareSettings");
                    string tmpStartDate = oofNode.SelectSingleNode("StartDate").InnerText;
                    string tmpEndDate = oofNode.SelectSingleNode("EndDate").InnerText;

                    DateTime startDate = DateTime.MinValue;
                    DateTime endDate = DateTime.MinValue;

                    if (DateTime.TryParse(tmpStartDate, out startDate))
                    {
                        currentShare.StartDate = startDate;
                    }
                    else
                    {
                        currentShare.StartDate = DateTime.MinValue;
                    }

                    if (DateTime.TryParse(tmpEndDate, out endDate))
                    {
                        currentShare.EndDate = endDate;
                    }
                    else
                    {
                        currentShare.EndDate = DateTime.MinValue;
                    }
                    
                    // Each normal node becomes its own WorkType here, and each one receives every
                    // exception node in the document.
                    WorkTypes normalWorkTypesOOO = new WorkTypes();
                    XmlNodeList normalWorkTypesList = OOOxmlDoc.SelectNodes("Users/User/ShareSettings/WorkTypes/WorkType[@type='normal']");
                    foreach (XmlNode normalWorkType in normalWorkTypesList)
                    {
                        WorkType normalWorkTypeToSaveOOF = new WorkType();
                        normalWorkTypeToSaveOOF.Name = "";

                        XmlNodeList destinations = normalWorkType.SelectNodes("Destinations/Destination");
                        Destinations newDestinationsOOF = new Destinations();
                        foreach (XmlNode destination in destinations)
                        {
                            string userName = destination.SelectSingleNode("UserName").InnerText;
                            string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                            DestinationType enumDestinationType = (DestinationType)Enum.Parse(typeof(DestinationType), destinationType);

                            newDestinationsOOF.Add(new Destination(userName, enumDestinationType));
                        }
                        normalWorkTypeToSaveOOF.Destinations = newDestinationsOOF;


                        WorkTypeExceptions newWorkTypeExceptionsOOO = new WorkTypeExceptions();
                        XmlNodeList workTypeExceptionsList = OOOxmlDoc.SelectNodes("Users/User/ShareSettings/WorkTypes/WorkType[@type='exception']");
                        foreach (XmlNode workTypeExceptions in workTypeExceptionsList)
                        {
                            WorkTypeException newWorkTypeExceptionOOO = new WorkTypeException();
                            newWorkTypeExceptionOOO.Name = workTypeExceptions.SelectSingleNode("Name").InnerText;
                            XmlNodeList workTypeExceptionsDestinations = workTypeExceptions.SelectNodes("Destinations/Destination");
                            Destinations newWorkTypeExceptionDestinations = new Destinations();
                            foreach (XmlNode destination in workTypeExceptionsDestinations)
                            {
                                string userName = destination.SelectSingleNode("UserName").InnerText;
                                string destinationType = destination.SelectSingleNode("DestinationType").InnerText;
                                DestinationType enumDestinationType = (DestinationType)Enum.Parse(typeof(DestinationType), destinationType);

                                newWorkTypeExceptionDestinations.Add(new Destination(userName, enumDestinationType));
                            }
                            newWorkTypeExceptionOOO.Destinations = newWorkTypeExceptionDestinations;

                            foreach (XmlNode fields in workTypeExceptions.SelectNodes("WorklistCriteria/FilterField"))
                            {
                                string nodeText = fields.SelectSingleNode("WCField").InnerText;
                                WCField wcfield = (WCField)Enum.Parse(typeof(WCField), nodeText);
                                string nodeCompare = fields.SelectSingleNode("WCCompare").InnerText;
                                WCCompare wccompare = (WCCompare)Enum.Parse(typeof(WCCompare), nodeCompare);
                                string nodeValue = fields.SelectSingleNode("Value").InnerText;

                                if (fields.SelectSingleNode("WCLogical") != null)
                                {
                                    string nodeLogical = fields.SelectSingleNode("WCLogical").InnerText;
                                    WCLogical wclogical = (WCLogical)Enum.Parse(typeof(WCLogical), nodeLogical);
                                    newWorkTypeExceptionOOO.WorklistCriteria.AddFilterField(wclogical, wcfield, wccompare, nodeValue);
                                }
                                else
                                {
                                    newWorkTypeExceptionOOO.WorklistCriteria.AddFilterField(wcfield, wccompare, nodeValue);
                                }
                            }
                            // Platform "ASP" is set on rules created in this new-share branch
                            // only, as in SaveOOOSettings.
                            newWorkTypeExceptionOOO.WorklistCriteria.Platform = "ASP";

                            newWorkTypeExceptionsOOO.Add(newWorkTypeExceptionOOO);
                        }
                        normalWorkTypeToSaveOOF.WorkTypeExceptions = newWorkTypeExceptionsOOO;

                        normalWorkTypesOOO.Add(normalWorkTypeToSaveOOF);
                    }
                    currentShare.WorkTypes = normalWorkTypesOOO;
                }

                //Setting user status
                string UserStatus = OOOxmlDoc.SelectSingleNode("Users/User/UserStatus").InnerText;
                // UserStatus must be an exact UserStatuses member name, or Enum.Parse throws and
                // nothing below runs.
                UserStatuses enumUserStatus = (UserStatuses)Enum.Parse(typeof(UserStatuses), UserStatus);
                // The share is always written, even when the document has no normal WorkType. The
                // status is set afterwards, so a failed share write leaves the status unchanged.
                wmc.ShareWorkList(UserNameFromXml, currentShare);
                wmc.SetUserStatus(UserNameFromXml, enumUserStatus);
            }




        }
        catch (Exception tmpex)
        {
            throw tmpex;
        }
    }
    /// <summary>
    /// Client-API counterpart of LoadOOOSettingsManagement. It opens a workflow Connection either
    /// as the request user or with ConnectionString, reads the OOF share and the user status, and
    /// produces the same XML layout and quote conversion. The finally block undoes whichever
    /// impersonation was started and closes the connection on every exit path.
    /// </summary>
    private string LoadOOOSettings()
    {
        // The connection is created before the try, so the finally block can always close and
        // dispose it, including when Open itself fails.
        SourceCode.Workflow.Client.Connection conn = new SourceCode.Workflow.Client.Connection();
        // Stays null unless a Windows identity is impersonated on this thread; the finally block
        // undoes only a context that exists.
        WindowsImpersonationContext impersonationContext = null;
        bool foreignUser = false;
        // The requested name is captured before UserName may be replaced below, so the choice
        // between the named and the own-user queries uses the name the caller asked for.
        string tmpUserName = UserName;
        try
        {
            //Types connectionstrings are used for.
            _clientimpersonation = false;
            if (ConnectionString.Equals(string.Empty))
            {
                // Refreshes both _identityname and _identitytype for the impersonation choice that
                // follows.
                _identityname = GetUserNameFromIdentity(out _identitytype);
                if (_identitytype == typeof(WindowsIdentity))
                {
                    // For a Windows identity, the thread impersonates that account before Open, so
                    // the connection is made under the request user's Windows credentials. The
                    // finally block calls Undo.
                    impersonationContext = ((WindowsIdentity)HttpContext.Current.User.Identity).Impersonate();
                    conn.Open(K2Server);
                }
                else if (_identitytype == typeof(System.Web.Security.FormsIdentity))
                {
                    // For a forms identity, the connection is opened first and then told to act as
                    // _identityname. The flag makes the finally block call RevertUser.
                    conn.Open(K2Server);
                    conn.ImpersonateUser(_identityname);
                    _clientimpersonation = true;
                }
                else if (Utils.IsClaimsAuthentication())
                {
                    // Claims identities take the same server-side impersonation path as forms
                    // identities, and only when Utils.IsClaimsAuthentication() reports claims.
                    conn.Open(K2Server);
                    conn.ImpersonateUser(_identityname);
                    _clientimpersonation = true;
                }

                // Asking for the signed-in user's own name marks foreignUser, so the queries below
                // use the own-user overloads on the impersonated connection.
                if (tmpUserName == _identityname)
                {
                    foreignUser = true;
                }
                else if (UserName == "")
                {
                    // An empty UserName is replaced with the identity name, so the XML's UserName
                    // element names the signed-in user rather than staying empty.
                    UserName = _identityname;
                }
            }
            else
            {
                // With a connection string, no identity lookup or impersonation happens, and the
                // queries depend only on tmpUserName.
                conn.Open(K2Server, ConnectionString);
            }
            //OOO/OOF.
            SourceCode.Workflow.Client.WorklistShares currentSharingSettings = new SourceCode.Workflow.Client.WorklistShares();
            SourceCode.Workflow.Client.UserStatuses userStatus;
            // A non-empty requested name other than the signed-in user's queries that user's OOF
            // share and status. Otherwise the connection's own user is queried.
            if (tmpUserName != "" && !foreignUser)
            {
                currentSharingSettings = conn.GetCurrentSharingSettings(tmpUserName, SourceCode.Workflow.Client.ShareType.OOF);
                userStatus = conn.GetUserStatus(tmpUserName);
            }
            else
            {
                currentSharingSettings = conn.GetCurrentSharingSettings(SourceCode.Workflow.Client.ShareType.OOF);
                userStatus = conn.GetUserStatus();
            }

            System.Xml.XmlDocument xmloutOfOffice = new System.Xml.XmlDocument();
            // Only the first share is rendered, and the status comes from the server in both
            // branches, unlike the management load, which writes Available when there is no share.
            if (currentSharingSettings.Count > 0)
            {
                SourceCode.Workflow.Client.WorklistShare currentShare = currentSharingSettings[0];


                XmlNode node = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Users", "");
                xmloutOfOffice.AppendChild(node);

                XmlNode NodeUsers = xmloutOfOffice.CreateNode(XmlNodeType.Element, "User", "");
                node.AppendChild(NodeUsers);

                XmlNode NodeUserStatus = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserStatus", "");
                XmlNode NodeUserStatusText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                NodeUserStatusText.Value = userStatus.ToString();
                NodeUserStatus.AppendChild(NodeUserStatusText);
                NodeUsers.AppendChild(NodeUserStatus);

                //Write Current Logged in User.
                XmlNode NodeHostUserName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserName", "");
                XmlNode NodeHostUserNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                // The UserName element carries the property, which may now hold the identity name
                // filled in above rather than the name the caller sent.
                NodeHostUserNameText.Value = UserName;
                NodeHostUserName.AppendChild(NodeHostUserNameText);

                NodeUsers.AppendChild(NodeHostUserName);


                XmlNode NodeShareSettings = xmloutOfOffice.CreateNode(XmlNodeType.Element, "ShareSettings", "");
                XmlAttribute attribute = xmloutOfOffice.CreateAttribute("ID");
                attribute.Value = currentShare.ID.ToString();
                NodeShareSettings.Attributes.Append(attribute);

                NodeUsers.AppendChild(NodeShareSettings);

                XmlNode NodeStartDate = xmloutOfOffice.CreateNode(XmlNodeType.Element, "StartDate", "");
                XmlNode NodeStartDateText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                // Unset dates round-trip as DateTime.MinValue and are written as empty text; set
                // dates use the culture-dependent yyyy/MM/dd form, as in the management load.
                DateTime StartDateTmpOOF = Convert.ToDateTime(currentShare.StartDate.ToString());
                string StartDateValueOOF = "";
                if (StartDateTmpOOF != DateTime.MinValue)
                {
                    StartDateValueOOF = StartDateTmpOOF.ToString("yyyy/MM/dd");
                }
                NodeStartDateText.Value = StartDateValueOOF;
                NodeStartDate.AppendChild(NodeStartDateText);
                NodeShareSettings.AppendChild(NodeStartDate);


                XmlNode NodeEndDate = xmloutOfOffice.CreateNode(XmlNodeType.Element, "EndDate", "");
                XmlNode NodeEndDateText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                DateTime EndDateTmpOOF = Convert.ToDateTime(currentShare.EndDate.ToString());
                string EndDateValueOOF = "";
                if (EndDateTmpOOF != DateTime.MinValue)
                {
                    EndDateValueOOF = EndDateTmpOOF.ToString("yyyy/MM/dd");
                }
                NodeEndDateText.Value = EndDateValueOOF;
                NodeEndDate.AppendChild(NodeEndDateText);
                NodeShareSettings.AppendChild(NodeEndDate);

                XmlNode NodeShareType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "ShareType", "");
                XmlNode NodeShareTypeText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                NodeShareTypeText.Value = currentShare.ShareType.ToString();
                NodeShareType.AppendChild(NodeShareTypeText);
                NodeShareSettings.AppendChild(NodeShareType);

                XmlNode NodeWorkTypes = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorkTypes", "");
                NodeShareSettings.AppendChild(NodeWorkTypes);

                // Normal and exception WorkType elements are written as siblings under WorkTypes,
                // matching the paths the save methods read.
                foreach (SourceCode.Workflow.Client.WorkType workType in currentShare.WorkTypes)
                {
                    XmlNode NodeWorkType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorkType", "");
                    XmlAttribute attributeWorkType = xmloutOfOffice.CreateAttribute("type");
                    attributeWorkType.Value = "normal";
                    NodeWorkType.Attributes.Append(attributeWorkType);

                    XmlAttribute attributeWorkTypeID = xmloutOfOffice.CreateAttribute("ID");
                    attributeWorkTypeID.Value = workType.ID.ToString();
                    NodeWorkType.Attributes.Append(attributeWorkTypeID);

                    NodeWorkTypes.AppendChild(NodeWorkType);

                    XmlNode NodeWorkTypeName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Name", "");
                    XmlNode NodeWorkTypeNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                    NodeWorkTypeNameText.Value = workType.Name;
                    NodeWorkTypeName.AppendChild(NodeWorkTypeNameText);
                    NodeWorkType.AppendChild(NodeWorkTypeName);

                    XmlNode NodeDestinations = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Destinations", "");
                    NodeWorkType.AppendChild(NodeDestinations);

                    foreach (SourceCode.Workflow.Client.Destination destinationDefinition in workType.Destinations)
                    {
                        XmlNode NodeDestination = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Destination", "");

                        NodeDestinations.AppendChild(NodeDestination);

                        XmlAttribute attributeID = xmloutOfOffice.CreateAttribute("ID");
                        attributeID.Value = destinationDefinition.ID.ToString();
                        NodeDestination.Attributes.Append(attributeID);

                        XmlAttribute attributeUpperUserName = xmloutOfOffice.CreateAttribute("UpperUserName");
                        attributeUpperUserName.Value = destinationDefinition.Name.ToUpper();
                        NodeDestination.Attributes.Append(attributeUpperUserName);

                        XmlNode NodeUserName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserName", "");
                        XmlNode NodeUserNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                        NodeUserNameText.Value = destinationDefinition.Name;
                        NodeUserName.AppendChild(NodeUserNameText);
                        NodeDestination.AppendChild(NodeUserName);

                        XmlNode NodeDestinationType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "DestinationType", "");
                        XmlNode NodeDestinationTypeText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                        NodeDestinationTypeText.Value = destinationDefinition.DestinationType.ToString();
                        NodeDestinationType.AppendChild(NodeDestinationTypeText);
                        NodeDestination.AppendChild(NodeDestinationType);
                    }
                    foreach (SourceCode.Workflow.Client.WorkTypeException workTypeException in workType.WorkTypeExceptions)
                    {
                        XmlNode NodeWorkTypeException = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorkType", "");
                        XmlAttribute attributeWTexceptionType = xmloutOfOffice.CreateAttribute("type");
                        attributeWTexceptionType.Value = "exception";
                        NodeWorkTypeException.Attributes.Append(attributeWTexceptionType);

                        XmlAttribute attributeWorkTypeExceptionID = xmloutOfOffice.CreateAttribute("ID");
                        attributeWorkTypeExceptionID.Value = workTypeException.ID.ToString();
                        NodeWorkTypeException.Attributes.Append(attributeWorkTypeExceptionID);

                        XmlAttribute attributeWTexceptionName = xmloutOfOffice.CreateAttribute("UpperWorkTypeName");
                        attributeWTexceptionName.Value = workTypeException.Name.ToUpper();
                        NodeWorkTypeException.Attributes.Append(attributeWTexceptionName);

                        NodeWorkTypes.AppendChild(NodeWorkTypeException);

                        XmlNode NodeWorkTypeExceptionName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Name", "");
                        XmlNode NodeWorkTypeExceptionNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                        NodeWorkTypeExceptionNameText.Value = workTypeException.Name;
                        NodeWorkTypeExceptionName.AppendChild(NodeWorkTypeExceptionNameText);
                        NodeWorkTypeException.AppendChild(NodeWorkTypeExceptionName);

                        XmlNode NodeWTExceptionsDestinations = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Destinations", "");
                        NodeWorkTypeException.AppendChild(NodeWTExceptionsDestinations);

                        foreach (SourceCode.Workflow.Client.Destination destinationWTExceptions in workTypeException.Destinations)
                        {
                            XmlNode NodeWTExceptionDestination = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Destination", "");

                            NodeWTExceptionsDestinations.AppendChild(NodeWTExceptionDestination);

                            XmlAttribute attributeWTExceptionDestinationID = xmloutOfOffice.CreateAttribute("ID");
                            attributeWTExceptionDestinationID.Value = destinationWTExceptions.ID.ToString();
                            NodeWTExceptionDestination.Attributes.Append(attributeWTExceptionDestinationID);

                            XmlAttribute attributeWTExceptionDestinationUpperUserName = xmloutOfOffice.CreateAttribute("UpperUserName");
                            attributeWTExceptionDestinationUpperUserName.Value = destinationWTExceptions.Name.ToUpper();
                            NodeWTExceptionDestination.Attributes.Append(attributeWTExceptionDestinationUpperUserName);

                            XmlNode NodeWTExceptionUserName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserName", "");
                            XmlNode NodeWTExceptionUserNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                            NodeWTExceptionUserNameText.Value = destinationWTExceptions.Name;
                            NodeWTExceptionUserName.AppendChild(NodeWTExceptionUserNameText);
                            NodeWTExceptionDestination.AppendChild(NodeWTExceptionUserName);

                            XmlNode NodeWTExceptionDestinationType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "DestinationType", "");
                            XmlNode NodeWTExceptionDestinationTypeText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                            NodeWTExceptionDestinationTypeText.Value = destinationWTExceptions.DestinationType.ToString();
                            NodeWTExceptionDestinationType.AppendChild(NodeWTExceptionDestinationTypeText);
                            NodeWTExceptionDestination.AppendChild(NodeWTExceptionDestinationType);
                        }


                        XmlNode NodeWorklistCriteria = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorklistCriteria", "");
                        NodeWorkTypeException.AppendChild(NodeWorklistCriteria);

                        // Every filter gets a WCLogical element, so a saved round trip always uses
                        // the four-argument AddFilterField overload.
                        foreach (SourceCode.Workflow.Client.WCFilter filterDefinition in workTypeException.WorklistCriteria.Filters)
                        {
                            XmlNode NodeFilterField = xmloutOfOffice.CreateNode(XmlNodeType.Element, "FilterField", "");
                            NodeWorklistCriteria.AppendChild(NodeFilterField);

                            XmlNode NodeFilterFieldField = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WCField", "");
                            XmlNode NodeFilterFieldFieldText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                            NodeFilterFieldFieldText.Value = filterDefinition.Field.ToString();
                            NodeFilterFieldField.AppendChild(NodeFilterFieldFieldText);
                            NodeFilterField.AppendChild(NodeFilterFieldField);

                            XmlNode NodeFilterFieldCompare = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WCCompare", "");
                            XmlNode NodeFilterFieldCompareText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                            NodeFilterFieldCompareText.Value = filterDefinition.Compare.ToString();
                            NodeFilterFieldCompare.AppendChild(NodeFilterFieldCompareText);
                            NodeFilterField.AppendChild(NodeFilterFieldCompare);


                            XmlNode NodeFilterFieldLogical = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WCLogical", "");
                            XmlNode NodeFilterFieldLogicalText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                            NodeFilterFieldLogicalText.Value = filterDefinition.Logical.ToString();
                            NodeFilterFieldLogical.AppendChild(NodeFilterFieldLogicalText);
                            NodeFilterField.AppendChild(NodeFilterFieldLogical);


                            XmlNode NodeFilterFieldValue = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Value", "");
                            XmlNode NodeFilterFieldValueValue = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                            NodeFilterFieldValueValue.Value = filterDefinition.Value.ToString();
                            NodeFilterFieldValue.AppendChild(NodeFilterFieldValueValue);
                            NodeFilterField.AppendChild(NodeFilterFieldValue);
                        }
                    }
                }

            }
            else
            {
                // The no-share document has the same layout as in the management load, but its
                // status text is Available only in this branch; the share branch above uses the
                // queried status.
                XmlNode node = xmloutOfOffice.CreateNode(XmlNodeType.Element, "Users", "");
                xmloutOfOffice.AppendChild(node);

                XmlNode NodeUsers = xmloutOfOffice.CreateNode(XmlNodeType.Element, "User", "");
                node.AppendChild(NodeUsers);

                XmlNode NodeUserStatus = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserStatus", "");
                XmlNode NodeUserStatusText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                NodeUserStatusText.Value = SourceCode.Workflow.Client.UserStatuses.Available.ToString();
                NodeUserStatus.AppendChild(NodeUserStatusText);
                NodeUsers.AppendChild(NodeUserStatus);

                //Write Current Logged in User.
                XmlNode NodeHostUserName = xmloutOfOffice.CreateNode(XmlNodeType.Element, "UserName", "");
                XmlNode NodeHostUserNameText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                NodeHostUserNameText.Value = UserName;
                NodeHostUserName.AppendChild(NodeHostUserNameText);

                NodeUsers.AppendChild(NodeHostUserName);


                XmlNode NodeShareSettings = xmloutOfOffice.CreateNode(XmlNodeType.Element, "ShareSettings", "");

                NodeUsers.AppendChild(NodeShareSettings);

                XmlNode NodeStartDate = xmloutOfOffice.CreateNode(XmlNodeType.Element, "StartDate", "");
                XmlNode NodeStartDateText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                NodeStartDateText.Value = "";
                NodeStartDate.AppendChild(NodeStartDateText);
                NodeShareSettings.AppendChild(NodeStartDate);


                XmlNode NodeEndDate = xmloutOfOffice.CreateNode(XmlNodeType.Element, "EndDate", "");
                XmlNode NodeEndDateText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                NodeEndDateText.Value = "";
                NodeEndDate.AppendChild(NodeEndDateText);
                NodeShareSettings.AppendChild(NodeEndDate);

                XmlNode NodeShareType = xmloutOfOffice.CreateNode(XmlNodeType.Element, "ShareType", "");
                XmlNode NodeShareTypeText = xmloutOfOffice.CreateNode(XmlNodeType.Text, "", "");
                NodeShareTypeText.Value = SourceCode.Workflow.Client.ShareType.OOF.ToString();
                NodeShareType.AppendChild(NodeShareTypeText);
                NodeShareSettings.AppendChild(NodeShareType);

                XmlNode NodeWorkTypes = xmloutOfOffice.CreateNode(XmlNodeType.Element, "WorkTypes", "");
                NodeShareSettings.AppendChild(NodeWorkTypes);
            }

            // Same quote conversion as in the management load: apostrophes become &apos;, double
            // quotes become single quotes, and an empty WorkTypes element is written as
            // "<WorkTypes/>".
            string retVal = xmloutOfOffice.OuterXml.Replace("'", "&apos;").Replace('"', '\'').Replace("<WorkTypes />", "<WorkTypes/>");

            return retVal;
        }
        catch (Exception tmpex)
        {
            throw tmpex;
        }
        finally
        {
            // Thread impersonation is undone first, then the server-side impersonation is reverted
            // if it was started, then the connection is closed and disposed.
            if (impersonationContext != null)
            {
                impersonationContext.Undo();
            }
            if (conn != null)
            {
                // RevertUser is called only when ImpersonateUser ran, which the
                // _clientimpersonation flag records.
                if (_clientimpersonation)
                {
                    conn.RevertUser();
                }
                conn.Close();
                conn.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns a titled box as table markup: a header row with the title between left and right
    /// edge cells, a bordered body cell holding body, and a bottom edge of images from ImagePath.
    /// The title and body are inserted as markup, not encoded. Nothing else in this class calls it.
    /// </summary>
    private string RenderGroupBox(string title, string body)
    {
        string tmp = "";

        tmp = @"
                                <table cellpadding=""0"" cellspacing=""0"" border=""0"" align=""center"" >
                                <tr>
                                    <td style=""width: 100%"">
                                        <table cellpadding=""0"" cellspacing=""0"" width=""100%"">
                                            <tr>
                                                <td class=""leftOOOGroupBox"" align=""left"" style=""height:20px;"">
                                                    &nbsp;</td>
                                                <td class=""OOOGroupBoxRepeat"" style=""height:20px;"">
                                                    <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width: 100%"">
                                                        <tr>
                                                            <td>
                                                                <img height=""3px"" src=""" + ImagePath + @"spacer.gif""></td>
                                                        </tr>
                                                        <tr>
                                                            <td class=""black_heading"" id=""td13"">
                                                                " + title + @"
                                                            </td>
                                                        </tr>
                                                    </table>
                                                </td>
                                                <td class=""rightOOOGroupBox"" align=""right"" style=""height:20px;"">
                                                    &nbsp;</td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                                <tr>
                                    <td class=""borders"" valign=""top"">
                                        <table width=""100%"" cellpadding=""0"" cellspacing=""0"" border=""0"">
                                            <tr>
                                                <td valign=""top"" style=""width: 100%;"">
                                                    <table style=""width: 100%;"" cellspacing=""0"" cellpadding=""0"">
                                                        <tr>
                                                            <td colspan=""2"" valign=""top"" id=""Td14"">
                                                                " + body + @"
                                                                
                                                            </td>
                                                        </tr>
                                                    </table>
                                                </td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                                <tr style=""padding-bottom:3px;"">
                                    <td>
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                            <tr>
                                                <td style=""vertical-align: top;"">
                                                    <img src=""" + ImagePath + @"blue_page_bot_left.gif"" /></td>
                                                <td class=""pageBorderBottom"" style=""width: 100%;"">
                                                    <img src=""" + ImagePath + @"spacer.gif"" /></td>
                                                <td align=""left"" style=""vertical-align: top;"">
                                                    <img src=""" + ImagePath + @"blue_page_bot_rgt.gif"" /></td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                            </table>";
        return tmp;

    }

    /// <summary>
    /// Returns a div with id Item, holding a header row with the title and a body row, sized by
    /// DivHeight. The int arguments passed by callers convert to pixel Units, so 160 renders as
    /// "height: 160px". Callers splice the result into composite format strings, so title and body
    /// may use {n} placeholders, and any literal brace in them must be doubled.
    /// </summary>
    private string RenderGroupBoxHeaderOnly(Unit DivHeight, string title, string body, string Item)
    {
        string tmp = "";
        string bannerclass = "";
        // The right edge cell holds &nbsp; in the standalone markup and is left empty when
        // IsInSharePoint is true.
        string empty = "&nbsp;";
        // The header cell's CSS class is ms-toolbar when IsInSharePoint is true and black_heading
        // otherwise.
        if (IsInSharePoint)
        {
            bannerclass = "ms-toolbar";
            empty = "";
        }
        else
        {
            bannerclass = "black_heading";
        }

        // An empty hideDiv renders "display: ;", which leaves the div at its default display.
        // "none" hides it.
        string hideDiv = "";

        // Only the Item names that DoSPStyles passes can match these checks. The standalone
        // rendering uses different names, so its group boxes always keep the heights they are
        // given.
        if ((Item == "SPExceptionUsersMain") && (InstalledProduct == InstallationTypes.k2blackpoint))
        {
            hideDiv = "none";
            // For InstallationTypes.k2blackpoint, the exception-rule box is hidden and collapsed
            // to 1px.
            DivHeight = new Unit(1, UnitType.Pixel);
        }

        // For InstallationTypes.k2blackpoint, the forward-all box grows to 310px, which makes room
        // for the 260px list that DoSPStyles passes as forwardAllHeight.
        if ((Item == "SPExeptionsUsersTop") && (InstalledProduct == InstallationTypes.k2blackpoint))
        {
            DivHeight = new Unit(310, UnitType.Pixel);
        }

        // The id Item and the sizes are inserted unencoded into the style and id attributes.
        tmp = @"<div id=""" + Item + @""" style=""display: " + hideDiv + @"; height: " + DivHeight + @";"">
                                <table width=""100%"" cellpadding=""0"" cellspacing=""1"" border=""0"">
                                <tr>
                                    <td style=""width: 100%"">
                                        <table cellpadding=""0"" cellspacing=""0"" width=""100%"">
                                            <tr>
                                                <td class=""leftOOOGroupBox"" align=""left"" style=""height:20px;"">
                                                    &nbsp;</td>
                                                <td class=""OOOGroupBoxRepeat"" style=""height:20px;"">
                                                    <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width: 100%"">
                                                        <tr>
                                                            <td>
                                                                <img height=""3px"" src=""" + ImagePath + @"spacer.gif""></td>
                                                        </tr>
                                                        <tr>
                                                            <td class=""" + bannerclass + @""" id=""td13"">" + title + @"</td>
                                                        </tr>
                                                    </table>
                                                </td>
                                                <td class=""rightOOOGroupBox"" align=""right"" style=""height:20px;"">
                                                    " + empty + @"</td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                                <tr>
                                    <td valign=""top"">" + body + @"
                                    </td>
                                </tr>
                             </table>
                               </div>";
        return tmp;

    }

    /// <summary>
    /// Writes the IsInSharePoint rendering of the panel in up to three composite-format writes. The
    /// first write is the hidden exception-rule popup, with its name box, process tree container
    /// and user list. The second opens the main div and, when RenderTabs is set, the tab strip. The
    /// last writes the status radios, the forward-all list and the exception-rule list.
    /// RenderOutOfOfficeTable closes the div afterwards.
    /// </summary>
    private void DoSPStyles(HtmlTextWriter writer)
    {
        // Format arguments: {0} ParentUniqueId (element id prefix), {1} ImagePath, {2}
        // StateObject, {3} Add, {4} User and {5} Type column headers, {6} Delete, {7} Edit, {11}
        // tree group title, {12} user group title, {14} rule-name label. The arguments run from
        // {0} to {16}. Because String.Format throws FormatException for an index with no argument,
        // placeholders added to this markup need matching arguments.
        writer.Write(@"<div id=""{0}_OutOfOfficeExceptionTable"" style=""display:none;width:640px;height:" + (RenderLayoutTab ? "350" : "364") + @"px;z-index:88;"">
                            <input type=""hidden"" id=""{0}_OutOfOfficeExceptionXml"" value="""" />
                            <table cellspacing=""0"" cellpadding=""0"">
                            <tr>
                                <td style=""padding-right: 5px;padding-left:5px"" class=""ms-vb"">{14}</td>
                                <td><img src=""{1}required.gif"" style=""height: 22px; vertical-align: top;padding-top: 1px"" alt="""" /></td>
                                <td><input type=""text"" class=""controls"" style=""height:18px;margin-left:2px;width:300px"" id=""{0}_OOOExceptionPopupName"" value="""" /></td>
                            </tr>
                            </table>
                            " +
            RenderGroupBoxHeaderOnly(
                170,
                "{11}",
                @"
                                      <div style=""width:640px;height:154px;overflow:hidden;"">
                                            <table width=""100%"" cellspacing=""0"" cellpadding=""0"" style=""overflow:hidden;"">
                                                <tr>
                                                    <td><div id=""{0}_OOOExceptionPopupTree"" class=""darkerTableBorder"" style=""width:100%;height:154px;overflow-y: scroll; overflow-x: hidden;position:relative;""></div></td>
                                                </tr>
                                            </table>
                                        </div>",
                "SPForwardUsersTop") +
            RenderGroupBoxHeaderOnly(
                160,
                "{12}",
                @"
                                      <div style=""width:640px;height:143px;"">
                                            <table style=""width:100%;"" cellpadding=""0"" cellspacing=""0"">
                                                <tr>
                                                    <td>
                                                    <table class=""ms-toolbar"" cellpadding=""2"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr>" +
                                                            (_TableHeaderCellDivider != "" ?
                                                                @"<td valign=""top"">
                                                                <img src=""{1}toolbar_left.gif"" /></td>" : "") +
                                                            @"<td onclick=""OpenPeoplePicker('{0}','OOOExceptionPopupUsers');"" style=""cursor: hand;"" nowrap=""nowrap"">
                                                                <table cellpadding=""1"" cellspacing=""0"" style=""width: 100%;"">
                                                                    <tr>
                                                                        <td class=""ms-toolbar"">
                                                                            <img src=""{1}add_large.gif""/>
                                                                        </td>                                                                        
                                                                        <td class=""ms-toolbar"">
                                                                            {3}
                                                                        </td>
                                                                    </tr>
                                                                </table>
                                                            </td>
                                                            <td class=""ms-separator"">
                                                                <img alt="" src=""/_layouts/images/blank.gif"" complete=""complete""/>
                                                            </td>                                                       
                                                            <td id=""{0}_OOOExceptionPopupDeleteButton"" onclick=""deleteOOOExceptionPopupSelectedRow('{0}');"" style=""cursor: hand;"" nowrap=""nowrap"" disabled=""True"">
                                                                <table cellpadding=""1"" cellspacing=""0"" style=""width: 100%;"">
                                                                    <tr>
                                                                        <td class=""ms-toolbar"">
                                                                            <img src=""{1}delete.gif""/>
                                                                        </td>                                                                       
                                                                        <td class=""ms-toolbar"">
                                                                            {6}
                                                                        </td>
                                                                    </tr>
                                                                </table>
                                                            </td>
                                                            <td>&nbsp;</td>                                                         
                                                            <td width=""100%"">
                                                            </td>" +
                                                            (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                <img src=""{1}toolbar_right-.gif"" /></td>"
                                                                : "") + @"</tr>
                                                    </table>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td style=""height:1px""></td>
                                            </tr>
                                            <tr>
                                                <td valign=""middle"" align=""left"" width=""100%"">
                                                    <div id=""{0}_HeaderID_OOOExceptionPopupUsers"">
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                        <tr>" +
                                                            (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_left.gif"" align=""left""/></th>" : "") +
                                                            @"<th style=""WHITE-SPACE: nowrap;padding-bottom:0px"" class=""ms-vh2"">{4}</th>" +
                                                            (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div"">
                                                                <img src=""{1}column_devider.gif"" /></th>" : "") +
                                                            @"<th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding-bottom:0px"" width=""75px"">{5}</th>
                                                            <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>
                                                            <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>" +
                                                            (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap""  valign=""middle"" class=""ms-vh-div""><img src=""{1}column_right.gif"" align=""right""/></th>" : "") + @"</tr>
                                                    </table>
                                                    </div>
                                                 </td>
                                            </tr>
                                            <tr>
                                                <td style=""width: 100%;"" class=""darkerTableBorder"" valign=""top"">
                                                    <div style=""height: 90px; overflow-y: scroll; overflow-x: hidden;
                                                        width: 100%;"" id=""{0}_BodyID_OOOExceptionPopupUsers"">
                                                        <table id=""{0}_OOOExceptionPopupUsersTable"" width=""100%"" cellspacing=""0"" cellpadding=""3"">
                                                        <tr><td>&nbsp;</td></tr>
                                                        </table>
                                                    </div>
                                                </td>
                                            </tr>
                                            </table>
                                        </div>",
                "SPForwardUsersMain")
                +
                @"
                                         
 
                            
                                        
                        </div>"
            , ParentUniqueId, ImagePath, StateObject, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblUser"), Resources.GetAvailableResources().GetString("lblType"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblEdit"), K2HostServer, K2HostServerPort, "", Resources.GetAvailableResources().GetString("lblOOOExceptionRuleCriteria"), Resources.GetAvailableResources().GetString("lblOOOExceptionUsers"), Resources.GetAvailableResources().GetString("lblOOOExceptionUserPopup"), Resources.GetAvailableResources().GetString("lblOOOExceptionRuleName"), Resources.GetAvailableResources().GetString("lblOOOExceptionProcessName"), Resources.GetAvailableResources().GetString("lblOOOExceptionActivityName"));

        //Out of Office Div
        writer.Write(@"<div id=""{0}_OutOfOfficeTable"" style=""width:" + (RenderTabs ? "750px" : "100%") + @";height:" + (RenderTabs ? (RenderLayoutTab ? "410px" : "440px") : "378px") + @""">
                        
                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%; margin-top: 1px"">", ParentUniqueId);

        // The tab strip shows the filters tab, the layout tab only when RenderLayoutTab is set,
        // and the out-of-office tab with selected styling; each tab's onclick passes {0} and {2}
        // to its client handler.
        if (RenderTabs)
        {
            // {11}, {12} and {13} are the filters, columns and out-of-office tab captions. The
            // remaining arguments are passed for positional consistency and are not all used by
            // this markup.
            writer.Write(@"<tr><td><table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                    <tr>
	                                                <td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowFilerConfig('{0}','{2}')"" nowrap>
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
	                                                            <td class=""tab_24_leftstart_unselected"" style=""width: 9px; height: 24px"" nowrap></td>
                                                                <td class=""tab_24_repeat_unselected"" style=""height: 24px"" nowrap>{11}</td>
                                                                <td class=""tab_24_right_unselected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                   " + (RenderLayoutTab ? @"<td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowFilerConfigLayout('{0}','{2}')"" nowrap>
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
                                                                <td class=""tab_24_left_unselected"" style=""width: 4px; height: 24px"" nowrap></td>
                                                                <td class=""tab_24_repeat_unselected"" style=""height: 24px"" nowrap>{12}</td>
                                                                <td class=""tab_24_right_unselected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>"
                            : "")
                            + @"

	                                                <td style=""width: 15%; height: vpx; cursor: hand"" onclick=""ShowOutOfOfficeConfig('{0}','{2}')"" nowrap>
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
	                                                            <td class=""tab_24_left_selected"" style=""width: 4px; height: 24px"" nowrap></td>
                                                                <td class=""tab_24_repeat_selected"" style=""height: 24px"" nowrap>{13}</td>
                                                                <td class=""tab_24_right_selected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                    <td style=""width: 55%"">
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
                                                                <td class=""tab_24_top_line"" style=""height: 24px; width: 100%"" align=""right"" nowrap>                                                
                                                                    <table style=""width: 300px; margin-bottom: 7px"" cellpadding=""0"" cellspacing=""0"">  
                                                                        <tr>
                                                                            <td style=""width: 100%"" align=""right""><img style=""height: 16px;width:16px;"" src=""{1}spacer.gif"" alt="""" /></td>
                                                                        </tr>          
                                                                    </table>
                                                                </td>
                                                                <td class=""tab_24_rightend_end"" style=""width: 8px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                </tr>
                                        </table></td></tr>", ParentUniqueId, ImagePath, StateObject, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblName"), Resources.GetAvailableResources().GetString("lblType"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblEdit"), K2HostServer, K2HostServerPort, "", Resources.GetAvailableResources().GetString("tabFilters"), Resources.GetAvailableResources().GetString("tabColumns"), Resources.GetAvailableResources().GetString("tabOOO"), Resources.GetAvailableResources().GetString("lblOOOSettings"), Resources.GetAvailableResources().GetString("lblOOOIam"), Resources.GetAvailableResources().GetString("lblOOOInOffice"), Resources.GetAvailableResources().GetString("lblOOOStartingFrom"), Resources.GetAvailableResources().GetString("lblOOOOutOffice"), Resources.GetAvailableResources().GetString("lblOOOUntil"), Resources.GetAvailableResources().GetString("lblOOORules"), Resources.GetAvailableResources().GetString("lblOOOForwardAll"), Resources.GetAvailableResources().GetString("lblOOOForwardAllUserPopup"), Resources.GetAvailableResources().GetString("lblOOOExceptionList"));
        }

        // The forward-all list body defaults to 90px. For InstallationTypes.k2blackpoint it
        // becomes 260px, filling the 310px box that RenderGroupBoxHeaderOnly gives that
        // installation, while the exception list box is hidden.
        string forwardAllHeight = "90px";
        if (InstalledProduct == InstallationTypes.k2blackpoint)
        {
            forwardAllHeight = "260px";
        }

        // Status radios, forward-all list and exception-rule list. When CanEdit is false, both
        // radios render disabled and the forward-all add and delete cells lose their onclick and
        // cursor. {24} is forwardAllHeight, {21} and {23} are the group titles, and {15}–{19} are
        // the status and date captions. The date inputs sit in display:none cells.
        writer.Write(@"<tr><td>
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                <tr>
                                                    
                                                    <td style=""width: 100%"" >
                                                        <table width=""100%"" cellpadding=""0"" cellspacing=""0"">                                                                 
                                                            <tr>
                                                                <td>
                                                                    <div id=""{0}_DivOOO"" style=""overflow:hidden;"" >
                                                                        <table style=""width:100%;"">
                                                                            <tr>
                                                                                <td class=""ms-vb"">{15}</td>
                                                                                <td class=""ms-vb""><input type=""radio"" id=""{0}_rdoInOffice"" " + (!CanEdit ? @"disabled=""disabled"" " : " ") + @"value=""Available"" name=""rdoOOO"" onclick=""setOOOAvailableOptions('{0}',this)"" checked=""checked""/> {16} </td>
                                                                                <td class=""ms-vb"" style=""width:450px"">
                                                                                </td><!--OOO Remove Dates change back to 200px-->
                                                                                <td style=""display:none""><!--OOO Remove Dates--><input type=""checkbox"" id=""{0}_chkFromDate"" value=""on"" onclick=""setOOOAvailableOptions('{0}')""/> <div id=""{0}_lblFromDate"" style=""display:inline"">{17}</div></td>
                                                                                <td style=""display:none""><!--OOO Remove Dates-->
                                                                                    <table cellspacing=""0"" cellpadding=""0"" border=""0"">
                                                                                        <tbody>
                                                                                            <tr>
                                                                                                <td style=""cursor: 'normal'"">
                                                                                                    <input id=""{0}_txtFromDate"" style=""width: 155px"" value=""""  style=""font-size:8pt;font-family:Verdana,sans-serif;background:whitesmoke; width:139px;"" disabled=""disabled"" readonly=""readonly"" onkeydown=""return false;"" />
                                                                                                    <input id=""hid_{0}_txtFromDate"" type=""hidden"" value="""" /></td>
                                                                                                <td style=""cursor: 'normal'"">
                                                                                                    <img id=""{0}_imgFromDateimg"" onclick=""displayCalendarBB({0}_txtFromDate,'yyyy/mm/dd',this,false)"" src=""{1}calendar/images.gif"" alt="""" style=""text-align:left;vertical-align:top;"" />
                                                                                                    <img id=""{0}_imgFromDateimgDisabled"" src=""{1}calendar/imagesDisabled.gif"" alt="""" style=""text-align:left;vertical-align:top;"" />
                                                                                                </td>
                                                                                            </tr>
                                                                                        </tbody>
                                                                                    </table>
                                                                                </td>

                                                                            </tr>
                                                                            <tr>
                                                                                <td class=""ms-vb""></td>
                                                                                <td class=""ms-vb""><input type=""radio"" id=""{0}_rdoOutOffice"" " + (!CanEdit ? @"disabled=""disabled"" " : " ") + @"value=""OOF"" name=""rdoOOO"" onclick=""setOOOAvailableOptions('{0}',this)""/> {18}</td>
                                                                                <td style=""width:450px""></td><!--OOO Remove Dates change back to 200px-->
                                                                                <td style=""display:none""><!--OOO Remove Dates--><input type=""checkbox"" id=""{0}_chkEndDate"" value=""on"" onclick=""setOOOAvailableOptions('{0}')""/> <div id=""{0}_lblEndDate"" style=""display:inline"">{19}</div></td>
                                                                                <td style=""display:none""><!--OOO Remove Dates-->
                                                                                    <table cellspacing=""0"" cellpadding=""0"" border=""0"">
                                                                                        <tbody>
                                                                                            <tr>
                                                                                                <td style=""cursor: 'normal'"">
                                                                                                    <input id=""{0}_txtEndDate"" style=""width: 155px"" value=""""  style=""font-size:8pt;font-family:Verdana,sans-serif;background:whitesmoke; width:139px;"" disabled=""disabled"" readonly=""readonly"" onkeydown=""return false;"" />
                                                                                                    <input id=""hid_{0}_txtEndDate"" type=""hidden"" value="""" /></td>
                                                                                                <td style=""cursor: 'normal'"">
                                                                                                    <img id=""{0}_imgEndDateimg"" onclick=""displayCalendarBB({0}_txtEndDate,'yyyy/mm/dd',this,false)"" src=""{1}calendar/images.gif"" alt="""" style=""text-align:left;vertical-align:top;""/>
                                                                                                    <img id=""{0}_imgEndDateimgDisabled"" src=""{1}calendar/imagesDisabled.gif"" alt="""" style=""text-align:left;vertical-align:top;""/>
                                                                                                </td>
                                                                                            </tr>
                                                                                        </tbody>
                                                                                    </table>
                                                                                </td>
                                                                            </tr>
                                                                        </table>
                                                                        
                                                                        " +
                                                RenderGroupBoxHeaderOnly(
                                                160,
                                                "{21}",
                                                @"
                                                                        
                                                                         
                                                                            <table style=""width:100%;"" cellpadding=""0"" cellspacing=""0"">
                                                                                <tr>
                                                                                    <td>
                                                                                        <table class=""ms-toolbar"" id=""TopToolingBar"" cellpadding=""2"" cellspacing=""0"" style=""width: 100%;"">
                                                                                            <tr>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                                                    </td>" : "")
                                                                                                +
                                                                                                @"<td " + (!CanEdit ? " " : @" onclick=""OpenPeoplePicker('{0}','OOOForwardAllUsers');"" style=""cursor: hand;"" ") + @" nowrap=""nowrap"">
                                                                                                    <table cellpadding=""1"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr class=""ms-toolbar"">                                                                                                           
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                <img src=""{1}add_large.gif""/>
                                                                                                            </td>                                                                                                           
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                {3}
                                                                                                            </td>
                                                                                                          
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                               <td class=""ms-separator"">
                                                                                                    <img alt="" src=""/_layouts/images/blank.gif"" complete=""complete""/>
                                                                                                </td>
                                                                                                <td id=""{0}_OOOForwardAllDeleteButton"" " + (!CanEdit ? " " : @" onclick=""deleteOOOForwardAllSelectedRow('{0}');"" style=""cursor: hand;"" ") + @" nowrap=""nowrap"" disabled=""True"">
                                                                                                    <table cellpadding=""1"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr>
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                <img src=""{1}delete.gif""/>
                                                                                                            </td>                                                                                                           
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                {6}
                                                                                                            </td>                                                                                                             
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                                <td>&nbsp;</td>
                                                                                                <td>
                                                                                                </td>
                                                                                                <td width=""100%"">
                                                                                                        <table>
                                                                                                            <tr>
                                                                                                                <td width=""100%"">
                                                                                                                </td>
                                                                                                            </tr>
                                                                                                         </table>
                                                                                                </td>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                                                    </td>" : "") + @"</tr>
                                                                                        </table>
                                                                                    </td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td style=""height:1px""></td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td valign=""middle"" align=""left"" width=""100%"">
                                                                                        <div id=""{0}_HeaderID_OOOForwardAllUsers"">
                                                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                                                            <tr>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_left.gif"" align=""left""/></th>" : "") +
                                                                                                @"<th style=""WHITE-SPACE: nowrap;padding-bottom:0px"" class=""ms-vh2"">{4}</th>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div"">
                                                                                                    <img src=""{1}column_devider.gif"" /></th>" : "") +
                                                                                                @"<th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding-bottom:0px"" width=""75px"">{5}</th>
                                                                                                <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>
                                                                                                <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap""  valign=""middle"" class=""ms-vh-div""><img src=""{1}column_right.gif"" align=""right""/></th>" : "") + @"</tr>
                                                                                        </table>
                                                                                        </div>
                                                                                     </td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td style=""height: 100%; width: 100%;"" class=""darkerTableBorder"" valign=""top"">
                                                                                        <div style=""height: {24}; overflow-y: scroll; overflow-x: hidden;
                                                                                            width: 100%;"" id=""{0}_BodyID_OOOForwardAllUsers"">
                                                                                            <table id=""{0}_OOOForwardAllUsersTable"" width=""100%"" cellspacing=""0"" cellpadding=""3"">
                                                                                            <tr><td>&nbsp;</td></tr>
                                                                                            </table>
                                                                                        </div>
                                                                                    </td>
                                                                                </tr>
                                                                            </table>
                                                                       
                                                                        ",
                                                "SPExeptionsUsersTop") +
                                                RenderGroupBoxHeaderOnly(
                                                160,
                                                "{23}",
                                                @"
                                                                       
                                                                            <table style=""width:100%;"" cellpadding=""0"" cellspacing=""0"">
                                                                                <tr>
                                                                                    <td>
                                                                                        <table class=""ms-toolbar"" id=""ExceptionsRuleTable"" cellpadding=""2"" cellspacing=""0"" style=""width: 100%;"">
                                                                                            <tr>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                                                    </td>" : "")
                                                                                                + @"<td onclick=""addOOOException('{0}','{2}');"" style=""cursor: hand;"" nowrap=""nowrap"">
                                                                                                    <table cellpadding=""1"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr>                                                                                                            
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                <img src=""{1}add_large.gif""/>
                                                                                                            </td>                                                                                                            
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                {3}
                                                                                                            </td>                                                                                                         
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                                <td class=""ms-separator"">
                                                                                                    <img alt="" src=""/_layouts/images/blank.gif"" complete=""complete""/>
                                                                                                </td>
                                                                                                <td id=""{0}_OOOExceptionEditButton"" onclick=""editOOOExceptionSelectedRow('{0}','{2}');"" disabled=""true"" style=""cursor: hand;"" nowrap=""nowrap"">
                                                                                                    <table cellpadding=""1"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr>
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                <img src=""{1}edit.gif""/>
                                                                                                            </td>                                                                                                            
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                {7}
                                                                                                            </td>
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                               <td class=""ms-separator"">
                                                                                                    <img alt="" src=""/_layouts/images/blank.gif"" complete=""complete""/>
                                                                                                </td>
                                                                                                <td id=""{0}_OOOExceptionDeleteButton"" disabled=""true"" onclick=""deleteOOOExceptionSelectedRow('{0}');"" style=""cursor: hand;"" nowrap=""nowrap"">
                                                                                                    <table cellpadding=""1"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr>
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                <img src=""{1}delete.gif""/>
                                                                                                            </td>                                                                                                           
                                                                                                            <td class=""ms-toolbar"">
                                                                                                                {6}
                                                                                                            </td>
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                                <td id=""TestThis"">&nbsp;
                                                                                                </td>
                                                                                                <td width=""100%"">
                                                                                                    <table>
                                                                                                          <tr>
                                                                                                                <td width=""100%"" />
                                                                                                           </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                            </tr>
                                                                                        </table>
                                                                                    </td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td style=""height:1px""></td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td valign=""middle"" align=""left"" width=""100%"">
                                                                                        <div id=""{0}_HeaderID_OOOExceptionUsers"">
                                                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                                                            <tr>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_left.gif"" align=""left""/></th>" : "") +
                                                                                                @"<th style=""WHITE-SPACE: nowrap;padding-bottom:0px"" class=""ms-vh2"" >{10}</th>
                                                                                                <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding-bottom:0px"" width=""75px""></th>
                                                                                                <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>
                                                                                                <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap""  valign=""middle"" class=""ms-vh-div""><img src=""{1}column_right.gif"" align=""right""/></th>" : "") + @"</tr>
                                                                                        </table>
                                                                                        </div>
                                                                                     </td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td style=""height: 100%; width: 100%;"" class=""darkerTableBorder"" valign=""top"">
                                                                                        <div style=""height: 90px; overflow-y: scroll; overflow-x: hidden;
                                                                                            width: 100%;"" id=""{0}_BodyID_OOOExceptionUsers"">
                                                                                            <table id=""{0}_OOOExceptionUsersTable"" width=""100%"" cellspacing=""0"" cellpadding=""3"">
                                                                                            <tr><td>&nbsp;</td></tr>
                                                                                            </table>
                                                                                        </div>
                                                                                    </td>
                                                                                </tr>
                                                                            </table>",
                                                "SPExceptionUsersMain")
                                                +
                                                @" <!--End Div Exceptions -->
                                                                    </div> <!-- End Div OOO -->
                                                
                                                                </td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                    
                                                </tr>

                                            </table></td></tr>

                                            </table>"
            , ParentUniqueId, ImagePath, StateObject, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblUser"), Resources.GetAvailableResources().GetString("lblType"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblEdit"), K2HostServer, K2HostServerPort, Resources.GetAvailableResources().GetString("lblRuleName"), Resources.GetAvailableResources().GetString("tabFilters"), Resources.GetAvailableResources().GetString("tabColumns"), Resources.GetAvailableResources().GetString("tabOOO"), "", Resources.GetAvailableResources().GetString("lblOOOIam"), Resources.GetAvailableResources().GetString("lblOOOInOffice"), Resources.GetAvailableResources().GetString("lblOOOStartingFrom"), Resources.GetAvailableResources().GetString("lblOOOOutOffice"), Resources.GetAvailableResources().GetString("lblOOOUntil"), "", Resources.GetAvailableResources().GetString("lblOOOForwardAll"), Resources.GetAvailableResources().GetString("lblOOOForwardAllUserPopup"), Resources.GetAvailableResources().GetString("lblOOOExceptionList"), forwardAllHeight);
    }

    /// <summary>
    /// Writes the panel markup for the current hosting mode, then the shared closing parts: the tab
    /// strip's bottom border when RenderTabs is set, and the final &lt;/div&gt; that closes the
    /// OutOfOfficeTable div both renderings open. Render calls it before the base class renders any
    /// child controls.
    /// </summary>
    internal void RenderOutOfOfficeTable(HtmlTextWriter writer)
    {
        // IsInSharePoint selects DoSPStyles. Otherwise the standalone markup below is written,
        // with fixed 720px widths, FindUsers instead of OpenPeoplePicker for adding users, and an
        // OutOfOfficeTable div that starts hidden with display:none.
        if (IsInSharePoint)
        {
            DoSPStyles(writer);
        }
        else
        {

            #region Out_Of_Office_render
            //Exception rule popup.
            writer.Write(@"<div id=""{0}_OutOfOfficeExceptionTable"" style=""display:none;width:720px;height:" + (RenderLayoutTab ? "350" : "365") + @"px;z-index:9054;"">
                            <input type=""hidden"" id=""{0}_OutOfOfficeExceptionXml"" value="""" />
                            <table cellspacing=""0"" cellpadding=""0"">
                            <tr>
                                <td style=""padding-right: 5px;padding-left:5px"" class=""ms-vb"">{14}</td>
                                <td><img src=""{1}required.gif"" style=""height: 22px; vertical-align: top;padding-top: 1px"" alt="""" /></td>
                                <td><input type=""text"" class=""controls"" style=""height:18px;margin-left:2px;width:300px"" id=""{0}_OOOExceptionPopupName"" value="""" /></td>
                            </tr>
                            </table>
                            " +
                            RenderGroupBoxHeaderOnly(
                                170,
                                "{11}",
                                @"
                                      <div style=""width:720px;height:154px;overflow:hidden;"">
                                            <table cellspacing=""0"" cellpadding=""0"" style=""overflow:hidden;"">
                                                <tr>
                                                    <td><div id=""{0}_OOOExceptionPopupTree"" class=""darkerTableBorder"" style=""width:718px;height:145px;overflow-y: scroll; overflow-x: hidden;position:relative;""></div></td>
                                                </tr>
                                            </table>
                                        </div>",
                                "RenderForwardUsersTop")
                                +
                                RenderGroupBoxHeaderOnly(
                                160,
                                "{12}",
                                @"
                                      <div style=""width:720px;height:143px;"">
                                            <table style=""width:100%;"" cellpadding=""0"" cellspacing=""0"">
                                                <tr>
                                                    <td>
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr>" +
                                                        (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                <img src=""{1}toolbar_left.gif"" /></td>" : "") +
                                                        @"<td onclick=""FindUsers('{0}','OOOExceptionPopupUsers');"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"">
                                                                <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                    <tr>
                                                                        <td>
                                                                            <img src=""{1}add_large.gif""/>
                                                                        </td>
                                                                        <td>
                                                                            &nbsp;
                                                                        </td>
                                                                        <td>
                                                                            {3}
                                                                        </td>
                                                                    </tr>
                                                                </table>
                                                            </td>
                                                            <td class=""button_bar_repeat"">&nbsp;<td>
                                                            <td class=""button_bar_repeat"">
                                                                <img class=""menu_devider"" /></td>
                                                           <td class=""button_bar_repeat"">&nbsp;<td>
                                                            <td id=""{0}_OOOExceptionPopupDeleteButton"" onclick=""deleteOOOExceptionPopupSelectedRow('{0}');"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"" disabled=""True"">
                                                                <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                    <tr>
                                                                        <td>
                                                                            <img src=""{1}delete.gif""/>
                                                                        </td>
                                                                        <td>
                                                                            &nbsp;
                                                                        </td>
                                                                        <td>
                                                                            {6}
                                                                        </td>
                                                                    </tr>
                                                                </table>
                                                            </td>
                                                            <td class=""button_bar_repeat"">&nbsp;<td>
                                                            <td class=""button_bar_repeat"">
                                                                <img class=""menu_devider"" /></td>
                                                            <td width=""100%"" class=""button_bar_repeat"">
                                                            </td>" +
                                                            (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                <img src=""{1}toolbar_right-.gif"" /></td>" : "") + @"</tr>
                                                    </table>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td style=""height:1px""></td>
                                            </tr>
                                            <tr>
                                                <td valign=""middle"" align=""left"" width=""100%"">
                                                    <div id=""{0}_HeaderID_OOOExceptionPopupUsers"">
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                        <tr>" +
                                                        (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_left.gif"" align=""left""/></th>" : "") +
                                                        @"<th style=""WHITE-SPACE: nowrap;padding-bottom:0px"" class=""ms-vh2"">{4}</th>" +
                                                        (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div"">
                                                                <img src=""{1}column_devider.gif"" /></th>" : "") +
                                                        @"<th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding-bottom:0px"" width=""75px"">{5}</th>
                                                            <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>
                                                            <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>" +
                                                            (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap""  valign=""middle"" class=""ms-vh-div""><img src=""{1}column_right.gif"" align=""right""/></th>" : "") + @"</tr>
                                                    </table>
                                                    </div>
                                                 </td>
                                            </tr>
                                            <tr>
                                                <td style=""height: 100%; width: 100%;"" class=""darkerTableBorder"" valign=""top"">
                                                    <div style=""height: 90px; overflow-y: scroll; overflow-x: hidden;
                                                        width: 100%;"" id=""{0}_BodyID_OOOExceptionPopupUsers"">
                                                        <table id=""{0}_OOOExceptionPopupUsersTable"" width=""702px"" cellspacing=""0"" cellpadding=""0"">
                                                        <tr><td>&nbsp;</td></tr>
                                                        </table>
                                                    </div>
                                                </td>
                                            </tr>
                                            </table>
                                        </div>",
                                "RenderForwardsUserMain")

                                +
                                @"
                                         
 
                            
                                        
                        </div>"
                            , ParentUniqueId, ImagePath, StateObject, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblUser"), Resources.GetAvailableResources().GetString("lblType"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblEdit"), K2HostServer, K2HostServerPort, "", Resources.GetAvailableResources().GetString("lblOOOExceptionRuleCriteria"), Resources.GetAvailableResources().GetString("lblOOOExceptionUsers"), Resources.GetAvailableResources().GetString("lblOOOExceptionUserPopup"), Resources.GetAvailableResources().GetString("lblOOOExceptionRuleName"), Resources.GetAvailableResources().GetString("lblOOOExceptionProcessName"), Resources.GetAvailableResources().GetString("lblOOOExceptionActivityName"));

            //Out of Office Div
            writer.Write(@"<div id=""{0}_OutOfOfficeTable"" style=""display:none;width:" + (RenderTabs ? "735" : "720") + @"px;height:" + (RenderTabs ? (RenderLayoutTab ? "400px" : "440px") : "380px") + @""">
                        <input type=""hidden"" id=""{0}_OutOfOfficeXml"" value="""" >", ParentUniqueId);

            // The standalone tab strip also opens a bordered table, with a left border cell and an
            // inner table that the following rows go into. The closing write after this block ends
            // that table when RenderTabs is set.
            if (RenderTabs)
            {
                // Same tab captions as in DoSPStyles: {11} filters, {12} columns, {13}
                // out-of-office. The layout tab is included only when RenderLayoutTab is set.
                writer.Write(@"<table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%"" onmouseover=""ClosePopups()"">
                            <tr>
                                    <td align=""left"" >
                                           <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%; height: 100%; margin-top: 1px"">
                                                <tr>
	                                                <td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowFilerConfig('{0}','{2}')"" nowrap>
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
	                                                            <td class=""tab_24_leftstart_unselected"" style=""width: 9px; height: 24px"" nowrap></td>
                                                                <td class=""tab_24_repeat_unselected"" style=""height: 24px"" nowrap>{11}</td>
                                                                <td class=""tab_24_right_unselected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                   " + (RenderLayoutTab ? @"<td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowFilerConfigLayout('{0}','{2}')"" nowrap>
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
                                                                <td class=""tab_24_left_unselected"" style=""width: 4px; height: 24px"" nowrap></td>
                                                                <td class=""tab_24_repeat_unselected"" style=""height: 24px"" nowrap>{12}</td>
                                                                <td class=""tab_24_right_unselected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>" : "") +
                                                    @"

	                                                <td style=""width: 15%; height: vpx; cursor: hand"" onclick=""ShowOutOfOfficeConfig('{0}','{2}')"" nowrap>
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
	                                                            <td class=""tab_24_left_selected"" style=""width: 4px; height: 24px"" nowrap></td>
                                                                <td class=""tab_24_repeat_selected"" style=""height: 24px"" nowrap>{13}</td>
                                                                <td class=""tab_24_right_selected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                    <td style=""width: 55%"">
                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                            <tr>
                                                                <td class=""tab_24_top_line"" style=""height: 24px; width: 100%"" align=""right"" nowrap>                                                
                                                                    <table style=""width: 300px; margin-bottom: 7px"" cellpadding=""0"" cellspacing=""0"">  
                                                                        <tr>
                                                                            <td style=""width: 100%"" align=""right""><img style=""height: 16px;width:16px;"" src=""{1}spacer.gif"" alt="""" /></td>
                                                                        </tr>          
                                                                    </table>
                                                                </td>
                                                                <td class=""tab_24_rightend_end"" style=""width: 8px; height: 24px"" nowrap></td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                </tr>
                                            </table>
                                    </td>
                            </tr> 
                            <tr>
                                    <td colspan=""4"" style=""width: 100%; height: 4px"">
                                            <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%; height: 100%"">
                                                <tr>
                                                    <td class=""borderleftrepeat"" style=""width: 5px""><img style=""width: 5px"" src=""{1}spacer.gif"" alt="""" /></td>
                                                    <td style=""height: 100%; width: 100%"" >
                                                        <table style=""width: 100%;"" cellpadding=""2"" cellspacing=""0"">
                                                            <!-- Tabs End -->", ParentUniqueId, ImagePath, StateObject, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblName"), Resources.GetAvailableResources().GetString("lblType"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblEdit"), K2HostServer, K2HostServerPort, "", Resources.GetAvailableResources().GetString("tabFilters"), Resources.GetAvailableResources().GetString("tabColumns"), Resources.GetAvailableResources().GetString("tabOOO"), Resources.GetAvailableResources().GetString("lblOOOSettings"), Resources.GetAvailableResources().GetString("lblOOOIam"), Resources.GetAvailableResources().GetString("lblOOOInOffice"), Resources.GetAvailableResources().GetString("lblOOOStartingFrom"), Resources.GetAvailableResources().GetString("lblOOOOutOffice"), Resources.GetAvailableResources().GetString("lblOOOUntil"), Resources.GetAvailableResources().GetString("lblOOORules"), Resources.GetAvailableResources().GetString("lblOOOForwardAll"), Resources.GetAvailableResources().GetString("lblOOOForwardAllUserPopup"), Resources.GetAvailableResources().GetString("lblOOOExceptionList"));
            }

            // Standalone status radios and the forward-all and exception-rule lists. The lists use
            // fixed 87px bodies and 702px tables, so InstalledProduct and CanEdit do not affect
            // this markup. The arguments run from {0} to {23}, with {21} and {23} as group titles
            // and {10} as the rule-name column header.
            writer.Write(@"<tr>
                                                                <td>
                                                                    <div id=""{0}_DivOOO"" style=""overflow:hidden;"" >
                                                                        <table style=""width:720px;"" align=""center"" border=""0"">
                                                                            <tr>
                                                                                <td>{15}</td>
                                                                                <td><input type=""radio"" id=""{0}_rdoInOffice"" value=""Available"" name=""rdoOOO"" onclick=""setOOOAvailableOptions('{0}',this)"" checked=""checked""/> {16} </td>
                                                                                <td style=""width:550px""></td><!--OOO Remove Dates change back to 200px-->
                                                                                <td style=""display:none""><!--OOO Remove Dates--><input type=""checkbox"" id=""{0}_chkFromDate"" value=""on"" onclick=""setOOOAvailableOptions('{0}')""/> <div id=""{0}_lblFromDate"" style=""display:inline"">{17}</div></td>
                                                                                <td style=""display:none""><!--OOO Remove Dates-->
                                                                                    <table cellspacing=""0"" cellpadding=""0"" border=""0"">
                                                                                        <tbody>
                                                                                            <tr>
                                                                                                <td style=""cursor: 'normal'"">
                                                                                                    <input id=""{0}_txtFromDate"" style=""width: 155px"" value=""""  style=""font-size:8pt;font-family:Verdana,sans-serif;background:whitesmoke; width:139px;"" disabled=""disabled"" readonly=""readonly"" onkeydown=""return false;"" />
                                                                                                    <input id=""hid_{0}_txtFromDate"" type=""hidden"" value="""" /></td>
                                                                                                <td style=""cursor: 'normal'"">
                                                                                                    <img id=""{0}_imgFromDateimg"" onclick=""displayCalendarBB({0}_txtFromDate,'yyyy/mm/dd',this,false)"" src=""{1}calendar/images.gif"" alt="""" style=""text-align:left;vertical-align:top;"" />
                                                                                                    <img id=""{0}_imgFromDateimgDisabled"" src=""{1}calendar/imagesDisabled.gif"" alt="""" style=""text-align:left;vertical-align:top;"" />
                                                                                                </td>
                                                                                            </tr>
                                                                                        </tbody>
                                                                                    </table>
                                                                                </td>

                                                                            </tr>
                                                                            <tr>
                                                                                <td></td>
                                                                                <td><input type=""radio"" id=""{0}_rdoOutOffice"" value=""OOF"" name=""rdoOOO"" onclick=""setOOOAvailableOptions('{0}',this)""/> {18}</td>
                                                                                <td style=""width:550px""></td><!--OOO Remove Dates change back to 200px-->
                                                                                <td style=""display:none""><!--OOO Remove Dates--><input type=""checkbox"" id=""{0}_chkEndDate"" value=""on"" onclick=""setOOOAvailableOptions('{0}')""/> <div id=""{0}_lblEndDate"" style=""display:inline"">{19}</div></td>
                                                                                <td style=""display:none""><!--OOO Remove Dates-->
                                                                                    <table cellspacing=""0"" cellpadding=""0"" border=""0"">
                                                                                        <tbody>
                                                                                            <tr>
                                                                                                <td style=""cursor: 'normal'"">
                                                                                                    <input id=""{0}_txtEndDate"" style=""width: 155px"" value=""""  style=""font-size:8pt;font-family:Verdana,sans-serif;background:whitesmoke; width:139px;"" disabled=""disabled"" readonly=""readonly"" onkeydown=""return false;"" />
                                                                                                    <input id=""hid_{0}_txtEndDate"" type=""hidden"" value="""" /></td>
                                                                                                <td style=""cursor: 'normal'"">
                                                                                                    <img id=""{0}_imgEndDateimg"" onclick=""displayCalendarBB({0}_txtEndDate,'yyyy/mm/dd',this,false)"" src=""{1}calendar/images.gif"" alt="""" style=""text-align:left;vertical-align:top;""/>
                                                                                                    <img id=""{0}_imgEndDateimgDisabled"" src=""{1}calendar/imagesDisabled.gif"" alt="""" style=""text-align:left;vertical-align:top;""/>
                                                                                                </td>
                                                                                            </tr>
                                                                                        </tbody>
                                                                                    </table></td>
                                                                            </tr>
                                                                        </table>
                                                                        <div style=""width:720px;align:center;height:1px;""></div>
                                                                        " +
                                                                        RenderGroupBoxHeaderOnly(
                                                                        160,
                                                                        "{21}",
                                                                        @"
                                                                        
                                                                         <div style=""width:720px;align:center;height:143px;"">
                                                                            <table style=""width:720px;"" cellpadding=""0"" cellspacing=""0"">
                                                                                <tr>
                                                                                    <td>
                                                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                                            <tr>" +
                                                                                            (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                                                    <img src=""{1}toolbar_left.gif"" /></td>" : "") +
                                                                                        @"<td onclick=""FindUsers('{0}','OOOForwardAllUsers');"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"">
                                                                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr>
                                                                                                            <td>
                                                                                                                <img src=""{1}add_large.gif""/>
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                &nbsp;
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                {3}
                                                                                                            </td>
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                                <td class=""button_bar_repeat"">&nbsp;<td>
                                                                                                <td class=""button_bar_repeat"">
                                                                                                    <img class=""menu_devider"" /></td>
                                                                                               <td class=""button_bar_repeat"">&nbsp;<td>
                                                                                                <td id=""{0}_OOOForwardAllDeleteButton"" onclick=""deleteOOOForwardAllSelectedRow('{0}');"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"" disabled=""True"">
                                                                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr>
                                                                                                            <td>
                                                                                                                <img src=""{1}delete.gif""/>
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                &nbsp;
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                {6}
                                                                                                            </td>
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                                <td class=""button_bar_repeat"">&nbsp;<td>
                                                                                                <td class=""button_bar_repeat"">
                                                                                                    <img class=""menu_devider"" /></td>
                                                                                                <td width=""100%"" class=""button_bar_repeat"">
                                                                                                </td>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                                                    <img src=""{1}toolbar_right-.gif"" /></td>" : "") + @"</tr>
                                                                                        </table>
                                                                                    </td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td style=""height:1px""></td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td valign=""middle"" align=""left"" width=""100%"">
                                                                                        <div id=""{0}_HeaderID_OOOForwardAllUsers"">
                                                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                                                            <tr>" +
                                                                                            (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_left.gif"" align=""left""/></th>" : "") +
                                                                                        @"<th style=""WHITE-SPACE: nowrap;padding-bottom:0px"" class=""ms-vh2"">{4}</th>" +
                                                                                            (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div"">
                                                                                                                <img src=""{1}column_devider.gif"" /></th>" : "") +
                                                                                        @"<th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding-bottom:0px"" width=""75px"">{5}</th>
                                                                                                            <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>
                                                                                                            <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>" +
                                                                                            (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap""  valign=""middle"" class=""ms-vh-div""><img src=""{1}column_right.gif"" align=""right""/></th>" : "") + @"</tr>
                                                                                        </table>
                                                                                        </div>
                                                                                     </td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td style=""height: 100%; width: 100%;"" class=""darkerTableBorder"" valign=""top"">
                                                                                        <div style=""height: 87px; overflow-y: scroll; overflow-x: hidden;
                                                                                            width: 100%;"" id=""{0}_BodyID_OOOForwardAllUsers"">
                                                                                            <table id=""{0}_OOOForwardAllUsersTable"" width=""702px"" cellspacing=""0"" cellpadding=""0"">
                                                                                            <tr><td>&nbsp;</td></tr>
                                                                                            </table>
                                                                                        </div>
                                                                                    </td>
                                                                                </tr>
                                                                            </table>
                                                                        </div>
                                                                        ",
                                                                        "RenderExeptionUsersTop")
                                                                        +
                                                                        RenderGroupBoxHeaderOnly(
                                                                        160,
                                                                        "{23}",
                                                                        @"
                                                                        <div style=""width:720px;align:center;height:143px;"">
                                                                            <table style=""width:100%;"" cellpadding=""0"" cellspacing=""0"">
                                                                                <tr>
                                                                                    <td>
                                                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                                            <tr>" +
                                                                                            (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                                                    <img src=""{1}toolbar_left.gif"" /></td>" : "")
                                                                                            + @"<td onclick=""addOOOException('{0}','{2}');"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"">
                                                                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr>
                                                                                                            <td>
                                                                                                                <img src=""{1}add_large.gif""/>
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                &nbsp;
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                {3}
                                                                                                            </td>
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                                <td class=""button_bar_repeat"">&nbsp;<td>
                                                                                                <td class=""button_bar_repeat"">
                                                                                                    <img class=""menu_devider"" /></td>
                                                                                                <td class=""button_bar_repeat"">&nbsp;<td>
                                                                                                <td id=""{0}_OOOExceptionEditButton"" onclick=""editOOOExceptionSelectedRow('{0}','{2}');"" disabled=""true"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"">
                                                                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr>
                                                                                                            <td>
                                                                                                                <img src=""{1}edit.gif""/>
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                &nbsp;
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                {7}
                                                                                                            </td>
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                               <td class=""button_bar_repeat"">&nbsp;<td>
                                                                                                <td class=""button_bar_repeat"">
                                                                                                    <img class=""menu_devider"" /></td>
                                                                                                <td class=""button_bar_repeat"">&nbsp;<td>
                                                                                                <td id=""{0}_OOOExceptionDeleteButton"" disabled=""true"" onclick=""deleteOOOExceptionSelectedRow('{0}');"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"">
                                                                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                                                        <tr>
                                                                                                            <td>
                                                                                                                <img src=""{1}delete.gif""/>
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                &nbsp;
                                                                                                            </td>
                                                                                                            <td>
                                                                                                                {6}
                                                                                                            </td>
                                                                                                        </tr>
                                                                                                    </table>
                                                                                                </td>
                                                                                                <td class=""button_bar_repeat"">&nbsp;<td>
                                                                                                <td class=""button_bar_repeat"">
                                                                                                    <img class=""menu_devider"" /></td>
                                                                                                <td width=""100%"" class=""button_bar_repeat"">
                                                                                                </td>" +
                                                                                                (_TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                                                    <img src=""{1}toolbar_right-.gif"" /></td>" : "") + @"</tr>
                                                                                        </table>
                                                                                    </td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td style=""height:1px""></td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td valign=""middle"" align=""left"" width=""100%"">
                                                                                        <div id=""{0}_HeaderID_OOOExceptionUsers"">
                                                                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                                                            <tr>" +
                                                                                            (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_left.gif"" align=""left""/></th>" : "") +
                                                                                        @"<th style=""WHITE-SPACE: nowrap;padding-bottom:0px"" class=""ms-vh2"" >{10}</th>
                                                                                                <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding-bottom:0px"" width=""75px""></th>
                                                                                                <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>
                                                                                                <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>" +
                                                                                            (_TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap""  valign=""middle"" class=""ms-vh-div""><img src=""{1}column_right.gif"" align=""right""/></th>" : "") + @"</tr>
                                                                                        </table>
                                                                                        </div>
                                                                                     </td>
                                                                                </tr>
                                                                                <tr>
                                                                                    <td style=""height: 100%; width: 100%;"" class=""darkerTableBorder"" valign=""top"">
                                                                                        <div style=""height: 87px; overflow-y: scroll; overflow-x: hidden;
                                                                                            width: 100%;"" id=""{0}_BodyID_OOOExceptionUsers"">
                                                                                            <table id=""{0}_OOOExceptionUsersTable"" width=""702px"" cellspacing=""0"" cellpadding=""0"">
                                                                                            <tr><td>&nbsp;</td></tr>
                                                                                            </table>
                                                                                        </div>
                                                                                    </td>
                                                                                </tr>
                                                                            </table>
                                                                        </div>",
                                                                        "RenderExceptionUsersMain")
                                                                        +
                                                                        @" <!--End Div Exceptions -->
                                                                    </div> <!-- End Div OOO -->
                                                
                                                                </td>
                                                            </tr>
                                                        </table>
                                                    </td>
                                                    <td class=""borderrightrepeat"" style=""width: 5px""><img style=""width: 5px"" src=""{1}spacer.gif"" alt="""" /></td>
                                                </tr>
                                            </table>", ParentUniqueId, ImagePath, StateObject, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblUser"), Resources.GetAvailableResources().GetString("lblType"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblEdit"), K2HostServer, K2HostServerPort, Resources.GetAvailableResources().GetString("lblRuleName"), Resources.GetAvailableResources().GetString("tabFilters"), Resources.GetAvailableResources().GetString("tabColumns"), Resources.GetAvailableResources().GetString("tabOOO"), "", Resources.GetAvailableResources().GetString("lblOOOIam"), Resources.GetAvailableResources().GetString("lblOOOInOffice"), Resources.GetAvailableResources().GetString("lblOOOStartingFrom"), Resources.GetAvailableResources().GetString("lblOOOOutOffice"), Resources.GetAvailableResources().GetString("lblOOOUntil"), "", Resources.GetAvailableResources().GetString("lblOOOForwardAll"), Resources.GetAvailableResources().GetString("lblOOOForwardAllUserPopup"), Resources.GetAvailableResources().GetString("lblOOOExceptionList"));
            #endregion
        }

        // Closes the bordered tab table and draws its bottom border. Both renderings reach this
        // when RenderTabs is set.
        if (RenderTabs)
        {
            // Only {1} (ImagePath) appears in this markup; the empty first argument fills index 0
            // so that ImagePath lands at index 1.
            writer.Write(@"</td>
                                    </tr>
                                   
                                    <tr>                    
                                        <td colspan=""4"" style=""width:100%; height: 4px; margin:0; padding-bottom: 1px; border:none"">
                                            <table cellpadding=""0"" cellspacing=""0"" style=""width:100%; height: 4px; margin:0; padding:0; border:none"">
                                                <tr>
                                                    <td class=""borderbottomleft"" style=""width: 4px; height: 4px""><img style=""width: 4px; height: 4px"" src=""{1}spacer.gif"" alt="""" /></td>
                                                    <td class=""borderbottomrepeat"" style=""width:100%; height: 4px""><img style=""width:100%; height: 4px"" src=""{1}spacer.gif"" alt="""" /></td>
                                                    <td class=""borderbottomright"" style=""width: 4px; height: 4px""><img style=""width: 4px; height: 4px"" src=""{1}spacer.gif"" alt="""" /></td>
                                                </tr>
                                            </table>
                                        </td>
                                    </tr>
                                </table>", "", ImagePath);
        }

        // Closes the OutOfOfficeTable div that both renderings open.
        writer.Write(@"</div>");
    }

    /// <summary>
    /// Prepares the page before rendering. It makes the page emit the client callback script, adds
    /// script includes and stylesheet links for the standalone rendering, and defines resource
    /// strings as JavaScript variables. It must run on a page with a server-side head when
    /// IsInSharePoint is false, because it adds links to Page.Header.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
        StringBuilder sb = new StringBuilder();
        // The call is made for its side effect: asking for a callback reference makes the page
        // include the client callback support script. The returned string, naming
        // GenericAjaxOnComplete and OOOCallbackError as client handlers with UniqueID as context,
        // is discarded.
        Page.ClientScript.GetCallbackEventReference(this, "''", "GenericAjaxOnComplete", string.Format("'{0}'", UniqueID), "OOOCallbackError", true);

        ClientScriptManager cs = Page.ClientScript;


        //register the client resource files if we are not in SharePoint
        if (!IsInSharePoint)
        {
            // The "?V=2" query is part of each include URL, so changing it changes the URL the
            // browser requests.
            cs.RegisterClientScriptInclude("TaskListOOOControl", JavascriptPath + "TaskListOOOControl.js?V=2");
            cs.RegisterClientScriptInclude("BinderCalendar", JavascriptPath + "BinderCalendar.js?V=2");
            cs.RegisterClientScriptInclude("IMContact", JavascriptPath + "IMContact.js?V=2");
        }

        // The getter substitutes UniqueID for an empty field, so this branch runs only when that
        // substitution also yields an empty string.
        if (ParentUniqueId == "")
        {
            ParentUniqueId = this.UniqueID;
            sb.Append(string.Format("var _clientID='{0}';", ParentUniqueId));
        }
        // Each resource string is passed through HttpUtility.JavaScriptStringEncode so that
        // quotes, backslashes and line breaks in it cannot end the single-quoted JavaScript
        // literal it is placed in.
        sb.Append(string.Format("var JSSearch='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("lblSearch"))));
        sb.Append(string.Format("var JSSelectionAction='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectionAction"))));
        sb.Append(string.Format("var JSPerformAction='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformAction"))));
        sb.Append(string.Format("var JSPerformAction2='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformAction2"))));
        sb.Append(string.Format("var JSOK='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOK"))));
        sb.Append(string.Format("var JSCancel='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSCancel"))));
        sb.Append(string.Format("var JSClose='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSClose"))));
        sb.Append(string.Format("var JSPerformActionRedirectHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionRedirectHeading"))));
        sb.Append(string.Format("var JSPerformActionSleepHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionSleepHeading"))));
        sb.Append(string.Format("var JSPerformActionReleaseHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionReleaseHeading"))));
        sb.Append(string.Format("var JSNoDataAvailable='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSNoDataAvailable"))));
        sb.Append(string.Format("var JSPerformRelease='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformRelease"))));
        sb.Append(string.Format("var JSDataFields='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSDataFields"))));
        sb.Append(string.Format("var JSConfirmation='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSConfirmation"))));
        sb.Append(string.Format("var JSError='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSError"))));
        sb.Append(string.Format("var JSInformation='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSInformation"))));
        sb.Append(string.Format("var JSPerformActionDelegateHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionDelegateHeading"))));
        sb.Append(string.Format("var JSPerformDeleteItem='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformDeleteItem"))));
        sb.Append(string.Format("var JSSelectDelegate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectDelegate"))));
        sb.Append(string.Format("var JSSelectDelegationUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectDelegationUser"))));
        sb.Append(string.Format("var JSSelectDelegationUserHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectDelegationUserHeading"))));
        sb.Append(string.Format("var JSDelegate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSDelegate"))));
        sb.Append(string.Format("var JSType='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSType"))));
        sb.Append(string.Format("var JSConfiguration='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSConfiguration"))));
        sb.Append(string.Format("var JSOOOConfiguration='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfiguration"))));
        sb.Append(string.Format("var JSOOOCreateExceptionRule='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOCreateExceptionRule"))));
        sb.Append(string.Format("var JStitleOutOfOfficeUsersManagement='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("titleOutOfOfficeUsersManagement"))));
        sb.Append(string.Format("var JStitleOutOfOfficeFwdAllUsers='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("titleOutOfOfficeFwdAllUsers"))));
        sb.Append(string.Format("var JStitleOutOfOfficeExceptionUsers='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("titleOutOfOfficeExceptionUsers"))));
        sb.Append(string.Format("var JSBack='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSBack"))));
        sb.Append(string.Format("var JSNext='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSNext"))));
        sb.Append(string.Format("var JSFinish='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFinish"))));
        sb.Append(string.Format("var JSWarning='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSWarning"))));
        sb.Append(string.Format("var JSSpecifyDate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSpecifyDate"))));
        sb.Append(string.Format("var JSFilterCriteria='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFilterCriteria"))));
        sb.Append(string.Format("var JSFilterCriteriaItem='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFilterCriteriaItem"))));
        sb.Append(string.Format("var JSRedirectUnsuccessful='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSRedirectUnsuccessful"))));
        sb.Append(string.Format("var JSSelectUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectUser"))));
        sb.Append(string.Format("var JSUsernotfound='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSUsernotfound"))));
        sb.Append(string.Format("var JSAddUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSAddUser"))));
        sb.Append(string.Format("var JSSelectUserAdd='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectUserAdd"))));
        sb.Append(string.Format("var JSRemoveUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSRemoveUser"))));
        sb.Append(string.Format("var JSSelectUserRemove='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectUserRemove"))));
        sb.Append(string.Format("var JSFilterExists='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFilterExists"))));
        sb.Append(string.Format("var JSOOOValidateUsersAlreadyInExceptionRule='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateUsersAlreadyInExceptionRule"))));
        sb.Append(string.Format("var JSOOOValidateUsersAlreadyInForwardAll='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateUsersAlreadyInForwardAll"))));
        sb.Append(string.Format("var JSOOOValidateDeleteForwardAll='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateDeleteForwardAll"))));
        sb.Append(string.Format("var JSOOOValidateDeleteException='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateDeleteException"))));
        sb.Append(string.Format("var JSOOOValidateEditException='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateEditException"))));
        sb.Append(string.Format("var JSOOOValidateWorkTypeName='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeName"))));
        sb.Append(string.Format("var JSOOOValidateWorkTypeNameSpaces='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeNameSpaces"))));
        sb.Append(string.Format("var JSOOOValidateWorkTypeNameExistsBegin='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeNameExistsBegin"))));
        sb.Append(string.Format("var JSOOOValidateWorkTypeNameExistsEnd='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeNameExistsEnd"))));
        sb.Append(string.Format("var JSOOOValidateActivitySelected='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateActivitySelected"))));
        sb.Append(string.Format("var JSOOOValidateWorkItemAlreadyUsed='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkItemAlreadyUsed"))));
        sb.Append(string.Format("var JSOOOValidateDestinationUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateDestinationUser"))));
        sb.Append(string.Format("var JSOOOErrorTreeLoad='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOErrorTreeLoad"))));
        sb.Append(string.Format("var JSOOOValidateStartDateGTEndDate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateStartDateGTEndDate"))));
        sb.Append(string.Format("var JSOOOValidateEndDateSTCurrentDate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateEndDateSTCurrentDate"))));
        sb.Append(string.Format("var JSOOOValidateAtLeastOneDestinationUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateAtLeastOneDestinationUser"))));
        sb.Append(string.Format("var JSOOOValidateAttemptToShareToSelf='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateAttemptToShareToSelf"))));
        sb.Append(string.Format("var JSOOOOnlyExceptionRulesAndInOffice='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOOnlyExceptionRulesAndInOffice"))));
        sb.Append(string.Format("var JSOOOConfirmDeleteExceptionUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfirmDeleteExceptionUser"))));
        sb.Append(string.Format("var JSOOOConfirmDeleteForwardAllUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfirmDeleteForwardAllUser"))));
        sb.Append(string.Format("var JSOOOConfirmDeleteException='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfirmDeleteException"))));
        sb.Append(string.Format("var JSOOOEditExceptionRule='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOEditExceptionRule"))));
        sb.Append(string.Format("var JSOOOWorkTypeName='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOWorkTypeName"))));

        // The block is registered only when IsClientScriptBlockRegistered does not report the key
        // TasklistResources as registered. The true argument makes the page wrap the text in
        // script tags.
        if (!cs.IsClientScriptBlockRegistered("TasklistResources"))
        {
            cs.RegisterClientScriptBlock(GetType(), "TasklistResources", sb.ToString(), true);
        }

        if (!(IsInSharePoint))
        {
            //register the control resource strings with java script.
            Resources.TransformResourceToJSVar(Parent.Page);
            // The format inserts StyleSheetPath plus the file name as the href. The links are
            // added to Page.Header, which must exist as a server-side head element or this throws
            // NullReferenceException.
            string css = "<link rel='stylesheet' text='text/css' href='{0}' />";
            LiteralControl litControl = new LiteralControl(string.Format(css, StyleSheetPath + "Default.css"));
            Page.Header.Controls.Add(litControl);
            litControl = new LiteralControl(string.Format(css, StyleSheetPath + "Bindercalendar.css"));
            Page.Header.Controls.Add(litControl);
        }

        // The base call comes last, after the includes and links have been registered for this
        // request.
        base.OnPreRender(e);
    }

    /// <summary>
    /// Writes the out-of-office markup first; base.Render then renders child controls, such as the
    /// TaskListUserControl added when IsInSharePoint is false, after it.
    /// </summary>
    protected override void Render(HtmlTextWriter writer)
    {
        RenderOutOfOfficeTable(writer);

        // Add any markup for the Task List Control Regions
        base.Render(writer);
    }
    #endregion

    #region ICallbackEventHandler Members
    /// <summary>
    /// Parses the callback argument into key/value pairs and runs the requested action. Pairs are
    /// separated by '|', and each key is split from its value at the first '~'. Values may
    /// therefore contain '~' but not '|'. "GenericAction~LoadOOOSettings|UserName~a~b" yields
    /// GenericAction = "LoadOOOSettings" and UserName = "a~b".
    /// </summary>
    public void RaiseCallbackEvent(string eventArgument)
    {
        System.Collections.Generic.Dictionary<string, string> KVPs = new System.Collections.Generic.Dictionary<string, string>();

        string[] args = eventArgument.Split('|');
        foreach (string s in args)
        {
            string[] kv = s.Split('~');
            // A part without '~' yields one piece and is ignored, so an empty or malformed part
            // adds nothing.
            if (kv.Length > 1)
            {
                // On a repeated key the first occurrence wins and later ones are skipped.
                if (!KVPs.ContainsKey(kv[0]))
                {
                    string tmp = kv[1];
                    // When the text right after the first '~' is empty, the stored value is "".
                    // This also applies to a value that itself begins with '~', such as "X~~y",
                    // which stores "".
                    if (!string.IsNullOrEmpty(tmp))
                    {
                        // Re-reads the whole remainder after the first '~' so that split-off
                        // pieces are joined again. For s = "UserName~a~b", the index is 8 and the
                        // length is (12 − 1) − 8 = 3, giving "a~b".
                        tmp = s.Substring(s.IndexOf('~') + 1, (s.Length - 1) - s.IndexOf('~'));
                    }
                    KVPs.Add(kv[0], tmp);
                }
            }
        }

        // The action stores its reply in _returnResult instead of returning it; GetCallbackResult
        // then reads it.
        PerformOOOAction(KVPs);
    }
    public string GetCallbackResult()
    {
        // Returns whatever PerformOOOAction stored during RaiseCallbackEvent on this instance.
        return _returnResult;
    }
    #endregion

    #region Additions

    /// <summary>
    /// Creates an XML writer over the stream with three-space indentation and UTF-8 encoding. The
    /// tree builders write node documents with it and read the bytes back as text.
    /// </summary>
    private XmlWriter CreateXMLWriter(System.IO.MemoryStream ms)
    {
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.IndentChars = "   ";
        // With Encoding.UTF8 the writer emits a byte order mark and an XML declaration. The
        // StreamReader that later reads the stream detects and drops the mark, so LoadXml receives
        // text that starts with the declaration.
        settings.Encoding = Encoding.UTF8;

        return XmlWriter.Create(ms, settings);
    }
    /// <summary>
    /// Serializes the node document into a memory stream, rewinds it, and runs the shared Xslt
    /// transform with the given parameters into a second stream. It then rewinds that stream and
    /// reads it as text. The result is the markup for one tree level.
    /// </summary>
    private string WriteSearchTreeXslToString(XmlDocument xdoc, System.Xml.Xsl.XsltArgumentList arguments)
    {
        string tmpresult = string.Empty;
        try
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                using (System.IO.MemoryStream xmlstream = new System.IO.MemoryStream())
                {

                    xdoc.Save(xmlstream);
                    // Rewinding is required because Save leaves the position at the end, and the
                    // reader would otherwise see no input.
                    xmlstream.Position = 0;
                    using (XmlTextReader xmlreader = new XmlTextReader(xmlstream))
                    {
                        Xslt.Transform(xmlreader, arguments, ms);
                        // The output stream is rewound for the same reason before being read as
                        // text.
                        ms.Position = 0;
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(ms))
                        {
                            tmpresult = sr.ReadToEnd();
                        }
                    }
                }
            }
        }
        catch
        {
            throw;
        }
        return tmpresult;

    }
    /// <summary>
    /// Builds the root level: one node per ProcessSet, using its Folder as both name and text, with
    /// the ProcessesRoot.gif image, marked as having children and typed "GetProcesses". The caller
    /// has already removed duplicate folders. The node document is then transformed into markup at
    /// the current _treeIndent.
    /// </summary>
    private string BuildProcessTreeRoot(List<SourceCode.Workflow.Management.ProcessSet> userProcessSets)
    {
        XmlDocument myXmlDocument = new XmlDocument();

        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
        {
            XmlWriter writer = CreateXMLWriter(ms);
            writer.WriteStartElement("tree");//START tree
            string treeString;
            foreach (SourceCode.Workflow.Management.ProcessSet p in userProcessSets)
            {
                // The node type "GetProcesses" is the same string TreeNodeClicked matches as
                // QueryType when a folder node is expanded.
                BuildTreeNodeXml(ref writer, p.Folder, p.Folder, ImagePath + "ProcessesRoot.gif", false, "nodeid", true, "GetProcesses");
            }
            writer.WriteEndElement();//END tree
            // Flushing is required because the writer buffers; without it the stream could be
            // incomplete when it is rewound and read.
            writer.Flush();
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            treeString = string.Empty;
            // The StreamReader decodes the bytes and drops the UTF-8 byte order mark before the
            // text is parsed back into an XmlDocument.
            using (System.IO.StreamReader reader = new System.IO.StreamReader(ms))
                treeString = reader.ReadToEnd();
            myXmlDocument = new XmlDocument();
            myXmlDocument.LoadXml(treeString);
            ms.Close();
        }
        // The parsed node document goes through the shared stylesheet, and the markup string is
        // returned.
        return BuildElementXsl(myXmlDocument);
    }
    /// <summary>
    /// Builds one process level: a node for each set whose Folder equals processFolder exactly,
    /// named by FullName, shown by Name, with the process image, and typed "GetActivities". An
    /// unmatched folder gives a tree element with no nodes.
    /// </summary>
    private string BuildProcessTree(System.Collections.IEnumerable userProcessSets, string processFolder)
    {
        XmlDocument myXmlDocument = null;

        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
        {
            XmlWriter writer = CreateXMLWriter(ms);
            writer.WriteStartElement("tree");
            string treeString;
            foreach (SourceCode.Workflow.Management.ProcessSet p in userProcessSets)
            {
                if (processFolder == p.Folder)
                {
                    // The FullName in the node's name attribute is what TreeNodeClicked later
                    // receives as TreeNodeName and matches against each set's FullName.
                    BuildTreeNodeXml(ref writer, p.FullName, p.Name, ImagePath + "K2_process.gif", false, "nodeid", true, "GetActivities");
                }
            }
            writer.WriteEndElement();
            writer.Flush();
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            treeString = string.Empty;
            using (System.IO.StreamReader reader = new System.IO.StreamReader(ms))
                treeString = reader.ReadToEnd();
            myXmlDocument = new XmlDocument();
            myXmlDocument.LoadXml(treeString);
            ms.Close();
        }
        return BuildElementXsl(myXmlDocument);
    }
    /// <summary>
    /// Builds one activity level: a node per activity, named by Name, shown by DisplayName, with no
    /// children and typed "Activity". The activity whose Name equals activityName is marked
    /// expanded; an empty activityName marks none.
    /// </summary>
    private string BuildActivityTree(System.Collections.IEnumerable activities, string activityName)
    {
        XmlDocument myXmlDocument = null;

        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
        {
            XmlWriter writer = CreateXMLWriter(ms);
            writer.WriteStartElement("tree");
            string treeString;
            foreach (SourceCode.Workflow.Management.Activity a in activities)
            {
                // Activity nodes are leaves (hasItems false), so the tree offers no further
                // expansion below them.
                BuildTreeNodeXml(ref writer, a.Name, a.DisplayName, ImagePath + "activity.gif", (a.Name == activityName), "nodeid", false, "Activity");
            }
            writer.WriteEndElement();
            writer.Flush();
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            treeString = string.Empty;
            using (System.IO.StreamReader reader = new System.IO.StreamReader(ms))
                treeString = reader.ReadToEnd();
            myXmlDocument = new XmlDocument();
            myXmlDocument.LoadXml(treeString);
            ms.Close();
        }
        return BuildElementXsl(myXmlDocument);
    }

    /// <summary>
    /// Convenience overload that writes a non-checkable node.
    /// </summary>
    private void BuildTreeNodeXml(ref XmlWriter writer, string name, string text, string imageUrl, bool isExpanded, string nodeId, bool hasItems, string type)
    {
        BuildTreeNodeXml(ref writer, name, text, imageUrl, isExpanded, nodeId, hasItems, type, false);
    }

    /// <summary>
    /// Writes one empty node element whose attributes carry everything the stylesheet reads.
    /// Booleans are written differently: isExpanded as "True"/"False" from ToString, but hasitems
    /// and ischeckable lowercased to "true"/"false".
    /// </summary>
    private void BuildTreeNodeXml(ref XmlWriter writer, string name, string text, string imageUrl, bool isExpanded, string nodeId,
        bool hasItems, string type, bool isCheckable)
    {
        writer.WriteStartElement("node");
        writer.WriteAttributeString("name", name);
        writer.WriteAttributeString("text", text);
        writer.WriteAttributeString("imageUrl", imageUrl);
        writer.WriteAttributeString("isExpanded", isExpanded.ToString());
        writer.WriteAttributeString("nodeId", nodeId);
        writer.WriteAttributeString("hasitems", hasItems.ToString().ToLower());
        // Each node gets a new 32-character hexadecimal id (a GUID with its hyphens removed). Ids
        // are unique within a document but change every time the same level is built.
        writer.WriteAttributeString("id", System.Guid.NewGuid().ToString().Replace("-", ""));
        writer.WriteAttributeString("type", type);
        writer.WriteAttributeString("ischeckable", isCheckable.ToString().ToLower());
        writer.WriteEndElement();
    }

    /// <summary>
    /// Transforms a node document into tree markup, passing fixed layout values and the current
    /// indent as stylesheet parameters. _treeIndent must parse as an integer here; "" or
    /// non-numeric text throws FormatException. That exception reaches the tree callbacks' catch
    /// blocks and becomes a failure reply.
    /// </summary>
    private string BuildElementXsl(XmlDocument xmlDoc)
    {
        int pi = int.Parse(_treeIndent);
        XsltArgumentList argList = new XsltArgumentList();
        // The same indent is passed twice, as text for imgIndent and as an int for pluginIndent.
        // "20" gives imgIndent "20" and pluginIndent 20.
        argList.AddParam("imgIndent", "", _treeIndent);
        argList.AddParam("pluginIndent", "", pi);
        // Fixed values: the two increments are 40, nameWidth is 75 and childNameWidth is 60.
        // childNameWidth goes in as an int, while the others go in as strings.
        argList.AddParam("imgIncrement", "", "40");
        argList.AddParam("nameIncrement", "", "40");
        argList.AddParam("nameWidth", "", "75");
        argList.AddParam("childNameWidth", "", 60);
        argList.AddParam("callType", "", "children");
        argList.AddParam("parentCat", "", "");
        argList.AddParam("loc_expandPlugin", "", "");
        argList.AddParam("loc_selectItem", "", "");
        argList.AddParam("Expandable", "", "true");
        argList.AddParam("imagePath", "", ImagePath);

        // The container id is built from UniqueID, while the popup div in the markup uses
        // ParentUniqueId. The two are equal whenever ParentUniqueId falls back to UniqueID.
        argList.AddParam("treeContainer", "", this.UniqueID + "_OOOExceptionPopupTree");

        return WriteSearchTreeXslToString(xmlDoc, argList);
    }

    /// <summary>
    /// Lists the process sets a user takes part in, choosing the connection by rights.
    /// Administrators use the management host directly. Otherwise AuthentificationMode selects
    /// Windows (the management host with useconnstr false), Claims (the same, under the process's
    /// own Windows account), or the WorkflowManagementAdminConnectionString from configuration. The
    /// method returns null rather than an empty collection when no sets are found.
    /// </summary>
    private System.Collections.IEnumerable LoadOOFProcessList(string userNameSearch)
    {
        System.Collections.IEnumerable userProcessSets = null;

        //try the user rights way first
        if (UserHasAdminRights)
        {
            // Administrators query the host and port properties directly. Errors here are not
            // wrapped and propagate to the caller unchanged.
            using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort))
            {

                SourceCode.Workflow.Management.ProcessSets procSets = wmc.GetUserParticipatingProcesses(userNameSearch);
                // An empty result returns null, which LoadProcessTree turns into the
                // ErrorOOONoProcesses reply.
                if (procSets.Count == 0)
                    return null;
                else
                    userProcessSets = procSets;
            }

        }
        else if (AuthentificationMode.Equals("Windows", StringComparison.OrdinalIgnoreCase))
        { //work with the app pool to retrieve the necessary results.
            // useconnstr is false here and passed as the third constructor argument, selecting the
            // WorkflowManagementClient overload that takes it.
            bool useconnstr = false;
            try
            {
                using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort, useconnstr))
                {

                    SourceCode.Workflow.Management.ProcessSets procSets = wmc.GetUserParticipatingProcesses(userNameSearch);
                    if (procSets.Count == 0)
                        return null;
                    else
                        userProcessSets = procSets;
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown with the original message, an HTML line break and the
                // ErrorOOONoRightsAppPool resource text, so the client shows a hint next to the
                // error.
                throw new Exception(string.Format("{0} <br> Possible solution: {1}",ex.Message, Resources.GetAvailableResources().GetString("ErrorOOONoRightsAppPool")));
            }
        }
        else if (AuthentificationMode.Equals("Claims", StringComparison.OrdinalIgnoreCase))
        {
            // The thread principal is saved so the finally block can restore it, even when the
            // query or the impersonation fails.
            IPrincipal oldp = System.Threading.Thread.CurrentPrincipal;
        
            try
            {
                // Impersonating IntPtr.Zero reverts the thread to the process's own Windows
                // account for the duration of the using block. The context is undone when the
                // block is disposed.
                using (WindowsImpersonationContext wic = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The thread principal is set to that process account, so the management
                    // client sees a Windows principal instead of the claims principal of the
                    // request.
                    System.Threading.Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    bool useconnstr = false;
                    using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort, useconnstr))
                    {
                        SourceCode.Workflow.Management.ProcessSets procSets = wmc.GetUserParticipatingProcesses(userNameSearch);
                        if (procSets.Count == 0)
                            return null;
                        else
                            userProcessSets = procSets;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0} <br> Possible solution: {1}",ex.Message, Resources.GetAvailableResources().GetString("ErrorOOONoRightsAppPool")));
            }
            finally
            {
                //restore the principal.
                System.Threading.Thread.CurrentPrincipal = oldp;
            }
        }
        else
        {
            //work with the Admin connectionstring if possible.
            if (System.Configuration.ConfigurationManager.ConnectionStrings["WorkflowManagementAdminConnectionString"] != null)
            {
                // Without admin rights and with neither Windows nor Claims authentication, the
                // query runs with this configured connection string.
                string connstr = System.Configuration.ConfigurationManager.ConnectionStrings["WorkflowManagementAdminConnectionString"].ConnectionString;
                try
                {
                    using (WorkflowManagementClient wmc = new WorkflowManagementClient(connstr))
                    {
                        SourceCode.Workflow.Management.ProcessSets procSets = wmc.GetUserParticipatingProcesses(userNameSearch);
                        if (procSets.Count == 0)
                            return null;
                        else
                            userProcessSets = procSets;
                    }
                }
                catch (Exception ex)
                {
                    // Failures with the configured connection string carry the
                    // ErrorOOONoRightsAdminConnectionString hint.
                    throw new Exception(string.Format("{0} <br> Possible solution: {1}", ex.Message, Resources.GetAvailableResources().GetString("ErrorOOONoRightsAdminConnectionString")));
                }
            }
            else
            {
                // With no such connection string configured, the method throws the
                // ErrorOOONoRightsSQLUM resource text instead of returning, and LoadProcessTree
                // reports it as a failure.
                throw new Exception(Resources.GetAvailableResources().GetString("ErrorOOONoRightsSQLUM"));
            }
        }
        // When a branch finds sets, the ProcessSets collection is returned as a plain IEnumerable,
        // and callers cast each item to ProcessSet.
        return userProcessSets;
    }
    /// <summary>
    /// Lists the activities of process procId for a user, choosing the connection the same way
    /// LoadOOFProcessList does. It neither returns null for an empty result nor wraps errors with
    /// rights hints, and processFullName is not used by any branch.
    /// </summary>
    private System.Collections.IEnumerable LoadOOFActivityList(string userNameSearch, int procId, string processFullName)
    {
        System.Collections.IEnumerable activities = null;

        if (UserHasAdminRights)
        {
            // Administrators query the host and port properties directly, as in the process list.
            using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort))
            {
                activities = wmc.GetProcessActivities(userNameSearch, procId);
            }

        }
        else
        {
            if (AuthentificationMode.Equals("Windows", StringComparison.OrdinalIgnoreCase))
            {
               
                // Windows authentication uses the management host with the useconnstr argument
                // false.
                using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort, false))
                {

                    activities = wmc.GetProcessActivities(userNameSearch, procId);
                }

            }
            else if (AuthentificationMode.Equals("Claims", StringComparison.OrdinalIgnoreCase))
            {
                // The thread principal is saved and restored in finally, as in LoadOOFProcessList.
                IPrincipal oldp = System.Threading.Thread.CurrentPrincipal;
                try
                {
                    // Reverting to the process account with IntPtr.Zero lasts only until this
                    // using block ends.
                    using (WindowsImpersonationContext wic = WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        // The thread principal is set to the process account so the management
                        // client sees a Windows principal.
                        System.Threading.Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                        using (WorkflowManagementClient wmc = new WorkflowManagementClient(_K2HostServer, _K2HostServerPort, false))
                        {
                            activities = wmc.GetProcessActivities(userNameSearch, procId);
                        }

                    }
                }
                finally
                {
                    //restore the principal.
                    System.Threading.Thread.CurrentPrincipal = oldp;
                }
            }
            else
            {
                // Other authentication modes use the configured admin connection string when it
                // exists.
                if (System.Configuration.ConfigurationManager.ConnectionStrings["WorkflowManagementAdminConnectionString"] != null)
                {
                    string connstr = System.Configuration.ConfigurationManager.ConnectionStrings["WorkflowManagementAdminConnectionString"].ConnectionString;
                    using (WorkflowManagementClient wmc = new WorkflowManagementClient(connstr))
                    {
                        activities = wmc.GetProcessActivities(userNameSearch, procId);
                    }
                }
                else
                {
                    // With no configured connection string, the method returns an empty list
                    // instead of throwing, so BuildActivityTree produces an empty level and the
                    // reply still reports success.
                    activities = new List<SourceCode.Workflow.Management.Activity>();
                }

            }
        }

        // The caller iterates the result and casts each item to Activity.
        return activities;
    }
    #endregion
}
}
