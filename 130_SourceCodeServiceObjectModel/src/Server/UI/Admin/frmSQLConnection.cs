/*
 * A modal dialog that asks for a SQL Server connection string, with the text box prefilled from
 * the registry getter when it succeeds. OK and Cancel close the dialog through their dialog
 * results, and the caller reads the entry from ConnectionString afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	/// <summary>
	/// Asks for the connection string of the configuration database; it is filled with the one
	/// stored in the registry, if any.
	/// </summary>
	public class frmSQLConnection : Form
	{
		private readonly TextBox txtConnectionString = new TextBox();

		public frmSQLConnection()
		{
			Text = "CALRELIO connect Configuration Database";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(460, 100);

			Label label = new Label();
			label.Text = "SQL Server connection string:";
			label.SetBounds(10, 10, 440, 18);
			txtConnectionString.Name = "txtConnectionString";
			txtConnectionString.SetBounds(10, 32, 440, 20);
			// Any exception from the registry read is swallowed, so the box stays empty and the
			// dialog still opens.
			try
			{
				txtConnectionString.Text = Core.Configuration.Registry.GetSqlConnectionString();
			}
			catch (Exception)
			{
				// No connection string stored yet.
			}

			Button btnOK = new Button();
			btnOK.Text = "OK";
			// With a DialogResult set, a click closes a modally shown form and returns that
			// result, with no click handler.
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(294, 66, 75, 23);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(375, 66, 75, 23);

			Controls.AddRange(new Control[] { label, txtConnectionString, btnOK, btnCancel });
			// Enter presses OK and Escape presses Cancel.
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		public string ConnectionString
		{
			// Surrounding spaces are trimmed; an empty box gives an empty string.
			get { return txtConnectionString.Text.Trim(); }
		}
	}
}
