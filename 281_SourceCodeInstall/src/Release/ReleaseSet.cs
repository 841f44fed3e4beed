using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Release
{
    /// <summary>
    /// A release set, a collection of different products that make a release of CALRELIO belbera
    /// </summary>
    public class ReleaseSet
    {
        #region Constructors

        /// <summary>
        /// Installed-state checks default to GUID only; an empty name falls back to the friendly
        /// name.
        /// </summary>
        public ReleaseSet(ReleaseId releaseId, string friendlyName, string displayVersion, InstallStateCheck installStateCheck = InstallStateCheck.GuidOnly, string name = "")
        {
            this.ReleaseId = releaseId;
            Products = new Dictionary<ProductType, Product>();
            FriendlyName = friendlyName;
            InstallStateCheck = installStateCheck;
            DisplayVersion = displayVersion;
            // DisplayVersion must parse as System.Version or construction throws.
            InternalVersion = new System.Version(DisplayVersion);
            Name = !string.IsNullOrEmpty(name) ? name : friendlyName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Friendly Name used for displaying information
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Internalized name based upon which product was detected, i.e. "Visual Studio Bundled", "belbera"
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The version of the database, based upon the system.dll file. Determined from a look-up table
        /// </summary>
        public string DatabaseVersion { get; set; }

        /// <summary>
        /// The Sharepoint Version, used for CALRELIO belbera Refresh components
        /// </summary>
        public string SharepointVersion { get; set; }

        /// <summary>
        /// A version used for Internal Comparisons 
        /// </summary>
        public System.Version InternalVersion { get; set; }

        /// <summary>
        /// The Public friendlier release version number
        /// </summary>
        public string DisplayVersion { get; set; }

        /// <summary>
        /// Governs which type of installation checks to perform on each product for a installed/uninstalled determination
        /// </summary>
        public InstallStateCheck InstallStateCheck { get; set; }

        /// <summary>
        /// Products that make this release
        /// </summary>
        public Dictionary<ProductType, Product> Products { get; set; }

        public ReleaseId ReleaseId { get; set; }

        /// <summary>
        /// Returns if the CALRELIO server is installed
        /// </summary>
        public bool ServerInstalled { get { return Products[ProductType.BelbeRa].Components[ComponentType.SERVER].Installed(InstallStateCheck.None); } }


        /// <summary>
        /// Returns if the Site is installed
        /// </summary>
        public bool SiteInstalled { get { return Products[ProductType.BelbeRa].Components[ComponentType.WORKSPACE].Installed(InstallStateCheck.None); } }


        /// <summary>
        /// Gets a list of Installed components
        /// </summary>
        public List<InstallComponent> InstalledComponents
        {
            get
            {

                // Uses each component's cached state, falling back to the release's check type for
                // unchecked components.
                return Products.Values.SelectMany(prod => prod.Components.Values).Where(comp => comp.Installed(InstallStateCheck.None)).ToList();

            }
        }

        #endregion

        #region Methods

        public void AddProduct(Product product)
        {
            product.ParentRelease = this;
            Products.Add(product.ProductType, product);
        }

        public bool Installed()
        {
            // True when any product has at least one installed component.
            return this.Products.Values.Any(product => product.Installed(this.InstallStateCheck));

        }


        public bool ClientComponentsOnlyInstalled()
        {
            Log.Write("Determine if only Client Tools are installed.");

            bool onlyClient = true;
            // Only products that pass the installed check are examined; with none installed this
            // returns true.
            foreach (Product product in Products.Values.ToList().Where(product=>product.Installed(this.InstallStateCheck)))
            {
                //product may install because of one component installing, make sure the whole product installed.


                onlyClient &= product.ClientComponentsOnlyInstalled( this.InstallStateCheck);
                if (!onlyClient)
                {
					Log.Write("Non client component found." );
					Log.Write("Client Components Only Installed: false"  );
                    return false;
                }
            }

			Log.Write("Client Components Only Installed: true");
			return true;
        }

        /// <summary>
        /// Null both when the release does not list the type and when it is not installed.
        /// </summary>
        public Product GetInstalledProduct(ProductType type)
        {
            if (!Products.ContainsKey(type))
            {
                return null;
            }

            if (!Products[type].Installed(InstallStateCheck))
            {
                return null;
            }

            return Products[type];
        }


        public override string ToString()
        {
            string result = $"{FriendlyName}: \n";

            foreach (KeyValuePair<ProductType, Product> entry in Products)
            {
                result += $"\t{entry.Key}: {entry.Value.FriendlyName} {entry.Value.Version} Installed: {entry.Value.Installed(InstallStateCheck)}\n";
                foreach (KeyValuePair<ComponentType, InstallComponent> component in entry.Value.Components)
                {
                    result +=
                        $"\t\t{component.Key}: {component.Value.Name} Installed: {component.Value.Installed(InstallStateCheck)} \n";
                }
            }

            return result;
        }

        #endregion




        public InstallComponent GetComponentByType(string componentTypeString)
        {
            ComponentType componentType;
            Log.Write($"Component Type: {componentTypeString}");

            // Matching ignores case; an unknown name returns null.
            if (!Enum.TryParse(componentTypeString, true, out componentType) )
            {
                return null;
            }

            InstallComponent component = null;
            try
            {
                // Single throws when no component or more than one across all products has this
                // type; both cases are logged and null is returned.
                component = Products.Values.SelectMany(prod => prod.Components.Values).Single(comp => comp.ComponentType == componentType);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not get component by type. Exception: {ex}");
            }

            Log.Write($"Component returned: {component}");

            return component;
        }

    }
}
