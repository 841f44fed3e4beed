/*
 * Base page that keeps BasePanel's behaviour and its fixed 551 by 370 size but moves the heading
 * lower, to (30, 105), with 4-pixel side margins.
 */
using System.Windows.Forms;

namespace SourceCode.SetupManager.UI.Panels
{
    public class IntroEndBasePanel : BasePanel
    {
        private System.ComponentModel.IContainer components;

        public IntroEndBasePanel()
        {
            InitializeComponent();
            MaximumSize = new System.Drawing.Size(551, 370);
            MinimumSize = new System.Drawing.Size(551, 370);
            Size = new System.Drawing.Size(551, 370);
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
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Location = new System.Drawing.Point(30, 105);
            this.lblHeading.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            // 
            // IntroEndBasePanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.Name = "IntroEndBasePanel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
