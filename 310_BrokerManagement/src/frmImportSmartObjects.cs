/*
 * Lets a user import SmartObject definitions from a .publish file and republish them against a
 * chosen service instance. On load the form reads the file into a checked list and takes a service
 * type name from the first definition's metadata. It then builds a connection string from app
 * settings and lists the matching services, and picking a service fills the instance list. Import
 * gathers the checked definitions, puts extendible ones first, and rewrites every service instance
 * GUID and name in their XML to the chosen instance. It also resets each version to 0 and
 * publishes the result. Each server call opens the shared management connection first and closes
 * it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using SourceCode.Categories.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Configuration;
using SourceCode.SmartObjects.Management;
using SourceCode.Xml;

namespace BrokerManagement
{
    public class frmImportSmartObjects : Form
    {
        /// <summary>
        /// Shared management client; ManagementServerConnect re-creates it if it is null and opens
        /// its connection for each operation, and ManagementServiceCloseConnection closes it again.
        /// </summary>
        private SmartObjectManagementServer _smo_ManagementServer = new SmartObjectManagementServer();
        /// <summary>
        /// Connection settings used for every server connection and for the host name shown in the
        /// status bar; CreateConnectionString replaces it on load, and it is internal while the
        /// form itself is handed to frmServerProps.
        /// </summary>
        internal SCConnectionStringBuilder SmartObjectServerConnectionStringBuilder = new SCConnectionStringBuilder();
        /// <summary>
        /// Category client opened and closed only by CategoriesConnect and CategoriesCloseConnnect,
        /// with the same connection string as the management server.
        /// </summary>
        CategoryServer _catServer = new CategoryServer();
        CategoryManager _catManager = new CategoryManager();
        /// <summary>
        /// Services read from the server down to the variables level; RefreshServiceExplorer fills
        /// it and reads it to populate the service type combo.
        /// </summary>
        private ServiceExplorer _serviceExplorer;
        /// <summary>
        /// Service type name read from the file's first SmartObject; when it is empty,
        /// RefreshServiceExplorer lists every service instead of only the matching one.
        /// </summary>
        private string _servicetypename;

        public frmImportSmartObjects()
        {
            InitializeComponent();
        }

        private void frmDeploySmO_Load(object sender, EventArgs e)
        {
            try
            {
                // The file is read before any server call so that _servicetypename is set before
                // RefreshServiceExplorer uses it as a filter, and the connection string must exist
                // before that refresh connects.
                _servicetypename = GetDeploymentPackageFromFile();
                ProgressStart("Create Connection");
                CreateConnectionString();
                RefreshServiceExplorer();
                ProgressStop(true);
            }
            catch (SystemException ex)
            {
                // A failure anywhere in loading leaves both status labels at "Not Connected" and
                // shows the exception message.
                ProgressStop(false);
                DisplayError(ex);
            }
            catch (Exception ex)
            {
                ProgressStop(false);
                DisplayError(ex);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void tsmExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void tsmServerConnection_Click(object sender, EventArgs e)
        {
            ServerProperties();
        }

        /// <summary>
        /// This menu item is labelled "Clear All": re-fetching the services also empties the type
        /// and instance combos, so both selections are lost.
        /// </summary>
        private void tsmRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                RefreshServiceExplorer();
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        private void tsbRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                // Same reload as the menu item, then focus moves to the service type combo so the
                // user can pick again.
                RefreshServiceExplorer();
                cboServiceType.Focus();
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        private void tsbServerProps_Click(object sender, EventArgs e)
        {
            ServerProperties();
        }

        private void cboServiceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // RefreshServiceInstances casts the selection to DisplayService, so it only runs when
            // a service wrapper is selected.
            if (cboServiceType.SelectedItem != null && cboServiceType.SelectedItem is DisplayService)
            {
                RefreshServiceInstances();
            }
        }

        private void btnCreate_Click(object sender, EventArgs e)
        {
            DeploySmartObjects();
        }

        private void cboServiceInstance_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This only ever enables Import, once both an instance is selected and at least one
            // SmartObject is checked; disabling is handled by the list's ItemCheck handler.
            if (cboServiceInstance.SelectedItem != null && cboServiceInstance.SelectedItem is DisplayServiceInstance
                && chklSmartObjects.CheckedItems.Count > 0)
            {
                btnImport.Enabled = true;
            }
        }

        private void tsbSelectAll_Click(object sender, EventArgs e)
        {
            CheckItems(true);
        }

        private void tsbUncheckAll_Click(object sender, EventArgs e)
        {
            CheckItems(false);
        }

        private void chklSmartObjects_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the check state changes, so CheckedItems.Count still holds
            // the old count. A count of 0 with a new Checked state means the first item is being
            // checked, and a count of 1 with Unchecked means the last one is being cleared.
            if (chklSmartObjects.CheckedItems.Count == 0 && e.NewValue == CheckState.Checked
                && cboServiceInstance.SelectedItem != null)
            {
                btnImport.Enabled = true;
            }
            else if (chklSmartObjects.CheckedItems.Count == 1 && e.NewValue == CheckState.Unchecked
                     && cboServiceInstance.SelectedItem != null)
            {
                btnImport.Enabled = false;
            }
        }

        /// <summary>
        /// Prompts for a .publish file, decodes it as UTF-8, and parses it as a publish package.
        /// Each definition is added to the checked list, and the servicetypename service element of
        /// the first definition is returned, or an empty string when there is none.
        /// </summary>
        string GetDeploymentPackageFromFile()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "SmartObject Publish file(*.publish)|*.publish|All Files(*.*)|*.*"
            };

            var result = dialog.ShowDialog();

            var file = dialog.FileName;
            if (result == DialogResult.Cancel || string.IsNullOrEmpty(file))
            {
                Close();
            }

            var sb = new StringBuilder();

            ProgressStart("Read from file");
            using (var fs = File.OpenRead(file))
            {
                // The buffer is sized to the whole file length, and each pass of the loop appends
                // the decoded buffer to the text that is parsed below.
                var b = new byte[fs.Length];
                var temp = new UTF8Encoding();
                while (fs.Read(b, 0, b.Length) > 0)
                {
                    sb.Append(temp.GetString(b));
                }
            }

            using (var smoPublish = SmartObjectDefinitionsPublish.Create(sb.ToString()))
            {
                if (smoPublish.SmartObjects.Count > 0)
                {
                    foreach (SmartObjectDefinition smo in smoPublish.SmartObjects)
                    {
                        ProgressStart("Add SmartObject to collection " + smo.DisplayName);
                        // Each list item holds a definition created from the package definition's
                        // XML rather than the package object itself, and the using block disposes
                        // the package.
                        var displayItem = new DisplaySmartObject(SmartObjectDefinition.Create(smo.ToXml()));
                        chklSmartObjects.Items.Add(displayItem);
                    }

                    // Only the first definition is checked for the service type; that value
                    // becomes the filter for the services offered in the combo.
                    var firstSmo = smoPublish.SmartObjects[0];
                    if (firstSmo.Metadata.ServiceElements.ContainsName("servicetypename"))
                    {
                        var value = firstSmo.Metadata.ServiceElements["servicetypename"].Value;
                        firstSmo.Metadata.RemoveServiceElement(firstSmo.Metadata.ServiceElements["servicetypename"]);
                        ProgressStop(true);
                        return value;
                    }
                }
                else
                {
                    // A package with no definitions shows a message and closes the form.
                    MessageBox.Show("No smartobjects to deploy in file '" + file + "'");
                    Close();
                }
            }

            ProgressStop(true);
            // Reached when the first definition has no servicetypename element; the empty result
            // makes the service list unfiltered.
            return string.Empty;
        }

        private void RefreshServiceInstances()
        {
            // Callers only run this when the selection is a DisplayService, so the cast yields a
            // wrapper here. The instance combo is cleared first so that instances of a previously
            // selected service do not remain.
            var displayService = cboServiceType.SelectedItem as DisplayService;
            ClearServiceInstances();

            foreach (ServiceInstance si in displayService.Service.ServiceInstances)
            {
                cboServiceInstance.Items.Add(new DisplayServiceInstance(si));
            }
        }

        private void ClearServiceInstances()
        {
            cboServiceInstance.Items.Clear();
            cboServiceInstance.Text = string.Empty;
        }

        private void RefreshServiceExplorer()
        {
            // Opens the connection, fetches the explorer and always closes the connection in the
            // finally block. Any failure propagates to the caller, which displays it. The type and
            // instance combos are then rebuilt from the fetched services.
            ProgressStart("Get ServiceExplorer " + _servicetypename);
            try
            {
                ManagementServerConnect();
                _serviceExplorer = ServiceExplorer.Create(_smo_ManagementServer.GetServiceExplorer(ServiceExplorerLevel.Variables));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }

            cboServiceType.Items.Clear();
            cboServiceType.Text = string.Empty;
            ClearServiceInstances();
            _serviceExplorer.Services.Sort();
            foreach (Service svc in _serviceExplorer.Services)
            {
                // With _servicetypename "X" only a service named exactly "X" is added; with an
                // empty name every service is added in sorted order.
                if (string.IsNullOrEmpty(_servicetypename) || svc.Name == _servicetypename)
                {
                    var displayService = new DisplayService(svc);
                    cboServiceType.Items.Add(displayService);
                }
            }
        }

        private void CreateConnectionString()
        {
            // Host and port come from the "hostserver" and "port" app settings; uint.Parse throws
            // if the port is missing or not a number, and the Load handler catches and shows that.
            // Integrated Windows authentication is used as the primary login.
            var hostServer = ConfigurationManager.AppSettings["hostserver"];
            var port = ConfigurationManager.AppSettings["port"];

            SmartObjectServerConnectionStringBuilder = new SCConnectionStringBuilder();
            SmartObjectServerConnectionStringBuilder.Host = hostServer;
            SmartObjectServerConnectionStringBuilder.Port = uint.Parse(port);
            SmartObjectServerConnectionStringBuilder.Integrated = true;
            SmartObjectServerConnectionStringBuilder.IsPrimaryLogin = true;
        }

        #region Misc Functions

        #region Server Methods

        private void DisplayError(Exception ex)
        {
            MessageBox.Show(ex.Message, "Error");
        }

        private void ServerProperties()
        {
            // The dialog receives this form; on OK the status is reset and services are reloaded
            // with the current connection string builder, and failures are shown rather than
            // rethrown.
            var frm = new frmServerProps(this);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    ProgressStop(true);
                    RefreshServiceExplorer();
                }
                catch (Exception ex)
                {
                    DisplayError(ex);
                }
            }
        }

        private void DeploySmartObjects()
        {
            try
            {
                // Import needs at least one checked SmartObject; otherwise the thrown message is
                // shown through DisplayError. The target instance comes from the instance combo,
                // whose selection the Import enabling logic requires.
                if (chklSmartObjects.CheckedItems.Count > 0)
                {
                    var si = cboServiceInstance.SelectedItem as DisplayServiceInstance;
                    DeploySmartObjects(si.ServiceInstance);
                }
                else
                {
                    throw new Exception("Select SmartObjects to Import");
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        /// <summary>
        /// Builds one publish package from the checked definitions, turns it into an XML document
        /// and edits that document in place before one publish call. Every failure is shown to the
        /// user, and the connection is closed in all cases.
        /// </summary>
        private void DeploySmartObjects(ServiceInstance serviceInstance)
        {
            try
            {
                ProgressStart("Deploy SmartObjects1");
                ManagementServerConnect();
                ProgressStart("Move the extendible objects to the top ");
                var smoPublish = new SmartObjectDefinitionsPublish();
                foreach (DisplaySmartObject item in chklSmartObjects.CheckedItems)
                {
                    smoPublish.SmartObjects.Add(item.SmartObject);
                }

                // The loop runs over an array snapshot so the collection can be changed while
                // iterating. Each non-extendible definition is moved to the end in its original
                // order. Example: [A plain, B extendible, C plain] becomes [B, C, A] after A, then
                // [B, A, C] after C.
                foreach (SmartObjectDefinition smo in smoPublish.SmartObjects.ToArray())
                {
                    if (!smo.IsExtendible)
                    {
                        smoPublish.SmartObjects.Remove(smo);
                        smoPublish.SmartObjects.Add(smo);
                    }
                }

                var xmlDocument = smoPublish.ToXml().CreateXmlDocument(false);

                ProgressStart("Change extendobjects serviceinstance guids");
                // The leading // makes each XPath search the whole document, so every extending
                // object's data node that has a serviceinstanceguid attribute is pointed at the
                // target instance.
                foreach (XmlNode eNode in xmlDocument.FirstChild.SelectNodes("//extendingobject/objectdata"))
                {
                    var siGuid = eNode.Attributes["serviceinstanceguid"];
                    if (siGuid != null)
                    {
                        siGuid.Value = serviceInstance.Guid.ToString();
                    }
                }

                ProgressStart("Change executionblocks serviceinstance guid and name");
                // Service metadata keys named serviceinstance hold the instance GUID as element
                // text, not as an attribute, so InnerText is replaced.
                foreach (XmlNode sNode in xmlDocument.FirstChild.SelectNodes("//metadata/service/key[@name='serviceinstance']"))
                {
                    sNode.InnerText = serviceInstance.Guid.ToString();
                }

                ProgressStart("Change executionblocks serviceinstance guid and name");

                // Every serviceinstance element anywhere in the document gets the target
                // instance's GUID and name, where those attributes exist.
                foreach (XmlNode sNode in xmlDocument.FirstChild.SelectNodes("//serviceinstance"))
                {
                    var guidNode = sNode.Attributes["guid"];
                    var nameNode = sNode.Attributes["name"];

                    if (guidNode != null)
                    {
                        guidNode.Value = serviceInstance.Guid.ToString();
                    }

                    if (nameNode != null)
                    {
                        nameNode.Value = serviceInstance.Name;
                    }
                }

                ProgressStart("Change executionblocks serviceinstance guid and name");

                // Each SmartObject root has its version attribute reset to "0", and its display
                // name is added to the success message listing what was deployed.
                var sNodes = xmlDocument.FirstChild.SelectNodes("//smartobjectroot");

                var message = new StringBuilder();

                message.AppendLine("Successfully deployed the smartobjects for '" + serviceInstance.DisplayName + "'\r\n\r\nSmartObjects Deployed:\r\n************************\r\n");

                foreach (XmlNode sNode in sNodes)
                {
                    var iAttribute = sNode.Attributes["version"];
                    var dispNode = sNode.SelectSingleNode("metadata/display/displayname");
                    ProgressStart("Change version to 0 " + dispNode);
                    if (iAttribute != null)
                    {
                        iAttribute.Value = "0";
                    }

                    if (dispNode != null)
                    {
                        message.AppendLine(dispNode.InnerText);
                    }
                }

                ProgressStart("Publish SmartObjects");
                // The whole edited document is published in a single call, and the success message
                // is shown only after that call returns.
                _smo_ManagementServer.PublishSmartObjects(xmlDocument.OuterXml);
                MessageBox.Show(message.ToString(), "Successfully deployed SmartObjects");
                ProgressStop(true);
            }
            catch (Exception ex)
            {
                // On failure only the cursor is reset, so the status label keeps the last progress
                // step, which shows how far deployment got.
                DisplayError(ex);
                ProgressStop();
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for null instead of returning false. A string matching one
        /// of three regex alternatives is passed to the Guid constructor: 32 hex digits, the
        /// hyphenated 8-4-4-4-12 form with optional braces or parentheses, or a braced list of hex
        /// values. Otherwise the result is Guid.Empty and the method returns false.
        /// </summary>
        public static bool GuidTryParse(string s, out Guid result)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }

            var format = new Regex(

                "^[A-Fa-f0-9]{32}$|" +

                "^({|\\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\\))?$|" +

                "^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$");

            if (format.Match(s).Success)
            {
                result = new Guid(s);
                return true;
            }

            result = Guid.Empty;

            return false;
        }

        #endregion server methods

        #region Selection Methods

        private void CheckItems(bool check)
        {
            // Each SetItemChecked call raises ItemCheck, so checking or clearing everything also
            // updates whether Import is enabled.
            for (var i = 0; i < chklSmartObjects.Items.Count; i++)
            {
                chklSmartObjects.SetItemChecked(i, check);
            }
        }

        /// <summary>
        /// Combo item wrapper whose ToString gives the service's display name as the item text,
        /// while Service keeps the object for RefreshServiceInstances.
        /// </summary>
        private class DisplayService
        {
            private Service _service;

            public DisplayService(Service service)
            {
                _service = service;
            }

            public Service Service
            {
                get { return _service; }
                set { _service = value; }
            }

            public override string ToString()
            {
                return _service.DisplayName;
            }
        }

        /// <summary>
        /// Combo item wrapper that shows the instance's display name and keeps the ServiceInstance
        /// that deployment retargets the XML to.
        /// </summary>
        private class DisplayServiceInstance
        {
            private ServiceInstance _serviceInstance;

            public DisplayServiceInstance(ServiceInstance serviceInstance)
            {
                _serviceInstance = serviceInstance;
            }

            public ServiceInstance ServiceInstance
            {
                get { return _serviceInstance; }
                set { _serviceInstance = value; }
            }

            public override string ToString()
            {
                return _serviceInstance.DisplayName;
            }
        }

        /// <summary>
        /// Checked list item that shows the definition's display name and keeps the definition that
        /// is added to the publish package on import.
        /// </summary>
        private class DisplaySmartObject
        {
            private SmartObjectDefinition _smartObject;

            public DisplaySmartObject(SmartObjectDefinition smartObject)
            {
                _smartObject = smartObject;
            }

            public SmartObjectDefinition SmartObject
            {
                get { return _smartObject; }
                set { _smartObject = value; }
            }

            public override string ToString()
            {
                return _smartObject.DisplayName;
            }
        }

        #endregion selection methods

        #region Startup/Shutdown

        /// <summary>
        /// DoEvents lets the status label repaint before the blocking server or file work that
        /// follows each call.
        /// </summary>
        private void ProgressStart(string message)
        {
            Status.Text = message;
            Application.DoEvents();
            Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// With ready true the right label shows the host in upper case, for example host "srv01"
        /// gives "Connected to SRV01"; with false both labels read "Not Connected". The wait cursor
        /// is cleared either way.
        /// </summary>
        private void ProgressStop(bool ready)
        {
            if (ready)
            {
                Status.Text = "Ready...";
                Server.Text = "Connected to " + SmartObjectServerConnectionStringBuilder.Host.ToUpper();
            }
            else
            {
                Status.Text = "Not Connected";
                Server.Text = "Not Connected";
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Restores only the cursor and leaves both status labels as they are.
        /// </summary>
        private void ProgressStop()
        {
            Cursor = Cursors.Default;
        }

        #endregion startup and shutdown

        #region Management

        /// <summary>
        /// Creates the client and its connection only when missing and opens the connection only
        /// when it is not already open, so repeated calls reuse one open connection. A failed open
        /// sets the labels to "Not Connected" and rethrows.
        /// </summary>
        private void ManagementServerConnect()
        {
            if (_smo_ManagementServer == null)
            {
                _smo_ManagementServer = new SmartObjectManagementServer();
            }

            if (_smo_ManagementServer.Connection == null)
            {
                _smo_ManagementServer.CreateConnection();
            }
            if (!_smo_ManagementServer.Connection.IsConnected)
            {
                try
                {
                    ProgressStart("Creating connection to " + SmartObjectServerConnectionStringBuilder.Host.ToLower());
                    _smo_ManagementServer.Connection.Open(SmartObjectServerConnectionStringBuilder.ConnectionString);
                    ProgressStop(true);
                }
                catch (Exception ex)
                {
                    ProgressStop(false);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Closes only an existing, open connection, so calling this from a finally block after a
        /// failed or skipped connect does nothing.
        /// </summary>
        private void ManagementServiceCloseConnection()
        {
            if (_smo_ManagementServer != null && _smo_ManagementServer.Connection != null &&
                _smo_ManagementServer.Connection.IsConnected)
            {
                _smo_ManagementServer.Connection.Close();
            }
        }

        #endregion Management

        #region Categories

        /// <summary>
        /// Works like ManagementServerConnect for the category client, with the same connection
        /// string and status handling, but without re-creating a null client.
        /// </summary>
        private void CategoriesConnect()
        {
            if (_catServer.Connection == null)
            {
                _catServer.CreateConnection();
            }
            if (!_catServer.Connection.IsConnected)
            {
                try
                {
                    ProgressStart("Creating connection to " + SmartObjectServerConnectionStringBuilder.Host.ToLower());
                    _catServer.Connection.Open(SmartObjectServerConnectionStringBuilder.ConnectionString);
                    ProgressStop(true);
                }
                catch (Exception ex)
                {
                    ProgressStop(false);
                    throw ex;
                }
            }
        }

        private void CategoriesCloseConnnect()
        {
            // Closes the category connection only when the client exists and is connected.
            if (_catServer != null && _catServer.Connection != null &&
                _catServer.Connection.IsConnected)
            {
                _catServer.Connection.Close();
            }
        }

        #endregion categories

        #endregion misc functions

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmImportSmartObjects));
            this.cboServiceType = new ComboBox();
            this.gbServiceType = new GroupBox();
            this.groupBox1 = new GroupBox();
            this.cboServiceInstance = new ComboBox();
            this.panel1 = new Panel();
            this.btnCancel = new Button();
            this.btnImport = new Button();
            this.menuStrip1 = new MenuStrip();
            this.tsmFile = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.tsmExit = new ToolStripMenuItem();
            this.tsmTools = new ToolStripMenuItem();
            this.tsmServerConnection = new ToolStripMenuItem();
            this.tsmRefresh = new ToolStripMenuItem();
            this.toolStrip1 = new ToolStrip();
            this.tsbRefresh = new ToolStripButton();
            this.tsbServerProps = new ToolStripButton();
            this.groupBox2 = new GroupBox();
            this.chklSmartObjects = new CheckedListBox();
            this.tsMainStrip = new ToolStrip();
            this.tsbSelectAll = new ToolStripButton();
            this.tsbUncheckAll = new ToolStripButton();
            this.statusStrip1 = new StatusStrip();
            this.Status = new ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.Server = new ToolStripStatusLabel();
            this.gbServiceType.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tsMainStrip.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cboServiceType
            // 
            this.cboServiceType.Dock = DockStyle.Fill;
            this.cboServiceType.FormattingEnabled = true;
            this.cboServiceType.Location = new System.Drawing.Point(3, 16);
            this.cboServiceType.Name = "cboServiceType";
            this.cboServiceType.Size = new System.Drawing.Size(356, 21);
            this.cboServiceType.TabIndex = 1;
            this.cboServiceType.SelectedIndexChanged += new EventHandler(this.cboServiceType_SelectedIndexChanged);
            // 
            // gbServiceType
            // 
            this.gbServiceType.Controls.Add(this.cboServiceType);
            this.gbServiceType.Dock = DockStyle.Top;
            this.gbServiceType.Location = new System.Drawing.Point(0, 282);
            this.gbServiceType.Name = "gbServiceType";
            this.gbServiceType.Size = new System.Drawing.Size(362, 47);
            this.gbServiceType.TabIndex = 2;
            this.gbServiceType.TabStop = false;
            this.gbServiceType.Text = "Select ServiceType";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cboServiceInstance);
            this.groupBox1.Dock = DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 329);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(362, 47);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select Service Instance to convert SmartObjects to";
            // 
            // cboServiceInstance
            // 
            this.cboServiceInstance.Dock = DockStyle.Fill;
            this.cboServiceInstance.FormattingEnabled = true;
            this.cboServiceInstance.Location = new System.Drawing.Point(3, 16);
            this.cboServiceInstance.Name = "cboServiceInstance";
            this.cboServiceInstance.Size = new System.Drawing.Size(356, 21);
            this.cboServiceInstance.TabIndex = 1;
            this.cboServiceInstance.SelectedIndexChanged += new EventHandler(this.cboServiceInstance_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnImport);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 382);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(362, 26);
            this.panel1.TabIndex = 4;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Dock = DockStyle.Right;
            this.btnCancel.Location = new System.Drawing.Point(212, 0);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 26);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "C&ancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnImport
            // 
            this.btnImport.Dock = DockStyle.Right;
            this.btnImport.Enabled = false;
            this.btnImport.Location = new System.Drawing.Point(287, 0);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(75, 26);
            this.btnImport.TabIndex = 0;
            this.btnImport.Text = "&Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new EventHandler(this.btnCreate_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.tsmFile,
            this.tsmTools});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(362, 24);
            this.menuStrip1.TabIndex = 5;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // tsmFile
            // 
            this.tsmFile.DropDownItems.AddRange(new ToolStripItem[] {
            this.toolStripMenuItem1,
            this.tsmExit});
            this.tsmFile.Name = "tsmFile";
            this.tsmFile.Size = new System.Drawing.Size(35, 20);
            this.tsmFile.Text = "&File";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(100, 6);
            // 
            // tsmExit
            // 
            this.tsmExit.Name = "tsmExit";
            this.tsmExit.Size = new System.Drawing.Size(103, 22);
            this.tsmExit.Text = "E&xit";
            this.tsmExit.Click += new EventHandler(this.tsmExit_Click);
            // 
            // tsmTools
            // 
            this.tsmTools.DropDownItems.AddRange(new ToolStripItem[] {
            this.tsmServerConnection,
            this.tsmRefresh});
            this.tsmTools.Name = "tsmTools";
            this.tsmTools.Size = new System.Drawing.Size(44, 20);
            this.tsmTools.Text = "&Tools";
            // 
            // tsmServerConnection
            // 
            this.tsmServerConnection.Name = "tsmServerConnection";
            this.tsmServerConnection.Size = new System.Drawing.Size(174, 22);
            this.tsmServerConnection.Text = "&Server Connection";
            this.tsmServerConnection.Click += new EventHandler(this.tsmServerConnection_Click);
            // 
            // tsmRefresh
            // 
            this.tsmRefresh.Name = "tsmRefresh";
            this.tsmRefresh.Size = new System.Drawing.Size(174, 22);
            this.tsmRefresh.Text = "&Clear All";
            this.tsmRefresh.Click += new EventHandler(this.tsmRefresh_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.tsbRefresh,
            this.tsbServerProps});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(362, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbRefresh
            // 
            this.tsbRefresh.Image = ((Image)(resources.GetObject("tsbRefresh.Image")));
            this.tsbRefresh.ImageTransparentColor = Color.Magenta;
            this.tsbRefresh.Name = "tsbRefresh";
            this.tsbRefresh.Size = new System.Drawing.Size(66, 22);
            this.tsbRefresh.Text = "Clear All";
            this.tsbRefresh.Click += new EventHandler(this.tsbRefresh_Click);
            // 
            // tsbServerProps
            // 
            this.tsbServerProps.Image = ((Image)(resources.GetObject("tsbServerProps.Image")));
            this.tsbServerProps.ImageTransparentColor = Color.Magenta;
            this.tsbServerProps.Name = "tsbServerProps";
            this.tsbServerProps.Size = new System.Drawing.Size(111, 22);
            this.tsbServerProps.Text = "Server Properties";
            this.tsbServerProps.Click += new EventHandler(this.tsbServerProps_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chklSmartObjects);
            this.groupBox2.Controls.Add(this.tsMainStrip);
            this.groupBox2.Dock = DockStyle.Top;
            this.groupBox2.Location = new System.Drawing.Point(0, 49);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(362, 233);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Select SmartObjects to Import";
            // 
            // chklSmartObjects
            // 
            this.chklSmartObjects.CheckOnClick = true;
            this.chklSmartObjects.Dock = DockStyle.Fill;
            this.chklSmartObjects.FormattingEnabled = true;            
            this.chklSmartObjects.Location = new System.Drawing.Point(3, 41);
            this.chklSmartObjects.Name = "chklSmartObjects";
            this.chklSmartObjects.Size = new System.Drawing.Size(356, 184);
            this.chklSmartObjects.TabIndex = 6;
            this.chklSmartObjects.ItemCheck += new ItemCheckEventHandler(this.chklSmartObjects_ItemCheck);
            // 
            // tsMainStrip
            // 
            this.tsMainStrip.Items.AddRange(new ToolStripItem[] {
            this.tsbSelectAll,
            this.tsbUncheckAll});
            this.tsMainStrip.Location = new System.Drawing.Point(3, 16);
            this.tsMainStrip.Name = "tsMainStrip";
            this.tsMainStrip.Size = new System.Drawing.Size(356, 25);
            this.tsMainStrip.TabIndex = 7;
            this.tsMainStrip.Text = "toolStrip1";
            // 
            // tsbSelectAll
            // 
            this.tsbSelectAll.Image = ((Image)(resources.GetObject("tsbSelectAll.Image")));
            this.tsbSelectAll.ImageTransparentColor = Color.Magenta;
            this.tsbSelectAll.Name = "tsbSelectAll";
            this.tsbSelectAll.Size = new System.Drawing.Size(70, 22);
            this.tsbSelectAll.Text = "Select All";
            this.tsbSelectAll.Click += new EventHandler(this.tsbSelectAll_Click);
            // 
            // tsbUncheckAll
            // 
            this.tsbUncheckAll.Image = ((Image)(resources.GetObject("tsbUncheckAll.Image")));
            this.tsbUncheckAll.ImageTransparentColor = Color.Magenta;
            this.tsbUncheckAll.Name = "tsbUncheckAll";
            this.tsbUncheckAll.Size = new System.Drawing.Size(82, 22);
            this.tsbUncheckAll.Text = "Deselect All";
            this.tsbUncheckAll.Click += new EventHandler(this.tsbUncheckAll_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.Status,
            this.toolStripStatusLabel1,
            this.Server});
            this.statusStrip1.Location = new System.Drawing.Point(0, 408);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(362, 22);
            this.statusStrip1.TabIndex = 10;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // Status
            // 
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(53, 17);
            this.Status.Text = "Ready ...";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.DisplayStyle = ToolStripItemDisplayStyle.None;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(181, 17);
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            // 
            // Server
            // 
            this.Server.Name = "Server";
            this.Server.Size = new System.Drawing.Size(113, 17);
            this.Server.Text = "Connected to Server  ";
            // 
            // frmImportSmartObjects
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(362, 430);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.gbServiceType);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(368, 500);
            this.Name = "frmImportSmartObjects";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Import SmartObjects";
            this.Load += new EventHandler(this.frmDeploySmO_Load);
            this.gbServiceType.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tsMainStrip.ResumeLayout(false);
            this.tsMainStrip.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private IContainer components;
        private ComboBox cboServiceType;
        private GroupBox gbServiceType;
        private GroupBox groupBox1;
        private ComboBox cboServiceInstance;
        private Panel panel1;
        private Button btnCancel;
        private Button btnImport;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem tsmFile;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem tsmExit;
        private ToolStripMenuItem tsmTools;
        private ToolStripMenuItem tsmServerConnection;
        private ToolStrip toolStrip1;
        private ToolStripButton tsbRefresh;
        private ToolStripButton tsbServerProps;
        private ToolStripMenuItem tsmRefresh;
        private GroupBox groupBox2;
        private CheckedListBox chklSmartObjects;
        private ToolStrip tsMainStrip;
        private ToolStripButton tsbSelectAll;
        private ToolStripButton tsbUncheckAll;
        private StatusStrip statusStrip1;
        /// <summary>
        /// Left status label that the progress methods update with the current step or "Ready...".
        /// </summary>
        private ToolStripStatusLabel Status;
        /// <summary>
        /// Spring label that fills the free width so the Server label sits at the right edge of the
        /// status strip.
        /// </summary>
        private ToolStripStatusLabel toolStripStatusLabel1;
        /// <summary>
        /// Right status label that ProgressStop sets to the connected host name or to "Not
        /// Connected".
        /// </summary>
        private ToolStripStatusLabel Server;
    }
}
