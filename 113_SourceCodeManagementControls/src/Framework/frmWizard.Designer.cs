namespace SourceCode.Management.Controls.Framework
{
    partial class frmWizard
    {
        private System.ComponentModel.IContainer components = null;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Analysis.CSharp.Security", "GCop602:The method or property must be supressed.", Justification = "Winforms Designer Object.")]
        private System.Windows.Forms.Label lblPackageContentBottomDescr;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Analysis.CSharp.Security", "GCop602:The method or property must be supressed.", Justification = "Winforms Designer Object.")]
        private System.Windows.Forms.Button btnNext;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWizard));
            this.lblPackageContentBottomDescr = new System.Windows.Forms.Label();
            this.btnNext = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnFinish
            // 
            this.btnFinish.TabIndex = 3;
            this.btnFinish.Text = "&Finish";
            // 
            // btnCancel
            // 
            this.btnCancel.TabIndex = 4;
            // 
            // lblPackageContentBottomDescr
            // 
            this.lblPackageContentBottomDescr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblPackageContentBottomDescr.AutoSize = true;
            this.lblPackageContentBottomDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPackageContentBottomDescr.Location = new System.Drawing.Point(84, 539);
            this.lblPackageContentBottomDescr.Name = "lblPackageContentBottomDescr";
            this.lblPackageContentBottomDescr.Size = new System.Drawing.Size(0, 13);
            this.lblPackageContentBottomDescr.TabIndex = 2;
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(557, 544);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 2;
            this.btnNext.Text = "&Next";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // frmWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(804, 576);
            this.Controls.Add(this.btnNext);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(0, 0);
            this.Name = "frmWizard";
            this.Text = "Wizard";
            this.Load += new System.EventHandler(this.frmWizard_Load);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.btnFinish, 0);
            this.Controls.SetChildIndex(this.btnNext, 0);
            this.ResumeLayout(false);
        }

    }
}
