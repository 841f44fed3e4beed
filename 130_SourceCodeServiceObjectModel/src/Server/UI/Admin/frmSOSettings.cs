/*
 * Lets the user view and change the SmartObject server the designer talks to, make sure a service
 * type and a matching service instance exist on it, and edit SmartObject generation settings kept
 * through Core.Configuration.Registry. On load, InitHostServer fills the shared static connection
 * builder via GetHostServer, then CheckServiceType registers the service type if it is missing,
 * and CheckServiceInstance sets the link to register or refresh wording; GetSmartObjectSettings
 * then fills the checkboxes. Every server operation pairs ManagementServerConnect with
 * ManagementServiceCloseConnection in a finally block, so each one reopens the connection as it
 * needs it. ServiceHelper's static instance fields are shared state, filled as a side effect of
 * the registration checks. The OK picture or Enter saves settings and returns OK; the cancel
 * picture or Escape returns Cancel.
 */
namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.EnvironmentSettings;
    using SourceCode.SmartObjects.Services.Management;
    using SourceCode.Framework.Management.Designer;
    using SourceCode.ServiceObjectModel.Server.Repository.Information;
    using SourceCode.ServiceObjectModel.Server.Repository;
    using SourceCode.ServiceObjectModel.Server.Runtime;
    using SourceCode.ServiceObjectModel.UI.Shared.BPHelpers;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Management.Designer;
    using SourceCode.SmartObjects.Authoring;    

    /// <summary>
    /// frmSOSettings
    /// </summary>
    public class frmSOSettings : System.Windows.Forms.Form
    {
        #region Class Members

        /// <summary>
        /// Themed panel docked to fill the form; every visible control is placed inside it rather
        /// than on the form directly.
        /// </summary>
        private SteepValley.Windows.Forms.ThemedControls.XPTaskPanel xpTaskPanel1;
        private System.ComponentModel.Container components;
        private System.Windows.Forms.PictureBox pictureBox3;
        private const string RefreshLabel = "Refresh Service Instance";
        private const string RegisterInstanceLabel = "Register Service Instance";
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label lblHostServer;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// One link serves both register and refresh; its Text is switched by the check methods,
        /// but the click handler decides what to do by querying the server again, not by reading
        /// this text.
        /// </summary>
        private System.Windows.Forms.LinkLabel llRegisterServiceInstance;
        /// <summary>
        /// Hidden at design time, yet still loaded and saved; its checked state is stored inverted
        /// as AddSmartObjectToSolution.
        /// </summary>
        private System.Windows.Forms.CheckBox chkPublish;
        private System.Windows.Forms.CheckBox chkGenerate;
        private System.Windows.Forms.CheckBox chkProperties;
        /// <summary>
        /// Also hidden, but its Text is still read from and written to the registry category
        /// setting.
        /// </summary>
        private System.Windows.Forms.TextBox txtCategory;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblServiceInfo;
        private System.Windows.Forms.Button btnBuild;
        private const string RegisteredLabel = "Service Type registered";
        /// <summary>
        /// Static, so every instance of this form shares one builder; GetHostServer only fills it
        /// when Host is empty, so a server chosen earlier stays in effect the next time the form
        /// opens.
        /// </summary>
        private static SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder _smartObjectServerConnectionBuilder = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder();
        /// <summary>
        /// One management client per form, reused by every operation; ManagementServerConnect opens
        /// its connection only when needed and ManagementServiceCloseConnection closes it after
        /// each operation.
        /// </summary>
        private SourceCode.SmartObjects.Services.Management.ServiceManagementServer _serviceManagementServer = new SourceCode.SmartObjects.Services.Management.ServiceManagementServer();
        private string _connectionString = String.Empty;

        #endregion Class Members

        #region Properties
        /// <summary>
        /// Gets or sets the server connection string builder.
        /// </summary>
        public static SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder SmartObjectServerConnectionStringBuilder
        {
            get
            {
                return _smartObjectServerConnectionBuilder;
            }
            set
            {
                // Replaces the builder for all forms; if the new builder's Host is empty, the next
                // GetHostServer call loads the connection string from the environment settings.
                _smartObjectServerConnectionBuilder = value;
            }
        }
        #endregion

        #region Constructors(s)
        
        /// <summary>
        /// Initializes a new instance of the <see cref="frmSOSettings"/> class.
        /// </summary>
        public frmSOSettings()
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
        }
        #endregion Constructors(s)

        #region Generated Windows Form Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the events: the cancel picture goes to pictureBox2_Click_1,
        /// the OK picture to pictureBox3_Click, the "..." button to the server dialog, the link to
        /// llRefresh_LinkClicked, plus Load and KeyDown. KeyPreview is true, so the form sees Enter
        /// and Escape before the focused control does.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSOSettings));
            this.xpTaskPanel1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskPanel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnBuild = new System.Windows.Forms.Button();
            this.lblHostServer = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtCategory = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.chkProperties = new System.Windows.Forms.CheckBox();
            this.chkPublish = new System.Windows.Forms.CheckBox();
            this.chkGenerate = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblServiceInfo = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.llRegisterServiceInstance = new System.Windows.Forms.LinkLabel();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.xpTaskPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // xpTaskPanel1
            // 
            this.xpTaskPanel1.ThemeFormat.BottomColor = global::System.Drawing.Color.White;
            this.xpTaskPanel1.ThemeFormat.TopColor = global::System.Drawing.Color.White;
            this.xpTaskPanel1.AutoScroll = true;
            this.xpTaskPanel1.BackColor = global::System.Drawing.Color.Transparent;
            this.xpTaskPanel1.Controls.Add(this.pictureBox2);
            this.xpTaskPanel1.Controls.Add(this.groupBox3);
            this.xpTaskPanel1.Controls.Add(this.groupBox2);
            this.xpTaskPanel1.Controls.Add(this.groupBox1);
            this.xpTaskPanel1.Controls.Add(this.pictureBox3);
            this.xpTaskPanel1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.xpTaskPanel1.Location = new global::System.Drawing.Point(0, 0);
            this.xpTaskPanel1.Name = "xpTaskPanel1";
            this.xpTaskPanel1.Padding = new global::System.Windows.Forms.Padding(8, 0, 8, 8);
            this.xpTaskPanel1.Size = new global::System.Drawing.Size(386, 290);
            this.xpTaskPanel1.TabIndex = 1;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((global::System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new global::System.Drawing.Point(303, 244);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new global::System.Drawing.Size(64, 34);
            this.pictureBox2.TabIndex = 55;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new global::System.EventHandler(this.pictureBox2_Click_1);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnBuild);
            this.groupBox3.Controls.Add(this.lblHostServer);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Location = new global::System.Drawing.Point(25, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new global::System.Drawing.Size(342, 53);
            this.groupBox3.TabIndex = 54;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "K2 Server:";
            // 
            // btnBuild
            // 
            this.btnBuild.FlatStyle = global::System.Windows.Forms.FlatStyle.Popup;
            this.btnBuild.Location = new global::System.Drawing.Point(306, 20);
            this.btnBuild.Name = "btnBuild";
            this.btnBuild.Size = new global::System.Drawing.Size(30, 23);
            this.btnBuild.TabIndex = 31;
            this.btnBuild.Text = "...";
            this.btnBuild.UseVisualStyleBackColor = true;
            this.btnBuild.Click += new global::System.EventHandler(this.btnBuild_Click);
            // 
            // lblHostServer
            // 
            this.lblHostServer.AutoSize = true;
            this.lblHostServer.Location = new global::System.Drawing.Point(89, 25);
            this.lblHostServer.Name = "lblHostServer";
            this.lblHostServer.Size = new global::System.Drawing.Size(0, 13);
            this.lblHostServer.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.ForeColor = global::System.Drawing.SystemColors.ControlText;
            this.label4.Location = new global::System.Drawing.Point(12, 25);
            this.label4.Name = "label4";
            this.label4.Size = new global::System.Drawing.Size(75, 19);
            this.label4.TabIndex = 0;
            this.label4.Text = "Connected to:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txtCategory);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.chkProperties);
            this.groupBox2.Controls.Add(this.chkPublish);
            this.groupBox2.Controls.Add(this.chkGenerate);
            this.groupBox2.Location = new global::System.Drawing.Point(25, 155);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new global::System.Drawing.Size(342, 82);
            this.groupBox2.TabIndex = 53;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "SmartObject Settings";
            // 
            // txtCategory
            // 
            this.txtCategory.Location = new global::System.Drawing.Point(180, 81);
            this.txtCategory.MaxLength = 255;
            this.txtCategory.Name = "txtCategory";
            this.txtCategory.Size = new global::System.Drawing.Size(144, 20);
            this.txtCategory.TabIndex = 10;
            this.txtCategory.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new global::System.Drawing.Point(12, 81);
            this.label3.Name = "label3";
            this.label3.Size = new global::System.Drawing.Size(147, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "&Category Name to Publish to :";
            this.label3.Visible = false;
            // 
            // chkProperties
            // 
            this.chkProperties.AutoSize = true;
            this.chkProperties.Location = new global::System.Drawing.Point(15, 52);
            this.chkProperties.Name = "chkProperties";
            this.chkProperties.Size = new global::System.Drawing.Size(165, 17);
            this.chkProperties.TabIndex = 10;
            this.chkProperties.Text = "&Use Properties as Parameters";
            this.chkProperties.UseVisualStyleBackColor = true;
            // 
            // chkPublish
            // 
            this.chkPublish.AutoSize = true;
            this.chkPublish.Location = new global::System.Drawing.Point(221, 29);
            this.chkPublish.Name = "chkPublish";
            this.chkPublish.Size = new global::System.Drawing.Size(106, 17);
            this.chkPublish.TabIndex = 8;
            this.chkPublish.Text = "&Publish to Server";
            this.chkPublish.UseVisualStyleBackColor = true;
            this.chkPublish.Visible = false;
            // 
            // chkGenerate
            // 
            this.chkGenerate.AutoSize = true;
            this.chkGenerate.Location = new global::System.Drawing.Point(15, 29);
            this.chkGenerate.Name = "chkGenerate";
            this.chkGenerate.Size = new global::System.Drawing.Size(131, 17);
            this.chkGenerate.TabIndex = 9;
            this.chkGenerate.Text = "&Generate SmartObject";
            this.chkGenerate.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblServiceInfo);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.llRegisterServiceInstance);
            this.groupBox1.Location = new global::System.Drawing.Point(25, 71);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new global::System.Drawing.Size(342, 78);
            this.groupBox1.TabIndex = 52;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "K2 connect Service";
            // 
            // lblServiceInfo
            // 
            this.lblServiceInfo.AutoEllipsis = true;
            this.lblServiceInfo.ForeColor = global::System.Drawing.SystemColors.ControlText;
            this.lblServiceInfo.Location = new global::System.Drawing.Point(92, 23);
            this.lblServiceInfo.Name = "lblServiceInfo";
            this.lblServiceInfo.Size = new global::System.Drawing.Size(235, 19);
            this.lblServiceInfo.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.ForeColor = global::System.Drawing.SystemColors.ControlText;
            this.label2.Location = new global::System.Drawing.Point(12, 23);
            this.label2.Name = "label2";
            this.label2.Size = new global::System.Drawing.Size(53, 19);
            this.label2.TabIndex = 4;
            this.label2.Text = "Name:";
            // 
            // llRegisterServiceInstance
            // 
            this.llRegisterServiceInstance.ImageAlign = global::System.Drawing.ContentAlignment.MiddleRight;
            this.llRegisterServiceInstance.LinkArea = new global::System.Windows.Forms.LinkArea(0, 28);
            this.llRegisterServiceInstance.LinkBehavior = global::System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.llRegisterServiceInstance.LinkColor = global::System.Drawing.Color.Black;
            this.llRegisterServiceInstance.Location = new global::System.Drawing.Point(92, 50);
            this.llRegisterServiceInstance.Name = "llRegisterServiceInstance";
            this.llRegisterServiceInstance.Size = new global::System.Drawing.Size(144, 15);
            this.llRegisterServiceInstance.TabIndex = 8;
            this.llRegisterServiceInstance.TabStop = true;
            this.llRegisterServiceInstance.Text = "Refresh Service Instance";
            this.llRegisterServiceInstance.TextAlign = global::System.Drawing.ContentAlignment.MiddleLeft;
            this.llRegisterServiceInstance.UseCompatibleTextRendering = true;
            this.llRegisterServiceInstance.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llRefresh_LinkClicked);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = ((global::System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new global::System.Drawing.Point(255, 244);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new global::System.Drawing.Size(42, 35);
            this.pictureBox3.TabIndex = 39;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new global::System.EventHandler(this.pictureBox3_Click);
            // 
            // frmSOSettings
            // 
            this.AutoScaleBaseSize = new global::System.Drawing.Size(5, 13);
            this.ClientSize = new global::System.Drawing.Size(386, 290);
            this.Controls.Add(this.xpTaskPanel1);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((global::System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSOSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "K2 Settings";
            this.Load += new global::System.EventHandler(this.frmConnectServices_Load);
            this.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.frmConnectService_KeyDown);
            this.xpTaskPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion Generated Windows Form Code

        #region Events

        /// <summary>
        /// Event Handler for when form is loaded
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void frmConnectServices_Load(object sender, System.EventArgs e)
        {
            // InitHostServer runs before GetSmartObjectSettings, so an exception from it skips
            // loading the settings and the checkboxes keep their designer defaults. When
            // InitHostServer closes the form because no default server is set, control still
            // returns here and the settings are read.
            try
            {
                InitHostServer();
                GetSmartObjectSettings();
            }
            catch (Exception ex)
            {
                // Joins the outer and inner messages, e.g. "Outer Inner", or "Outer " with a
                // trailing space when there is no inner exception.
                MessageBox.Show(String.Format("{0} {1}", ex.Message, ex.InnerException == null ? "" : ex.InnerException.Message), SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Event Handler for when the cancel button is clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void pictureBox2_Click(object sender, System.EventArgs e)
        {
            // Reached from Escape through the KeyDown handler; setting DialogResult on a form
            // shown with ShowDialog closes it.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Event Handler for when a key gets pressed. Used for the enter key.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void frmConnectService_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The two key tests are independent. Both handlers are passed null sender and args,
            // which they do not read.
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                pictureBox3_Click(null, null);
            }
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                pictureBox2_Click(null, null);
            }
        }

        /// <summary>
        /// Event Handler for when the Ok button is clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void pictureBox3_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Settings are written before DialogResult is set, so a failing write keeps the
                // dialog open with the error shown; any registry writes that ran before the
                // failure stay saved.
                this.SetSmartObjectSettings();
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void llRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Registration is re-checked at click time. A missing repository or a host name
                // mismatch makes this check throw, and the message is shown with an "Error"
                // caption.
                if (this.isLocalCoordinatorServiceInstanceRegistered())
                {
                    RefreshService();
                }
                else
                {
                    RegisterServiceInstance();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handler actually wired to the cancel picture; it does the same as pictureBox2_Click.
        /// </summary>
        private void pictureBox2_Click_1(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
        #endregion Events

        #region Privates Methods

        /// <summary>
        /// Lists every instance of the hard-coded service type and refreshes each one by its guid
        /// attribute. The success message also appears when the list is empty. Errors are shown and
        /// the connection is closed in finally.
        /// </summary>
        private void RefreshServiceType()
        {
            try
            {
                // Must run before connecting so the builder holds a connection string to open.
                GetHostServer();

                ManagementServerConnect();
                String nl = _serviceManagementServer.GetServiceInstancesCompact(new Guid("3986997c-5696-425c-a44c-1cd4722ee4d6"));
                XmlDocument xml = new XmlDocument();
                // A null resolver stops LoadXml from fetching external resources such as DTDs
                // named in the returned XML.
                xml.XmlResolver = null;
                xml.LoadXml(nl);
                foreach(XmlNode n in xml.SelectNodes("/serviceinstances/serviceinstance"))
                {
                    _serviceManagementServer.RefreshServiceInstance(new Guid(n.Attributes["guid"].Value));
                }
                MessageBox.Show("K2 connect Service Type instances successfully refreshed");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }
        /// <summary>
        /// Disables the link first, so it stays disabled unless CheckServiceInstance later enables
        /// it. If the type is missing and RegisterServiceType reports success, the method calls
        /// itself to check again and reaches CheckServiceInstance; if registration reports failure,
        /// the link stays disabled and the labels are unchanged.
        /// </summary>
        private void CheckServiceType()
        {
            try
            {
                GetHostServer();

                ManagementServerConnect();
                llRegisterServiceInstance.Enabled = false;
                if (!System.String.IsNullOrEmpty(_serviceManagementServer.GetServiceType(new Guid("3986997c-5696-425c-a44c-1cd4722ee4d6"))))
                {
                    CheckServiceInstance();
                }
                else
                {
                    if (RegisterServiceType())
                    {
                        // RegisterServiceType's finally closes the connection, so the recursive
                        // call reopens it through ManagementServerConnect.
                        CheckServiceType();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one thrown by the instance check, resets the labels to
                // the not-found state and leaves the link disabled.
                lblServiceInfo.Text = "Valid K2 connect Server information not found.";
                llRegisterServiceInstance.Text = "Register Service Instance.";
                llRegisterServiceInstance.Enabled = false;
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The recursive call has already closed the connection by this point; the close
                // method's guards make this second call do nothing.
                ManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// Enables the link and sets its wording. Exceptions from the registration check are not
        /// caught here and reach CheckServiceType's catch.
        /// </summary>
        private void CheckServiceInstance()
        {
            llRegisterServiceInstance.Enabled = true;

            if (isLocalCoordinatorServiceInstanceRegistered())
            {
                // This display name was set by isLocalCoordinatorServiceInstanceRegistered as a
                // side effect of the check just made.
                lblServiceInfo.Text = ServiceHelper.ServiceInstanceDisplayName;
                llRegisterServiceInstance.Text = "Refresh Service Instance";
            }
            else
            {
                lblServiceInfo.Text = "Service Instance not registered.";
                llRegisterServiceInstance.Text = "Register Service Instance.";
            }
        }

        /// <summary>
        /// Returns false when ServiceHelper throws, after showing the message, so callers only see
        /// a flag.
        /// </summary>
        private bool RegisterServiceType()
        {
            bool fSuccess = false;
            try
            {
                fSuccess = ServiceHelper.RegisterServiceType();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
            return fSuccess;
        }

        /// <summary>
        /// Loads the coordinator's repository info and picks the name to match: ClusterName when
        /// clustered, otherwise Name. When not clustered, the SmartObject host and the connect
        /// server must share at least one IP address. It then lists instances of the service type
        /// and stops at the first one that has the fixed instance GUID or matching server and port.
        /// ServiceHelper's instance GUID, name and display name are filled as a side effect, and
        /// the result is true only when a name was found.
        /// </summary>
        private bool isLocalCoordinatorServiceInstanceRegistered()
        {
            bool fReturn = false;
            try
            {
                ServiceObjectModelServerInformation smoInfo = new ServiceObjectModelServerInformation();
                smoInfo = this.GetConnectServerInfo();
                if (smoInfo != null)
                {
                    string ServerName = smoInfo.Name;
                    long ServerPort = smoInfo.Port;
                    this.GetHostServer();
                    // Clustered servers skip the DNS comparison entirely and are matched by
                    // cluster name.
                    if (smoInfo.IsClustered)
                    {
                        ServerName = smoInfo.ClusterName;
                    }
                    else
                    {
                        // Both names are resolved, so different names for one machine still match,
                        // e.g. "srv1" and "srv1.corp.local" that both resolve to 10.0.0.5.
                        System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(_smartObjectServerConnectionBuilder.Host);
                        System.Net.IPHostEntry hostEntryServer = System.Net.Dns.GetHostEntry(ServerName);
                        bool match = false;
                        // The match flag lets the outer loop stop as soon as the inner loop finds
                        // the first shared address.
                        foreach (System.Net.IPAddress labelHostAddress in hostEntry.AddressList)
                        {
                            foreach (System.Net.IPAddress serverAddr in hostEntryServer.AddressList)
                            {
                                if (serverAddr.Equals(labelHostAddress))
                                {
                                    match = true;
                                    break;
                                }
                            }
                            if (match)
                                break;
                        }
                        if (!match)
                            throw new System.Exception("K2 Server and K2 connect Server names are not the same");
                    }
                    this.ManagementServerConnect();
                    try
                    {
                        // Cleared first so values left by an earlier check cannot make this one
                        // succeed.
                        ServiceHelper.ServiceInstanceGUID = "";
                        ServiceHelper.ServiceInstanceName = "";
                        ServiceHelper.ServiceInstanceDisplayName = "";

                        string data = _serviceManagementServer.GetServiceInstancesCompact(new Guid("3986997c-5696-425c-a44c-1cd4722ee4d6"));
                        XmlDocument xml = new XmlDocument();
                        xml.XmlResolver = null;
                        xml.LoadXml(data);
                        XmlNodeList nl = xml.SelectNodes("serviceinstances/serviceinstance");
                        for (int x = 0; x < nl.Count; x++)
                        {
                            // Both keys are read before the GUID test. An instance lacking either
                            // key throws, and the inner catch returns false, ending the search
                            // even if a later instance would match.
                            string xmlServer = nl[x].SelectSingleNode("serviceconfig/settings/key[@name='server']").InnerXml;
                            string xmlPort = nl[x].SelectSingleNode("serviceconfig/settings/key[@name='port']").InnerXml;
                            // The fixed instance GUID wins regardless of its server and port
                            // settings; its display name is built from ServerName rather than read
                            // from the XML.
                            if (new Guid(nl[x].Attributes["guid"].Value) == new Guid("e8bf532a-920b-4aed-af2b-d5876ab36cbd"))
                            {
                                ServiceHelper.ServiceInstanceGUID = nl[x].Attributes["guid"].Value;
                                ServiceHelper.ServiceInstanceName = nl[x].Attributes["name"].Value;
                                ServiceHelper.ServiceInstanceDisplayName = "Connect Service for " + ServerName;
                                break;
                            }
                            // The name comparison ignores case and the port text is parsed as a
                            // number, so "SRV1" with "5555" matches ServerName "srv1" and port
                            // 5555.
                            if (xmlServer.ToLower() == ServerName.ToLower() && long.Parse(xmlPort) == ServerPort)
                            {
                                ServiceHelper.ServiceInstanceGUID = nl[x].Attributes["guid"].Value;
                                ServiceHelper.ServiceInstanceName = nl[x].Attributes["name"].Value;
                                ServiceHelper.ServiceInstanceDisplayName = nl[x].SelectSingleNode("metadata/display/displayname").InnerXml;
                                break;
                            }
                        }
                        // Success depends only on a non-empty instance name having been found.
                        if (!String.IsNullOrEmpty(ServiceHelper.ServiceInstanceName))
                            fReturn = true;
                    }
                    catch
                    {
                        // Any XML, parsing or lookup failure in the search counts as not
                        // registered rather than as an error.
                        fReturn = false;
                    }
                }
                else
                {
                    fReturn = false;
                    throw new System.Exception("K2 connect Server Repository not found. Please add a Server in the Server Explorer.");
                }
            }
            catch (System.Exception e)
            {
                // Rethrown so that a missing repository or a name mismatch reaches the caller; the
                // finally block still closes the connection.
                throw e;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
            return fReturn;
        }

        /// <summary>
        /// Same search as the local check, but with no cluster substitution, no DNS comparison and
        /// no test for the fixed instance GUID: it matches only the connect server's Name and Port
        /// against each instance's server and port keys.
        /// </summary>
        private bool isCoordinatorServiceInstanceRegistered()
        {
            bool fReturn = false;
            try
            {
                ServiceObjectModelServerInformation smoInfo = new ServiceObjectModelServerInformation();
                smoInfo = this.GetConnectServerInfo();
                if (smoInfo != null)
                {
                    string ServerName = smoInfo.Name;
                    long ServerPort = smoInfo.Port;
                    this.GetHostServer();

                    this.ManagementServerConnect();
                    try
                    {
                        ServiceHelper.ServiceInstanceGUID = "";
                        ServiceHelper.ServiceInstanceName = "";
                        ServiceHelper.ServiceInstanceDisplayName = "";

                        string data = _serviceManagementServer.GetServiceInstancesCompact(new Guid("3986997c-5696-425c-a44c-1cd4722ee4d6"));
                        XmlDocument xml = new XmlDocument();
                        xml.XmlResolver = null;
                        xml.LoadXml(data);
                        XmlNodeList nl = xml.SelectNodes("serviceinstances/serviceinstance");
                        for (int x = 0; x < nl.Count; x++)
                        {
                            string xmlServer = nl[x].SelectSingleNode("serviceconfig/settings/key[@name='server']").InnerXml;
                            string xmlPort = nl[x].SelectSingleNode("serviceconfig/settings/key[@name='port']").InnerXml;
                            if (xmlServer.ToLower() == ServerName.ToLower() && long.Parse(xmlPort) == ServerPort)
                            {
                                ServiceHelper.ServiceInstanceGUID = nl[x].Attributes["guid"].Value;
                                ServiceHelper.ServiceInstanceName = nl[x].Attributes["name"].Value;
                                ServiceHelper.ServiceInstanceDisplayName = nl[x].SelectSingleNode("metadata/display/displayname").InnerXml;
                                break;
                            }
                        }
                        if (!String.IsNullOrEmpty(ServiceHelper.ServiceInstanceName))
                            fReturn = true;
                    }
                    catch
                    {
                        fReturn = false;
                    }
                }
                else
                {
                    fReturn = false;
                    throw new System.Exception("K2 connect Server Repository not found. Please add a Server in the Server Explorer.");
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
            return fReturn;
        }

        private void RefreshService()
        {
            try
            {
                // Nothing is restarted or refreshed unless the user answers Yes.
                if (MessageBox.Show("The K2 connect Server needs to be restarted in order to refresh the Service Instance. Do you want to continue?", "Refresh Service Instance", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    ServiceObjectModelServerInformation smoInfo = new ServiceObjectModelServerInformation();
                    smoInfo = this.GetConnectServerInfo();
                    string svrName = smoInfo.Name;
                    long svrPort = smoInfo.Port;
                    //Restart the server
                    Repository.ServiceObjectModelServiceController.Restart(svrName, true);
                    // The success message appears only when ServiceHelper reports success; a false
                    // result without an exception shows nothing more.
                    if (this.RefreshServiceInstance())
                    {
                        MessageBox.Show("K2 connect Service Instance successfully refreshed");
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// Builds a fresh configuration from the service type's default config. An empty result
        /// means building failed and the error was already shown, so nothing is registered. The
        /// instance is registered under the hard-coded type and instance GUIDs with the system name
        /// "ConnectService".
        /// </summary>
        private void RegisterServiceInstance()
        {
            try
            {
                this.GetHostServer();

                ServiceObjectModelServerInformation smoInfo = new ServiceObjectModelServerInformation();
                smoInfo = this.GetConnectServerInfo();
                string SearchServerName = "";
                if (smoInfo.IsClustered)
                {
                    SearchServerName = smoInfo.ClusterName;
                }
                else
                {
                    SearchServerName = smoInfo.Name;
                }
                long svrPort = smoInfo.Port;
                string data = this.ServiceInstanceConfig(smoInfo, false);
                if (!String.IsNullOrEmpty(data))
                {
                    // ServiceInstanceConfig closed the connection in its finally block, so it is
                    // reopened here before registering.
                    this.ManagementServerConnect();
                    if (_serviceManagementServer.RegisterServiceInstance(new Guid("3986997c-5696-425c-a44c-1cd4722ee4d6"), new Guid("e8bf532a-920b-4aed-af2b-d5876ab36cbd"), "ConnectService", "Connect Service for " + SearchServerName, "Default Connect Service for Repository on " + SearchServerName + ":" + smoInfo.Port, data))
                    {
                        // For example, cluster name "CL1" and port 5555 give "Connect Service for
                        // CL1:5555". Only this label depends on the returned flag; the link text
                        // and success message are set either way.
                        this.lblServiceInfo.Text = "Connect Service for " + SearchServerName + ":" + smoInfo.Port.ToString();
                    }
                    llRegisterServiceInstance.Text = "Refresh Service Instance";
                    MessageBox.Show("K2 connect Service Instance successfully registered", "Register Service Instance", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// Builds the non-refresh configuration from the connect server's Name, with no cluster
        /// substitution, and reconnects when the configuration is non-empty; the finally block then
        /// closes the connection again.
        /// </summary>
        private void RegisterCoordinatorServiceInstance()
        {
            try
            {
                this.GetHostServer();

                ServiceObjectModelServerInformation smoInfo = new ServiceObjectModelServerInformation();
                smoInfo = this.GetConnectServerInfo();
                string SearchServerName = smoInfo.Name;
                long svrPort = smoInfo.Port;
                string data = this.ServiceInstanceConfig(smoInfo, false);
                if (!String.IsNullOrEmpty(data))
                {
                    this.ManagementServerConnect();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// Shows any exception and returns false. Unlike its neighbours, it does not close the
        /// connection.
        /// </summary>
        private bool RefreshServiceInstance()
        {
            bool fReturn = false;
            try
            {
                fReturn = ServiceHelper.RefreshServiceInstance();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return fReturn;
        }

        /// <summary>
        /// Opens no connection itself, so the caller must already be connected. Any exception from
        /// the lookup is treated as "not found", and any non-empty result as "in use". For example,
        /// "abc" shows the format error and returns Guid.Empty.
        /// </summary>
        private Guid VerifyGUID(string GUID)
        {
            /* Checks if the Service Instance GUID is valid
             * returns the valid GUID or Guid.Empty if it is invalid
             */
            Guid result = Guid.Empty;

            try
            {
                result = new Guid(GUID);
            }
            catch
            {
                MessageBox.Show("Incorrect format for Service Instance GUID.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return Guid.Empty;
            }

            string checkGUID = "";
            try
            {
                //Check if Guid exists.
                checkGUID = _serviceManagementServer.GetServiceInstanceCompact(result);
            }
            catch
            {
                //Guid does not exist
            }
            if (!String.IsNullOrEmpty(checkGUID))
            {
                MessageBox.Show("Service Instance GUID already in use.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                result = Guid.Empty;
            }

            return result;
        }

        /// <summary>
        /// Returns the instance configuration XML, or an empty string after showing the error. With
        /// refresh, it starts from the existing fixed instance's serviceconfig; without it, from
        /// the service type's default config. Server and port are always overwritten, and the
        /// non-refresh path also forces sapsso to "false" and the security provider to "provider"
        /// before ServiceHelper applies authentication settings.
        /// </summary>
        private string ServiceInstanceConfig(ServiceObjectModelServerInformation info, bool refresh)
        {
            /* Get the config XML for the Service Instance
             */
            string result = "";
            try
            {
                // A zero default destination is rejected before any server call; the catch turns
                // this into a message and an empty result.
                if (info.DefaultDestination == 0)
                {
                    throw new System.Exception("Default destination not set for K2 connect Server '" + info.Name + "'");
                }
                this.GetHostServer();
                this.ManagementServerConnect();
                string ServerName = "";

                ServerName = info.IsClustered ? info.ClusterName : info.Name;
                long ServerPort = info.Port;
                string xml = "";
                if (refresh)
                {
                    string data = _serviceManagementServer.GetServiceInstanceCompact(new Guid("e8bf532a-920b-4aed-af2b-d5876ab36cbd"));
                    XmlDocument xml1 = new XmlDocument();
                    xml1.XmlResolver = null;
                    xml1.LoadXml(data);
                    // "//serviceconfig" finds the element at any depth in the compact instance
                    // XML.
                    xml = xml1.SelectSingleNode("//serviceconfig").OuterXml;
                }
                else
                {
                    xml = _serviceManagementServer.GetServiceInstanceConfig(new Guid("3986997c-5696-425c-a44c-1cd4722ee4d6"));
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // These paths must exist in the config; a missing key throws, and the method
                // returns an empty string.
                doc.SelectSingleNode("serviceconfig/settings/key[@name='server']").InnerXml = ServerName;
                doc.SelectSingleNode("serviceconfig/settings/key[@name='port']").InnerXml = ServerPort.ToString();
                // An empty attribute is added when missing so the later assignment through the
                // Attributes indexer finds it instead of null.
                if (doc.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"] == null)
                {
                    XmlNode serviceAuthentication = doc.SelectSingleNode("serviceconfig/serviceauthentication");
                    XmlAttribute securityProviderAttribute = doc.CreateAttribute("securityprovider");
                    serviceAuthentication.Attributes.Append(securityProviderAttribute);
                }
                if (!refresh)
                {
                    // The key is added with isrequired="true" when the config lacks it, so the
                    // value assignment that follows always has a node.
                    if (doc.SelectSingleNode("serviceconfig/settings/key[@name='sapsso']") == null)
                    {
                        XmlElement key = doc.CreateElement("key");
                        XmlAttribute keyName = doc.CreateAttribute("name");
                        XmlAttribute keyIsRequired = doc.CreateAttribute("isrequired");
                        keyName.Value = "sapsso";
                        keyIsRequired.Value = "true";
                        key.Attributes.Append(keyName);
                        key.Attributes.Append(keyIsRequired);
                        doc.SelectSingleNode("serviceconfig/settings").AppendChild(key);
                    }
                    doc.SelectSingleNode("serviceconfig/settings/key[@name='sapsso']").InnerXml = "false";
                    doc.SelectSingleNode("serviceconfig/serviceauthentication").Attributes["securityprovider"].Value = "provider";
                }
                // Receives the refresh flag too, so authentication handling can differ between new
                // and refreshed instances.
                ServiceHelper.ServiceInstanceAuthentication(info, doc, refresh);

                result = doc.OuterXml;
                doc = null;
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Closes the connection opened here; callers such as RegisterServiceInstance
                // reconnect afterwards.
                ManagementServiceCloseConnection();
            }
            return result;
        }

        /// <summary>
        /// Reads the coordinator name from the registry and loads its repository with LoadAll. Only
        /// the two registration checks test the result for null; the other callers read its members
        /// directly.
        /// </summary>
        private ServiceObjectModelServerInformation GetConnectServerInfo()
        {
            ServiceObjectModelServerInformation info = new ServiceObjectModelServerInformation();

            SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository components = new ServiceObjectModelComponentRepository();

            string orgCoordinator = Core.Configuration.Registry.Coordinator();

            return components.GetComponentRepository(false, orgCoordinator, RepositoryLoadTypes.LoadAll);
        }
        #endregion Private Methods

        #region Configuration

        /// <summary>
        /// Inits the host server and coordinator labels
        /// </summary>
        private void InitHostServer()
        {
            // Resets the host label to "host:port" on every call, so the " - Not Connected" suffix
            // never accumulates when btnBuild_Click runs this again.
            this.llRegisterServiceInstance.Enabled = false;
            this.GetHostServer();
            this.lblHostServer.Text = _smartObjectServerConnectionBuilder.Host + ":" + _smartObjectServerConnectionBuilder.Port.ToString();

            this.llRegisterServiceInstance.Enabled = false;
            // Without a default coordinator, the form shows an error and closes itself.
            if (SourceCode.ServiceObjectModel.UI.Shared.BPHelpers.ServiceHelper.isCoordinatorSet())
            {
                try
                {
                    // CheckServiceType catches its own errors, so this catch is reached mainly
                    // when opening the connection fails.
                    ManagementServerConnect();

                    this.CheckServiceType();
                    // Colours are reset to black because an earlier failed call, before the server
                    // was changed, may have turned them red.
                    this.lblHostServer.ForeColor = System.Drawing.Color.Black;
                    this.lblServiceInfo.ForeColor = System.Drawing.Color.Black;
                }
                catch
                {
                    this.lblHostServer.Text = this.lblHostServer.Text + " - Not Connected";
                    this.lblHostServer.ForeColor = System.Drawing.Color.Red;
                    this.lblServiceInfo.Text = "Not Connected";
                    this.lblServiceInfo.ForeColor = System.Drawing.Color.Red;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Default K2 connect Server not set. Please add a K2 connect Server as default.", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        /// <summary>
        /// Gets the Server Connection info from the SettingsEx
        /// </summary>
        private void GetHostServer()
        {
            // Fills the builder from the environment only when no host is set, so a server chosen
            // earlier is kept.
            EnviromentInfo envInfo = new EnviromentInfo();
            if (String.IsNullOrEmpty(_smartObjectServerConnectionBuilder.Host))
            {
                _smartObjectServerConnectionBuilder.ConnectionString = envInfo.GetSmartObjectServer();
            }
            envInfo = null;
        }

        /// <summary>
        /// Connects to the Management server
        /// </summary>
        private void ManagementServerConnect()
        {
            // Each step runs only when needed, so repeated calls reuse an already open connection.
            // GetHostServer must run first so the builder has a connection string to open.
            if (_serviceManagementServer == null)
            {
                _serviceManagementServer = new SourceCode.SmartObjects.Services.Management.ServiceManagementServer();
            }

            if(_serviceManagementServer.Connection == null)
            {
                _serviceManagementServer.CreateConnection();
            }

            if(!_serviceManagementServer.Connection.IsConnected)
            {
                _serviceManagementServer.Connection.Open(_smartObjectServerConnectionBuilder.ConnectionString);
            }
        }

        /// <summary>
        /// Disconnects the management server
        /// </summary>
        private void ManagementServiceCloseConnection()
        {
            // Does nothing unless a connection is open, so the many finally blocks can call it
            // even when their connect step never ran.
            if ((_serviceManagementServer != null) && (_serviceManagementServer.Connection != null) && (_serviceManagementServer.Connection.IsConnected))
            {
                _serviceManagementServer.Connection.Close();
            }
        }

        #endregion Configuration

        /// <summary>
        /// Publish is stored inverted: checking "Publish to Server" saves AddSmartObjectToSolution
        /// as false. The writes run in order, so a failure partway leaves the earlier ones saved.
        /// </summary>
        private void SetSmartObjectSettings()
        {
            SourceCode.ServiceObjectModel.Core.Configuration.Registry.SetCreateSmartObject(this.chkGenerate.Checked);
            SourceCode.ServiceObjectModel.Core.Configuration.Registry.SetAddSmartObjectToSolution(!this.chkPublish.Checked);
            SourceCode.ServiceObjectModel.Core.Configuration.Registry.SetUsePropertiesAsParameters(this.chkProperties.Checked);
            SourceCode.ServiceObjectModel.Core.Configuration.Registry.SetDefaultSmartObjectCategory(this.txtCategory.Text);
        }

        /// <summary>
        /// Applies the same inversion when reading, so a saved AddSmartObjectToSolution of true
        /// shows as an unchecked publish box.
        /// </summary>
        private void GetSmartObjectSettings()
        {
            this.chkGenerate.Checked = SourceCode.ServiceObjectModel.Core.Configuration.Registry.CreateSmartObject();
            this.chkProperties.Checked = SourceCode.ServiceObjectModel.Core.Configuration.Registry.UsePropertiesAsParameters();
            this.chkPublish.Checked = !SourceCode.ServiceObjectModel.Core.Configuration.Registry.AddSmartObjectToSolution();
            this.txtCategory.Text = SourceCode.ServiceObjectModel.Core.Configuration.Registry.DefaultSmartObjectCategory();
        }

        /// <summary>
        /// The server dialog receives this form. After OK, whatever the shared static builder then
        /// holds is written to the registry and the labels are rebuilt; GetHostServer keeps a
        /// non-empty host, so InitHostServer shows the builder's current server.
        /// </summary>
        private void btnBuild_Click(object sender, EventArgs e)
        {
            using (BPIntegration.frmServerProps props = new BPIntegration.frmServerProps(this))
            {
                if(props.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Core.Configuration.Registry.SetHostServerConnectionString(_smartObjectServerConnectionBuilder.ConnectionString);
                    this.InitHostServer();
                }
            }
        }
   }
}
