#region NameSpaces...

using System.Windows;
using System.Windows.Forms;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

using SourceCode.Framework.Design;

#endregion

namespace SourceCode.Workflow.WizardFramework.Authentication
{
	/// <summary>
	/// Static helpers for checking activity events, reading field values and asking for credentials
	/// again after a call fails.
	/// </summary>
	public static class EventAssist
	{
		#region Methods...

		/// <summary>
		/// Names are compared exactly and case-sensitively; an activity with no events gives false.
		/// </summary>
		public static bool EventExists(Activity Activity, string EventText)
		{
			foreach (Event e in Activity.Events)
			{
				if (e.Name == EventText)
					return true;
			}

			return false;
		}


		/// <summary>
		/// This method displays a prompt requesting the correct username/pass to access the K2 server
		/// </summary>
		/// <param name="serviceURL">A string object representing the URL</param>
		/// <param name="credentialCache">A credential cache object that has the user and password</param>
		/// <returns>A DialogResult object to determine the result (OK or Cancel)</returns>
		public static System.Windows.Forms.DialogResult GetCorrectCredentials(string serviceURL, System.Net.CredentialCache credentialCache, string errMsg, bool showErrMsg)
		{
			if (credentialCache == null)
				throw new System.ArgumentNullException("credentialCache");

			// Stays Cancel unless errMsg contains "401" or "access denied" in any letter case,
			// e.g. "Access Denied" opens the dialog.
			System.Windows.Forms.DialogResult result = DialogResult.Cancel;

			// show a dialog box to prompt the user to enter the correct username and password
			if (errMsg.IndexOf("401") > -1 || errMsg.ToLower().Contains("access denied"))
			{
				CredentialsDialog dialog = new CredentialsDialog(serviceURL, credentialCache);
				result = dialog.ShowDialog();

				// After the prompt, the error is shown only if the user cancels it.
				if (result == DialogResult.Cancel)
				{
					if (showErrMsg)
						System.Windows.MessageBox.Show(errMsg);
				}
			}
			else
			{
				// Other errors are never prompted for; they are only shown when showErrMsg is set.
				if (showErrMsg)
					System.Windows.MessageBox.Show(errMsg);
			}

			return result;
		}

		/// <summary>
		/// This method displays a prompt requesting the correct username/pass to access the K2 server
		/// </summary>
		/// <param name="serviceURL">A string object representing the URL</param>
		/// <param name="credentialCache">A credential cache object that has the user and password</param>
		/// <param name="extraInfoTitle">A string object representing the extra info title string</param>
		/// <param name="extraInfoText">A string object representing the extra info string</param>
		/// <returns></returns>
		public static System.Windows.Forms.DialogResult GetCorrectCredentials(string serviceURL, System.Net.CredentialCache credentialCache, string errMsg, bool showErrMsg, string extraInfoTitle, string extraInfoText)
		{
			if (credentialCache == null)
				throw new System.ArgumentNullException("credentialCache");

			// Same rules as the overload above, but with the extra info set before the dialog
			// opens.
			System.Windows.Forms.DialogResult result = DialogResult.Cancel;

			// Access Denied
            if (errMsg.IndexOf("401") > -1 || errMsg.ToLower().Contains("access denied"))
			{
				CredentialsDialog dialog = new CredentialsDialog(serviceURL, credentialCache);
				dialog.ExtraInfoTitle = extraInfoTitle;
				dialog.ExtraInfoText = extraInfoText;
				result = dialog.ShowDialog();

				if (result == DialogResult.Cancel)
				{
					if (showErrMsg)
						System.Windows.MessageBox.Show(errMsg);
				}
			}
			else
			{
				if (showErrMsg)
					System.Windows.MessageBox.Show(errMsg);
			}

			return result;
		}

		/// <summary>
		/// Only the first part is read: a ValueTypePart gives its value as text, and any other part
		/// gives its design-time value.
		/// </summary>
		public static string GetK2Value(K2Field Field)
		{
			if (Field.Parts[0] is ValueTypePart)
				return Field.Parts[0].Value.ToString();
			else
				return Field.Parts[0].DesignTimeValue;
		}
		
		public static string GetSmartObjectServerConnectionString()
		{
			return DesignHelper.GetSmartObjectServerConnectionString();
		}

		#endregion
	}
}
