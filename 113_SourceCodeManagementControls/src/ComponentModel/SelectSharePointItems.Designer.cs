using SourceCode.Management.Controls.ComponentModel.Framework;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls.ComponentModel
{
  partial class SelectSharePointItems
  {
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Integration.ElementHost elementHost;

    private SelectSharePointItemControl selectSharePointItemControl;

    private System.Windows.Forms.Integration.ElementHost elementHost1;

    private LearnMoreControl learnMoreControl;

    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

    private System.Windows.Forms.LinkLabel llblRecheck;

    private System.Windows.Forms.CheckBox chkAutoMap;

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
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.llblRecheck = new System.Windows.Forms.LinkLabel();
      this.elementHost = new System.Windows.Forms.Integration.ElementHost();
      this.selectSharePointItemControl = new SelectSharePointItemControl();
      this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
      this.learnMoreControl = new LearnMoreControl();
      this.chkAutoMap = new System.Windows.Forms.CheckBox();
      this.tableLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.ColumnCount = 1;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.Controls.Add(this.elementHost, 0, 2);
      this.tableLayoutPanel1.Controls.Add(this.elementHost1, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.llblRecheck, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.chkAutoMap, 0, 3);
      this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 4;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.Size = new System.Drawing.Size(400, 500);
      this.tableLayoutPanel1.TabIndex = 2;
      // 
      // llblRecheck
      // 
      this.llblRecheck.AutoSize = true;
      this.llblRecheck.Dock = System.Windows.Forms.DockStyle.Right;
      this.llblRecheck.Location = new System.Drawing.Point(349, 33);
      this.llblRecheck.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.llblRecheck.Name = "llblRecheck";
      this.llblRecheck.Size = new System.Drawing.Size(51, 13);
      this.llblRecheck.TabIndex = 2;
      this.llblRecheck.TabStop = true;
      this.llblRecheck.Text = "Refresh";
      this.llblRecheck.TextAlign = System.Drawing.ContentAlignment.TopRight;
      this.llblRecheck.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblRecheck_LinkClicked);
      // 
      // elementHost
      // 
      this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
      this.elementHost.Location = new System.Drawing.Point(3, 49);
      this.elementHost.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
      this.elementHost.Name = "elementHost";
      this.elementHost.Size = new System.Drawing.Size(394, 448);
      this.elementHost.TabIndex = 0;
      this.elementHost.Text = "elementHost";
      this.elementHost.Child = this.selectSharePointItemControl;
      // 
      // elementHost1
      // 
      this.elementHost1.AutoSize = true;
      this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.elementHost1.Location = new System.Drawing.Point(3, 3);
      this.elementHost1.Name = "elementHost1";
      this.elementHost1.Size = new System.Drawing.Size(394, 27);
      this.elementHost1.TabIndex = 1;
      this.elementHost1.Text = "elementHost1";
      this.elementHost1.Child = this.learnMoreControl;
      // 
      // chkAutoMap
      // 
      this.chkAutoMap.AutoSize = true;
      this.chkAutoMap.Location = new System.Drawing.Point(3, 483);
      this.chkAutoMap.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
      this.chkAutoMap.Name = "chkAutoMap";
      this.chkAutoMap.Size = new System.Drawing.Size(184, 17);
      this.chkAutoMap.TabIndex = 3;
      this.chkAutoMap.Text = "Automatically map matching items";
      this.chkAutoMap.UseVisualStyleBackColor = true;
      // 
      // SelectSharePointItems
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Name = "SelectSharePointItems";
      this.Size = new System.Drawing.Size(400, 500);
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
    }

    #endregion
  }
}
