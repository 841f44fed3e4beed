using System.Windows.Forms;

namespace SourceCode.Management.Controls
{
	partial class ConfigureListSetting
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tvSharePoint = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // tvSharePoint
            // 
            this.tvSharePoint.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvSharePoint.Location = new System.Drawing.Point(0, 0);
            this.tvSharePoint.Name = "tvSharePoint";
            this.tvSharePoint.Size = new System.Drawing.Size(396, 562);
            this.tvSharePoint.TabIndex = 0;
            this.tvSharePoint.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvSharePoint_BeforeExpand);
            this.tvSharePoint.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSharePoint_AfterSelect);
            // 
            // ConfigureListSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tvSharePoint);
            this.Name = "ConfigureListSetting";
            this.Size = new System.Drawing.Size(396, 562);
            this.Load += new System.EventHandler(this.ConfigureListSetting_Load);
            this.ResumeLayout(false);

		}
		#endregion

        private System.Windows.Forms.TreeView tvSharePoint;

    }
}
