using SourceCode.Management.Controls.ComponentModel.Framework;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls.ComponentModel
{
  partial class MapSharePointItems
  {
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Integration.ElementHost elementHost;

    private MapSharePointItemsControl mapSharePointItems;

    private System.Windows.Forms.Integration.ElementHost elementHost1;

    private LearnMoreControl learnMoreControl;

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
      this.elementHost = new System.Windows.Forms.Integration.ElementHost();
      this.mapSharePointItems = new MapSharePointItemsControl();
      this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
      this.learnMoreControl = new LearnMoreControl();
      this.SuspendLayout();
      // 
      // elementHost
      // 
      this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
      this.elementHost.Location = new System.Drawing.Point(0, 0);
      this.elementHost.Name = "elementHost";
      this.elementHost.Size = new System.Drawing.Size(850, 528);
      this.elementHost.TabIndex = 0;
      this.elementHost.Text = "elementHost";
      this.elementHost.Child = this.mapSharePointItems;
      // 
      // elementHost1
      // 
      this.elementHost1.AutoSize = true;
      this.elementHost1.Dock = System.Windows.Forms.DockStyle.Top;
      this.elementHost1.Location = new System.Drawing.Point(0, 0);
      this.elementHost1.Name = "elementHost1";
      this.elementHost1.Size = new System.Drawing.Size(850, 12);
      this.elementHost1.TabIndex = 1;
      this.elementHost1.Text = "elementHost1";
      this.elementHost1.Child = this.learnMoreControl;
      // 
      // MapSharePointItems
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.elementHost);
      this.Controls.Add(this.elementHost1);
      this.Name = "MapSharePointItems";
      this.Size = new System.Drawing.Size(850, 528);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
