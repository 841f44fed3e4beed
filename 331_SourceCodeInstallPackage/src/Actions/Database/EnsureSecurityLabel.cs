/*
 * Creates or updates a row in [HostServer].[SecurityLabel] during an install. Check looks the
 * label up by name and skips the action when it already exists, unless Force is set. Execute then
 * runs one insert-or-update statement keyed on that name. The nested Tokens class carries the
 * inputs. When AuthInit or RoleInit is left empty, Tokens builds it from an XML template chosen by
 * the auth provider ID and the machine's domain membership, then resolves the bracketed variables
 * in it. Populate has to fill the tokens before Check or Execute can use them.
 */
#region

using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;

#endregion

namespace SourceCode.Install.Package.Actions.Database
{
	public class EnsureSecurityLabel : AnalyzableAction
	{
		/// <summary>
		/// Holds the bound inputs; Populate fills it, and both Check and Execute read from it.
		/// </summary>
		public readonly Tokens  InputTokens = new Tokens();

		public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

		/// <summary>
		/// Sends an empty string in place of null, so every named parameter in the statements below
		/// has a value.
		/// </summary>
		private static SqlParameter Parameter(string name, string value) => new SqlParameter(name, (object)value ?? string.Empty);

		/// <summary>
		/// Returns true when the action should run. A label with this name already present makes
		/// the result false, but Force then sets it back to true, so Force wins whatever the lookup
		/// found. Example: an existing label with Force=false gives false; the same label with
		/// Force=true gives true.
		/// </summary>
		public override bool Check()
		{
			bool ret = true;

			if(DBQuery.RunQuery("SELECT [SecurityLabelID] FROM [HostServer].[SecurityLabel]" +
			                    " WHERE [SecurityLabelName] = @SecurityLabelName", InputTokens.ConnectionString, 5, true, CommandType.Text,
			                    Parameter("@SecurityLabelName", InputTokens.SecurityLabelName)).Any())
			{
				ret = false;
				Log.Write("Security label already exists.  Skipping.");
			}

			if(InputTokens.Force)
			{
				ret = true;
				Log.Write("Force flag set.  Updating security label.");
			}

			return ret;
		}

		/// <summary>
		/// The existence test and the write run in the same batch. A new name inserts a row with
		/// all seven inputs. An existing name updates the provider IDs, init strings and
		/// DefaultLabel but keeps that row's SecurityLabelID. Errors are not thrown; they are read
		/// back from DBQuery.LastException, and an empty value counts as success.
		/// </summary>
		public override bool Execute()
		{
			DBQuery.RunQuery("IF NOT EXISTS (SELECT [SecurityLabelID] FROM [HostServer].[SecurityLabel] WHERE [SecurityLabelName] = @SecurityLabelName) " +
			                 " BEGIN INSERT INTO [HostServer].[SecurityLabel]  ([SecurityLabelID],  [SecurityLabelName],  [AuthSecurityProviderID],  [AuthInit],  [RoleSecurityProviderID],  [RoleInit],  [DefaultLabel]) " +
			                 " VALUES (@SecurityLabelID,@SecurityLabelName,@AuthSecurityProviderID,@AuthInit,@RoleSecurityProviderID,@RoleInit,@DefaultLabel)" +
			                 " END ELSE BEGIN  UPDATE [HostServer].[SecurityLabel] SET " +
			                 " [SecurityLabelName] = @SecurityLabelName," +
			                 " [AuthSecurityProviderID] = @AuthSecurityProviderID," +
			                 " [AuthInit] = @AuthInit," +
			                 " [RoleSecurityProviderID] = @RoleSecurityProviderID," +
			                 " [RoleInit] = @RoleInit," +
			                 " [DefaultLabel] = @DefaultLabel" +
			                 " WHERE [SecurityLabelName] = @SecurityLabelName" +
			                 " END", InputTokens.ConnectionString, 5, true, CommandType.Text,
			                 Parameter("@SecurityLabelID", InputTokens.SecurityLabelID),
			                 Parameter("@SecurityLabelName", InputTokens.SecurityLabelName),
			                 Parameter("@AuthSecurityProviderID", InputTokens.AuthSecurityProviderID),
			                 Parameter("@AuthInit", InputTokens.AuthInit),
			                 Parameter("@RoleSecurityProviderID", InputTokens.RoleSecurityProviderID),
			                 Parameter("@RoleInit", InputTokens.RoleInit),
			                 Parameter("@DefaultLabel", InputTokens.DefaultLabel));

			if(string.IsNullOrEmpty(DBQuery.LastException))
				return true;

			Log.WriteError($"Exception while adding setting security label: {DBQuery.LastException}");
			return false;
		}

		public override bool Populate(Target target) => InputTokens.Load(target);

		/// <summary>
		/// Inputs for the action, plus the templates used to default AuthInit and RoleInit.
		/// </summary>
		public class Tokens : SqlTokenPayload
		{
			/// <summary>
			/// The empty init element found in the SQL templates. Off the domain it is replaced by
			/// one of the two sections below, and their bracketed names are later resolved from the
			/// variable store.
			/// </summary>
			public const string K2SqlInitSectionAd = "<init />";
			public const string K2SqlInitSectionNonAd = "<init>[K2SQLUMDBSQLSERVERPARSED],[K2SQLUMDBNAME]</init>";
			public const string K2SqlInitSectionAzure = "<init>[K2SQLUMCONNECTIONSTRING]</init>";

			#region Defaults

