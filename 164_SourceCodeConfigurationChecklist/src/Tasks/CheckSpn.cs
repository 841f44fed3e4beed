/*
 * Verifies that a service principal name is registered to the configured account SID and, if
 * asked, that the account has the required delegation level, then offers to repair what it found.
 * OnLoad reads the spn, sid and delegate attributes, which switch the two checks on, along with
 * optional message overrides that fall back to resource strings. OnValidate records its findings
 * in shared fields (the chosen failure message, the SPNs to remove and the two fix flags) before
 * creating a MyResult. MyResult.GenerateView reads those fields to build the message, the action
 * list and the Repair button. OnRepair acts on the same fields and then validates again.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.Tasks.Kerberos;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Xml;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <seealso cref="SourceCode.Configuration.Checklist.Model.Task" />
	public class CheckSpn : Task
	{
		#region Private/protected members
		protected List<string> _invalidAccounts = new List<string>();
		/// <summary>
		/// SPNs currently held for _spn, collected on a wrong-account or duplicate failure; each is
		/// listed as a removal step, and a non-empty list makes OnRepair remove the SPNs first.
		/// </summary>
		protected List<string> _duplicates = new List<string>();
		private Resolver _sid;
		private Resolver _spn;
		private bool _checkDelegation;
		private bool _checkSpn;
		private DelegationLevels _delegationRequirement;
		/// <summary>
		/// Set when the SPN is missing, duplicated or held by the wrong account; makes OnRepair
		/// create the SPN and then apply the delegation setting.
		/// </summary>
		protected bool _fixAddSpn;
		/// <summary>
		/// Set when the account lacks the required delegation; OnRepair then only applies the
		/// delegation setting.
		/// </summary>
		protected bool _fixDelegation;
		protected SourceCode.Configuration.Checklist.Resolvers.Resolver _successMessage;
		protected SourceCode.Configuration.Checklist.Resolvers.Resolver _failureMessagePrivalage;
		/// <summary>
		/// Points at one of the specific failure resolvers below, picked by the last OnValidate
		/// run; GenerateView formats this one.
		/// </summary>
		protected SourceCode.Configuration.Checklist.Resolvers.Resolver _failureMessage;
		protected SourceCode.Configuration.Checklist.Resolvers.Resolver _failureMessageUnknown;
		protected SourceCode.Configuration.Checklist.Resolvers.Resolver _failureMessageMissing;
		protected SourceCode.Configuration.Checklist.Resolvers.Resolver _failureMessageDuplicate;
		protected SourceCode.Configuration.Checklist.Resolvers.Resolver _failureMessageDelegation;
		protected SourceCode.Configuration.Checklist.Resolvers.Resolver _failureMessageWrongAccount;
		protected string _unknownReason;
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the SID
		/// </summary>
		/// <value>
		/// The sid.
		/// </value>
		public Resolver Sid { get => _sid; set => _sid = value; }
		/// <summary>
		/// Gets or sets the SPN
		/// </summary>
		/// <value>
		/// The SPN.
		/// </value>
		public Resolver Spn { get => _spn; set => _spn = value; }
		/// <summary>
		/// Gets or sets a value indicating whether [check delegation].
		/// </summary>
		/// <value>
		///   <c>true</c> if [check delegation]; otherwise, <c>false</c>.
		/// </value>
		public bool CheckDelegation { get => _checkDelegation; set => _checkDelegation = value; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance is check SPN.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is check SPN; otherwise, <c>false</c>.
		/// </value>
		public bool IsCheckSpn { get => _checkSpn; set => _checkSpn = value; }
		/// <summary>
		/// Gets or sets the delegation requirement.
		/// </summary>
		/// <value>
		/// The delegation requirement.
		/// </value>
		private DelegationLevels DelegationRequirement { get => _delegationRequirement; set => _delegationRequirement = value; }
		#endregion

		protected override void OnValidate()
		{
			// Clear the previous run's findings so a message or repair from an earlier failure
			// does not carry over.
			_fixAddSpn = false;
			_fixDelegation = false;
			_unknownReason = null;

			string sid = _sid.ToString();
			NTAccount user = null;
			// The account name is needed only for the delegation lookup. This and the SID read
			// above run before the try block, so a missing sid attribute or a SID that cannot be
			// translated throws out of OnValidate rather than producing a failure result.
			if (_checkDelegation)
				user = (NTAccount)new SecurityIdentifier((string)_sid).Translate(typeof(NTAccount));
			_duplicates.Clear();
			try
			{
				if (_checkSpn)
				{
					// ValidateSPN yields the SPN's holder; if its SID string differs from the
					// configured one, every current holder is recorded for removal and the SPN is
					// flagged to be added to the right account.
					if (SpnTools.ValidateSPN(_spn).Value != sid)
					{
						_failureMessage = _failureMessageWrongAccount;
						_duplicates.AddRange(SpnTools.GetSPNs(_spn));
						_fixAddSpn = true;
						new MyResult(this, false);
						return;
					}
				}
				if (_checkDelegation)
				{
					// The AND keeps only the flags the account shares with the requirement; zero
					// means none are present, e.g. a requirement with one flag set, checked
					// against an account reporting only other flags, fails.
					if ((SpnTools.DelegationOfSPN(user.Value) & _delegationRequirement) == 0)
					{
						_fixDelegation = true;
						_failureMessage = _failureMessageDelegation;
						new MyResult(this, false);
						return;
					}
				}
				// Reached only when every enabled check passed; with neither check enabled this is
				// also a pass.
				new MyResult(this, true);
			}
			catch (ServicePrincipalNameException ex)
			{
				// Each known reason picks its message and repair; Unknown sets no fix flag, so no
				// Repair button is offered.
				switch (ex.FailureReason)
				{
					case ServicePrincipalNameFailure.DoesNotExist:
						_failureMessage = _failureMessageMissing;
						_fixAddSpn = true;
						break;

					case ServicePrincipalNameFailure.Duplicate:
						_failureMessage = _failureMessageDuplicate;
						_duplicates.AddRange(SpnTools.GetSPNs(_spn));
						_fixAddSpn = true;
						break;

					case ServicePrincipalNameFailure.Unknown:
						_failureMessage = _failureMessageUnknown;
						_unknownReason = ex.Message;
						break;
				}
				new MyResult(this, false);
			}
			catch (Exception ex)
			{
				_failureMessage = _failureMessageUnknown;
				_unknownReason = ex.Message;
				new MyResult(this, false);
			}
		}

		private class MyResult : Result
		{
			public MyResult(Task parent, bool success)
				: base(parent, success)
			{
				Initialize();
			}

			/// <summary>
			/// Returns false when the lookup throws, or when Domainusercheck is on and the current
			/// user is in neither Domain Users nor Domain Admins (SDDL aliases DU and DA); with the
			/// check off it returns true.
			/// </summary>
			private bool userIsDomainAdmin()
			{
				try
				{
					var admin = System.Environment.UserName + "@" + System.Environment.UserDomainName;
					System.Threading.Thread.GetDomain().SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.NoPrincipal);
					string username = "";
					if (admin.Split('\\').Length > 1)
					{
						username = admin.Split('\\')[1] + "@" + admin.Split('\\')[0];

					}
					else
					{
						username = admin;
					}

					if (Instances.SC_Product.Domainusercheck)
					{
						WindowsPrincipal windowsPrincipal = new System.Security.Principal.WindowsPrincipal(new System.Security.Principal.WindowsIdentity(username));
						if (!windowsPrincipal.IsInRole(new SecurityIdentifier("DU")) && !windowsPrincipal.IsInRole(new SecurityIdentifier("DA")))
						{
							return false;
						}
					}
				}
				catch
				{
					return false;
				}

				return true;
			}
			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				CheckSpn task = (CheckSpn)Parent;

				// In every message, {0} is the SPN and {1} is this friendly account name.
				string sidString = AccountControl.FriendlyName(task._sid);
                

                if (IsSuccess)
				{
					view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText(string.Format(task._successMessage.ToString(), task._spn, sidString));
				}
				else
				{
					// Users who fail the membership check see the failure with the privilege message
					// and no repair option.
					if (!userIsDomainAdmin())
					{
						view.CreateText(Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
						view.CreateText(string.Format(task._failureMessagePrivalage.ToString(), task._spn, sidString));
					}
					else
					{
						if (IsWarning)
							view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
						else
							view.CreateText(Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
						view.CreateText(string.Format(task._failureMessage.ToString(), task._spn, sidString));

						// Steps are listed in the order OnRepair performs them: remove each
						// recorded SPN, add the SPN, then set delegation, which also follows an
						// add.
						view.CreateText(string.Format(TaskResources.Spn_Actions));
						IList list = view.CreateSequenceList();
						if (task._duplicates.Count > 0)
						{
							foreach (string s in task._duplicates)
							{
								list.Add(string.Format(TaskResources.Spn_Remove, s));
							}
						}
						if (task._fixAddSpn)
							list.Add(string.Format(TaskResources.Spn_Add, task._spn));
						if (task._fixAddSpn || task._fixDelegation)
							list.Add(string.Format(TaskResources.Spn_DelegationFix, task._spn));

						IButtonList buttonlist = view.CreateButtonList();
						// Repair is offered only when an add or delegation fix is pending; a
						// wrong-account or duplicate failure always sets the add flag.
						CanRepair = task._fixAddSpn | task._fixDelegation;
						if (CanRepair)
							buttonlist.Add(Resources.Repair, task.Repair);
					}
				}
			}
		}

		protected override void OnRepair()
		{
			try
			{
				// Existing SPNs are removed before the new one is created, so the name is not left
				// registered twice.
				if (_duplicates.Count > 0)
					SpnTools.RemoveSPNs(_spn);

			}
			catch (Exception ex)
			{
				// Each step has its own handler: the first exception is reported as an
				// ExceptionResult, and the remaining steps and the revalidation are skipped.
				new ExceptionResult(this, ex);
				return;
			}
			try
			{
				if (_fixAddSpn)
					SpnTools.CreateSPN(_spn, _sid);

			}
			catch (Exception ex)
			{
				new ExceptionResult(this, ex);
				return;
			}
			try
			{
				// Runs after an add as well, so a newly created SPN also gets the configured
				// delegation level.
				if (_fixDelegation || _fixAddSpn)
					SpnTools.SetSPN(_spn, _delegationRequirement);

			}
			catch (Exception ex)
			{
				new ExceptionResult(this, ex);
				return;
			}
			// Revalidating recomputes the flags and produces a new result showing the state after
			// repair.
			Validate();
		}

		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);

			XmlAttribute spn = element.SelectSingleNode("@spn") as XmlAttribute;
			XmlAttribute delegate_ = element.SelectSingleNode("@delegate") as XmlAttribute;
			XmlAttribute sid = element.SelectSingleNode("@sid") as XmlAttribute;

			// Each message attribute is optional; the resource string is used when it is absent.
			_failureMessagePrivalage = new Resolver(element.SelectSingleNode("@auth-error", mgr) as XmlAttribute, TaskResources.Spn_AuthError);

			_successMessage = new Resolver(element.SelectSingleNode("@success", mgr) as XmlAttribute, TaskResources.Spn_Success);
			_failureMessageUnknown = new Resolver(element.SelectSingleNode("@unknown", mgr) as XmlAttribute, Resources.EX_Unknown);
			_failureMessageMissing = new Resolver(element.SelectSingleNode("@missing", mgr) as XmlAttribute, Resources.Ex_SPNNotFound);
			_failureMessageDuplicate = new Resolver(element.SelectSingleNode("@duplicate", mgr) as XmlAttribute, Resources.EX_SPNDuplicate);
			_failureMessageDelegation = new Resolver(element.SelectSingleNode("@delegation", mgr) as XmlAttribute, TaskResources.Spn_Delegation);
			_failureMessageWrongAccount = new Resolver(element.SelectSingleNode("@wrong-account", mgr) as XmlAttribute, TaskResources.Spn_Account);

			if (sid != null)
			{
				_sid = new Resolver(sid);
			}
			// The SPN check runs only when the spn attribute is present.
			if (spn != null)
			{
				_spn = new Resolver(spn);
				_checkSpn = true;
			}

			if (delegate_ != null)
			{
				// Parsed ignoring case; an unknown name makes Enum.Parse throw ArgumentException,
				// and loading fails.
				_delegationRequirement = (DelegationLevels)Enum.Parse(typeof(DelegationLevels), delegate_.Value, true);
				_checkDelegation = true;
			}
		}
	}
}
