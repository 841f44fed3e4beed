/*
 * A fixed-size modal dialog that collects one name. OK closes it with DialogResult.OK only when
 * the trimmed text is non-empty, and the caller then reads the name through AppicationName. Cancel
 * and Escape close it with DialogResult.Cancel through the button's own DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	/// <summary>
	/// Asks for the name of a new application instance.
	/// </summary>
	public class frmAddApplicationInstance : Form
	{
		private readonly TextBox txtName = new TextBox();

		public frmAddApplicationInstance()
		{
			Text = "New Application Instance";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(320, 80);

			Label label = new Label();
			label.Text = "Name:";
			label.SetBounds(10, 12, 80, 18);
			txtName.Name = "txtName";
			txtName.SetBounds(100, 10, 210, 20);

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.SetBounds(154, 46, 75, 23);
			// OK has no DialogResult of its own, so the form stays open until btnOK_Click passes
			// the empty-name check. Enter reaches the same handler through AcceptButton.
			btnOK.Click += btnOK_Click;
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(235, 46, 75, 23);

			Controls.AddRange(new Control[] { label, txtName, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		public string AppicationName
		{
			get { return txtName.Text.Trim(); }
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			if (AppicationName.Length == 0)
			{
				MessageBox.Show("Please enter a name.", Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