			private const string DefaultAuthInitSQL = "<AuthInit><init /><login /><implementation assembly=\"SQLUM, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d\" type=\"SQLUM.K2UserManager\" /></AuthInit>";
			public const string DefaultRoleInitSQL = "<roleprovider><init /><login /><implementation assembly=\"SQLUM, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d\" type=\"SQLUM.K2UserManager\" /><properties><user><property name=\"Name\" type=\"System.String\" /><property name=\"Description\" type=\"System.String\" /><property name=\"Email\" type=\"System.String\" /><property name=\"Manager\" type=\"System.String\" /><property name=\"DisplayName\" type=\"System.String\" /></user><group><property name=\"Name\" type=\"System.String\" /><property name=\"Description\" type=\"System.String\" /><property name=\"Email\" type=\"System.String\" /></group></properties></roleprovider>";

			private const string DefaultAuthInitAD = "<AuthInit><Domain>[NETBIOSNAME]</Domain></AuthInit>";
			public const string DefaultRoleInitAD = "<roleprovider><init>ADCache=0;LDAPPath=[NETLDAP];ResolveNestedGroups=False;IgnoreForeignPrincipals=False;IgnoreUserGroups=False;MultiDomain=False;OnlyUseSecurityGroups=False;DataSources=&lt;DataSources&gt;&lt;DataSource Path=\"[NETLDAP]\" NetBiosName=\"[NETBIOSNAME]\" /&gt;&lt;/DataSources&gt;;;</init><login /><implementation assembly=\"ADUM, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d\" type=\"ADUM.K2UserManager2\" /><properties><user><property name=\"Name\" type=\"System.String\" /><property name=\"Description\" type=\"System.String\" /><property name=\"Email\" type=\"System.String\" /><property name=\"Manager\" type=\"System.String\" /><property name=\"SipAccount\" type=\"System.String\" /><property name=\"ObjectSID\" type=\"System.String\" /><property name=\"DisplayName\" type=\"System.String\" /><property name=\"CommonName\" type=\"System.String\" /><property name=\"UserPrincipalName\" type=\"System.String\" /></user><group><property name=\"Name\" type=\"System.String\" /><property name=\"Description\" type=\"System.String\" /><property name=\"Email\" type=\"System.String\" /></group></properties></roleprovider>";

			public const string SSPIProviderGuid = "B4B5D263-6C81-4DCD-A5FE-68E5AC838CDD";
			public const string K2UMProviderGuid = "FC1848E6-23F5-49D8-8C48-9F7B197C80B7";

			/// <summary>
			/// Exact, case-sensitive string match: only SSPIProviderGuid counts as AD.
			/// K2UMProviderGuid and any other value fall through to false, including null or a
			/// lower-case spelling of the SSPI GUID.
			/// </summary>
			public static bool IsAdProvider(string providerId)
			{
				switch(providerId)
				{
					case SSPIProviderGuid: return true;
					case K2UMProviderGuid: return false;
					default: return false;
				}
			}

			#endregion Defaults

			#region Inputs

			[InputParameter("Force")]
			[Default(false)]
			public bool Force { get; set; }

			[InputParameter("SecurityLabelID")]
			[Required]
			public string SecurityLabelID { get; set; }

			[InputParameter("SecurityLabelName")]
			[Required]
			public string SecurityLabelName { get; set; }

			[InputParameter("AuthSecurityProviderID")]
			[Required]
			public string AuthSecurityProviderID { get; set; }

			[InputParameter("AuthInit")]
			public string AuthInit { get; set; }

			[InputParameter("RoleSecurityProviderID")]
			[Required]
			public string RoleSecurityProviderID { get; set; }

			[InputParameter("RoleInit")]
			public string RoleInit { get; set; }

			[InputParameter("DefaultLabel")]
			[Required]
			public string DefaultLabel { get; set; }

			#endregion Inputs

			/// <summary>
			/// Fills AuthInit and RoleInit only when they arrive null or empty; a supplied value is
			/// kept as given and not passed through variable replacement. Always returns true.
			/// </summary>
			protected override bool Load()
			{
				if(string.IsNullOrEmpty(AuthInit))
				{
					if(IsAdProvider(AuthSecurityProviderID))
					{
						AuthInit = DefaultAuthInitAD;
					}
					else
					{
						AuthInit = DefaultAuthInitSQL;

						// Off the domain, the SQL template's "<init />" becomes the non-AD
						// section. Example: with K2UMProviderGuid and no domain, AuthInit holds
						// "<init>[K2SQLUMDBSQLSERVERPARSED],[K2SQLUMDBNAME]</init>" before its
						// variables are replaced.
						if(!NetworkHelper.OnDomain)
							AuthInit = AuthInit.Replace(K2SqlInitSectionAd, K2SqlInitSectionNonAd);
					}

					// Resolves bracketed tokens such as [NETBIOSNAME] or [K2SQLUMDBNAME] against
					// the install variable store.
					AuthInit = VariableStore.Store.Variables.ReplaceVariables(AuthInit);
				}

				if(string.IsNullOrEmpty(RoleInit))
				{
					// The role template is also chosen by AuthSecurityProviderID;
					// RoleSecurityProviderID is not consulted here.
					if(IsAdProvider(AuthSecurityProviderID))
					{
						RoleInit = DefaultRoleInitAD;
					}
					else
					{
						RoleInit = DefaultRoleInitSQL;

						// Unlike AuthInit, the off-domain role section depends on the install
						// type. When IsAppitInstallType is set it uses the connection-string
						// section; otherwise it uses the same server-and-database section as
						// above.
						if(!NetworkHelper.OnDomain)
							RoleInit = RoleInit.Replace(K2SqlInitSectionAd, VariableHelper.IsAppitInstallType ? K2SqlInitSectionAzure : K2SqlInitSectionNonAd);
					}

					RoleInit = VariableStore.Store.Variables.ReplaceVariables(RoleInit);
				}

				return true;
			}
		}
	}
}
