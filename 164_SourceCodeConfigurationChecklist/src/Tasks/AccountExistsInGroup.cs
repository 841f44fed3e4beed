/*
 * Checks whether a configured account belongs to a configured group and, on request, adds it.
 * OnLoad reads the group and account strings and the local and can-warn flags. OnValidate retries
 * TryValidate, which refreshes groupInfo and userInfo from SID lookups and compares them, then
 * wraps the outcome in MyResult. MyResult.GenerateView reads the same two fields back from the
 * parent to name the account and group, and offers a Repair button on failure. OnRepair uses the
 * fields left by the last validation to add the user's SID to the group's SID, then validates
 * again.
 */
using System;
using System.Xml;
using System.Security.Principal;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using SourceCode.Install.Common.Classes;
using SourceCode.Configuration.Checklist.Properties;

namespace SourceCode.Configuration.Checklist.Tasks
{
	public class AccountExistsInGroup : Task
	{
		/// <summary>
		/// Both fields are refreshed by TryValidate, which sets them to null when the configured
		/// name is empty. OnRepair and GenerateView read whatever the latest validation left here.
		/// </summary>
		private PrincipalInformation groupInfo = new PrincipalInformation();
		private PrincipalInformation userInfo = new PrincipalInformation();

		private bool _accountExists;
		private bool _canWarn;
		private bool _error;
		private bool _groupExists;
		private string _loadedGroup;
		private string _loadedUser;
		private bool _localMachine;

		public AccountExistsInGroup()
		{
			Title = TaskResources.AccountExistsInGroup_Title;
			Identifier = "group";
		}

		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);
			_groupExists = false;
			_accountExists = false;
			_localMachine = false;
			// Any exception while resolving leaves an empty name. PopulateGroupPrincipal and
			// PopulateUserInfo turn an empty name into a null field, so validation fails instead
			// of OnLoad throwing.
			try
			{
				_loadedGroup = new Resolver((XmlAttribute)element.SelectSingleNode("@group")).ToString();
			}
			catch
			{
				_loadedGroup = string.Empty;
			}
			try
			{
				_loadedUser = new Resolver((XmlAttribute)element.SelectSingleNode("@account")).ToString();
			}
			catch (Exception)
			{
				_loadedUser = string.Empty;
			}
			XmlAttribute xmlAttribute = (XmlAttribute)element.SelectSingleNode("@local");
			// Both flags are on only for the exact, case-sensitive text "true". A missing
			// attribute or "True" leaves them off.
			_localMachine = (xmlAttribute != null && xmlAttribute.Value == "true");

