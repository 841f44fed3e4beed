/*
 * Modal form that shows the host server address and lets the user register a service type, then
 * register or refresh its service instance. On load it reads the server connection string,
 * connects to the management server and checks whether the type with the fixed GUID exists. That
 * check sets the text and enabled state of the two link labels. Each operation fills the
 * connection builder with GetHostServer, connects with ManagementServerConnect and closes the
 * connection in a finally block. Enter and Escape act like the OK and Cancel images.
 */
namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using SteepValley.Windows.Forms.ThemedControls;
    using SourceCode.Hosting.Client.BaseAPI;
    using System.Xml;
    using SourceCode.SmartObjects.Services.Management;
    using SourceCode.ServiceObjectModel.Server.Repository;
    
    using SourceCode.ServiceObjectModel.UI.Shared.BPHelpers;
    using SourceCode.ServiceObjectModel.Server.Repository.Information;
    using SourceCode.ServiceObjectModel.Server.Runtime.Service;

	public class frmConnectServices : System.Windows.Forms.Form
	{
		private SteepValley.Windows.Forms.ThemedControls.XPTaskPanel xpTaskPanel1;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.PictureBox pictureBox3;
		
        /// <summary>
        /// Shared state: GetHostServer fills this builder, and ManagementServerConnect opens with
        /// its ConnectionString, so GetHostServer has to run before every connect.
        /// </summary>
        public SCConnectionStringBuilder _smartObjectServerConnectionBuilder = new SCConnectionStringBuilder();
        /// <summary>
        /// One management server object is reused by all operations. Its connection is created on
        /// first use and closed after each operation.
        /// </summary>
        private ServiceManagementServer _serviceManagementServer = new ServiceManagementServer();
        private string _connectionString = string.Empty;

        /// <summary>
        /// llRegisterServiceInstance switches between RefreshLabel and RegisterInstanceLabel.
        /// Clicking it asks the server whether an instance exists and does not rely on the text
        /// shown.
        /// </summary>
        const string RefreshLabel = "Refresh Service Instance";
        const string RegisterInstanceLabel = "Register Service Instance";
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        const string RegisteredLabel = "Service Type registered";
        private System.Windows.Forms.Label lblHostServer;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel llRegisterServiceInstance;
        private System.Windows.Forms.LinkLabel llRegisterServiceType;
        private System.Windows.Forms.PictureBox pictureBox2;
        
		public frmConnectServices()
		{
			//
			// Required designer code
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConnectServices));
            this.xpTaskPanel1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskPanel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lblHostServer = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.llRegisterServiceInstance = new System.Windows.Forms.LinkLabel();
            this.llRegisterServiceType = new System.Windows.Forms.LinkLabel();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.xpTaskPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // xpTaskPanel1
            // 
            this.xpTaskPanel1.AutoScroll = true;
            this.xpTaskPanel1.BackColor = System.Drawing.Color.Transparent;
            this.xpTaskPanel1.Controls.Add(this.pictureBox2);
            this.xpTaskPanel1.Controls.Add(this.groupBox3);
            this.xpTaskPanel1.Controls.Add(this.groupBox1);
            this.xpTaskPanel1.Controls.Add(this.pictureBox3);
            this.xpTaskPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpTaskPanel1.Location = new System.Drawing.Point(0, 0);
            this.xpTaskPanel1.Name = "xpTaskPanel1";
            this.xpTaskPanel1.Padding = new System.Windows.Forms.Padding(8, 0, 8, 8);
            this.xpTaskPanel1.Size = new System.Drawing.Size(386, 230);
            this.xpTaskPanel1.TabIndex = 1;
            this.xpTaskPanel1.ThemeFormat.BottomColor = System.Drawing.Color.White;
            this.xpTaskPanel1.ThemeFormat.TopColor = System.Drawing.Color.White;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(303, 187);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(64, 34);
            this.pictureBox2.TabIndex = 55;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click_1);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lblHostServer);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Location = new System.Drawing.Point(25, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(342, 63);
            this.groupBox3.TabIndex = 54;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "CALRELIO Server:";
            // 
            // lblHostServer
            // 
            this.lblHostServer.AutoSize = true;
            this.lblHostServer.Location = new System.Drawing.Point(140, 33);
            this.lblHostServer.Name = "lblHostServer";
            this.lblHostServer.Size = new System.Drawing.Size(0, 13);
            this.lblHostServer.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label4.Location = new System.Drawing.Point(12, 33);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(123, 19);
            this.label4.TabIndex = 0;
            this.label4.Text = "CALRELIO Server:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.llRegisterServiceInstance);
            this.groupBox1.Controls.Add(this.llRegisterServiceType);
            this.groupBox1.Location = new System.Drawing.Point(25, 81);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(342, 100);
            this.groupBox1.TabIndex = 52;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "CALRELIO connect Service";
            // 
            // label2
            // 
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(12, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(134, 19);
            this.label2.TabIndex = 4;
            this.label2.Text = "Service &Instance:";
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(12, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(134, 19);
            this.label1.TabIndex = 2;
            this.label1.Text = "Smart&Object Service:";
            // 
            // llRegisterServiceInstance
            // 
            this.llRegisterServiceInstance.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.llRegisterServiceInstance.LinkArea = new System.Windows.Forms.LinkArea(0, 28);
            this.llRegisterServiceInstance.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.llRegisterServiceInstance.LinkColor = System.Drawing.Color.Black;
            this.llRegisterServiceInstance.Location = new System.Drawing.Point(143, 51);
            this.llRegisterServiceInstance.Name = "llRegisterServiceInstance";
            this.llRegisterServiceInstance.Size = new System.Drawing.Size(144, 15);
            this.llRegisterServiceInstance.TabIndex = 5;
            this.llRegisterServiceInstance.TabStop = true;
            this.llRegisterServiceInstance.Text = RefreshLabel;
            this.llRegisterServiceInstance.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.llRegisterServiceInstance.UseCompatibleTextRendering = true;
            this.llRegisterServiceInstance.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llRefresh_LinkClicked);
            // 
            // llRegisterServiceType
            // 
            this.llRegisterServiceType.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.llRegisterServiceType.LinkArea = new System.Windows.Forms.LinkArea(0, 28);
            this.llRegisterServiceType.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.llRegisterServiceType.LinkColor = System.Drawing.Color.Black;
            this.llRegisterServiceType.Location = new System.Drawing.Point(143, 29);
            this.llRegisterServiceType.Name = "llRegisterServiceType";
            this.llRegisterServiceType.Size = new System.Drawing.Size(155, 15);
            this.llRegisterServiceType.TabIndex = 3;
            this.llRegisterServiceType.TabStop = true;
            this.llRegisterServiceType.Text = "Register Service";
            this.llRegisterServiceType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.llRegisterServiceType.UseCompatibleTextRendering = true;
            this.llRegisterServiceType.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new System.Drawing.Point(255, 187);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(42, 35);
            this.pictureBox3.TabIndex = 39;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // frmConnectServices
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(386, 230);
            this.Controls.Add(this.xpTaskPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConnectServices";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CALRELIO Settings";
            this.Load += new System.EventHandler(this.frmConnectServices_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmConnectService_KeyDown);
            this.xpTaskPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// All connection and label setup happens in InitHostServer.
		/// </summary>
		private void frmConnectServices_Load(object sender, System.EventArgs e)
		{

            InitHostServer();
			
    
		}

		private void pictureBox2_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// The handlers ignore their arguments, so passing null is enough to reuse them for Enter
		/// (OK) and Escape (Cancel).
		/// </summary>
		private void frmConnectService_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode ==  System.Windows.Forms.Keys.Enter)
			{
				pictureBox3_Click(null, null);
			}

			if(e.KeyCode ==  System.Windows.Forms.Keys.Escape)
			{
				pictureBox2_Click(null, null);
			}
		}

		/// <summary>
		/// After registering, CheckServiceType queries the server again so both labels show the new
		/// state, including the instance link.
		/// </summary>
		private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (llRegisterServiceType.Enabled)
			{
			RegisterServiceType();
			CheckServiceType();
			}
		}
		
		private void pictureBox3_Click(object sender, System.EventArgs e)
		{
			try
			{
				DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Information.MessageBoxHeader, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Chooses refresh or register from a live query. Only errors that
		/// isServiceInstanceRegistered rethrows reach this catch, because the other two methods
		/// handle their own.
		/// </summary>
		private void llRefresh_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
          try
          {
            if (isServiceInstanceRegistered())
              RefreshService();
            else
              RegisterServiceInstance();
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message,
                            "Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
          }
		}

        private void pictureBox2_Click_1(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Reads every instance of the fixed service type as compact XML and refreshes each one by
        /// its guid attribute. For example, two serviceinstance elements lead to two
        /// RefreshServiceInstance calls. With no elements, only the success message is shown.
        /// </summary>
        private void RefreshServiceType()
        {
            try
            {
                GetHostServer();
                ManagementServerConnect();

                string Instances = _serviceManagementServer.GetServiceInstancesCompact(new Guid("3986997c-5696-425c-a44c-1cd4722ee4d6"));
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(Instances);

                foreach (XmlNode node in xml.SelectNodes("/serviceinstances/serviceinstance"))
                {
                    _serviceManagementServer.RefreshServiceInstance(new Guid(node.Attributes["guid"].Value));
                }

                MessageBox.Show("CALRELIO connect Service Type instances successfully refreshed");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// The label is updated and disabled only when the helper returns true. A false return
        /// changes nothing and shows no message.
        /// </summary>
        private void RegisterServiceType()
        {
            try
            {
                if (ServiceHelper.RegisterServiceType())
                {
                    this.llRegisterServiceType.Text = RegisteredLabel;
                    this.llRegisterServiceType.Enabled = false;
                    MessageBox.Show("CALRELIO connect Service Type successfully registered", "Register Service Type",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// Starts from a default state with the type link enabled and the instance link disabled.
        /// Non-empty type metadata reverses that and picks the instance label. If a call throws
        /// partway through, the labels stay in the default state after the error message.
        /// </summary>
        private void CheckServiceType()
        {
            try
            {
                GetHostServer();
                ManagementServerConnect();

                this.llRegisterServiceType.Enabled = true;
                this.llRegisterServiceInstance.Enabled = false;

                string serviceMetadata = _serviceManagementServer.GetServiceType(new Guid("3986997c-5696-425c-a44c-1cd4722ee4d6"));
                if (!string.IsNullOrEmpty(serviceMetadata))
                {
                    this.llRegisterServiceType.Text = RegisteredLabel;
                    this.llRegisterServiceType.Enabled = false;
                    this.llRegisterServiceInstance.Enabled = true;

                    // This call opens and then closes the same shared connection.
                    // CheckServiceType's own close that follows does nothing, because
                    // ManagementServiceCloseConnection checks IsConnected first.
                    if (isServiceInstanceRegistered())
                    {
                        this.llRegisterServiceInstance.Text = RefreshLabel;
                    }
                    else
                    {
                        this.llRegisterServiceInstance.Text = RegisterInstanceLabel;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                              "Error",
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Error);
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
        }

        /// <summary>
        /// Returns true only for non-empty instance metadata. A failure of the metadata lookup
        /// itself counts as not registered, but a failure to read the host or to connect is
        /// rethrown to the caller.
        /// </summary>
        private bool isServiceInstanceRegistered()
        {
           
            bool retVal = false;
            try
            {
                GetHostServer();
                ManagementServerConnect();

                try
                {
                    string serviceMetadata = _serviceManagementServer.GetExistingServiceInstanceMetadata(new Guid(ServiceHelper.ServiceInstanceGUID));
                    if (!string.IsNullOrEmpty(serviceMetadata))
                    {
                        retVal = true;
                    }
                }
                catch
                {
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                ManagementServiceCloseConnection();
            }
            return retVal;

        }

        /// <summary>
        /// After the user confirms, the host server is restarted by the computer name taken from
        /// the component repository, and only then is the instance refreshed. Answering No does
        /// nothing.
        /// </summary>
        private void RefreshService()
        {
            try
            {
                if (MessageBox.Show("The CALRELIO connect Server needs to be restarted in order to refresh the Service Instance. Do you want to continue?", RefreshLabel, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    ServiceObjectModelServerInformation objServerInfo = new ServiceObjectModelServerInformation();
                    ServiceObjectModelServerInformation iNetServerInfo = GetConnectServerInfo();
                    string hostServerName = iNetServerInfo.ComputerName;
                    int hostServerPort = iNetServerInfo.Port;

                    ServiceObjectModelServiceController.Restart(hostServerName);

                    if (RefreshServiceInstance())
                        MessageBox.Show("CALRELIO connect Service Instance successfully refreshed");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// On success the text switches to RefreshLabel, so the next click on this link refreshes
        /// the instance instead of registering it.
        /// </summary>
        private void RegisterServiceInstance()
        {
            try
            {
                if (ServiceHelper.RegisterServiceInstance())
                {
                    this.llRegisterServiceInstance.Text = RefreshLabel;
                    MessageBox.Show("CALRELIO connect Service Instance successfully registered", RegisterInstanceLabel,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns false when the helper throws, after the error has been shown.
        /// </summary>
        private bool RefreshServiceInstance()
        {
            bool retVal = false;
            try
            {
                retVal = ServiceHelper.RefreshServiceInstance();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                                "Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
            return retVal;
        }
        
        private ServiceObjectModelServerInformation GetConnectServerInfo()
        {
            ServiceObjectModelServerInformation iNetServerInfo = new ServiceObjectModelServerInformation();
            ServiceObjectModelComponentRepository oiNetCR = new ServiceObjectModelComponentRepository();
            // Loads the repository information with RepositoryLoadTypes.All. Only the computer
            // name is used by RefreshService.
            iNetServerInfo = oiNetCR.GetComponentRepository(false, "", RepositoryLoadTypes.All);
          
            return iNetServerInfo;
        }

        /// <summary>
        /// Both links are disabled first, so they stay disabled if connecting fails.
        /// </summary>
        private void InitHostServer()
        {
            this.llRegisterServiceInstance.Enabled = false;

            GetHostServer();

            // A host of "srv" and port 5555 display as "srv:5555".
            this.lblHostServer.Text = _smartObjectServerConnectionBuilder.Host + ":" + _smartObjectServerConnectionBuilder.Port.ToString();

            this.llRegisterServiceType.Enabled = false;

            this.llRegisterServiceInstance.Enabled = false;

            try
            {
                // CheckServiceType handles its own exceptions, so this catch only sees failures
                // from ManagementServerConnect. Those add " - Not Connected" to the address.
                ManagementServerConnect();
                CheckServiceType();
            }
            catch
            {
                lblHostServer.Text += " - Not Connected";
            }
        }

        private void GetHostServer()
        {
            EnviromentInfo info = new EnviromentInfo();
            string strSmartObjectServer = info.GetSmartObjectServer();

            _smartObjectServerConnectionBuilder.ConnectionString = strSmartObjectServer;
        }

        /// <summary>
        /// Creates the server object and its connection only when missing, and opens the connection
        /// only when it is not already open. Repeated calls therefore reuse one open connection.
        /// </summary>
        private void ManagementServerConnect()
        {
            if(this._serviceManagementServer == null)
                this._serviceManagementServer = new ServiceManagementServer();

            if (this._serviceManagementServer.Connection == null)
                this._serviceManagementServer.CreateConnection();

            if (!this._serviceManagementServer.Connection.IsConnected)
                this._serviceManagementServer.Connection.Open(this._smartObjectServerConnectionBuilder.ConnectionString);

        }

        /// <summary>
        /// Closes only an open connection, so a second call in a row does nothing.
        /// </summary>
        private void ManagementServiceCloseConnection()
        {
            if (this._serviceManagementServer != null && this._serviceManagementServer.Connection != null && this._serviceManagementServer.Connection.IsConnected)
                this._serviceManagementServer.Connection.Close();

        }

    }
}
