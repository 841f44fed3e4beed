/*
 * Builds a fixed-size credentials form in code and exposes the typed user name and password
 * through properties. The URL-and-cache constructor shows the service URL as the message and lets
 * OK write a Negotiate credential for that URL into the cache. The message-and-credentials
 * constructor prefills the boxes and, having no cache, stores nothing; the caller reads the values
 * back from UserName and PassWord.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace SourceCode.Workflow.WizardFramework.Authentication
{
	/// <summary>
	/// Asks for a user name and password after a server refused the current ones. Given a
	/// credential cache, OK stores the entered credentials in it for the service URL; a user name
	/// written DOMAIN\user carries its domain.
	/// </summary>
	public class CredentialsDialog : Form
	{
		/// <summary>
		/// Cache entries are stored and replaced under this authentication type only.
		/// </summary>
		private const string AuthenticationType = "Negotiate";

		private readonly string _serviceUrl;
		private readonly CredentialCache _credentialCache;
		private readonly Label _lblMessage = new Label();
		private readonly Label _lblExtraInfo = new Label();
		private readonly TextBox _txtUserName = new TextBox();
		private readonly TextBox _txtPassword = new TextBox();

		public CredentialsDialog(string serviceURL, CredentialCache credentialCache)
			: this(serviceURL)
		{
			_serviceUrl = serviceURL;
			_credentialCache = credentialCache;
		}

		public CredentialsDialog(ref string customMessage, ref string user, ref string password)
			: this(customMessage)
		{
			UserName = user;
			PassWord = password;
		}

		private CredentialsDialog(string message)
		{
			Text = "Credentials";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new System.Drawing.Size(360, 190);

			_lblMessage.SetBounds(12, 12, 336, 20);
			_lblMessage.Text = message;
			_lblExtraInfo.SetBounds(12, 36, 336, 40);
			Label lblUser = new Label { Text = "User name:" };
			lblUser.SetBounds(12, 84, 90, 20);
			_txtUserName.SetBounds(108, 82, 240, 20);
			Label lblPassword = new Label { Text = "Password:" };
			lblPassword.SetBounds(12, 114, 90, 20);
			_txtPassword.SetBounds(108, 112, 240, 20);
			_txtPassword.UseSystemPasswordChar = true;

			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			ok.SetBounds(192, 152, 75, 25);
			// Click runs before the button's DialogResult closes the form, so the cache is already
			// updated when ShowDialog returns OK.
			ok.Click += (s, e) => StoreCredentials();
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(273, 152, 75, 25);
			AcceptButton = ok;
			CancelButton = cancel;

			Controls.AddRange(new Control[] { _lblMessage, _lblExtraInfo, lblUser, _txtUserName, lblPassword, _txtPassword, ok, cancel });
		}

		public string ExtraInfoTitle
		{
			// The title is kept in the label's Tag so the label text can be rebuilt from title and
			// text; for example, title "Server" and text "Access denied" show as two lines, and a
			// null part shows as an empty line.
			get { return _lblExtraInfo.Tag as string; }
			set
			{
				_lblExtraInfo.Tag = value;
				_lblExtraInfo.Text = value + Environment.NewLine + ExtraInfoText;
			}
		}

		private string _extraInfoText;
		public string ExtraInfoText
		{
			get { return _extraInfoText; }
			set
			{
				_extraInfoText = value;
				_lblExtraInfo.Text = ExtraInfoTitle + Environment.NewLine + value;
			}
		}

		public string UserName
		{
			get { return _txtUserName.Text; }
			set { _txtUserName.Text = value; }
		}

		public string PassWord
		{
			get { return _txtPassword.Text; }
			set { _txtPassword.Text = value; }
		}

		private void StoreCredentials()
		{
			if (_credentialCache == null || string.IsNullOrEmpty(_serviceUrl))
				return;

			string user = UserName;
			string domain = string.Empty;
			// Splits at the first backslash: "CORP\jdoe" gives domain "CORP" and user "jdoe", and
			// "a\b\c" gives domain "a" and user "b\c"; without a backslash the domain stays empty.
			int slash = user.IndexOf('\\');
			if (slash > -1)
			{
				domain = user.Substring(0, slash);
				user = user.Substring(slash + 1);
			}

			Uri uri = new Uri(_serviceUrl);
			// CredentialCache.Add throws when an entry for the same URI and type already exists,
			// so any old entry is removed first; Remove does nothing when there is none.
			_credentialCache.Remove(uri, AuthenticationType);
			_credentialCache.Add(uri, AuthenticationType, new NetworkCredential(user, PassWord, domain));
		}
	}
}
