/*
 * Wraps an Active Directory computer object so that it can be found as this type and can read and
 * write attributes that ComputerPrincipal does not expose, including the DNS-style machine name
 * built from its distinguished name.
 */
using System;
using System.DirectoryServices.AccountManagement;

namespace SourceCode.Security.AccountManagement
{
	[DirectoryObjectClass("computer")]
	[DirectoryRdnPrefix("CN")]
	public class ADComputer : ComputerPrincipal, IADComputer
	{
		public ADComputer(PrincipalContext context)
			: base(context)
		{
			
		}

		public ADComputer(PrincipalContext principalContext, string samAccountName, string password, bool enabled)
			: base(principalContext, samAccountName, password, enabled)
		{
		}

		[DirectoryProperty("name")]
		public new string Name
		{
			// Reads the raw "name" attribute through the typed ExtensionGet helper below, and
			// hides the base Name property.
			get { return ExtensionGet<string>("name"); }
		}

		public static new ADComputer FindByIdentity(PrincipalContext principalContext, string computerName)
		{
			return
				(ADComputer) FindByIdentityWithType(principalContext, typeof (ADComputer), computerName);
		}

		public bool HasCustomProperty(string propName)
		{
			// A property counts as present when the directory returns any non-null value array for
			// it, even one with no values in it.
			return ExtensionGet(propName) != null;
		}

		public void SetCustomProperty(string propertyName, Object value)
		{
			ExtensionSet(propertyName, value);
		}

		protected new T ExtensionGet<T>(String name)
		{
			var result = base.ExtensionGet(name);
			// Only the first value of a multi-valued attribute is returned, and null or empty
			// results give default(T).
			if (result != null && result.Length > 0) return (T) result[0];

			return default(T);
		}

		/// <summary>
		///     Returns the Machine name with the fully qualified name of the domain.
		/// </summary>
		public string GetFullyQualifiedName()
		{
			// Builds the domain from every DC= component, matched case-sensitively. For example,
			// "CN=PC1,OU=Srv,DC=corp,DC=local" gives "PC1.corp.local".
			var temp = DistinguishedName.Split(',');
			var domainName = string.Empty;

			foreach (var piece in temp)
			{
				if (piece.StartsWith("DC="))
				{
					var pieceval = piece.Split('=')[1];
					domainName = domainName.Length == 0 ? pieceval : domainName + "." + pieceval;
				}
			}

			return Name + "." + domainName;
		}

		#region IADObject members

		public new IActiveDirectoryObjectProvider ObjectProvider { get; set; }
		string IADObject.DistinguishedName
		{
			get { return DistinguishedName; }
		}

		#endregion
	}
}
