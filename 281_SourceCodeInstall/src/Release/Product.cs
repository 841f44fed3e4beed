using System.Collections.Generic;
using System.Linq;
using SourceCode.Install.Logging;

// ReSharper disable once CheckNamespace
namespace SourceCode.Install.Release
{
    /// <summary>
    /// An individual product, such as a single ClientPack,  or Server
    /// Normally this is part of the collection ReleaseSet
    /// </summary>
    public class Product
    {

		#region Constructors

		public Product(ProductType productType, string version, string displayVersion, string friendlyName)
		{
			ProductType = productType;
			DisplayVersion = displayVersion;
			// DisplayVersion must parse as System.Version, such as "4.7.0"; otherwise the
			// constructor throws.
			ReleaseVersion = new System.Version(DisplayVersion);
			FriendlyName = friendlyName;
			Components = new Dictionary<ComponentType, InstallComponent>();
			this.Version = version;
		}


		public Dictionary<ComponentType, InstallComponent> Components { get; set; }

        /// <summary>
        /// A friendly Name for this component
        /// </summary>
        public string FriendlyName { get; set; }

        public ReleaseSet ParentRelease { get; set; }

        public ProductType ProductType { get; set; }

        /// <summary>
        /// Given version used for comparisons
        /// </summary>
        public System.Version ReleaseVersion { get; set; }


	    /// <summary>
	    /// Display Version used for informational purposes
	    /// </summary>

	    public string DisplayVersion { get; set; }
	   

	    public string Version { get; set; }


		#endregion

		#region Methods

        /// <summary>
        /// Adds a component to this product
        /// </summary>
        /// <param name="installComponent"></param>
        public void AddComponent(InstallComponent installComponent)
        {
            // Parent is set before insertion because Installed reads it; a second component of the
            // same type makes Add throw after the parent has already been set.
            installComponent.ParentProduct = this;
            this.Components.Add(installComponent.ComponentType, installComponent);
		}


        /// <summary>
        /// returns if this product is installed, based upon the setting InstallStateCheck
        /// </summary>
        /// <returns></returns>
        public bool Installed(InstallStateCheck installStateCheck)
        {

			foreach (InstallComponent component in Components.Values)
            {
                // The cache is cleared so each call looks at the current machine state.
                component.ResetInstallState(); //caching of Installed() causes issues. reset the state each time
				Log.Write("Checking installed: {0}", component.Name);
                if (component.Installed(installStateCheck))
				{
					Log.Write($"Component Installed");
					return true; 
				}
					
			}

            return false;
        }


		/// <summary>
		/// returns if this product has only the client components installed
		/// </summary>
		/// <returns></returns>
		public bool ClientComponentsOnlyInstalled(InstallStateCheck installStateCheck)
		{
			bool onlyClient = true;
			
            // Vacuously true when no component is installed.
            foreach (InstallComponent component in Components.Values.ToList().Where(comp=>comp.Installed(installStateCheck)))
				{
					onlyClient &= InstallComponent.ClientComponents.Contains(component.Name);
					if (!onlyClient) return false;
				}

			return true;
		}

		public override string ToString()
		{
			return this.FriendlyName + " " + ReleaseVersion +" ProductType: " + ProductType;
		}

		#endregion

	}
}
