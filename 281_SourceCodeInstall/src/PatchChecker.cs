using System; using System.Collections.Generic;
using SourceCode.Install.Logging;
using SourceCode.Install.Release;
using SourceCode.Install.Windows;

namespace SourceCode.Install
{
    /// <summary>
    /// Reached only through the lazily created Instace property; creation is not locked, so first
    /// use from several threads can build more than one instance.
    /// </summary>
    public class PatchChecker
    {
        /// <summary>
        /// A key-value pair collection of the products and their dependant products.
        /// </summary>
        readonly Dictionary<ProductType, ProductType> _dependantProducts;

        #region Private Methods

        /// <summary>
        /// A private constructor for the PatchChecker class. 
        /// </summary>
        private PatchChecker()
        {
            MinimumPatchableVersions = new Dictionary<ProductType, string>();
            // BelbeRa is mapped to itself, so a lookup for any other product type throws
            // KeyNotFoundException.
            _dependantProducts = new Dictionary<ProductType, ProductType>
            {
                {ProductType.BelbeRa, ProductType.BelbeRa},
            };
        }

        #endregion

        #region Private and public properties and variables

        private static PatchChecker _instance;

        /// <summary>
        /// Instance of the PatchChecker class.
        /// </summary>
        public static PatchChecker Instace { get { return _instance ?? (_instance = new PatchChecker()); } }

