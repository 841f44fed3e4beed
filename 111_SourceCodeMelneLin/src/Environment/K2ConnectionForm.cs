/*
 * Modal progress dialog shown while the K2 server connection is checked. On Load it starts a 150
 * ms timer that animates the progress bar and launches StartTest on a separate thread. StartTest
 * runs K2ConnectionTest.DoTest and sets DialogResult to OK when the returned message is empty or
 * to Cancel otherwise, and it keeps the message in ErrorMsg for the caller. The Cancel button
 * aborts that thread and closes the dialog with Cancel.
 */
using System;
using System.Threading;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.Workflow.WizardFramework.Controls;
namespace SourceCode.MelneLin.Environment
{
    public class K2ConnectionForm : KryptonForm
    {
        private System.ComponentModel.IContainer components;
        private KryptonManager kryptonManager;
        private KryptonPanel kryptonPanel;
        private KryptonButton BtnCancel;
        private System.Windows.Forms.ProgressBar PrbK2Server;
        private System.Windows.Forms.Timer K2Timer;
        private K2ApplicationManager _applicationManager;
        private K2ConnectionTest K2ConnectionTest;
        /// <summary>
        /// Public so that StartK2ConnectionTest can check the thread's state and abort it after the
        /// dialog closes; it stays null until the form has loaded.
        /// </summary>
        public Thread NewTread;
        private string _errorMsg;

        #region Constructor
        public K2ConnectionForm(K2ApplicationManager ApplicationManager)
        {
            _applicationManager = ApplicationManager;
            InitializeComponent();
            K2Timer.Interval = 150; //Set the Timer Speed
        }
        #endregion

        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { _errorMsg = value; }
        }

        #region Private Methods

        private void StartTest()
        {
            K2ConnectionTest = new K2ConnectionTest(_applicationManager);
            // An empty string from DoTest means neither connection pass produced a failure
            // message.
            ErrorMsg = K2ConnectionTest.DoTest();
            if (ErrorMsg != string.Empty)
            {
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
                ErrorMsg = ErrorMsg;
                return;
            }
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        #endregion

        #region Events

        /// <summary>
        /// Refresh is called before the timer and thread start, and again after, so the dialog is
        /// painted around the launch of the check.
        /// </summary>
        private void K2ConnectionForm_Load(object sender, EventArgs e)
        {
            Refresh();
            K2Timer.Start();
            var connectionthread = new ThreadStart(StartTest);
            NewTread = new Thread(connectionthread);
            NewTread.Start();
            Refresh();
        }

        private void K2Timer_Tick(object sender, EventArgs e)
        {
            // Resets the bar to Minimum once it reaches Maximum, so the value keeps cycling and
            // the increment never goes past the maximum.
            if (PrbK2Server.Value == PrbK2Server.Maximum)
            {
                PrbK2Server.Value = PrbK2Server.Minimum;
            }
            PrbK2Server.Value += 1;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            NewTread.Abort();
            K2ConnectionTest = null;
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.kryptonManager = new ComponentFactory.Krypton.Toolkit.KryptonManager(this.components);
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.BtnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.PrbK2Server = new System.Windows.Forms.ProgressBar();
            this.K2Timer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.BtnCancel);
            this.kryptonPanel.Controls.Add(this.PrbK2Server);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonPanel.Size = new System.Drawing.Size(357, 75);
            this.kryptonPanel.TabIndex = 0;
            // 
            // BtnCancel
            // 
            this.BtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnCancel.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnCancel.Location = new System.Drawing.Point(254, 43);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.BtnCancel.Size = new System.Drawing.Size(90, 25);
            this.BtnCancel.TabIndex = 1;
            this.BtnCancel.Text = "Cancel";
            this.BtnCancel.Values.ExtraText = string.Empty;
            this.BtnCancel.Values.Image = null;
            this.BtnCancel.Values.ImageStates.ImageCheckedNormal = null;
            this.BtnCancel.Values.ImageStates.ImageCheckedPressed = null;
            this.BtnCancel.Values.ImageStates.ImageCheckedTracking = null;
            this.BtnCancel.Values.Text = "Cancel";
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // PrbK2Server
            // 
            this.PrbK2Server.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) |
                System.Windows.Forms.AnchorStyles.Right)));
            this.PrbK2Server.Location = new System.Drawing.Point(13, 13);
            this.PrbK2Server.Name = "PrbK2Server";
            this.PrbK2Server.Size = new System.Drawing.Size(332, 23);
            this.PrbK2Server.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.PrbK2Server.TabIndex = 0;
            // 
            // K2Timer
            // 
            this.K2Timer.Tick += new System.EventHandler(this.K2Timer_Tick);
            // 
            // K2ConnectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BtnCancel;
            this.ClientSize = new System.Drawing.Size(357, 75);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "K2ConnectionForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Connection to K2 Server";
            this.Load += new System.EventHandler(this.K2ConnectionForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
