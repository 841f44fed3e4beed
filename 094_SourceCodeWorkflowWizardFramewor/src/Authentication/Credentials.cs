using System;
using System.Net;

using System.Windows;

using System.Windows.Forms;

namespace SourceCode.Workflow.WizardFramework.Authentication
{		
	/// <summary>
	/// Static helpers that ask again for a user name and password; the constructor keeps no state.
	/// </summary>
	public class Credentials
	{
		#region Constructor...

		public Credentials() { }

		#endregion

		#region Methods...

		/// <summary>
		/// This method displays a prompt requesting the correct username/pass to access the K2 server
		/// </summary>
		/// <param name="serviceURL">A string object representing the URL</param>
		/// <param name="credentialCache">A credential cache object that has the user and password</param>
		/// <param name="webResponse">The HTTPWebResponse object</param>
		/// <returns>A DialogResult object to determine the result (OK or Cancel)</returns>
		public static DialogResult GetCorrectCredentials(string serviceURL, CredentialCache credentialCache, HttpWebResponse webResponse)
		{
			if (credentialCache == null)
				throw new System.ArgumentNullException("credentialCache");

			// Stays Cancel when the status is neither 401 Unauthorized nor 407 Proxy
			// Authentication Required; no dialog is shown in that case.
			DialogResult result = DialogResult.Cancel;

			// show a dialog box to prompt the user to enter the correct username and password
			if ((webResponse.StatusCode == HttpStatusCode.Unauthorized) || 
				(webResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
			{
				CredentialsDialog dialog = new CredentialsDialog(serviceURL, credentialCache);
				result = dialog.ShowDialog();
			}

			return result;
		}

		/// <summary>
		/// This method displays a prompt requesting the correct username/pass to access the K2 server
		/// </summary>
		/// <param name="serviceURL">A string object representing the URL</param>
		/// <param name="credentialCache">A credential cache object that has the user and password</param>
		/// <param name="webResponse">The HTTPWebResponse object</param>
		/// <param name="extraInfoTitle">A string object representing the extra info title string</param>
		/// <param name="extraInfoText">A string object representing the extra info string</param>
		/// <returns></returns>
		public static DialogResult GetCorrectCredentials(string serviceURL, CredentialCache credentialCache, HttpWebResponse webResponse, string extraInfoTitle, string extraInfoText)
		{
			if (credentialCache == null)
				throw new System.ArgumentNullException("credentialCache");

			DialogResult result = DialogResult.Cancel;

			// show a dialog box to prompt the user to enter the correct username and password
			if ((webResponse.StatusCode == HttpStatusCode.Unauthorized) ||
				(webResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
			{
				CredentialsDialog dialog = new CredentialsDialog(serviceURL, credentialCache);
				// The extra info is set before ShowDialog because the modal call blocks until the
				// dialog closes.
				dialog.ExtraInfoTitle = extraInfoTitle;
				dialog.ExtraInfoText = extraInfoText;
				result = dialog.ShowDialog();
			}

			return result;
		}
		
		#region Tests

		/// <summary>
		/// This method displays a prompt requesting the correct username/pass to access the K2 server
		/// </summary>
		/// <param name="webResponse">The HTTPWebResponse object</param>
		/// <returns></returns>
		public static DialogResult GetCredentialsCheck(string siteURL, DialogResult result, HttpWebResponse webResponse, CredentialCache credCache)
		{
			result = GetCorrectCredentials(siteURL, credCache, webResponse);
			return result;
		}

		/// <summary>
		/// This method displays a prompt requesting the correct username/pass to access the K2 server
		/// </summary>
		/// <returns></returns>
		public static System.Windows.Forms.DialogResult GetCredentialsCheck(ref string user, ref string password)
		{
			// Shows the dialog without any status check, unlike the overloads above.
			string customMessage = String.Empty;
			CredentialsDialog dialog = new CredentialsDialog(ref customMessage, ref user, ref password);
			System.Windows.Forms.DialogResult result = dialog.ShowDialog();
			// Read back from the dialog whatever the result, so this also happens after Cancel.
			user = dialog.UserName;
			password = dialog.PassWord;

			return result;
		}
		
		#endregion
		
		#endregion
		
	}
}
