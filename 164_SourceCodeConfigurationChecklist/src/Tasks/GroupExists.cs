/*
 * Validates that a configured group name maps to a security identifier. OnLoad resolves the name
 * attribute and falls back to the value carried by a ResolverException. OnValidate attempts the
 * NTAccount-to-SID translation and records the outcome in _groupExists. MyResult reads that flag
 * to choose between the friendly name and the configured name. Repair cannot create the group and
 * only validates again.
 */
using SourceCode.Configuration.Checklist.Model;
using System;
using System.Xml;
using System.Security.Principal;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Properties;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// Reports whether a named group exists, as checked on each validation.
	/// </summary>
	public class GroupExists : Task
	{
		private String _groupName;
		private bool _groupExists = false;

		public String GroupName
		{
			get
			{
				return _groupName;
			}
			set
			{
				_groupName = value;
			}
		}

		#region Task members

		protected override void OnValidate()
		{
			// The group exists when its name, or the account its SID names, resolves to a SID.
			try
			{
				new NTAccount(AccountControl.FriendlyName(_groupName)).Translate(typeof(SecurityIdentifier));
				_groupExists = true;
			}
			catch(SystemException)
			{
				// Translate throws IdentityNotMappedException for an unknown name. That is a
				// SystemException, so the group is marked missing; exceptions outside
				// SystemException are not caught here.
				_groupExists = false;
			}
			new MyResult(this, _groupExists);
		}

		class MyResult : Result
		{
			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				GroupExists groupExists = (GroupExists)Parent;
				// FriendlyName is called again only when the group was found; otherwise the name
				// is shown as loaded.
				string groupName = (groupExists._groupExists) ? AccountControl.FriendlyName(groupExists._groupName) : groupExists._groupName;

				if (IsSuccess)
				{
					view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText(String.Format(TaskResources.GroupExists_Pass, groupName));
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
					view.CreateText(String.Format(TaskResources.GroupExists_Fail, groupName));
				}
			}

			public MyResult(Task parent, bool success)
				: base(parent, success)
			{
				Initialize();
			}
		}

		protected override void OnRepair()
		{
			Validate();
		}

		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);

			try
			{
				_groupName = (string)new Resolver(
					(XmlAttribute)element.SelectSingleNode("@name"));
			}
			catch(ResolverException ex)
			{
				// When resolution fails, the exception's Value becomes the name, so validation
				// still runs on that text.
				_groupName = ex.Value;
				_groupExists = false;
			}
		}

		#endregion
	}
}
