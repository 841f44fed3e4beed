/*
 * Checks whether this machine's computer account in Active Directory has every bit of a configured
 * mask set in its userAccountControl attribute, and reports pass or fail without offering a
 * repair. OnLoad parses the mask from a hex attribute and also reads an optional download link.
 * OnValidate queries the directory and records in CouldNotAccessAD whether the query itself
 * failed. MyResult.GenerateView uses that flag to choose between a "could not determine" message
 * and a "not enabled" message.
 */
#region using

using System;
using System.DirectoryServices;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Xml;

using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
#endregion

namespace SourceCode.Configuration.Checklist.Tasks
{
	class AdUserAccountControl : Model.Task
	{
		/// <summary>
		/// Decimal form of RequiredValueHex. It is filled in OnLoad and used as a bit mask in
		/// OnValidate.
		/// </summary>
		int _requiredValue;

		public Resolvers.Resolver RequiredValueHex {
			get;
			private set;
		}

		public Resolvers.Resolver DownloadURL {
			get;
			set;
		}

		public Resolvers.Resolver DownloadURLText {
			get;
			set;
		}

		public bool CouldNotAccessAD {
			get;
			set;
		}

		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);
			RequiredValueHex = new Resolvers.Resolver(element.SelectSingleNode("@required-value", mgr) as XmlAttribute);
			// The attribute text is parsed as base 16, so "10" becomes 16; text that is not valid
			// hex throws here while loading.
			_requiredValue = Convert.ToInt32(RequiredValueHex, 16);

			//Adding a downloadurl
			DownloadURL = new Resolvers.Resolver(element.SelectSingleNode("@downloadurl", mgr) as XmlAttribute);

			//Adding the text to display for download url
			DownloadURLText = new Resolvers.Resolver(element.SelectSingleNode("@downloadlinktext", mgr) as XmlAttribute);
		}
		protected override void OnValidate()
		{
			SC_Trace.Write("Validating UserAccountControl value: {0}",RequiredValueHex);
			SC_Trace.Write("The decimal equivalent for the value: {0}",_requiredValue);
			// Reset on every validation so that a directory failure from an earlier run does not
			// carry over to the next result.
			CouldNotAccessAD = false;
			bool is_value_set = false;
			string ldapPath = AdTools.GetLdapPathForCurrentUser();
			// With no LDAP path there is nothing to search, so the result is reported as a
			// directory access failure rather than a missing flag.
			if (String.IsNullOrEmpty(ldapPath))
			{
				CouldNotAccessAD = true;
				new MyResult(this, is_value_set);
				return;
			}
			try
			{
				using (DirectoryEntry entry = new DirectoryEntry(ldapPath))
				{
					using (DirectorySearcher searcher = new DirectorySearcher(entry))
					{
						// Matches the computer object whose common name is the local machine name,
						// and loads only the userAccountControl attribute.
						searcher.Filter = "(&(objectClass=computer)(cn=" + Environment.MachineName + "))";
						searcher.PropertiesToLoad.Add("userAccountControl");
						SC_Trace.Write("Filter used to search AD: {0}", searcher.Filter);
						try
						{
							var result = searcher.FindOne();
							// When no computer object is found, is_value_set stays false and
							// CouldNotAccessAD stays false, so the view reports the flag as not
							// enabled.
							if (result != null)
							{
								SC_Trace.Write("Result found for LDAP path: {0}", result.Path);
								if (result.Properties["userAccountControl"] != null)
								{

									// All mask bits must be present. With mask 0x30 (48), a value
									// of 0x38 (56) gives 56 & 48 = 48 and passes, while 0x10 (16)
									// gives 16 and fails. Only the first value of the attribute is
									// read.
									is_value_set = (Convert.ToInt32(result.Properties["userAccountControl"][0]) & _requiredValue) == _requiredValue;
								}
								else
								{
									SC_Trace.Write("No UserAccountControl properties exist for directory entry.");
								}
							}
						}
						catch (Exception ex)
						{
							CouldNotAccessAD = true;
							SC_Trace.Write("Could not retrieve the UserAccountControl value. Exception: {0}", ex.Message);
						}

					}
				}

			}
			catch (Exception ex)
			{
				// Covers failures while building the entry or the searcher; failures of the search
				// itself are caught by the inner handler.
				CouldNotAccessAD = true;
				SC_Trace.Write("Could not query AD for LDAP path. Exception: {0}", ex);
			}
			new MyResult(this, is_value_set);
			SC_Trace.Write("Done validating UserAccountControl");
		}
		protected override void OnRepair()
		{
		}

		class MyResult : Model.Result
		{
			/// <summary>
			/// Repair is switched off for both single and bulk repair, which matches the empty
			/// OnRepair.
			/// </summary>
			public MyResult(Model.Task parent, bool success) : base(parent, success)
			{
				this.IsSuccess = success;
				this.CanRepair = false;
				this.CanRepairAll = false;
				Initialize();
			}
			public override void GenerateView(View.IDataView view)
			{
				base.GenerateView(view);
				AdUserAccountControl tsk = Parent as AdUserAccountControl;
				if (IsSuccess)
				{
					view.CreateText(Properties.Resources.Line1Pass).ForeColor = Color.Green;
					view.CreateText(String.Format("Contrained delegation is enabled for the Active Directory account: {0}", Environment.MachineName));
				}
				else
				{
					view.CreateText(Properties.Resources.Line1Fail).ForeColor = Color.Red;
					if (tsk.CouldNotAccessAD)
					{
						view.CreateText(String.Format("Could not determine if constrained delegation is enabled for Active Directory account: {0}", Environment.MachineName));
					}
					else
					{
						view.CreateText(String.Format("Contrained delegation is not enabled for the Active Directory account: {0}", Environment.MachineName));
					}

				}
				// The failure note is split on the literal token "-newline" and each piece is
				// written as its own line, whether the check passed or failed.
				foreach (var s in Regex.Split(Parent.FailureNote, "-newline"))
				{
					view.CreateText(s);
				}
				// The link is shown only when both the URL and its text were supplied.
				if (!string.IsNullOrEmpty(tsk.DownloadURL) && !string.IsNullOrEmpty(tsk.DownloadURLText))
				{
					view.CreateLink(tsk.DownloadURL, tsk.DownloadURLText);
				}
			}

		}

	}
}
