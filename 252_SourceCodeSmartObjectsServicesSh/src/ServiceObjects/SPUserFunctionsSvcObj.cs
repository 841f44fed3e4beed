/*
 * Exposes a SmartObject service object with two read methods that look up users and groups through
 * the host's security manager. Each method runs under WindowsIdentity.Impersonate(IntPtr.Zero),
 * which reverts to the process identity for the duration of the role-provider calls. Each method
 * also fills properties on this same instance and returns it. Properties the lookup does not reach
 * keep their previous values, which are null on a fresh object.
 */
using System;
using System.Linq;
using System.Security.Principal;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using MethodType = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType;
using ParameterAttribute = SourceCode.SmartObjects.Services.ServiceSDK.Attributes.ParameterAttribute;

namespace SourceCode.SmartObjects.Services.SharePointFunctions.ServiceObjects
{
	[ServiceObject("SharePointUsers", "SharePoint Users", "")]
	public class SPUserFunctionsSvcObj
	{
		#region Properties

		[Property("K2Fqn", SoType.Text, "CALRELIO FQN", "")]
		public string K2Fqn { get; set; }

		[Property("SPFqn", SoType.Text, "SP FQN", "")]
		public string SPFqn { get; set; }

		[Property("Name", SoType.Text, "Name", "")]
		public string Name { get; set; }

		[Property("DisplayName", SoType.Text, "DisplayName Name", "")]
		public string DisplayName { get; set; }

		[Property("Email", SoType.Text, "Email", "")]
		public string Email { get; set; }

		[Property("Description", SoType.Text, "Description", "")]
		public string Description { get; set; }

		[Property("Manager", SoType.Text, "Manager", "")]
		public string Manager { get; set; }

		#endregion

		#region Methods

		[Method("GetK2UserFromClaimsLoginName", MethodType.Read, "Get CALRELIO User From Claims Login Name", "",
			new string[] { }, new string[] { }, new[] { "K2Fqn", "Name", "DisplayName", "Email", "Description", "Manager" })]
		public SPUserFunctionsSvcObj GetK2FqnForClaimsUser(
			[Parameter("LoginName", SoType.Text, "Login Name", "")] string loginName)
		{
			// Disposing the context at the end of the using block restores the caller's identity,
			// even if a lookup throws.
			using (WindowsIdentity.Impersonate(IntPtr.Zero))
			{
				// Claims login names are always resolved through the provider registered under the
				// "SP" label.
				var roleProvider = SharePointFunctionsService.SecurityManager.GetRoleProviderContext("SP");
				var user = roleProvider.GetUser(loginName);
				if (user != null)
				{
					// Null or empty values become empty strings, so the returned properties are
					// never null once a user is found.
					K2Fqn = string.IsNullOrEmpty(user.UserID) ? string.Empty : user.UserID;
					Name = string.IsNullOrEmpty(user.UserName) ? string.Empty : user.UserName;
					// The property bag is read by key, and a null entry maps to an empty string.
					DisplayName = user.Properties["DisplayName"] == null
						? string.Empty
						: user.Properties["DisplayName"].ToString();
					Email = user.Properties["Email"] == null ? string.Empty : user.Properties["Email"].ToString();
					// Description is checked by key and by null value.
					Description = user.Properties.Keys.Contains("Description") && user.Properties["Description"] != null
						? user.Properties["Description"].ToString()
						: "";
					Manager = user.Properties["Manager"] == null ? string.Empty : user.Properties["Manager"].ToString();
				}

				return this;
			}
		}

		[Method("GetSPFqnFromK2Fqn", MethodType.Read, "Get SP FQN From CALRELIO FQN", "",
            new string[] { }, new string[] { }, new[] { "SPFqn" })]
		public SPUserFunctionsSvcObj GetSPFqnFromK2User([Parameter("K2Fqn", SoType.Text, "CALRELIO FQN", "")] string k2Fqn)
		{
			using (WindowsIdentity.Impersonate(IntPtr.Zero))
			{
				// The fully qualified name is split so that its label can pick both the role
				// provider and the SharePoint prefix.
				var fqName = new FQName(k2Fqn);
				// The provider is looked up before the empty-label check, so this call also runs
				// when the label is empty.
				var roleProvider = SharePointFunctionsService.SecurityManager.GetRoleProviderContext(fqName.Label);
				string spFqn = null;
				if (!String.IsNullOrEmpty(fqName.Label))
				{
					// User membership is tested before group membership, so a name known as both
					// uses the user map.
					if (roleProvider.GetUser(k2Fqn) != null)
					{
						// The label is matched case-insensitively, and SingleOrDefault throws if
						// more than one key matches.
						spFqn = SharePointFunctionsService.SecurityManager.LabelToUserSPStsRstrMap().SingleOrDefault(
								m => m.Key.Equals(fqName.Label, StringComparison.InvariantCultureIgnoreCase)).Value;
					}
					else if (roleProvider.GetGroup(k2Fqn) != null)
					{
						spFqn = SharePointFunctionsService.SecurityManager.LabelToGroupSPStsRstrMap().SingleOrDefault(
								m => m.Key.Equals(fqName.Label, StringComparison.InvariantCultureIgnoreCase)).Value;
					}

					// When no prefix was found, SPFqn is left untouched. Otherwise, with prefix P
					// and full name N, it becomes "P|N".
					if (spFqn != null)
					{
						SPFqn = spFqn + "|" + fqName.FullName;
					}
				}

				return this;
			}
		}

		#endregion
	}
}
