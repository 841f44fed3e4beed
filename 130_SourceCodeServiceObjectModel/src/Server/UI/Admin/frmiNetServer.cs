/*
 * A modal dialog for editing a server name and port held in a ServiceObjectModelServerInformation.
 * The caller may assign ServerInfo before showing it to prefill the boxes. On a valid OK the
 * assigned object is updated, or a new one is created when none was assigned. The caller reads the
 * result back through ServerInfo after DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SourceCode.ServiceObjectModel.Server.Repository.Information;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	/// <summary>
	/// Asks for the name and the port of a CALRELIO connect server; OK writes them into
	/// ServerInfo, a given one or a new one.
	/// </summary>
	public class frmiNetServer : Form
	{
		private readonly TextBox txtName = new TextBox();
		private readonly TextBox txtPort = new TextBox();
		private ServiceObjectModelServerInformation _serverInfo;

		public frmiNetServer()
		{
			Text = "CALRELIO connect Server";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(320, 110);

			Label lblName = new Label();
			lblName.Text = "Server:";
			lblName.SetBounds(10, 12, 80, 18);
			txtName.Name = "txtName";
			txtName.SetBounds(100, 10, 210, 20);
			Label lblPort = new Label();
			lblPort.Text = "Port:";
			lblPort.SetBounds(10, 42, 80, 18);
			txtPort.Name = "txtPort";
			txtPort.SetBounds(100, 40, 80, 20);

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.SetBounds(154, 76, 75, 23);
			btnOK.Click += btnOK_Click;
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(235, 76, 75, 23);

			Controls.AddRange(new Control[] { lblName, txtName, lblPort, txtPort, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		public ServiceObjectModelServerInformation ServerInfo
		{
			get { return _serverInfo; }
			// Setting the property prefills both boxes from the value, or clears them for null.
			// The boxes are not read again until OK is pressed.
			set
			{
				_serverInfo = value;
				txtName.Text = (value == null) ? "" : value.Name;
				txtPort.Text = (value == null) ? "" : Convert.ToString(value.Port);
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			long port;
			// Rejects a blank name, a port that is not a whole number, and a zero or negative
			// port. For example, ' 8080 ' parses to 8080 after trimming, while 'abc' or '0' shows
			// the error and keeps the dialog open.
			if (txtName.Text.Trim().Length == 0 || !long.TryParse(txtPort.Text.Trim(), out port) || port <= 0)
			{
				MessageBox.Show("Please enter the server name and a port number.", Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (_serverInfo == null)
				_serverInfo = new ServiceObjectModelServerInformation();
			_serverInfo.Name = txtName.Text.Trim();
			_serverInfo.Port = port;
			DialogResult = DialogResult.OK;
		}
	}
}
