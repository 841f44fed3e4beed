namespace SourceCode.MelneLin
{
    partial class frmErrorMsg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.kryptonManager = new ComponentFactory.Krypton.Toolkit.KryptonManager(this.components);
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnclip = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtfake = new System.Windows.Forms.TextBox();
            this.lblDetial = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblerror = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.picError = new System.Windows.Forms.PictureBox();
            this.btnDetails = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtError = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picError)).BeginInit();
            this.SuspendLayout();
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.btnclip);
            this.kryptonPanel.Controls.Add(this.btnCancel);
            this.kryptonPanel.Controls.Add(this.btnOK);
            this.kryptonPanel.Controls.Add(this.panel1);
            this.kryptonPanel.Controls.Add(this.btnDetails);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel.Size = new System.Drawing.Size(434, 253);
            this.kryptonPanel.TabIndex = 0;
            // 
            // btnclip
            // 
            this.btnclip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnclip.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnclip.Location = new System.Drawing.Point(6, 218);
            this.btnclip.Name = "btnclip";
            this.btnclip.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnclip.Size = new System.Drawing.Size(116, 29);
            this.btnclip.TabIndex = 6;
            this.btnclip.Text = "Copy to clipboard";
            this.btnclip.Values.ExtraText = "";
            this.btnclip.Values.Image = null;
            this.btnclip.Values.ImageStates.ImageCheckedNormal = null;
            this.btnclip.Values.ImageStates.ImageCheckedPressed = null;
            this.btnclip.Values.ImageStates.ImageCheckedTracking = null;
            this.btnclip.Values.Text = "Copy to clipboard";
            this.btnclip.Click += new System.EventHandler(this.btnclip_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(350, 218);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnCancel.Size = new System.Drawing.Size(78, 29);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Values.ExtraText = "";
            this.btnCancel.Values.Image = null;
            this.btnCancel.Values.ImageStates.ImageCheckedNormal = null;
            this.btnCancel.Values.ImageStates.ImageCheckedPressed = null;
            this.btnCancel.Values.ImageStates.ImageCheckedTracking = null;
            this.btnCancel.Values.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnOK.Location = new System.Drawing.Point(266, 218);
            this.btnOK.Name = "btnOK";
            this.btnOK.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnOK.Size = new System.Drawing.Size(78, 29);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.Values.ExtraText = "";
            this.btnOK.Values.Image = null;
            this.btnOK.Values.ImageStates.ImageCheckedNormal = null;
            this.btnOK.Values.ImageStates.ImageCheckedPressed = null;
            this.btnOK.Values.ImageStates.ImageCheckedTracking = null;
            this.btnOK.Values.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.txtError);
            this.panel1.Controls.Add(this.txtfake);
            this.panel1.Controls.Add(this.lblDetial);
            this.panel1.Controls.Add(this.lblerror);
            this.panel1.Controls.Add(this.picError);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(434, 212);
            this.panel1.TabIndex = 0;
            // 
            // txtfake
            // 
            this.txtfake.Location = new System.Drawing.Point(437, 34);
            this.txtfake.Name = "txtfake";
            this.txtfake.Size = new System.Drawing.Size(152, 20);
            this.txtfake.TabIndex = 8;
            this.txtfake.Visible = false;
            // 
            // lblDetial
            // 
            this.lblDetial.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.lblDetial.Location = new System.Drawing.Point(85, 45);
            this.lblDetial.Name = "lblDetial";
            this.lblDetial.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.lblDetial.Size = new System.Drawing.Size(79, 19);
            this.lblDetial.TabIndex = 3;
            this.lblDetial.Text = "Detailed Error";
            this.lblDetial.Values.ExtraText = "";
            this.lblDetial.Values.Image = null;
            this.lblDetial.Values.Text = "Detailed Error";
            this.lblDetial.Visible = false;
            // 
            // lblerror
            // 
            this.lblerror.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.lblerror.Location = new System.Drawing.Point(85, 21);
            this.lblerror.Name = "lblerror";
            this.lblerror.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.lblerror.Size = new System.Drawing.Size(34, 19);
            this.lblerror.TabIndex = 2;
            this.lblerror.Text = "Error";
            this.lblerror.Values.ExtraText = "";
            this.lblerror.Values.Image = null;
            this.lblerror.Values.Text = "Error";
            this.lblerror.Visible = false;
            // 
            // picError
            // 
            this.picError.Location = new System.Drawing.Point(13, 13);
            this.picError.Name = "picError";
            this.picError.Size = new System.Drawing.Size(67, 62);
            this.picError.TabIndex = 0;
            this.picError.TabStop = false;
            // 
            // btnDetails
            // 
            this.btnDetails.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btnDetails.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnDetails.Location = new System.Drawing.Point(349, 218);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnDetails.Size = new System.Drawing.Size(78, 29);
            this.btnDetails.TabIndex = 3;
            this.btnDetails.Text = "Details";
            this.btnDetails.Values.ExtraText = "";
            this.btnDetails.Values.Image = null;
            this.btnDetails.Values.ImageStates.ImageCheckedNormal = null;
            this.btnDetails.Values.ImageStates.ImageCheckedPressed = null;
            this.btnDetails.Values.ImageStates.ImageCheckedTracking = null;
            this.btnDetails.Values.Text = "Details";
            this.btnDetails.Visible = false;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // txtError
            // 
            this.txtError.AutoSize = true;
            this.txtError.Location = new System.Drawing.Point(87, 13);
            this.txtError.Name = "txtError";
            this.txtError.Size = new System.Drawing.Size(35, 13);
            this.txtError.TabIndex = 9;
            this.txtError.Text = "label1";
            // 
            // frmErrorMsg
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(434, 253);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmErrorMsg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Error";
            this.Load += new System.EventHandler(this.FrmErrorMsg_Load);
            this.Click += new System.EventHandler(this.frmErrorMsg_Click);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picError)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonManager kryptonManager;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox picError;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblDetial;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblerror;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOK;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnDetails;
        private System.Windows.Forms.TextBox txtfake;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnclip;
        private System.Windows.Forms.Label txtError;
    }
}
