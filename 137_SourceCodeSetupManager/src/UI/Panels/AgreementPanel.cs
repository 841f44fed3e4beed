/*
 * Shows a license agreement loaded from EULA\Eula.rtf under the current working directory and
 * keeps the form's Next button in step with the "agree" checkbox. The checkbox is the single
 * source of truth: its CheckedChanged handler copies the value into Global_Setup.EulaAgree and
 * enables or greys out Next. ActivatePanel restores the checkbox from that saved flag (or forces
 * it in auto UI), and PanelDeActivate puts Next and Print back to their neutral state. FinishPanel
 * lets the wizard move on only when the box is ticked; in test mode every InstallForm change is
 * skipped.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SourceCode.Install;
using SourceCode.Install.Logging;
using SourceCode.SetupManager.Files;

namespace SourceCode.SetupManager.UI.Panels
{
    /// <summary>
    ///     Summary description for AgreementPanel.
    /// </summary>
    public class AgreementPanel : ContentBasePanel
    {
        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public CheckBox cbAgree;
        public RichTextBox txtAgree;
        private GroupBox grpAgreetext;

        public AgreementPanel()
        {
            // InitializeComponent must run first, because LocalizePanel and LoadLicenceAgreement
            // both write into controls it creates.
            InitializeComponent();

            LocalizePanel();

            // Environment.CurrentDirectory is the process working directory, which can differ from
            // the executable's folder; in that case the file is reported as missing.
            LoadLicenceAgreement(Path.Combine(Environment.CurrentDirectory, @"EULA\Eula.rtf"));
        }

        #region Local Methods

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                {
                    components.Dispose();
                }
            base.Dispose(disposing);
        }

        public override void ActivatePanel()
        {
            // Setting Checked raises CheckedChanged only when the value actually changes, so the
            // handler updates EulaAgree and Next only on a real transition.
            cbAgree.Checked = Global_Setup.EulaAgree || Global.AutoUI;

            if (!Program.InTestMode)
            {
                InstallForm.btnNext.Text = Global.Language.GetVariable("BTN_NEXT");
                InstallForm.btnNext.Visible = !Global.AutoUI;
                // When the box is already ticked, Next keeps whatever state it had;
                // PanelDeActivate later resets it to enabled.
                if (!cbAgree.Checked)
                {
                    InstallForm.btnNext.ForeColor = Color.FromArgb(162, 162, 162);
                    InstallForm.btnNext.Enabled = false;
                }
                InstallForm.btnPrint.Visible = !Global.AutoUI;
                InstallForm.CanNavigateNext = cbAgree.Checked;
            }

            base.ActivatePanel();

            ContinueIfAuto("Agreement Panel");
        }

        public override bool FinishPanel()
        {
            if (!cbAgree.Checked)
            {
                return false;
            }
            Log.Write("SourceCode agreement accepted");
            return true;
        }

        public void LoadLicenceAgreement(string path)
        {
            // Any exception from LoadFile is only logged, so the box stays empty and the checkbox
            // stays usable.
            try
            {
                if (File.Exists(path))
                {
                    txtAgree.LoadFile(path);
                }
                else
                {
                    Log.WriteError("File not found: " + path);
                    txtAgree.ForeColor = Color.Red;
                    txtAgree.Text = "File not found: " + path;
                    // On a missing file the checkbox is disabled and cleared, so the handler can
                    // never enable Next from here.
                    cbAgree.Enabled = false;
                    cbAgree.Checked = false;
                }
            }
            catch (Exception Ex)
            {
                Log.Write(Ex.ToString());
            }
        }

        public override void LocalizePanel()
        {
            lblInfo.Text = Global.Language.GetVariable("AGREEMENT_INFO");
            lblHeading.Text = Global.Language.GetVariable("AGREEMENT_HEADING");
            cbAgree.Text = Global.Language.GetVariable("AGREEMENT_AGREE");

            _helpIndex = Global.Language.GetVariable("AGREEMENT_INDEX");
            _helpTopic = Global.Language.GetVariable("AGREEMENT_HELP");
        }

        public override void PanelContentPrint()
        {
            PrintHelper.Print(Path.Combine(Environment.CurrentDirectory, @"EULA\Eula.rtf"));
        }

        public override void PanelDeActivate()
        {
            if (!Program.InTestMode)
            {
                // Undoes the greyed or disabled Next and hides Print, so the next panel starts
                // with a usable Next button.
                InstallForm.btnNext.ForeColor = Color.White;
                InstallForm.btnNext.Enabled = true;
                InstallForm.btnPrint.Visible = false;
                InstallForm.CanNavigateNext = true;
            }

            base.PanelDeActivate();
        }

        #endregion

        private void cbAgree_CheckedChanged(object sender, EventArgs e)
        {
            // The flag is stored before the test-mode return, so acceptance is recorded in tests
            // as well.
            Global_Setup.EulaAgree = cbAgree.Checked;

            if (Program.InTestMode)
            {
                return;
            }
            if (cbAgree.Checked)
            {
                InstallForm.btnNext.ForeColor = Color.White;
                InstallForm.btnNext.Enabled = true;
                InstallForm.CanNavigateNext = true;
            }
            else
            {
                InstallForm.btnNext.ForeColor = Color.FromArgb(162, 162, 162);
                InstallForm.btnNext.Enabled = false;
                InstallForm.CanNavigateNext = false;
            }
        }

        private void InitializeComponent()
        {
            this.cbAgree = new System.Windows.Forms.CheckBox();
            this.txtAgree = new System.Windows.Forms.RichTextBox();
            this.grpAgreetext = new System.Windows.Forms.GroupBox();
            this.grpAgreetext.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(20, 21);
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 7.5F);
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblInfo.Location = new System.Drawing.Point(23, 307);
            this.lblInfo.MaximumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.MinimumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.Size = new System.Drawing.Size(501, 67);
            this.lblInfo.Text = "`";
            // 
            // cbAgree
            // 
            this.cbAgree.AutoSize = true;
            this.cbAgree.BackColor = System.Drawing.Color.Transparent;
            this.cbAgree.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbAgree.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbAgree.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.cbAgree.Location = new System.Drawing.Point(25, 281);
            this.cbAgree.Name = "cbAgree";
            this.cbAgree.Size = new System.Drawing.Size(65, 17);
            this.cbAgree.TabIndex = 16;
            this.cbAgree.Text = "I agree";
            this.cbAgree.UseVisualStyleBackColor = false;
            this.cbAgree.CheckedChanged += new System.EventHandler(this.cbAgree_CheckedChanged);
            // 
            // txtAgree
            // 
            this.txtAgree.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.txtAgree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtAgree.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtAgree.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.txtAgree.Location = new System.Drawing.Point(4, 12);
            this.txtAgree.Name = "txtAgree";
            this.txtAgree.ReadOnly = true;
            this.txtAgree.Size = new System.Drawing.Size(495, 198);
            this.txtAgree.TabIndex = 1;
            this.txtAgree.Text = "";
            // 
            // grpAgreetext
            // 
            this.grpAgreetext.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.grpAgreetext.Controls.Add(this.txtAgree);
            this.grpAgreetext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.grpAgreetext.Location = new System.Drawing.Point(25, 51);
            this.grpAgreetext.MaximumSize = new System.Drawing.Size(520, 500);
            this.grpAgreetext.MinimumSize = new System.Drawing.Size(499, 200);
            this.grpAgreetext.Name = "grpAgreetext";
            this.grpAgreetext.Padding = new System.Windows.Forms.Padding(10);
            this.grpAgreetext.Size = new System.Drawing.Size(501, 215);
            this.grpAgreetext.TabIndex = 15;
            this.grpAgreetext.TabStop = false;
            // 
            // AgreementPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.Controls.Add(this.cbAgree);
            this.Controls.Add(this.grpAgreetext);
            this.Name = "AgreementPanel";
            this.Controls.SetChildIndex(this.grpAgreetext, 0);
            this.Controls.SetChildIndex(this.cbAgree, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.grpAgreetext.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
