/*
 * Checks that an account, configured as a SID string, holds a given set of file-system rights on a
 * directory, and can grant them. OnLoad reads the account, path, rights list and flags. OnValidate
 * records whether the directory exists, resolves the SID and its friendly name, reads the folder's
 * rights and access rule through Install.Common.Permissions, and builds MyResult. DirectoryExists,
 * FriendlyAccountName and errorMessage are written during validation or repair.
 * MyResult.GenerateView reads them back to pick the message and decide whether to offer Repair.
 * OnRepair writes the rights and validates again only when the write succeeds.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using System;
using System.Xml;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Policy;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using SourceCode.Configuration.Checklist.Properties;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class FileSystemPermissions : Task
	{
		/// <summary>
		/// Cleared at the start of OnValidate and OnRepair, then set by whichever step failed.
		/// GenerateView prints it in red when it is not empty.
		/// </summary>
		private string errorMessage = string.Empty;

		public FileSystemPermissions()
		{
		}

		private string _serviceName;
		private string _path;
		/// <summary>
		/// Set on each OnValidate. GenerateView uses it to choose the missing-directory message,
		/// which comes without a Repair button.
		/// </summary>
		private bool _directoryExists;
		private Resolver _extra;
		private bool _propagate;
		private string _accountName;
		/// <summary>
		/// Set only once the SID translates to an account name. While it is empty, GenerateView
		/// falls back to AccountName.
		/// </summary>
		private string _friendlyAccountName;
		private FileSystemRights _rights;
		private bool _allowSupplementaryRights;
		/// <summary>
		/// Holds the split rights text after OnLoad. OnValidate overwrites it with the names listed
		/// from the Rights value, for tracing.
		/// </summary>
		private string[] _textRights;

		public string ServiceName
		{
			get
			{
				return _serviceName;
			}
			set
			{
				_serviceName = value;
			}
		}

		public string Path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
			}
		}

		public bool DirectoryExists
		{
			get
			{
				return _directoryExists;
			}
			set
			{
				_directoryExists = value;
			}
		}

		public Resolver Extra
		{
			get
			{
				return this._extra;
			}
		}

		public bool Propagate
		{
			get
			{
				return this._propagate;
			}
			set
			{
				this._propagate = value;
			}
		}

		public string AccountName
		{
			get
			{
				return _accountName;
			}
			set
			{
				_accountName = value;
			}
		}

		public string FriendlyAccountName
		{
			get
			{
				return _friendlyAccountName;
			}
			set
			{
				_friendlyAccountName = value;
			}
		}

		public FileSystemRights Rights
		{
			get
			{
				return _rights;
			}
			set
			{
				_rights = value;
			}
		}

		public bool AllowSupplementaryRights
		{
			get { return _allowSupplementaryRights; }
			set { _allowSupplementaryRights = value; }
		}

		#region Task members

		protected override void OnValidate()
		{
			SC_Trace.WriteIndent("Start FileSystemPermissions Validate");
			bool result = false;
			errorMessage = string.Empty;

			// When the directory is missing, result stays false. The view then shows the
			// missing-path text instead of the rights failure.
			DirectoryExists = System.IO.Directory.Exists(Path);

			try
			{
				SC_Trace.Write("Check if directory '{0}' exists.", Path);
				if (DirectoryExists)
				{
					SC_Trace.Write("Directory '{0}' exists.", Path);
					_textRights = ComponentEnumerator.EnumComponents(typeof(FileSystemRights), (int)this.Rights);
					SC_Trace.Write("Rights: '{0}'.", (object[])_textRights);
					var identityReference = (IdentityReference)null;
					try
					{
						// SecurityIdentifier parses only SID string form (S-1-…), so a plain
						// account name throws here. The message, plus any inner message on a new
						// line, becomes errorMessage, and the check fails.
						identityReference = (IdentityReference)new SecurityIdentifier(AccountName);
						SC_Trace.Write("'SecurityIdentifier' for account '{0}' is '{1}'.", AccountName, identityReference);
					}
					catch (Exception ex)
					{
						errorMessage = ex.Message;
						SC_Trace.Write("Error getting 'SecurityIdentifier' for account '{0}'. ", AccountName);
						SC_Trace.Write("Exeption Message: '{0}'.", ex.Message);
						if (ex.InnerException != null)
						{
							errorMessage = errorMessage + Environment.NewLine + ex.InnerException.Message;
							SC_Trace.Write("Inner exception, so appending error message with stack trace.");
							SC_Trace.Write("Appended Error Message: '{0}'.", errorMessage);
						}
						identityReference = (IdentityReference)null;
						SC_Trace.Write("Set 'SecutiryIdentifier' for accout '{0}' equal to null.", AccountName);
					}
					SC_Trace.Write("Check to see if 'SecutiryIdentifier' is null.");
					if (identityReference == (IdentityReference)null)
					{
						SC_Trace.Write("'SecutiryIdentifier' for account '{0}' is null. Return false.", AccountName);
						result = false;
					}
					else
					{
						SC_Trace.Write("'SecutiryIdentifier' for account '{0}' is '{1}'.", AccountName, identityReference);
						SC_Trace.Write("Get 'FriendlyAccountName'.");
						// Translate throws when the SID maps to no account. That exception reaches
						// the outer catch, which fails the check with the exception message.
						IdentityReference identityReference2 = identityReference.Translate(typeof(NTAccount));
						FriendlyAccountName = identityReference2.Value;
						SC_Trace.Write("'FriendlyAccountName' = '{0}'.", FriendlyAccountName);
						SC_Trace.Write("Get file system rights on path '{0}'.", _path);
						FileSystemRights folderPermissions = Install.Common.Permissions.getFolderPermissions(identityReference, _path);
						SC_Trace.Write("File system rights: '{0}'.", folderPermissions.ToString());
						SC_Trace.Write("Get file system access rule on path '{0}'.", _path);
						FileSystemAccessRule fileSystemAccessRule = Install.Common.Permissions.getFileSystemAccessRule(identityReference, _path);
						SC_Trace.Write("File system access rule: '{0}'.", fileSystemAccessRule.ToString());
						SC_Trace.Write("Check to see if the 'rule' is equal to the 'right'.");
						// A Deny rule for the account, as judged by AinB, keeps result false
						// whatever rights are granted. Otherwise the outcome is AinB of the
						// configured Rights against the rights read from the folder.
						if (!Install.Common.Permissions.AinB(AccessControlType.Deny, fileSystemAccessRule.AccessControlType))
						{
							SC_Trace.Write("The 'rule' is not equal to the 'right'.");
							SC_Trace.Write("Set 'result' equal to '{0}'.", result);
							result = Install.Common.Permissions.AinB(_rights, folderPermissions);
						}
					}
				}
				new MyResult(this, result);
			}
			catch (Exception ex2)
			{
				// Any failure after the SID step, such as reading the folder's rules, ends in a
				// failing result that carries the exception message.
				SC_Trace.Write("FileSystemPermission Validate Error.");
				SC_Trace.Write("Exception Message: '{0}'.", ex2.Message);
				errorMessage = ex2.Message;
				new MyResult(this, false);
			}
			SC_Trace.WriteUnindent("End LoopbackDnsCluster Validate");
		}

		class MyResult : Result
		{
			public MyResult(Task parent, bool success)
				: base(parent, success)
			{
				Initialize();
			}

			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				FileSystemPermissions fileSystemPermissions = (FileSystemPermissions)Parent;
				// Prefers the translated name and falls back to the configured SID string when no
				// translation has succeeded.
				string name = !string.IsNullOrEmpty(fileSystemPermissions.FriendlyAccountName) ? fileSystemPermissions.FriendlyAccountName : fileSystemPermissions.AccountName;
				string extra = (string)fileSystemPermissions.Extra;
				string errorMessage = fileSystemPermissions.errorMessage;
				// Rights are listed with EnumComponentsMinimal and localized through
				// FileSystemRightsResources. The text therefore follows the combined flag value
				// rather than the attribute text as written.
				string rights = Localization.FormatList(ComponentEnumerator.EnumComponentsMinimal(typeof(FileSystemRights), (int)fileSystemPermissions.Rights), FileSystemRightsResources.ResourceManager);

				if (IsSuccess)
				{
					view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText(string.Format(TaskResources.FileSystemPermissions_Success, name, rights, fileSystemPermissions.Path));
				}
				else
				{
					if (IsWarning)
					{
						view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
					}
					else
					{
						view.CreateText(Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
					}

					if (!string.IsNullOrEmpty(extra))
					{
						view.CreateText(extra);
					}

					view.CreateText();
					// A missing directory gets its own message and no Repair button, since
					// OnRepair makes no change when the path is missing.
					if (!fileSystemPermissions.DirectoryExists)
					{
						view.CreateText(string.Format(TaskResources.FileSystemPermissions_Fail4, fileSystemPermissions.Path));

						if (!string.IsNullOrEmpty(errorMessage))
						{
							view.CreateText(errorMessage).ForeColor = System.Drawing.Color.Red;
						}
					}
					else
					{
						if (!string.IsNullOrEmpty(errorMessage))
						{
							view.CreateText(errorMessage).ForeColor = System.Drawing.Color.Red;
						}
						view.CreateText(String.Format(TaskResources.FileSystemPermissions_Fail1, name, rights, fileSystemPermissions.Path));
						view.CreateText(string.Format(TaskResources.Important)).IsBold = true;
						view.CreateText(TaskResources.FileSystemPermissions_Fail3);

						view.CreateButtonList().Add(Resources.Repair, new Action(fileSystemPermissions.Repair));
						CanRepair = true;
					}
				}
			}
		}

		protected override void OnRepair()
		{
			SC_Trace.WriteIndent("Start FileSystemPermissions Repair");
			errorMessage = string.Empty;

			SC_Trace.Write("Check to see if directory '{0}' exists.", Path);
			// When the directory is missing, repair only logs it and builds no new result.
			if (System.IO.Directory.Exists(Path))
			{
				SC_Trace.Write("Directory '{0}' exists.", Path);
				// A failed write skips Validate, because OnValidate would clear errorMessage. The
				// failing result built instead keeps the write's exception message for the view.
				if (SetFolderPermissions())
				{
					Validate();
				}
				else
				{
					new MyResult(this, false);
				}
			}
			else
			{
				SC_Trace.Write("Directory '{0}' does not exist.", Path);
			}

			SC_Trace.WriteUnindent("End FileSystemPermissions Repair");
		}

		private bool SetFolderPermissions()
		{
			SC_Trace.WriteIndent("Start SetFolderPermissions");
			bool bRet = false;
			try
			{
				SC_Trace.Write("Get identity reference for account '{0}'.", _accountName);
				// The same SID-string rule as in OnValidate applies: a non-SID account string
				// throws here, and the method returns false with the message kept.
				IdentityReference account = new SecurityIdentifier(_accountName);
				SC_Trace.Write("Set folder permissions '{2}' for account '{0}' on path '{1}'. Propogate = '{3}'.", account, Path, Rights, Propagate);
				Install.Common.Permissions.setFolderPermissions(account, Path, Rights, Propagate);
				bRet = true;
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Error setting folder permissions '{2}' for '{0}' on path '{1}'. Propogate = '{3}'.", _accountName, Path, Rights, Propagate);
				bRet = false;
				errorMessage = ex.Message;
			}
			SC_Trace.WriteUnindent("End SetFolderPermissions");
			return bRet;
		}

		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);

			var xmlNodeFromName = element.SelectSingleNode("@name");
			var xmlNodeFromPath = element.SelectSingleNode("@path");
			var xmlNodeFromRights = element.SelectSingleNode("@rights");
			var xmlNodeFromSupRights = element.SelectSingleNode("@sup");
			var xmlNodeFromPropagate = element.SelectSingleNode("@propagate");

			// The account is resolved unconditionally, unlike the service name, path and rights,
			// which are left unchanged when their attributes are absent.
			_accountName = new Resolver(
				(XmlAttribute)element.SelectSingleNode("@account")).ToString();

			_extra = new Resolver(
				(XmlAttribute)element.SelectSingleNode("@extra"), "");

			// Both sup and propagate are on only for the exact, case-sensitive text "true"; any
			// other value or a missing attribute turns them off.
			if (xmlNodeFromSupRights == null)
			{
				_allowSupplementaryRights = false;
			}
			else
			{
				_allowSupplementaryRights = xmlNodeFromSupRights.Value == "true";
			}

			if (xmlNodeFromName != null)
			{
				_serviceName = xmlNodeFromName.Value;
			}

			if (xmlNodeFromPath != null)
			{
				_path = new Resolver(
					(XmlAttribute)xmlNodeFromPath).ToString();
			}

			if (xmlNodeFromRights != null)
			{
				string xmlNodeText = xmlNodeFromRights.Value;

				// xmlNodeFromRights has values
				// this is to enable multiple rights for a single check
				if (!string.IsNullOrEmpty(xmlNodeText))
				{
					// For example, "Read;Write;" splits into "Read", "Write" and an empty entry
					// that is skipped, giving Rights = Read | Write. Names match
					// case-insensitively, and an unknown name makes Enum.Parse throw out of
					// OnLoad.
					_textRights = xmlNodeText.Split(';');

					// Rights restarts from zero only when the attribute has text. An absent or
					// empty attribute leaves the previous value in place.
					Rights = (FileSystemRights)0;

					foreach (string textRight in _textRights)
					{
						if ((textRight != null) && (textRight.Length > 0))
						{
							Rights |= (FileSystemRights)Enum.Parse(typeof(FileSystemRights), textRight, true);
						}
					}
				}
			}

			if (xmlNodeFromPropagate != null)
			{
				if (xmlNodeFromPropagate.Value == "true")
				{
					this.Propagate = true;
				}
				else
				{
					this.Propagate = false;
				}
			}
			else
			{
				this.Propagate = false;
			}
		}

		#endregion
	}
}
