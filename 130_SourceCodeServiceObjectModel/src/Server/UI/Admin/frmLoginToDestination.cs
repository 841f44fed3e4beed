/*
 * A modal Windows Forms dialog where the user picks a destination, enters or waives credentials,
 * and tests the connection before the chosen details go back to the caller. The caller first fills
 * the destination list, either with LoadDestinations, which walks every connector, destination
 * class and destination from a component repository, or with the string overload of
 * BindDestination; it can then preselect one with the int overload. The OK image runs the test
 * through a repository from GetServiceObjectModelCoordinator, which uses the remote name and port
 * saved by LoadDestinations. Only a result of "1" copies the values into DestinationDetails and
 * closes with OK. Return and Escape from several controls go to the OK and cancel handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Framework.Configuration;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SteepValley.Windows.Forms.ThemedControls;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
    /// <summary>
    /// Summary description for frmLoginToDestination.
    /// </summary>
    public class frmLoginToDestination : Form
    {
        private XPTaskPanel xpTaskPanel1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container  components;
        private CheckBox cbPredefinedUC;
        private ComboBox cbDestination;
        private Label label3;
        private Label label2;
        private TextBox tbPassword;
        private Label label1;
        private TextBox tbUsername;
        private PictureBox pictureBox4;
        private PictureBox pictureBox5;
        /// <summary>
        /// A null value makes GetServiceObjectModelCoordinator build a local repository;
        /// LoadDestinations sets it together with RemotePort.
        /// </summary>
        private string RemoteName;
        private long RemotePort;
        /// <summary>
        /// Filled only after a passed connection test, so the caller should read it only when the
        /// dialog returns OK.
        /// </summary>
        public DestinationDetails DestinationDetails = new DestinationDetails();

        /// <summary>
        /// Temporary data structure to hold the data during invoke.
        /// </summary>
        internal class DestinationInfo
        {
            public int DestinationId
            {
                get { return _destinationId; }
            }
            private string _connectorname;
            private string _destinationclassname;
            private string _destinationname;
            private int    _destinationId;
            /// <summary>
            /// The combo box shows each item through this text: connector "A", class "B" and
            /// destination "C" display as "A | B | C".
            /// </summary>
            public override string ToString()
            {
                return _connectorname + " | " + _destinationclassname + " | " + _destinationname;
            }

            public DestinationInfo (string _c, string _dc, string d, int destId)
            {
                _connectorname         = _c;
                _destinationclassname  = _dc;
                _destinationname       = d;
                _destinationId         = destId;
            }
        }

        public frmLoginToDestination()
        {
            //
            // Required for Windows Form Designer support.
            //
            InitializeComponent();
        }

        /// <summary>
        /// Preset a destination for login.
        /// </summary>
        public void BindDestination (int DestinationId)
        {
            // Any id below zero leaves both the selection and the enabled combo box unchanged.
            // Every match sets the index, so with duplicate ids the last match wins. Without a
            // match the selection stays as it was, but the box is still disabled. The cast expects
            // every item to be a DestinationInfo.
            if (DestinationId > -1)
            {
                int i = 0;
                foreach (object oO in cbDestination.Items)
                {
                    if (((DestinationInfo) oO).DestinationId == DestinationId)
                    {
                        cbDestination.SelectedIndex = i;
                    }
                    i++;
                }
                // do not allow previous destinations to be relogged in.
                cbDestination.Enabled = false;
            }
        }

        /// <summary>
        /// Preset a destination for login.
        /// </summary>
        public void BindDestination (string ConnectorName, string DestinationClass, string DestinationName, int DestinationId)
        {
            //clear cuurent items
            cbDestination.Items.Clear();
            //create the data item
            cbDestination.Items.Add (new DestinationInfo (ConnectorName, DestinationClass, DestinationName, DestinationId));
            // The list now holds a single item. For an id of zero or more, index 0 is selected and
            // the box is locked. For -1, nothing is selected after Clear, so the OK handler does
            // nothing.
            BindDestination (DestinationId);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof (frmLoginToDestination));
            xpTaskPanel1 = new XPTaskPanel();
            cbPredefinedUC = new CheckBox();
            cbDestination = new ComboBox();
            label3 = new Label();
            label2 = new Label();
            tbPassword = new TextBox();
            label1 = new Label();
            tbUsername = new TextBox();
            pictureBox4 = new PictureBox();
            pictureBox5 = new PictureBox();
            xpTaskPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (pictureBox4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (pictureBox5)).BeginInit();
            SuspendLayout();
            // 
            // xpTaskPanel1
            // 
            xpTaskPanel1.ThemeFormat.BottomColor = Color.White;
            xpTaskPanel1.ThemeFormat.TopColor = Color.White;
            xpTaskPanel1.AutoScroll = true;
            xpTaskPanel1.BackColor = Color.Transparent;
            xpTaskPanel1.Controls.Add(cbPredefinedUC);
            xpTaskPanel1.Controls.Add(cbDestination);
            xpTaskPanel1.Controls.Add(label3);
            xpTaskPanel1.Controls.Add(label2);
            xpTaskPanel1.Controls.Add(tbPassword);
            xpTaskPanel1.Controls.Add(label1);
            xpTaskPanel1.Controls.Add(tbUsername);
            xpTaskPanel1.Controls.Add(pictureBox4);
            xpTaskPanel1.Controls.Add(pictureBox5);
            xpTaskPanel1.Dock = DockStyle.Fill;
            xpTaskPanel1.Location = new Point(0, 0);
            xpTaskPanel1.Name = "xpTaskPanel1";
            xpTaskPanel1.Padding = new Padding(8, 0, 8, 8);
            xpTaskPanel1.Size = new Size(384, 195);
            xpTaskPanel1.TabIndex = 8;
            xpTaskPanel1.PreviewKeyDown += xpTaskPanel1_PreviewKeyDown;
            // 
            // cbPredefinedUC
            // 
            cbPredefinedUC.AutoSize = true;
            cbPredefinedUC.Location = new Point(96, 110);
            cbPredefinedUC.Name = "cbPredefinedUC";
            cbPredefinedUC.Size = new Size(157, 17);
            cbPredefinedUC.TabIndex = 51;
            cbPredefinedUC.Text = "Predefined User Credentials";
            cbPredefinedUC.UseVisualStyleBackColor = true;
            cbPredefinedUC.CheckedChanged += cbPredefinedUC_CheckedChanged;
            cbPredefinedUC.KeyDown += cbPredefinedUC_KeyDown;
            // 
            // cbDestination
            // 
            cbDestination.DropDownStyle = ComboBoxStyle.DropDownList;
            cbDestination.Location = new Point(96, 38);
            cbDestination.Name = "cbDestination";
            cbDestination.Size = new Size(272, 21);
            cbDestination.TabIndex = 43;
            // 
            // label3
            // 
            label3.Location = new Point(16, 41);
            label3.Name = "label3";
            label3.Size = new Size(72, 16);
            label3.TabIndex = 50;
            label3.Text = "Destination:";
            // 
            // label2
            // 
            label2.Location = new Point(16, 91);
            label2.Name = "label2";
            label2.Size = new Size(72, 15);
            label2.TabIndex = 49;
            label2.Text = "Password:";
            // 
            // tbPassword
            // 
            tbPassword.Location = new Point(96, 87);
            tbPassword.Name = "tbPassword";
            tbPassword.PasswordChar = '*';
            tbPassword.Size = new Size(272, 20);
            tbPassword.TabIndex = 45;
            tbPassword.KeyDown += tbPassword_KeyDown;
            // 
            // label1
            // 
            label1.Location = new Point(16, 66);
            label1.Name = "label1";
            label1.Size = new Size(72, 16);
            label1.TabIndex = 48;
            label1.Text = "User Name:";
            // 
            // tbUsername
            // 
            tbUsername.Location = new Point(96, 63);
            tbUsername.Name = "tbUsername";
            tbUsername.Size = new Size(272, 20);
            tbUsername.TabIndex = 44;
            // 
            // pictureBox4
            // 
            pictureBox4.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            pictureBox4.Image = ((Image) (resources.GetObject("pictureBox4.Image")));
            pictureBox4.Location = new Point(254, 132);
            pictureBox4.Name = "pictureBox4";
            pictureBox4.Size = new Size(42, 36);
            pictureBox4.TabIndex = 47;
            pictureBox4.TabStop = false;
            pictureBox4.Click += pictureBox4_Click;
            // 
            // pictureBox5
            // 
            pictureBox5.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            pictureBox5.Image = ((Image) (resources.GetObject("pictureBox5.Image")));
            pictureBox5.Location = new Point(302, 132);
            pictureBox5.Name = "pictureBox5";
            pictureBox5.Size = new Size(64, 36);
            pictureBox5.TabIndex = 46;
            pictureBox5.TabStop = false;
            pictureBox5.Click += pictureBox5_Click;
            // 
            // frmLoginToDestination
            // 
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(384, 195);
            Controls.Add(xpTaskPanel1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            KeyPreview = true;
            Name = "frmLoginToDestination";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Login to Destination";
            KeyDown += frmLoginToDestination_KeyDown;
            xpTaskPanel1.ResumeLayout(false);
            xpTaskPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (pictureBox4)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (pictureBox5)).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// A new repository is obtained on every call: a coordinator instance for the saved name
        /// and port, or a plain local instance.
        /// </summary>
        private ServiceObjectModelComponentRepository GetServiceObjectModelCoordinator()
        {
            if (RemoteName != null)
                return ServiceObjectModelComponentRepository.GetCoordinatorInstance(RemoteName, RemotePort, null);

            return new ServiceObjectModelComponentRepository();
        }

        /// <summary>
        /// Walk thru and populate the combobox with items.
        /// </summary>
        public void LoadDestinations (string RemoteName, long Port)
        {
            //save for later reuse (e.g. building coordinator instance)
            this.RemoteName = RemoteName;
            // Items are appended without clearing first, so a second call adds duplicates. The
            // saved name and port decide which repository the connection test later uses.
            RemotePort      = Port;

            // get connectors
            foreach (Connector cI in GetServiceObjectModelCoordinator().GetComponentRepository(false, null, RepositoryLoadTypes.CONNECTORS).Connectors)
            {
                // get destination classes
                foreach (Systemclass dC in cI.DestinationClasses)
                {
                    // get destination instance
                    foreach (Destination dI in dC.Destinations)
                    {
                        // create combobox item
                        cbDestination.Items.Add (new DestinationInfo (cI.Name, dC.Name, dI.Name, dI.SqlId));
                    }
                }
            }
            // set first item
            if (cbDestination.Items.Count > 0) cbDestination.SelectedIndex = 0;
        }

        private void pictureBox5_Click(object sender, EventArgs e)
        {
            // Closes the dialog with Cancel; DestinationDetails stays as it was.
            DialogResult = DialogResult.Cancel;
        }

        private void pictureBox4_Click(object sender, EventArgs e)
        {
            // An exception from the repository or the test is shown in a message box, and the
            // dialog stays open for another try.
            try
            {
                //change cursor
                Cursor = Cursors.WaitCursor;
                //Data Structure
                DestinationInfo dI = (DestinationInfo) cbDestination.SelectedItem;
                //check for destination and Id
                if ((dI != null) && dI.DestinationId > 0)
                {
                    //check for filled out data
                    if ((tbUsername.Text != ""
                        && tbPassword.Text != "")
                        || cbPredefinedUC.Checked)
                    {
                        //Destination Connection Configuration.
                        ServiceObjectModelComponentRepository _Config = GetServiceObjectModelCoordinator();

                        //Create parameters
                        var _p = new DestinationDetails();
                        _p.DestinationId          = dI.DestinationId;
                        // The typed name and password are sent even when WithoutUserCredentials is
                        // set.
                        _p.Username               = tbUsername.Text;
                        _p.Password               = tbPassword.Text;
                        _p.WithoutUserCredentials = cbPredefinedUC.Checked;
                        //Test connections
                        var _result = _Config.TestDestinationConnection(_p);
                        //successfull
                        if (_result == "1")
                        {
                            // Fields are copied into the existing public instance, so a reference
                            // the caller already holds sees the new values.
                            DestinationDetails.DestinationId          = _p.DestinationId;
                            DestinationDetails.Username               = _p.Username;
                            DestinationDetails.Password               = _p.Password;
                            DestinationDetails.WithoutUserCredentials = _p.WithoutUserCredentials;
                            DialogResult                              = DialogResult.OK;
                        }
                        else
                        {
                            Cursor = Cursors.Arrow;
                            MessageBox.Show("Connection test failed. " + _result, Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK , MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        Cursor = Cursors.Arrow;
                        MessageBox.Show ("You have to enter Username and Password.", Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK , MessageBoxIcon.Error);
                    }
                }
                // Resets the cursor on every path that does not throw, including the silent skip
                // for a missing or non-positive id.
                Cursor = Cursors.Arrow;
            }
            catch (Exception Err)
            {
                Cursor = Cursors.Arrow;
                MessageBox.Show(Err.Message, Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK , MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Return tries the login and Escape cancels, the same mapping the other key handlers use.
        /// </summary>
        private void tbUsername_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    pictureBox4_Click(null, null);
                    break;
                case Keys.Escape:
                    pictureBox5_Click(null, null);
                    break;
            }
        }

        private void cbPredefinedUC_CheckedChanged(object sender, EventArgs e)
        {
            // The text boxes are only disabled, not cleared, so their text is still copied into
            // the test parameters.
            tbPassword.Enabled = tbUsername.Enabled = !cbPredefinedUC.Checked;
        }

        private void tbPassword_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    pictureBox4_Click(null, null);
                    break;
                case Keys.Escape:
                    pictureBox5_Click(null, null);
                    break;
            }
        }

        private void cbPredefinedUC_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    pictureBox4_Click(null, null);
                    break;
                case Keys.Escape:
                    pictureBox5_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// KeyPreview is set, so this runs before the focused control's own KeyDown handler.
        /// </summary>
        private void frmLoginToDestination_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    // Marking Return handled stops the focused text box or check box from running
                    // the login a second time. Escape is left unhandled, so a control's handler
                    // may cancel again.
                    e.Handled = true;
                    pictureBox4_Click(null, null);
                    break;
                case Keys.Escape:
                    pictureBox5_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// The same Return and Escape mapping, raised through the panel's PreviewKeyDown event.
        /// </summary>
        private void xpTaskPanel1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    pictureBox4_Click(null, null);
                    break;
                case Keys.Escape:
                    pictureBox5_Click(null, null);
                    break;
            }
        }
    }
}