        /// <summary>
        /// The minimum version range of the products that can be patched. This is the minimum version that the product can 
        /// be upgraded to.
        /// </summary>
        public Dictionary<ProductType, string> MinimumPatchableVersions { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets the minimum patchable version of BelbeRa
        /// </summary>
        /// <param name="bpVersion"></param>
        public void SetMinimumPatchableVersions(string bpVersion)
        {

            // Clearing first lets this be called repeatedly without Add throwing on an existing
            // key.
            MinimumPatchableVersions.Clear(); //clear them first just to avoid dupe key errors
            MinimumPatchableVersions.Add(ProductType.BelbeRa, bpVersion);
        }

        /// <summary>
        /// Checks whether a package can be patched based on the current release. This only checks if a product is of the right
        /// version to allow for patching, doesn't check for upgrades. Upgrade checking is performed by the installer code.
        /// </summary>
        /// <param name="product">The product type.</param>
        /// <param name="currentRelease">The current release to compare against.</param>
        /// <param name="nonCompliantProduct">The product that is non-complaint and preventing the product from continuing with the patch process.</param>
        /// <param name="dependantRequiredVersion">That dependent product's required updated version that that is found to be the version that's preventing the install from continuing.</param>
        /// <returns>A bool value representing whether a patch can be applied. True if it can, False if it cannot.</returns>
        public bool CanPatch(ProductType product, string currentRelease, ref string nonCompliantProduct, ref string dependantRequiredVersion)
        {
            Log.Write("Checking patch compatibility with installed versions of CALRELIO products.");
            Log.Write("Product type: {0}", product);
            Log.Write("Current release: {0}", currentRelease);
            // SetMinimumPatchableVersions must have run first, or this lookup throws
            // KeyNotFoundException.
            Log.Write("Minimum BelbeRa patch-able version: {0}", MinimumPatchableVersions[ProductType.BelbeRa]);

            var retVal = false;

            // For All, only nonCompliantProduct is set; dependantRequiredVersion keeps whatever
            // the caller passed in.
            if (product == ProductType.All)
            {
                retVal = CanPatchAll(currentRelease, ref nonCompliantProduct);
            }
            else
            {
                bool dependantUpdated;
                retVal = CanPatchProduct(product, currentRelease, true, out dependantUpdated, out dependantRequiredVersion);
                // A failure with an outdated dependant names the dependant; any other failure
                // names the product itself.
                if (!retVal && !dependantUpdated)
                    nonCompliantProduct = VersionData.ProductFriendlyNames[_dependantProducts[product]];
                else if (!retVal)
                    nonCompliantProduct = VersionData.ProductFriendlyNames[product];
            }

            Log.Write("Done checking patch compatibility. Can Patch: {0}", retVal);
            return retVal;
        }

        /// <summary>
        /// Checks whether ALL the CALRELIO products in a package can be patched.
        /// </summary>
        /// <param name="currentRelease">The current release.</param>
        /// <param name="nonCompliantProduct">A non compliant product that is stopping the patch from continuing.</param>
        /// <returns>A bool value representing whether a patch can be applied. True if it can, False if it cannot.</returns>
        bool CanPatchAll(string currentRelease, ref string nonCompliantProduct)
        {
            Log.Write("Start checking if CALRELIO can be patched.");

            bool dependantUpdated;
            string dependantRequiredVersion; 

            //CALRELIO components
            if (!CanPatchProduct(ProductType.BelbeRa, currentRelease, false, out dependantUpdated, out dependantRequiredVersion))
            {
                nonCompliantProduct = VersionData.ProductFriendlyNames[ProductType.BelbeRa];
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks whether the specified CALRELIO product can be patched with the specified patch package.
        /// </summary>
        /// <param name="productType">Type of the product to check.</param>
        /// <param name="currentRelease">The current product's release.</param>
        /// <param name="productOnly">True if the check should be performed for that product only, false if for all the products included in the patch package.</param>
        /// <param name="dependantUpdated">True or false value whether the dependent product is updated.</param>
        /// <param name="dependantRequiredVersion">That dependent product's required updated version that that is found to be the version that's preventing the install from continuing.</param>
        /// <returns>A bool value representing whether a patch can be applied. True if it can, False if it cannot.</returns>
        bool CanPatchProduct(ProductType productType, string currentRelease, bool productOnly, out bool dependantUpdated, out string dependantRequiredVersion)
        {
            Log.Write("Start checking if CALRELIO {0} can be patched.", productType.ToString());

            dependantRequiredVersion = string.Empty;

            //Check if a dependant product is updated before a patch can be applied.
            dependantUpdated = true;
            // BelbeRa has no dependant, so it always counts as updated.
            if (productOnly && productType != ProductType.BelbeRa)
            {
                var parentProductType = _dependantProducts[productType];
                Log.Write("Check if dependent product, CALRELIO {0}, is updated.", parentProductType.ToString());
                string dependantInstalled = VersionData.GetInstalledProduct(parentProductType) != null ? VersionData.GetInstalledProduct(parentProductType).ReleaseVersion.ToString() : string.Empty;
                Log.Write("The dependent product's installed version is: {0}", dependantInstalled);
                // The release id must resolve and that release must list the parent product, or
                // this lookup throws.
                dependantRequiredVersion = VersionData.Releases[VersionData.GetReleaseId(currentRelease)].Products[parentProductType].ReleaseVersion.ToString();
                Log.Write("The dependent product's required version is: {0}", dependantRequiredVersion);
                // An exact string match is required, so a newer installed dependant also counts as
                // not updated.
                dependantUpdated = dependantInstalled == dependantRequiredVersion;              
            }

            var retVal = true;
            
            //Only continue with running checks on current product if the dependant products was found to be updated. If it wasn't found to be
            //updated we won't be able to update the current product.
            if (dependantUpdated)
            {
                if (productType != ProductType.BelbeRa)
                {
                    Log.Write("The dependent product is updated to the latest version.");
                }
                string installedVersion = VersionData.GetInstalledProduct(productType) != null ? VersionData.GetInstalledProduct(productType).ReleaseVersion.ToString() : string.Empty;
                string currentRelVersion = VersionData.Releases[VersionData.GetReleaseId(currentRelease)].Products[productType].ReleaseVersion.ToString();
                //Only continue with version comparisons if the installed version is not empty. If BelbeRa is not installed it cannot be patched.
                if (!string.IsNullOrEmpty(installedVersion))
                {
                    // The installed version must be above the minimum and no higher than this
                    // release's version; with a minimum of 1.0 and a release of 4.7, 4.6 passes
                    // while 1.0 and 4.8 fail.
                    retVal = VersionChecker.IsValidUpgradePath(installedVersion, VersionChecker.VersionCompare.After, MinimumPatchableVersions[productType]) &&
                             VersionChecker.IsValidUpgradePath(installedVersion, VersionChecker.VersionCompare.BeforeOrFrom, currentRelVersion);
                    
                }
                else if (string.IsNullOrEmpty(installedVersion) && productType == ProductType.BelbeRa)
                {
                    retVal = false;
                }

                if (!retVal)
                    Log.Write("CALRELIO {0} is not updated to the minimum required version of: {1}. Cannot continue with patching.", productType.ToString(), MinimumPatchableVersions[productType]);
            }
            else
            {
                retVal = false;
                Log.Write("The product that CALRELIO {0} depends on needs to be updated to the latest version for CALRELIO {0} to be patched.", productType.ToString());
            }
            

            Log.Write("Done checking if CALRELIO {0} can be patched. Can patch: {1}", productType.ToString(), retVal);
            return retVal;
        }
        #endregion
    }

}
