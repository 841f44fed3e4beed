namespace SourceCode.Management.Controls
{
    partial class DeploySelectPackage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.lblDeploySelectPackageTopDescr = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtFileLocation = new System.Windows.Forms.TextBox();
            this.lblDeploySelectPackageFileLocation = new System.Windows.Forms.Label();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblDeployDescr = new System.Windows.Forms.Label();
            this.lblDeployName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblDisclaimer = new System.Windows.Forms.Label();
            this.lblCautionText = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblProgressDescription = new System.Windows.Forms.Label();
            this.continueOnErrorCheck = new System.Windows.Forms.CheckBox();
            this.rememberSettingsCheck = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.manuallySelectItemsRadio = new System.Windows.Forms.RadioButton();
            this.autoSelectItemsRadio = new System.Windows.Forms.RadioButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.autoAnalyzeCheck = new System.Windows.Forms.CheckBox();
            this.partialAnalyseRadio = new System.Windows.Forms.RadioButton();
            this.fullAnalyseRadio = new System.Windows.Forms.RadioButton();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lblPackageSignStatus = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.sharePointAutoRemapCheck = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDeploySelectPackageTopDescr
            // 
            this.lblDeploySelectPackageTopDescr.AutoSize = true;
            this.lblDeploySelectPackageTopDescr.Location = new System.Drawing.Point(6, 6);
            this.lblDeploySelectPackageTopDescr.Name = "lblDeploySelectPackageTopDescr";
            this.lblDeploySelectPackageTopDescr.Size = new System.Drawing.Size(164, 13);
            this.lblDeploySelectPackageTopDescr.TabIndex = 22;
            this.lblDeploySelectPackageTopDescr.Text = "lblDeploySelectPackageTopDescr";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.Location = new System.Drawing.Point(712, 49);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 30;
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // txtFileLocation
            // 
            this.txtFileLocation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFileLocation.Location = new System.Drawing.Point(226, 50);
            this.txtFileLocation.Name = "txtFileLocation";
            this.txtFileLocation.Size = new System.Drawing.Size(480, 21);
            this.txtFileLocation.TabIndex = 29;
            this.txtFileLocation.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtFileLocation_KeyPress);
            // 
            // lblDeploySelectPackageFileLocation
            // 
            this.lblDeploySelectPackageFileLocation.AutoSize = true;
            this.lblDeploySelectPackageFileLocation.Location = new System.Drawing.Point(6, 49);
            this.lblDeploySelectPackageFileLocation.Name = "lblDeploySelectPackageFileLocation";
            this.lblDeploySelectPackageFileLocation.Size = new System.Drawing.Size(175, 13);
            this.lblDeploySelectPackageFileLocation.TabIndex = 28;
            this.lblDeploySelectPackageFileLocation.Text = "lblDeploySelectPackageFileLocation";
            // 
            // txtDescription
            // 
            this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDescription.Location = new System.Drawing.Point(226, 104);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(561, 38);
            this.txtDescription.TabIndex = 35;
            // 
            // txtName
            // 
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.Location = new System.Drawing.Point(226, 77);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(561, 21);
            this.txtName.TabIndex = 34;
            // 
            // lblDeployDescr
            // 
            this.lblDeployDescr.AutoSize = true;
            this.lblDeployDescr.Location = new System.Drawing.Point(6, 103);
            this.lblDeployDescr.Name = "lblDeployDescr";
            this.lblDeployDescr.Size = new System.Drawing.Size(77, 13);
            this.lblDeployDescr.TabIndex = 33;
            this.lblDeployDescr.Text = "lblDeployDescr";
            // 
            // lblDeployName
            // 
            this.lblDeployName.AutoSize = true;
            this.lblDeployName.Location = new System.Drawing.Point(6, 77);
            this.lblDeployName.Name = "lblDeployName";
            this.lblDeployName.Size = new System.Drawing.Size(77, 13);
            this.lblDeployName.TabIndex = 32;
            this.lblDeployName.Text = "lblDeployName";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(6, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(780, 2);
            this.label1.TabIndex = 39;
            // 
            // lblDisclaimer
            // 
            this.lblDisclaimer.Location = new System.Drawing.Point(0, 0);
            this.lblDisclaimer.Name = "lblDisclaimer";
            this.lblDisclaimer.Size = new System.Drawing.Size(100, 23);
            this.lblDisclaimer.TabIndex = 0;
            // 
            // lblCautionText
            // 
            this.lblCautionText.Location = new System.Drawing.Point(0, 0);
            this.lblCautionText.Name = "lblCautionText";
            this.lblCautionText.Size = new System.Drawing.Size(100, 23);
            this.lblCautionText.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(-3, 184);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(135, 19);
            this.label3.TabIndex = 24;
            this.label3.Text = "Default Action:";
            this.label3.Visible = false;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(226, 430);
            this.progressBar.MarqueeAnimationSpeed = 30;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(400, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 40;
            this.progressBar.Visible = false;
            // 
            // lblProgressDescription
            // 
            this.lblProgressDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblProgressDescription.Location = new System.Drawing.Point(223, 409);
            this.lblProgressDescription.Name = "lblProgressDescription";
            this.lblProgressDescription.Size = new System.Drawing.Size(354, 18);
            this.lblProgressDescription.TabIndex = 24;
            this.lblProgressDescription.Text = "*Description";
            this.lblProgressDescription.Visible = false;
            // 
            // continueOnErrorCheck
            // 
            this.continueOnErrorCheck.AutoSize = true;
            this.continueOnErrorCheck.Checked = true;
            this.continueOnErrorCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.continueOnErrorCheck.Location = new System.Drawing.Point(226, 201);
            this.continueOnErrorCheck.Name = "continueOnErrorCheck";
            this.continueOnErrorCheck.Size = new System.Drawing.Size(391, 17);
            this.continueOnErrorCheck.TabIndex = 43;
            this.continueOnErrorCheck.Text = "Continue deploying packaged items if one or more items cannot be deployed";
            this.continueOnErrorCheck.UseVisualStyleBackColor = true;
            this.continueOnErrorCheck.CheckedChanged += new System.EventHandler(this.settings_Changed);
            // 
            // rememberSettingsCheck
            // 
            this.rememberSettingsCheck.AutoSize = true;
            this.rememberSettingsCheck.Checked = true;
            this.rememberSettingsCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.rememberSettingsCheck.Location = new System.Drawing.Point(226, 223);
            this.rememberSettingsCheck.Name = "rememberSettingsCheck";
            this.rememberSettingsCheck.Size = new System.Drawing.Size(135, 17);
            this.rememberSettingsCheck.TabIndex = 44;
            this.rememberSettingsCheck.Text = "Remember my settings";
            this.rememberSettingsCheck.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Location = new System.Drawing.Point(6, 180);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(780, 2);
            this.label2.TabIndex = 45;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 157);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(44, 13);
            this.label4.TabIndex = 46;
            this.label4.Text = "Options";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.manuallySelectItemsRadio);
            this.panel1.Controls.Add(this.autoSelectItemsRadio);
            this.panel1.Location = new System.Drawing.Point(190, 264);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(599, 48);
            this.panel1.TabIndex = 47;
            // 
            // manuallySelectItemsRadio
            // 
            this.manuallySelectItemsRadio.AutoSize = true;
            this.manuallySelectItemsRadio.Location = new System.Drawing.Point(36, 26);
            this.manuallySelectItemsRadio.Name = "manuallySelectItemsRadio";
            this.manuallySelectItemsRadio.Size = new System.Drawing.Size(164, 17);
            this.manuallySelectItemsRadio.TabIndex = 3;
            this.manuallySelectItemsRadio.Text = "Manually select specific items";
            this.manuallySelectItemsRadio.UseVisualStyleBackColor = true;
            // 
            // autoSelectItemsRadio
            // 
            this.autoSelectItemsRadio.AutoSize = true;
            this.autoSelectItemsRadio.Checked = true;
            this.autoSelectItemsRadio.Location = new System.Drawing.Point(36, 3);
            this.autoSelectItemsRadio.Name = "autoSelectItemsRadio";
            this.autoSelectItemsRadio.Size = new System.Drawing.Size(239, 17);
            this.autoSelectItemsRadio.TabIndex = 2;
            this.autoSelectItemsRadio.TabStop = true;
            this.autoSelectItemsRadio.Text = "Automatically select all items (recommended)";
            this.autoSelectItemsRadio.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.autoAnalyzeCheck);
            this.panel2.Controls.Add(this.partialAnalyseRadio);
            this.panel2.Controls.Add(this.fullAnalyseRadio);
            this.panel2.Location = new System.Drawing.Point(190, 318);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(599, 91);
            this.panel2.TabIndex = 48;
            // 
            // autoAnalyzeCheck
            // 
            this.autoAnalyzeCheck.AutoSize = true;
            this.autoAnalyzeCheck.Location = new System.Drawing.Point(36, 5);
            this.autoAnalyzeCheck.Name = "autoAnalyzeCheck";
            this.autoAnalyzeCheck.Size = new System.Drawing.Size(235, 17);
            this.autoAnalyzeCheck.TabIndex = 4;
            this.autoAnalyzeCheck.Text = "Automatically re-analyze after each change";
            this.autoAnalyzeCheck.UseVisualStyleBackColor = true;
            // 
            // partialAnalyseRadio
            // 
            this.partialAnalyseRadio.AutoSize = true;
            this.partialAnalyseRadio.Location = new System.Drawing.Point(36, 65);
            this.partialAnalyseRadio.Name = "partialAnalyseRadio";
            this.partialAnalyseRadio.Size = new System.Drawing.Size(379, 17);
            this.partialAnalyseRadio.TabIndex = 3;
            this.partialAnalyseRadio.Text = "Partial: An analysis to determine if the packaged items exist on the server";
            this.partialAnalyseRadio.UseVisualStyleBackColor = true;
            this.partialAnalyseRadio.CheckedChanged += new System.EventHandler(this.partialAnalyseRadio_CheckedChanged);
            // 
            // fullAnalyseRadio
            // 
            this.fullAnalyseRadio.AutoSize = true;
            this.fullAnalyseRadio.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.fullAnalyseRadio.Checked = true;
            this.fullAnalyseRadio.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fullAnalyseRadio.Location = new System.Drawing.Point(36, 30);
            this.fullAnalyseRadio.Name = "fullAnalyseRadio";
            this.fullAnalyseRadio.Size = new System.Drawing.Size(389, 30);
            this.fullAnalyseRadio.TabIndex = 2;
            this.fullAnalyseRadio.TabStop = true;
            this.fullAnalyseRadio.Text = "Full: An analysis to determine if the packaged items exist on the server and \r\ncomparison of their structures (recommended)\r\n";
            this.fullAnalyseRadio.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 264);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(87, 13);
            this.label5.TabIndex = 49;
            this.label5.Text = "Packaged Items:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 323);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(49, 13);
            this.label6.TabIndex = 50;
            this.label6.Text = "Analyze:";
            // 
            // lblPackageSignStatus
            // 
            this.lblPackageSignStatus.AutoSize = true;
            this.lblPackageSignStatus.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPackageSignStatus.Location = new System.Drawing.Point(6, 502);
            this.lblPackageSignStatus.Name = "lblPackageSignStatus";
            this.lblPackageSignStatus.Size = new System.Drawing.Size(146, 16);
            this.lblPackageSignStatus.TabIndex = 51;
            this.lblPackageSignStatus.Text = "lblPackageSignStatus";
            this.lblPackageSignStatus.Click += new System.EventHandler(this.label7_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 201);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(119, 13);
            this.label7.TabIndex = 52;
            this.label7.Text = "Package Configuration:";
            // 
            // sharePointAutoRemapCheck
            // 
            this.sharePointAutoRemapCheck.AutoSize = true;
            this.sharePointAutoRemapCheck.Checked = true;
            this.sharePointAutoRemapCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.sharePointAutoRemapCheck.Location = new System.Drawing.Point(226, 246);
            this.sharePointAutoRemapCheck.Name = "sharePointAutoRemapCheck";
            this.sharePointAutoRemapCheck.Size = new System.Drawing.Size(380, 17);
            this.sharePointAutoRemapCheck.TabIndex = 53;
            this.sharePointAutoRemapCheck.Text = "*Automatically map matching SharePoint lists and libraries when deploying";
            this.sharePointAutoRemapCheck.UseVisualStyleBackColor = true;
            // 
            // DeploySelectPackage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.sharePointAutoRemapCheck);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lblPackageSignStatus);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rememberSettingsCheck);
            this.Controls.Add(this.continueOnErrorCheck);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblProgressDescription);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblDeployDescr);
            this.Controls.Add(this.lblDeployName);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtFileLocation);
            this.Controls.Add(this.lblDeploySelectPackageFileLocation);
            this.Controls.Add(this.lblDeploySelectPackageTopDescr);
            this.Controls.Add(this.panel2);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "DeploySelectPackage";
            this.Size = new System.Drawing.Size(800, 528);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblDeploySelectPackageTopDescr;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox txtFileLocation;
        private System.Windows.Forms.Label lblDeploySelectPackageFileLocation;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblDeployDescr;
        private System.Windows.Forms.Label lblDeployName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblDisclaimer;
        private System.Windows.Forms.Label lblCautionText;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lblProgressDescription;
        private System.Windows.Forms.CheckBox continueOnErrorCheck;
        private System.Windows.Forms.CheckBox rememberSettingsCheck;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton manuallySelectItemsRadio;
        private System.Windows.Forms.RadioButton autoSelectItemsRadio;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton partialAnalyseRadio;
        private System.Windows.Forms.RadioButton fullAnalyseRadio;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblPackageSignStatus;
        private System.Windows.Forms.CheckBox autoAnalyzeCheck;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox sharePointAutoRemapCheck;
    }
}
