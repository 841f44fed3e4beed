namespace SourceCode.Management.Controls
{
    public partial class ExistingWorkflowFound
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

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.learnMoreControl = new System.Windows.Forms.Integration.ElementHost();
            this.learnMoreControl1 = new SourceCode.Management.Controls.LearnMoreControl();
            this.existingWorkflowFoundControl = new System.Windows.Forms.Integration.ElementHost();
            this.existingWorkflowFoundControl1 = new SourceCode.Management.Controls.ExistingWorkflowFoundControl();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.learnMoreControl, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.existingWorkflowFoundControl, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(512, 135);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // learnMoreControl
            // 
            this.learnMoreControl.Dock = System.Windows.Forms.DockStyle.Left;
            this.learnMoreControl.Location = new System.Drawing.Point(3, 113);
            this.learnMoreControl.Name = "learnMoreControl";
            this.learnMoreControl.Size = new System.Drawing.Size(57, 19);
            this.learnMoreControl.TabIndex = 1;
            this.learnMoreControl.Child = this.learnMoreControl1;
            // 
            // existingWorkflowFoundControl
            // 
            this.existingWorkflowFoundControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.existingWorkflowFoundControl.Location = new System.Drawing.Point(3, 3);
            this.existingWorkflowFoundControl.Name = "existingWorkflowFoundControl";
            this.existingWorkflowFoundControl.Size = new System.Drawing.Size(506, 104);
            this.existingWorkflowFoundControl.TabIndex = 2;
            this.existingWorkflowFoundControl.Child = this.existingWorkflowFoundControl1;
            // 
            // ExistingWorkflowFound
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ExistingWorkflowFound";
            this.Size = new System.Drawing.Size(512, 135);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Integration.ElementHost learnMoreControl;
        private LearnMoreControl learnMoreControl1;
        private System.Windows.Forms.Integration.ElementHost existingWorkflowFoundControl;
        private ExistingWorkflowFoundControl existingWorkflowFoundControl1;
    }
}
