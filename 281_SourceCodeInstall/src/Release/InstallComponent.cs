/*
 * Represents one installable component of a product, with its type, its name and its GUID wrapped
 * in braces, and reports whether it is installed. The check is done through
 * InstallCheckingService. The caller picks the strategy, or it comes from the parent product's
 * release. The result is cached until ResetInstallState clears it. ParentProduct must be set
 * before Installed is called, because the checks and the logging read it. Product.AddComponent
 * sets it.
 */
using System;
using System.Collections.Generic;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows.InstallChecking;


namespace SourceCode.Install.Release
{
	public class InstallComponent
	{
		#region Fields

		/// <summary>
		/// Null means the component has not been checked yet. Otherwise it holds the cached result.
		/// </summary>
		private bool? _installed;




		#endregion

		#region Properties


		public ComponentType ComponentType { get; set; }



	    public string Guid { get; set; }



		public string Name { get; set; }


		public Product ParentProduct { get; set; }




		#endregion

		#region Constructors

		public InstallComponent(ComponentType componentType, string name, string guid)
		{
			ComponentType = componentType;
			Name = name;
			Guid = guid;
			// Trim removes every leading and trailing brace. So "abc", "{abc" and "{{abc}}" all
			// become "{abc}".
			Guid = Guid.Trim('{');
			Guid = Guid.Trim('}');
			Guid = "{" + Guid + "}";
			_installed = null;
		}


		#endregion

		#region Methods

		public override string ToString()
		{
			return Name + " ComponentType  " + ComponentType + " " + Guid;
		}

		/// <summary>
		/// Resets the installed state so that it will be checked again. Its state is cached for performance
		/// </summary>
		public void ResetInstallState()
		{
			_installed = null;
		}



		/// <summary>
		/// Checks if the product/component is installed. The type of checking is determined by the ParentProduct.ParentRelease.InstallStateCheck The results are cached in _installed.
		/// </summary>
		/// <returns></returns>
		public bool Installed(InstallStateCheck installStateCheck= InstallStateCheck.None)
		{
			// After a result is cached, later calls return it even if they pass a different
			// installStateCheck. This is why Product.Installed resets the state first.
			if (_installed == null)
			{
				// None means the check uses the setting of the parent release.
				if (installStateCheck == InstallStateCheck.None)
					installStateCheck = ParentProduct.ParentRelease.InstallStateCheck;
				Log.WriteDebug($"installStateCheck: {installStateCheck}");
                Log.WriteDebug($"Parent version: {ParentProduct.Version}");
				Log.WriteDebug($"Parent release version: {ParentProduct.ReleaseVersion}");
				Log.WriteDebug($"Parent release version: {ParentProduct.DisplayVersion}");

                // A strategy that no case below matches leaves the result as false.
                _installed = false;
				switch (installStateCheck)
				{
					case InstallStateCheck.GuidOnly:
						_installed = InstallCheckingService.IsProductInstalledByGUID(this.Guid);
						break;
					case InstallStateCheck.NamePartOnly:
						_installed = InstallCheckingService.IsProductInstalledfromNamePart(new[] { Name });
						break;
					case InstallStateCheck.GuidAndNamePart:
						_installed = InstallCheckingService.IsProductInstalledByGUID(this.Guid) &&
							InstallCheckingService.IsProductInstalledfromNamePart(new[] { Name });
						break;
                    case InstallStateCheck.NamePartWithVersion:
                        // The name is tried with the display version after a space, then with
                        // Version. A match on either counts as installed.
                        _installed = InstallCheckingService.IsProductInstalledfromNamePart(new[] { Name + " " + ParentProduct.DisplayVersion }, true) || 
                            InstallCheckingService.IsProductInstalledfromNamePart(new[] { Name + " " + ParentProduct.Version }, true);
                        break;
                    case InstallStateCheck.VersionOnly:
                        _installed = InstallCheckingService.IsProductInstalledfromVersionOnly(Name, ParentProduct.DisplayVersion);
                        break;
				}
			}
            Log.Write($"{Name} {ParentProduct.Version} installed: {_installed}");

            // The cast is safe because the block above always assigns a value.
            return (bool)_installed;
		}

		#endregion
        /// <summary>
        /// Product.ClientComponentsOnlyInstalled compares an installed component's Name to these
        /// entries by exact match.
        /// </summary>
        public static readonly List<string> ClientComponents = new List<string>
        {
            "CALRELIO for Visual Studio",
            "CALRELIO for Visual Studio Core",
            "CALRELIO for Visual Studio 2010",
            "CALRELIO for Visual Studio 2012",
            "CALRELIO for Visual Studio 2013",
            "CALRELIO for Visual Studio 2015",
            "CALRELIO Package and Deployment",
            "CALRELIO Studio",
            "CALRELIO Core",
            "CALRELIO smartforms Process Wizards",
            "CALRELIO smartforms Control Pack Setup",
            "CALRELIO smartforms Setup Manager",
            "CALRELIO belbera Setup Manager",
            "CALRELIO Setup Manager for SharePoint 2013",
            "CALRELIO Client for SharePoint 2013",
        };
    }
}
