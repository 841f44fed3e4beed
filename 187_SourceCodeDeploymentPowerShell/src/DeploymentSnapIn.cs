using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Management.Automation.Runspaces;

using sysMan= System.Management.Automation;

namespace SourceCode.Deployment.PowerShell
{
	/// <summary>
	/// Represents the class that is used for registering the CALRELIO Service Powershell Snap-in
	/// </summary>
	[System.ComponentModel.DesignerCategory("code")]
	[RunInstaller(true)]
	public class DeploymentSnapIn : sysMan.CustomPSSnapIn
	{
		#region Fields (4) 

		/// <summary>
		/// Each backing field stays null until its property is first read.
		/// </summary>
		private Collection<CmdletConfigurationEntry> _cmdlets;
		private Collection<FormatConfigurationEntry> _formats;
		private Collection<ProviderConfigurationEntry> _providers;
		private Collection<TypeConfigurationEntry> _types;

		#endregion Fields 

		#region Properties (6) 

		/// <summary>
		/// Gets the description of the snap-in.
		/// </summary>
		public override string Description { get { return "CALRELIO Package and Deployment PowerShell SnapIn"; } }

		/// <summary>
		/// Gets the name of the snap-in.
		/// </summary>
		public override string Name { get { return "SourceCode.Deployment.PowerShell"; } }

		/// <summary>
		/// Gets the vendor of the Windows PowerShell snap-in.
		/// </summary>
		/// <returns>Returns the vendor of the snap-in.</returns>
		/// <PermissionSet>
		///   <IPermission 
		/// 		class="System.Security.Permissions.PermissionSetAttribute"
		/// 		version="1"
		/// 		Unrestricted="true"/>
		/// </PermissionSet>
		public override string Vendor { get { return "CALRELIO"; } }

		/// <summary>
		/// Returns collection of CmdletConfigurationEntry type objects
		/// </summary>
		public override Collection<CmdletConfigurationEntry> Cmdlets
		{
			get
			{
				// Built once on first access and then reused, so later reads return the same
				// collection instance and any entries a caller adds persist. The check is not
				// synchronized.
				if (_cmdlets == null)
				{
					_cmdlets = new Collection<CmdletConfigurationEntry>();
					// All five entries point at the same external help file, so that file must
					// hold help for every cmdlet name registered here; renaming a cmdlet without
					// updating it leaves Get-Help empty for that command.
					_cmdlets.Add(new CmdletConfigurationEntry("Deploy-Package", typeof(DeployPackage),"SourceCode.Deployment.PowerShell.dll-help.xml"));
					_cmdlets.Add(new CmdletConfigurationEntry("Write-DeploymentConfig", typeof(WriteDeploymentConfig), "SourceCode.Deployment.PowerShell.dll-help.xml"));
					_cmdlets.Add(new CmdletConfigurationEntry("Refresh-Package", typeof(RefreshPackage), "SourceCode.Deployment.PowerShell.dll-help.xml"));
					_cmdlets.Add(new CmdletConfigurationEntry("New-Package", typeof(CreatePackage), "SourceCode.Deployment.PowerShell.dll-help.xml"));
					_cmdlets.Add(new CmdletConfigurationEntry("Write-PackageConfig", typeof(WritePackageConfig), "SourceCode.Deployment.PowerShell.dll-help.xml"));
				}

				return _cmdlets;
			}
		}

		/// <summary>
		/// Returns collection of FormatConfigurationEntry type objects
		/// </summary>
		public override Collection<FormatConfigurationEntry> Formats
		{
			get
			{
				// An empty collection rather than null, since the snap-in registers no custom
				// formats.
				if (_formats == null)
					_formats = new Collection<FormatConfigurationEntry>();
				
				return _formats;
			}
		}

		/// <summary>
		/// Returns collection of ProviderConfigurationEntry type objects
		/// </summary>
		public override Collection<ProviderConfigurationEntry> Providers
		{
			get
			{
				// Left empty because the snap-in supplies no providers; it returns an empty
				// collection, never null.
				if (_providers == null)
				{
					_providers = new Collection<ProviderConfigurationEntry>();
				}

				return _providers;
			}
		}

		/// <summary>
		/// Returns collection of TypeConfigurationEntry type objects
		/// </summary>
		public override Collection<TypeConfigurationEntry> Types
		{
		    get
		    {
		        // Left empty because no extended type files are registered.
		        if (_types == null)
		            _types = new Collection<TypeConfigurationEntry>();
		        
                return _types;
		    }
		}

		#endregion Properties 
	}
}
