using System.Windows.Forms;
using SourceCode.Management.SnapIns.Controls;

namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
	/// <summary>
	/// Dialog content for editing a connection string in a box of its own: the caller sets the heading and the
	/// text, shows it in a DialogHost and reads the text back when the dialog closes with OK.
	/// </summary>
	public class ConnectionStringEdit : DialogContent
	{
		internal GroupBox grpHeader;
		internal TextBox txtString;

		public ConnectionStringEdit()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.grpHeader = new GroupBox();
			this.txtString = new TextBox();
			this.grpHeader.SuspendLayout();
			this.SuspendLayout();
			this.txtString.Dock = DockStyle.Fill;
			this.txtString.Multiline = true;
			this.txtString.ScrollBars = ScrollBars.Vertical;
			this.txtString.Name = "txtString";
			this.grpHeader.Controls.Add(this.txtString);
			this.grpHeader.Dock = DockStyle.Fill;
			this.grpHeader.Name = "grpHeader";
			this.Controls.Add(this.grpHeader);
			this.Name = "ConnectionStringEdit";
			this.Size = new System.Drawing.Size(400, 120);
			this.grpHeader.ResumeLayout(false);
			this.grpHeader.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
