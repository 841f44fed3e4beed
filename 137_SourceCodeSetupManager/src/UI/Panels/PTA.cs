/*
 * Wizard page offering two choices and storing the selection in the [PTA_OPTION] config variable.
 * LocalizePanel loads the texts and preselects a radio button from that variable, and FinishPanel
 * writes it back. When Global.SkipPanels is on and the variable already has a value, ActivatePanel
 * hides the page through HidePanel; otherwise it marks the page so it is not skipped on later
 * visits.
 */
using System.Windows.Forms;

namespace SourceCode.SetupManager.UI.Panels
{
    public class PTA : ContentBasePanel
    {
        private bool _doNotSkip;
        private System.ComponentModel.IContainer components;
        private RadioButton rbWin;
        private RadioButton rbKer;
        private RadioButton rbOth;

        public PTA()
        {
            InitializeComponent();
            // LocalizePanel must follow InitializeComponent because it writes to the radio buttons
            // built there; ParentForm is null until the panel joins a form, so the refresh is
            // skipped then.
            LocalizePanel();
            InstallForm?.Refresh();
        }

        public override void ActivatePanel()
        {
            base.ActivatePanel();

            // Once the page has been shown with an empty option, _doNotSkip stays true, so
            // returning to it never hides it.
            if (!_doNotSkip && Global.SkipPanels)
            {
                if (!Config.VariableEmpty("[PTA_OPTION]"))
                {
                    this.HidePanel("PTA");
                }
                else
                {
                    _doNotSkip = true;
                }
            }
            // Since force is false, this advances only when Global.AutoUI is set.
            this.ContinueIfAuto("PTA Panel",false);
        }

        public override void LocalizePanel()
        {
            this.lblHeading.Text = Global.GetString("PTA_HEADING");
            this.rbWin.Text = Global.GetString("PTA_WIN");
            this.rbKer.Text = Global.GetString("PTA_KER");
            this.lblInfo.Text = Global.GetString("PTA_INFO");

            this._helpIndex = Global.GetString("PTA_INDEX");
            this._helpTopic = Global.GetString("PTA_HELP");

            // An unknown or empty value falls back to Windows when the product is not installed
            // and to Kerberos when it is.
            switch (Config.GetVariable("[PTA_OPTION]"))
            {
                case "ClientWindows":
                    rbWin.Checked = true;
                    break;
                case "ClientKerberos":
                    rbKer.Checked = true;
                    break;
                default:
                    if (!Global.ProductConfig.ProductInstalled)
                    {
                        rbWin.Checked = true;
                    }
                    else
                    {
                        rbKer.Checked = true;
                    }
                    break;
            }
        }

        public override bool FinishPanel()
        {
            // If neither visible button is checked, the variable keeps its old value; rbOth is
            // hidden and is never saved.
            if (rbWin.Checked) Config.SetVariable("[PTA_OPTION]", "ClientWindows");
            else if (rbKer.Checked) Config.SetVariable("[PTA_OPTION]", "ClientKerberos");

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rbWin = new System.Windows.Forms.RadioButton();
            this.rbKer = new System.Windows.Forms.RadioButton();
            this.rbOth = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(20, 23);
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblInfo.Location = new System.Drawing.Point(22, 319);
            this.lblInfo.MaximumSize = new System.Drawing.Size(520, 51);
            this.lblInfo.MinimumSize = new System.Drawing.Size(500, 51);
            this.lblInfo.Size = new System.Drawing.Size(510, 51);
            // 
            // rbWin
            // 
            this.rbWin.AutoSize = true;
            this.rbWin.BackColor = System.Drawing.Color.Transparent;
            this.rbWin.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.rbWin.Checked = true;
            this.rbWin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbWin.Font = new System.Drawing.Font("Verdana", 9F);
            this.rbWin.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.rbWin.Location = new System.Drawing.Point(25, 57);
            this.rbWin.MaximumSize = new System.Drawing.Size(500, 0);
            this.rbWin.MinimumSize = new System.Drawing.Size(500, 0);
            this.rbWin.Name = "rbWin";
            this.rbWin.Size = new System.Drawing.Size(500, 18);
            this.rbWin.TabIndex = 1;
            this.rbWin.TabStop = true;
            this.rbWin.Text = "Windows:";
            this.rbWin.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.rbWin.UseVisualStyleBackColor = false;
            // 
            // rbKer
            // 
            this.rbKer.AutoSize = true;
            this.rbKer.BackColor = System.Drawing.Color.Transparent;
            this.rbKer.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.rbKer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbKer.Font = new System.Drawing.Font("Verdana", 9F);
            this.rbKer.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.rbKer.Location = new System.Drawing.Point(25, 79);
            this.rbKer.MaximumSize = new System.Drawing.Size(510, 40);
            this.rbKer.MinimumSize = new System.Drawing.Size(510, 40);
            this.rbKer.Name = "rbKer";
            this.rbKer.Size = new System.Drawing.Size(510, 40);
            this.rbKer.TabIndex = 2;
            this.rbKer.Text = "Kerberos:";
            this.rbKer.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.rbKer.UseVisualStyleBackColor = false;
            // 
            // rbOth
            // 
            this.rbOth.AutoSize = true;
            this.rbOth.BackColor = System.Drawing.Color.Transparent;
            this.rbOth.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.rbOth.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbOth.Font = new System.Drawing.Font("Verdana", 9F);
            this.rbOth.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.rbOth.Location = new System.Drawing.Point(25, 105);
            this.rbOth.MaximumSize = new System.Drawing.Size(500, 0);
            this.rbOth.MinimumSize = new System.Drawing.Size(500, 0);
            this.rbOth.Name = "rbOth";
            this.rbOth.Size = new System.Drawing.Size(500, 18);
            this.rbOth.TabIndex = 13;
            this.rbOth.Text = "Other (Advanced):";
            this.rbOth.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.rbOth.UseVisualStyleBackColor = false;
            this.rbOth.Visible = false;
            // 
            // PTA
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.Controls.Add(this.rbOth);
            this.Controls.Add(this.rbKer);
            this.Controls.Add(this.rbWin);
            this.Name = "PTA";
            this.Controls.SetChildIndex(this.rbWin, 0);
            this.Controls.SetChildIndex(this.rbKer, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.rbOth, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