			XmlAttribute xmlAttribute2 = (XmlAttribute)element.SelectSingleNode("@can-warn");
			_canWarn = (xmlAttribute2 != null && xmlAttribute2.Value == "true");
		}

		protected override void OnRepair()
		{
			SC_Trace.WriteIndent("Start AccountExistsInGroup Repair");
			// Repair acts only when the last validation produced both principals. Otherwise it
			// logs the reason and still validates again.
			if(userInfo != null && groupInfo != null)
			{
				SC_Trace.WriteIndent("'userInfo' and 'groupInfo' is not null.");
				if (userInfo.Principal != null && groupInfo.Principal != null)
				{
					SC_Trace.Write("'userInfoPrincipal' and 'groupInfoPrincipal' is not null.");
					SC_Trace.Write("Adding userSID '{0}' to groupSID '{1}'.", userInfo.Principal.Sid, groupInfo.Principal.Sid);
					// Membership is changed using the SIDs captured during validation, not the
					// configured names.
					AccountControl.AddUserToGroup(userInfo.Principal.Sid, groupInfo.Principal.Sid);
					SC_Trace.Write("userSID '{0}' added to groupSID '{1}'.", userInfo.Principal.Sid, groupInfo.Principal.Sid);
				}
				else
				{
					SC_Trace.Write("Not going to attempt repair.");
					SC_Trace.Write("Reason: 'userInfoPrincipal' or 'groupInfoPrincipal' is null.");
				}
			}
			else
			{
				SC_Trace.Write("Not going to attempt repair.");
				SC_Trace.Write("Reason: 'userInfo' or 'groupInfo' is null.");
			}
			
			// Runs in both branches, so a new result is built after every repair attempt, whether
			// or not anything was changed.
			Validate();
			SC_Trace.WriteUnindent("End AccountExistsInGroup Repair");
		}

		protected override void OnValidate()
		{
			SC_Trace.WriteIndent("Start AccountExistsInGroup Validate.");

			var started = DateTime.Now;
			var count = 0;
			var result = false;

			// Retries up to 10 times, or until 30 seconds have passed since the first try,
			// stopping at the first success. There is no pause between tries. The clock is checked
			// only before each try: if every try takes 4 seconds, tries start at 0, 4, … 28
			// seconds (eight in all), and the last one ends past 30.
			while ((count < 10) && ((DateTime.Now - started).TotalSeconds < 30) && (!result))
			{
				SC_Trace.Write("Try validate count: {0}", count);
				result = TryValidate(_loadedGroup, _loadedUser);
				count += 1;
			}

			// The result object is built for its effect; no reference to it is kept here.
			new MyResult(this, result);
			SC_Trace.WriteUnindent("End AccountExistsInGroup Validate");
		}

		/// <summary>
		/// Resolves the group name to a SID, then translates that SID back to an account name.
		/// groupInfo therefore stores the system's spelling of the group rather than the configured
		/// text. An exception from GetSid is only logged, leaving tempSid empty.
		/// </summary>
		private void PopulateGroupPrincipal(string loadedGroup)
		{
			string tempSid = string.Empty;
			if (string.IsNullOrEmpty(loadedGroup))
			{
				groupInfo = null;
				return;
			}
			try
			{
				SC_Trace.Write("Try to get the SID for group '{0}'.", loadedGroup);
				tempSid = Install.Common.Permissions.GetSid(loadedGroup);
				SC_Trace.Write("'groupSID' for '{0}' is {1}", loadedGroup, tempSid);
			}
			catch (Exception)
			{
				SC_Trace.Write("Error getting groupSID for '{0}'", loadedGroup);
			}
			if (!string.IsNullOrEmpty(tempSid))
			{
				SecurityIdentifier securityIdentifier = new SecurityIdentifier(tempSid);
				string tempName = securityIdentifier.Translate(typeof(NTAccount)).Value;
				groupInfo = new PrincipalInformation(tempName, tempSid);
			}
		}

		/// <summary>
		/// Unlike the group, the user keeps the configured name exactly as given; only the SID
		/// comes from the lookup. A lookup exception is logged along with its message, and tempSid
		/// stays empty.
		/// </summary>
		private void PopulateUserInfo(string loadedUser)
		{
			string tempSid = string.Empty;
			if (string.IsNullOrEmpty(loadedUser))
			{
				userInfo = null;
				return;
			}
			try
			{
				SC_Trace.Write("Try to get the SID for user '{0}'.", loadedUser);
				tempSid = Install.Common.Permissions.GetSid(loadedUser);
				SC_Trace.Write("SID for '{0}' is '{1}'.", loadedUser, tempSid);
			}
			catch (Exception ex)
			{
				tempSid = string.Empty;
				SC_Trace.Write("Error getting SID for '{0}'.", loadedUser);
				SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
			}
			if (!string.IsNullOrEmpty(tempSid))
			{
				userInfo = new PrincipalInformation(loadedUser, tempSid);
			}
		}

		/// <summary>
		/// Both principals are looked up again on each call, so every retry in OnValidate works
		/// from fresh lookups. It returns false without checking membership when either side is
		/// missing.
		/// </summary>
		private bool TryValidate(string loadedGroup, string loadedUser)
		{
			SC_Trace.Write("Start validating");
			bool check = false;

			PopulateGroupPrincipal(loadedGroup);
			PopulateUserInfo(loadedUser);

			SC_Trace.Write("Check to see if we have both userInfo and groupInfo.");
			if (userInfo == null)
			{
				SC_Trace.Write("userInfo is null. return false.");
				return false;
			}
			if (groupInfo == null)
			{
				SC_Trace.Write("groupInfo is null. return false.");
				return false;
			}
			check = userInfo.IsInRole(groupInfo.Principal);
			SC_Trace.Write("User '{0}' exists in group '{1}'. Result: '{2}'.", loadedUser, loadedGroup, check);
			SC_Trace.Write("End validating");
			return check;
		}

		class MyResult : Result
		{
			/// <summary>
			/// With can-warn set, the base always receives true and a failed check is flagged as a
			/// warning instead. For example, can-warn on with success false gives base(true) and
			/// IsWarning true. Can-warn off with success false gives base(false) and leaves
			/// IsWarning untouched.
			/// </summary>
			public MyResult(Task parent, bool success)
				: base(parent, ((AccountExistsInGroup)parent)._canWarn || success)
			{
				if (((AccountExistsInGroup)Parent)._canWarn)
				{
					IsWarning = !success;
				}
				Initialize();
			}

			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				AccountExistsInGroup accountExists = (AccountExistsInGroup)Parent;
				// Without both principals, the view stops after the base content: no pass or fail
				// text and no Repair button. OnRepair would skip the change under the same
				// conditions.
				if(accountExists.groupInfo == null || accountExists.userInfo == null)
				{
					return;
				}
				if(accountExists.groupInfo.Principal == null || accountExists.userInfo.Principal == null)
				{
					return;
				}
				string groupName = accountExists.groupInfo.AccountName;
				string userName = accountExists.userInfo.AccountName;

				if (IsSuccess)
				{
					view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText(String.Format(TaskResources.AccountExistsInGroup_Pass, userName, groupName));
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
					view.CreateText(String.Format(TaskResources.AccountExistsInGroup_Fail, userName, groupName));
					// Repair is offered only on this failure path, where both SIDs are known.
					view.CreateButtonList().Add(Resources.Repair, new Action(accountExists.Repair));
					CanRepair = true;
				}
			}
		}
	}
}
