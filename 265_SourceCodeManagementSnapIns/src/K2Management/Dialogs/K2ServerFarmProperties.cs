/*
 * Hosts the General, Logging and Advanced settings pages in one tab control, with a yellow
 * information panel below it. Any control added directly to this dialog that implements
 * IServerManager is given the dialog's ServerManager. On save, the dialog checks each tab page
 * whose only child is an ISettingsPage; if any page reports changed settings, it shows the
 * RestartServer prompt. If the prompt returns OK, every page is saved and deactivated, and
 * RestartServer may be set. Any other result sets KeepParentAlive, which makes the host form's
 * FormClosing handler cancel that one close.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Microsoft.Win32;
using SourceCode.Management.SnapIns.Common;
using SourceCode.Management.SnapIns.Controls;
using Microsoft.ManagementConsole;
using SourceCode.Clients.Management.Servers;
using System.Management;
using ConnectionStatus = SourceCode.Management.SnapIns.Common.ConnectionStatus;


namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
    public class K2ServerFarmProperties : SourceCode.Management.SnapIns.Controls.DialogContent, IServerManager
    {
        private ServerManager _serverManager = null;
        private System.ComponentModel.IContainer components;
        private TabControl tabControl;
        private TabPage tabGeneral;
        private TabPage tabLogging;
        private TabPage tabAdvanced;
        private GeneralTab generalTab1;
        private Panel panel1;
        private LoggingTab loggingTab1;
        private AdvancedTab advancedTab2;
        private Label lblInformation;

        public K2ServerFarmProperties()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // Resource mapping and user setup are skipped when the control is hosted by the
            // designer.
            if (DesignMode == false)
            {
                //Initialize the User Manager
                UserManager.Initialize();

                MapResources("SourceCode.Management.SnapIns.K2Management.Dialogs.DialogResources", typeof(K2ServerFarmProperties).Assembly);
            }

            // Starts false so the host form can close normally unless a declined restart prompt
            // later sets it.
            KeepParentAlive = false;
        }

        /// <summary>
        /// Removes the FormClosing handler that OnCreateControl attached to the form two levels up.
        /// </summary>
        ~K2ServerFarmProperties()
        {
            var f = Parent != null ? Parent.Parent as Form : null;
            if (f != null)
                f.FormClosing -= OnDialogHostClosing;
        }

        #region Initialization Methods

        #region Override Methods

        /// <summary>
        /// Becomes true only when the user picks RestartNow in the restart prompt, so callers read
        /// it after the save has run.
        /// </summary>
        public bool RestartServer { get; internal set; }
        /// <summary>
        /// A one-shot flag: OnDialogHostClosing reads it to cancel a close, then clears it.
        /// </summary>
        bool KeepParentAlive { get; set; }
        #endregion

        #region IServerManager Members
        public ServerManager ServerManager
        {
            get { return _serverManager; }

            set
            {
                _serverManager = value;
            }
        }

        /// <summary>
        /// When no page reports changes, this method saves nothing and lets the host close.
        /// </summary>
        protected override void OnSaveData()
        {
            KeepParentAlive = false;
            bool restartServer = false;

            // Check to see if at least one tab has changes that require restart.
            foreach (TabPage tp in tabControl.Controls)
            {
                // Only a page whose sole child is an ISettingsPage counts, and the loop breaks on
                // the first true. For example, if Logging is false and Advanced is true,
                // restartServer ends true.
                if (tp.Controls.Count == 1 && tp.Controls[0] is ISettingsPage)
                {
                    restartServer = ((ISettingsPage)tp.Controls[0]).SettingsChanged;
                    if (restartServer) break;
                }
            }

            // A tab has changes that require restart. Show restart dialog.
            if (restartServer)
            {

                // The using block disposes the prompt once its result and RestartOption have been
                // read.
                using (RestartServer rs = new RestartServer())
                {
                    DialogResult dr = rs.ShowDialog(this);
                    if (dr == DialogResult.OK)
                    {
                        // Restart dialog closed with OK, save changes on the tabs that haven't been saved yet.
                        foreach (TabPage tp in tabControl.Controls)
                        {
                            // Each settings page is saved, then deactivated, in tab order.
                            if (tp.Controls.Count == 1 && tp.Controls[0] is ISettingsPage)
                            {
                                ((ISettingsPage)tp.Controls[0]).SaveData();
                                ((ISettingsPage)tp.Controls[0]).Deactivate();
                            }
                        }

                        // Initiate server restart.
                        if (rs.RestartOption == SourceCode.Management.SnapIns.K2Management.Dialogs.RestartServer.RestartOptions.RestartNow)
                        {
                            RestartServer = true;
                        }

                    }
                    else
                    {
                        // The prompt was not confirmed, so the next FormClosing of the host is
                        // cancelled and the dialog stays open.
                        KeepParentAlive = true;
                    }

                }
            }

        }

        /// <summary>
        /// Calls ValidateContent on each tab page whose only child implements IValidateContent.
        /// </summary>
        protected override void OnValidateContent(List<ValidationContentError> errors)
        {
            foreach (TabPage tp in tabControl.Controls)
            {
                if (tp.Controls.Count == 1 && tp.Controls[0] is IValidateContent)
                {
                    errors = ((IValidateContent)tp.Controls[0]).ValidateContent();
                }
            }
        }
        #endregion
        #endregion

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Hooking FormClosing on the form two levels up lets OnDialogHostClosing veto a close
            // after a declined restart prompt.
            var f = Parent.Parent as Form;
            f.FormClosing += OnDialogHostClosing;
        }

        /// <summary>
        /// Clearing the flag after use means only the first close following a declined prompt is
        /// cancelled.
        /// </summary>
        void OnDialogHostClosing(object sender, CancelEventArgs e)
        {
            if (this.KeepParentAlive)
            {
                e.Cancel = true;
            }

            this.KeepParentAlive = false;
        }

        /// <summary>
        /// Passes only the ServerManager held at the moment the control is added; a later
        /// assignment to ServerManager is not pushed to controls already added.
        /// </summary>
        private void K2ServerFarmProperties_ControlAdded(object sender, ControlEventArgs e)
        {
            if (e.Control is IServerManager)
            {
                (e.Control as IServerManager).ServerManager = this._serverManager;
            }
        }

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

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabGeneral = new System.Windows.Forms.TabPage();
            this.generalTab1 = new GeneralTab();
            this.tabLogging = new System.Windows.Forms.TabPage();
            this.loggingTab1 = new LoggingTab();
            this.tabAdvanced = new System.Windows.Forms.TabPage();
            this.advancedTab2 = new AdvancedTab();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblInformation = new System.Windows.Forms.Label();
            this.tabControl.SuspendLayout();
            this.tabGeneral.SuspendLayout();
            this.tabLogging.SuspendLayout();
            this.tabAdvanced.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabGeneral);
            this.tabControl.Controls.Add(this.tabLogging);
            this.tabControl.Controls.Add(this.tabAdvanced);
            this.tabControl.Location = new System.Drawing.Point(3, 3);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(424, 383);
            this.tabControl.TabIndex = 0;
            // 
            // tabGeneral
            // 
            this.tabGeneral.Controls.Add(this.generalTab1);
            this.tabGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabGeneral.Size = new System.Drawing.Size(416, 357);
            this.tabGeneral.TabIndex = 0;
            this.tabGeneral.Text = "*Gernal";
            this.tabGeneral.UseVisualStyleBackColor = true;
            // 
            // generalTab1
            // 
            this.generalTab1.Location = new System.Drawing.Point(0, 0);
            this.generalTab1.Name = "generalTab1";
            this.generalTab1.Size = new System.Drawing.Size(416, 396);
            this.generalTab1.TabIndex = 0;
            // 
            // tabLogging
            // 
            this.tabLogging.Controls.Add(this.loggingTab1);
            this.tabLogging.Location = new System.Drawing.Point(4, 22);
            this.tabLogging.Name = "tabLogging";
            this.tabLogging.Padding = new System.Windows.Forms.Padding(3);
            this.tabLogging.Size = new System.Drawing.Size(416, 357);
            this.tabLogging.TabIndex = 1;
            this.tabLogging.Text = "*Logging";
            this.tabLogging.UseVisualStyleBackColor = true;
            // 
            // loggingTab1
            // 
            this.loggingTab1.Location = new System.Drawing.Point(1,3);
            this.loggingTab1.Name = "loggingTab1";
            this.loggingTab1.Size = new System.Drawing.Size(412, 358);
            this.loggingTab1.TabIndex = 0;
            // 
            // tabAdvanced
            // 
            this.tabAdvanced.Controls.Add(this.advancedTab2);
            this.tabAdvanced.Location = new System.Drawing.Point(4, 22);
            this.tabAdvanced.Name = "tabAdvanced";
            this.tabAdvanced.Size = new System.Drawing.Size(416, 357);
            this.tabAdvanced.TabIndex = 2;
            this.tabAdvanced.Text = "*Advanced";
            this.tabAdvanced.UseVisualStyleBackColor = true;
            // 
            // advancedTab2
            // 
            this.advancedTab2.Location = new System.Drawing.Point(1, 0);
            this.advancedTab2.Name = "advancedTab2";
            this.advancedTab2.Size = new System.Drawing.Size(412, 354);
            this.advancedTab2.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.panel1.Controls.Add(this.lblInformation);
            this.panel1.Location = new System.Drawing.Point(3, 388);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(424, 37);
            this.panel1.TabIndex = 2;
            // 
            // lblInformation
            // 
            this.lblInformation.Location = new System.Drawing.Point(2, 3);
            this.lblInformation.Name = "lblInformation";
            this.lblInformation.Size = new System.Drawing.Size(418, 30);
            this.lblInformation.TabIndex = 0;
            this.lblInformation.Text = "label1";
            // 
            // K2ServerFarmProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tabControl);
            this.Name = "K2ServerFarmProperties";
            this.Size = new System.Drawing.Size(430, 430);
            this.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.K2ServerFarmProperties_ControlAdded);
            this.tabControl.ResumeLayout(false);
            this.tabGeneral.ResumeLayout(false);
            this.tabLogging.ResumeLayout(false);
            this.tabAdvanced.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

    }
}
