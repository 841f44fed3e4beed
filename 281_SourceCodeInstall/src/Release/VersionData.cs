/*
 * Holds a fixed catalogue of release sets. Each set is a ReleaseSet holding one or more Product
 * objects, and each product lists InstallComponent entries that pair a ComponentType with a
 * display name and an identifier string. Every release property builds its set on first read,
 * stores it in a private static field and returns that same instance afterwards. Releases gathers
 * all of them into one dictionary on its first read, which forces every set to be built.
 * LatestRelease, InstalledRelease and GetInstalledProduct search that dictionary in its
 * enumeration order. InstalledRelease caches its result until ResetInstalledRelease clears it, and
 * GetReleaseId turns a label string into a ReleaseId, falling back to the latest set's ID.
 */
using SourceCode.Install.Logging;
using System.Linq;
using System.Collections.Generic;

namespace SourceCode.Install.Release
{
    /// <summary>The version data for all products.</summary>
    public static class VersionData
    {
        /// <summary>
        /// Computed on every read and never cached. It reads Releases, which fills the dictionary
        /// first if it is empty, and returns the first set in enumeration order whose products all
        /// have a type other than LanguagePack. All returns true for a set with no products, so an
        /// empty set would qualify. The add-only dictionary enumerates in its Add order in
        /// practice, so with the built-in list this is K2_5_0001_1000_1, whose single BelbeRa
        /// product passes at once. LP_4611, LP_4610 and LP_469 are always passed over. If no set
        /// qualified the result would be null.
        /// </summary>
        public static ReleaseSet LatestRelease => Releases.Values.FirstOrDefault(r => r.Products.All(t => t.Value.ProductType != ProductType.LanguagePack));

        /// <summary>
        /// Backing caches for the release properties below, one field per property. Each stays null
        /// until its property is first read, then holds the one instance that both the property and
        /// the Releases dictionary return. Nothing in this class sets these fields back to null, so
        /// changes made to a returned set last for the life of the process.
        /// </summary>
        private static ReleaseSet _k2_5_0001_1000_1;
        private static ReleaseSet _k2_5_0001_1000_0;
        private static ReleaseSet _k2_5_1000_1000_0;
        private static ReleaseSet _k2_5_0000_1000_0;
        private static ReleaseSet _k2_5_0000_0003_0;
        private static ReleaseSet _k2_5_0000_0002_0;
        private static ReleaseSet _k2_5_0000_0001_0;
        /// <summary>
        /// The four caches _k2_4_7_4 to _k2_4_7_1 each back a set with its own ReleaseId. The three
        /// _k2_4_7r fields below them back sets that are all constructed with ReleaseId.K2_4_7.
        /// </summary>
        private static ReleaseSet _k2_4_7_4;
        private static ReleaseSet _k2_4_7_3;
        private static ReleaseSet _k2_4_7_2;
        private static ReleaseSet _k2_4_7_1;
        /// <summary>
        /// The field names use a lower-case r while their properties are K2_4_7R3, K2_4_7R2 and
        /// K2_4_7R1 with an upper-case R.
        /// </summary>
        private static ReleaseSet _k2_4_7r3;
        private static ReleaseSet _k2_4_7r2;
        private static ReleaseSet _k2_4_7r1;
        private static ReleaseSet _k2_4_7;
        /// <summary>
        /// Backs the only platform set whose label, "for Appit 1.4", is not a dotted version
        /// number.
        /// </summary>
        private static ReleaseSet _k2_Appit_14;
        private static ReleaseSet _k2_4611;
        private static ReleaseSet _k2_4610_1;
        private static ReleaseSet _k2_4610;
        private static ReleaseSet _k2_467;
        private static ReleaseSet _k2_468;
        private static ReleaseSet _k2_469;
        /// <summary>
        /// Backs K2_469_nova, which Releases files under the upper-case enum member
        /// ReleaseId.K2_469_NOVA.
        /// </summary>
        private static ReleaseSet _k2_469_nova;

        /// <summary>Used to keep a cached copy of the currently installed release.</summary>
        private static ReleaseSet _installedRelease;

        /// <summary>
        /// Caches for the three language-pack sets. They are built and stored in Releases like
        /// every other set, but LatestRelease and InstalledRelease skip them because their one
        /// product has type LanguagePack. GetInstalledProduct does not skip them.
        /// </summary>
        private static ReleaseSet _lp_469;
        private static ReleaseSet _lp_4610;
        private static ReleaseSet _lp_4611;

        /// <summary>
        /// Created on the first read of ProductFriendlyNames and kept after that. Unlike _releases,
        /// which starts as an empty dictionary, this field starts as null, so its getter tests for
        /// null rather than for a zero count.
        /// </summary>
        private static Dictionary<ProductType, string> _productFriendlyNames;

        /// <summary>
        ///   <para>Retrieves the set of products installed on this server.</para>
        ///   <para>Returns the first release that is installed. If no release is detected, this will return the latest release.</para>
        /// </summary>
        public static ReleaseSet InstalledRelease
        {
            // The getter does the detection lazily. The first read scans, and later reads return
            // the stored set or, if nothing was found, the latest set.
            get
            {
                // The cache is tested against null, not against a separate flag. A scan that finds
                // nothing leaves it null, so every read repeats the full scan until some set
                // reports itself installed. Only a found set stops the repeated scans.
                if (_installedRelease == null)
                {
                    // Walks Releases in enumeration order and keeps the first set that both holds
                    // no LanguagePack product and returns true from Installed(). The language-pack
                    // test is on the left of &&, so Installed() is never called here on LP_4611,
                    // LP_4610 or LP_469. K2_4610_1 comes before K2_4610 and K2_469 before
                    // K2_469_nova in the Add order. If both sets of such a pair report installed,
                    // the earlier one is kept.
                    _installedRelease = Releases.Values.FirstOrDefault(r => r.Products.All(t => t.Value.ProductType != ProductType.LanguagePack) && r.Installed());
                    // Once a set is found, ResetInstallState is called on every component of every
                    // product in it. This happens only after Installed() has already given its
                    // answer. ToList copies the flattened sequence first because ForEach is a List
                    // method. The ?. chain skips the whole step when the scan found nothing. Later
                    // reads return the cached set without repeating the reset.
                    _installedRelease?.Products?.Values?.SelectMany(prod => prod.Components.Values).ToList().ForEach(comp =>
                    comp.ResetInstallState());
                }

                // When the scan found nothing, this returns LatestRelease without storing it. So a
                // machine with the latest set detected and a machine with nothing detected both
                // get the same object from this property.
                return _installedRelease ?? LatestRelease;
            }
        }

        /// <summary>
        /// Clears only the cached result, so the next InstalledRelease read scans Releases again
        /// and calls ResetInstallState on the components of whatever it finds. The per-release
        /// caches and the Releases dictionary are left as they are. This is the one field in the
        /// class that is ever set back to null.
        /// </summary>
        public static void ResetInstalledRelease()
        {
            _installedRelease = null;
        }

        /// <summary>This function will find a specific product type</summary>
        /// <param name="type">The product type to find.</param>
        public static Product GetInstalledProduct(ProductType type)
        {
            // Logs the requested type before searching, so every call writes this line whether or
            // not a product is found.
            Log.Write("Find installed product for: {0}", type);

            // Starts as null so the method returns null when no release answers. Unlike
            // InstalledRelease there is no fallback to the latest set.
            Product product = null;
            // Walks every set in enumeration order, language-pack sets included, and asks each
            // ReleaseSet.GetInstalledProduct in turn. Nothing is cached, so every call walks the
            // dictionary again. For a BelbeRa request, K2_4610_1 is asked before K2_4610 because
            // Releases adds it first. The earlier set's answer wins if both would answer.
            foreach (var release in Releases.Values)
            {
                product = release.GetInstalledProduct(type);
                if (product != null)
                {
                    Log.Write("Found installed release: {0}", product);
                    // break stops at the first non-null answer, so later sets are never asked and
                    // the "found" line is written at most once per call.
                    break;
                }
            }

            // Holds the product from the first answering set, or null if every set returned null.
            return product;
        }

        #region Releases

        /// <summary>
        /// The first set Releases adds. It has one BelbeRa product with seven components and no
        /// SmartForms, ControlPack or K2ForSharePoint product.
        /// </summary>
        public static ReleaseSet K2_5_0001_1000_1
        {
            get
            {
                // Lazy build: the first read constructs the product and the set and stores the set
                // in the field. Every later read returns that stored object, including the read
                // made by Releases. Every release property below follows this same pattern.
                if (_k2_5_0001_1000_1 == null)
                {
                    // The Product arguments are the type, then the same version string twice, then
                    // a display name. The interpolation embeds only a constant, so the name is
                    // fixed text with the version in parentheses.
                    var v = new Product(ProductType.BelbeRa, "5.0001.1000.1", "5.0001.1000.1", $"K2 ({"5.0001.1000.1"})");
                    // These seven components, with the same display names and identifier strings,
                    // make up the whole product in all four single-product 5.x sets. Those four
                    // sets differ only in version strings, SharepointVersion and the last
                    // ReleaseSet argument.
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Site", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    // Every set in this class that has a CLIENT_PD component uses this identifier
                    // string, except K2_468, K2_467 and K2_469_nova, which each carry their own.
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));

                    // The four single-product 5.x sets pass a non-empty final argument and set
                    // DatabaseVersion and SharepointVersion in an object initializer. The
                    // initializer runs after the constructor and before AddProduct. Sets from
                    // K2_5_0000_0003_0 downwards pass an empty string and set neither property.
                    // Here SharepointVersion is 5.0001.1000.0, while the set, its product and
                    // DatabaseVersion all use 5.0001.1000.1.
                    _k2_5_0001_1000_1 = new ReleaseSet(ReleaseId.K2_5_0001_1000_1, $"K2 ({"5.0001.1000.1"})", "5.0001.1000.1", InstallStateCheck.VersionOnly, "K2 Five RTM")
                    {
                        DatabaseVersion = "5.0001.1000.1",
                        SharepointVersion = "5.0001.1000.0",
                    };
                    // One AddProduct call because the set has a single product. Sets with more
                    // products add them in the order platform, SmartForms, then ControlPack if
                    // present, then K2ForSharePoint.
                    _k2_5_0001_1000_1.AddProduct(v);
                }
                // Returns the cached instance, so this property and Releases hand out the same
                // object.
                return _k2_5_0001_1000_1;
            }
        }

        /// <summary>
        /// Second set in the Add order, with the same components and final argument as
        /// K2_5_0001_1000_1. Its version strings end in .0 instead of .1.
        /// </summary>
        public static ReleaseSet K2_5_0001_1000_0
        {
            get
            {
                if (_k2_5_0001_1000_0 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "5.0001.1000.0", "5.0001.1000.0", $"K2 ({"5.0001.1000.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Site", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));

                    // All three version values here, including SharepointVersion, are
                    // 5.0001.1000.0, the same SharepointVersion as K2_5_0001_1000_1. GetReleaseId
                    // maps "5.0001.1000.0" to this set's ID.
                    _k2_5_0001_1000_0 = new ReleaseSet(ReleaseId.K2_5_0001_1000_0, $"K2 ({"5.0001.1000.0"})", "5.0001.1000.0", InstallStateCheck.VersionOnly, "K2 Five RTM")
                    {
                        DatabaseVersion = "5.0001.1000.0",
                        SharepointVersion = "5.0001.1000.0",
                    };
                    // Single product, as in the other three sets of this shape.
                    _k2_5_0001_1000_0.AddProduct(v);
                }
                return _k2_5_0001_1000_0;
            }
        }

        /// <summary>
        /// Third set in the Add order. It has the same seven components as the two 5.0001 sets,
        /// version strings beginning 5.1000, and a different final constructor argument.
        /// </summary>
        public static ReleaseSet K2_5_1000_1000_0
        {
            get
            {
                if (_k2_5_1000_1000_0 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "5.1000.1000.0", "5.1000.1000.0", $"K2 ({"5.1000.1000.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Site", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));

                    // DatabaseVersion and SharepointVersion both equal the set version
                    // 5.1000.1000.0. Releases adds this set after the two 5.0001 sets even though
                    // its second version part is larger. Since LatestRelease takes the first
                    // qualifying set, it is never chosen as latest while K2_5_0001_1000_1 is
                    // listed ahead of it.
                    _k2_5_1000_1000_0 = new ReleaseSet(ReleaseId.K2_5_1000_1000_0, $"K2 ({"5.1000.1000.0"})", "5.1000.1000.0", InstallStateCheck.VersionOnly, "K2 Cloud RTM")
                    {
                        DatabaseVersion = "5.1000.1000.0",
                        SharepointVersion = "5.1000.1000.0",
                    };
                    // Single product again; the components are identical to those above.
                    _k2_5_1000_1000_0.AddProduct(v);
                }
                return _k2_5_1000_1000_0;
            }
        }

        /// <summary>
        /// Fourth and last of the single-product 5.x sets, with version strings 5.0000.1000.0 and
        /// its own final constructor argument.
        /// </summary>
        public static ReleaseSet K2_5_0000_1000_0
        {
            get
            {
                if (_k2_5_0000_1000_0 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "5.0000.1000.0", "5.0000.1000.0", $"K2 ({"5.0000.1000.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Site", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));

                    // No GetReleaseId case matches "5.0000.1000.0", so passing that string returns
                    // LatestRelease's ID. This set is still reachable through Releases or by
                    // reading this property.
                    _k2_5_0000_1000_0 = new ReleaseSet(ReleaseId.K2_5_0000_1000_0, $"K2 ({"5.0000.1000.0"})", "5.0000.1000.0", InstallStateCheck.VersionOnly, "K2 Five RC")
                    {
                        DatabaseVersion = "5.0000.1000.0",
                        SharepointVersion = "5.0000.1000.0",
                    };
                    // Same one-product layout as the three sets above.
                    _k2_5_0000_1000_0.AddProduct(v);
                }
                return _k2_5_0000_1000_0;
            }
        }

        /// <summary>
        /// First of three 5.x sets built in the older layout: a BelbeRa product with twelve
        /// components, a SmartForms product, no DatabaseVersion or SharepointVersion, and an empty
        /// final argument. Compared with the single-product sets, its platform list adds MOSS2010,
        /// WEBDESIGNER2010, MOSS2013, REPORTS and CONFIGURATION.
        /// </summary>
        public static ReleaseSet K2_5_0000_0003_0
        {
            get
            {
                if (_k2_5_0000_0003_0 == null)
                {
                    // The display name becomes "K2 belbera (5.0000.0003.0)".
                    var v = new Product(ProductType.BelbeRa, "5.0000.0003.0", "5.0000.0003.0", $"K2 belbera ({"5.0000.0003.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Site", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    // This SmartForms product has five components and no SERVER_SF entry. The
                    // Appit and 4.6.x SmartForms products start their lists with SERVER_SF. Its
                    // identifier strings are the same ones used by the 4.7 sets and by K2_469,
                    // K2_4610, K2_4610_1, K2_4611 and K2_Appit_14.
                    var k2Sf = new Product(ProductType.SmartForms, "5.0000.0003.0", "5.0000.0003.0", $"K2 smartforms ({"5.0000.0003.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));

                    // Both version strings here are the bare version, whereas the four sets above
                    // pass a display-style name as the second argument. The empty final argument
                    // matches every older set in the class.
                    _k2_5_0000_0003_0 = new ReleaseSet(ReleaseId.K2_5_0000_0003_0, "5.0000.0003.0", "5.0000.0003.0", InstallStateCheck.VersionOnly, "");
                    _k2_5_0000_0003_0.AddProduct(v);
                    // Two AddProduct calls only: this set has no K2ForSharePoint product, while
                    // K2_5_0000_0002_0 and K2_5_0000_0001_0 add one third.
                    _k2_5_0000_0003_0.AddProduct(k2Sf);
                }
                return _k2_5_0000_0003_0;
            }
        }

        /// <summary>
        /// Three products: the platform, SmartForms and K2ForSharePoint. It differs from
        /// 5.0000.0003.0 by the extra SharePoint product and by the display names "K2 belbera
        /// Server" and "K2 Workspace".
        /// </summary>
        public static ReleaseSet K2_5_0000_0002_0
        {
            get
            {
                if (_k2_5_0000_0002_0 == null)
                {
                    // The platform product here has the same twelve component types as
                    // K2_5_0000_0003_0. The summary above lists the name differences.
                    var v = new Product(ProductType.BelbeRa, "5.0000.0002.0", "5.0000.0002.0", $"K2 belbera ({"5.0000.0002.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    // Same five SmartForms components and identifier strings as K2_5_0000_0003_0,
                    // with 5.0000.0002.0 in the version and name.
                    var k2Sf = new Product(ProductType.SmartForms, "5.0000.0002.0", "5.0000.0002.0", $"K2 smartforms ({"5.0000.0002.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    // The display name has no parentheses around the version, unlike the other two
                    // products in this set, and the $ prefix has no placeholder, so the text is
                    // used as written. The five SP15_* components that follow use identifier
                    // strings shared with every 4.7 set and with K2_Appit_14, K2_469, K2_4610,
                    // K2_4610_1 and K2_4611.
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "5.0000.0002.0", "5.0000.0002.0", $"K2 for SharePoint 5.0000.0002.0");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // The K2ForSharePoint product is added last, after SmartForms, as in every
                    // multi-product set in this class.
                    _k2_5_0000_0002_0 = new ReleaseSet(ReleaseId.K2_5_0000_0002_0, "5.0000.0002.0", "5.0000.0002.0", InstallStateCheck.VersionOnly, "");
                    _k2_5_0000_0002_0.AddProduct(v);
                    _k2_5_0000_0002_0.AddProduct(k2Sf);
                    _k2_5_0000_0002_0.AddProduct(k2Sp);
                }
                return _k2_5_0000_0002_0;
            }
        }

        /// <summary>
        /// Built the same way as K2_5_0000_0002_0: three products with the same component types,
        /// display names and identifier strings. Only the version strings differ.
        /// </summary>
        public static ReleaseSet K2_5_0000_0001_0
        {
            get
            {
                if (_k2_5_0000_0001_0 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "5.0000.0001.0", "5.0000.0001.0", $"K2 belbera ({"5.0000.0001.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "5.0000.0001.0", "5.0000.0001.0", $"K2 smartforms ({"5.0000.0001.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "5.0000.0001.0", "5.0000.0001.0", $"K2 for SharePoint 5.0000.0001.0");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // GetReleaseId reaches this set's ID with "5.0000.0001.0". Releases adds it
                    // last among the 5.x sets, just before K2_4_7_4.
                    _k2_5_0000_0001_0 = new ReleaseSet(ReleaseId.K2_5_0000_0001_0, "5.0000.0001.0", "5.0000.0001.0", InstallStateCheck.VersionOnly, "");
                    _k2_5_0000_0001_0.AddProduct(v);
                    _k2_5_0000_0001_0.AddProduct(k2Sf);
                    _k2_5_0000_0001_0.AddProduct(k2Sp);
                }
                return _k2_5_0000_0001_0;
            }
        }

        /// <summary>
        /// The first 4.x set in the Add order. The product's second argument, "4.7.4", matches the
        /// GetReleaseId label. The third, "4.16060.2004.0", is the build that appears in the
        /// display name "K2 belbera (4.16060.2004.0)".
        /// </summary>
        public static ReleaseSet K2_4_7_4
        {
            get
            {
                if (_k2_4_7_4 == null)
                {
                    // The second argument is the label "4.7.4" and the third the build. Each of
                    // the three products here uses the same pair.
                    var v = new Product(ProductType.BelbeRa, "4.7.4", "4.16060.2004.0", $"K2 belbera ({"4.16060.2004.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    // STUDIO, VS2010, VS2012, MOSS and WEBDESIGNER appear in the 4.7 lists and in
                    // all older platform lists, but in none of the 5.x sets above.
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    // The SmartForms product has the same five components as the 5.x three-product
                    // sets, with the 4.7.4 label and build.
                    var k2Sf = new Product(ProductType.SmartForms, "4.7.4", "4.16060.2004.0", $"K2 smartforms ({"4.16060.2004.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    // The K2ForSharePoint display name holds the fixed text 4.7 followed by the
                    // build in parentheses. All seven 4.7 sets use this form.
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.7.4", "4.16060.2004.0", $"K2 for SharePoint 4.7 ({"4.16060.2004.0"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // The set strings are the label "4.7.4" and the build 4.16060.2004.0. All
                    // seven 4.7 sets use VersionOnly, as the 5.x sets do.
                    _k2_4_7_4 = new ReleaseSet(ReleaseId.K2_4_7_4, "4.7.4", "4.16060.2004.0", InstallStateCheck.VersionOnly, "");
                    _k2_4_7_4.AddProduct(v);
                    _k2_4_7_4.AddProduct(k2Sf);
                    _k2_4_7_4.AddProduct(k2Sp);
                }
                return _k2_4_7_4;
            }
        }

        /// <summary>
        /// Same three-product layout as K2_4_7_4 with build 4.16060.2003.0. Its BelbeRa list has no
        /// WEBDESIGNER2010 component, so it holds sixteen components where K2_4_7_4 has seventeen.
        /// </summary>
        public static ReleaseSet K2_4_7_3
        {
            get
            {
                if (_k2_4_7_3 == null)
                {
                    // All three product names and the set use the build 4.16060.2003.0 with label
                    // "4.7.3".
                    var v = new Product(ProductType.BelbeRa, "4.7.3", "4.16060.2003.0", $"K2 belbera ({"4.16060.2003.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.7.3", "4.16060.2003.0", $"K2 smartforms ({"4.16060.2003.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.7.3", "4.16060.2003.0", $"K2 for SharePoint 4.7 ({"4.16060.2003.0"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // GetReleaseId maps "4.7.3" to this set's ID, the same ID passed here and used
                    // as its Releases key.
                    _k2_4_7_3 = new ReleaseSet(ReleaseId.K2_4_7_3, "4.7.3", "4.16060.2003.0", InstallStateCheck.VersionOnly, "");
                    _k2_4_7_3.AddProduct(v);
                    _k2_4_7_3.AddProduct(k2Sf);
                    _k2_4_7_3.AddProduct(k2Sp);
                }
                return _k2_4_7_3;
            }
        }

        /// <summary>
        /// Same components as K2_4_7_4, WEBDESIGNER2010 included, with build 4.16060.2002.0 in the
        /// version argument and in all three display names.
        /// </summary>
        public static ReleaseSet K2_4_7_2
        {
            get
            {
                if (_k2_4_7_2 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.7.2", "4.16060.2002.0", $"K2 belbera ({"4.16060.2002.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.7.2", "4.16060.2002.0", $"K2 smartforms ({"4.16060.2002.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.7.2", "4.16060.2002.0", $"K2 for SharePoint 4.7 ({"4.16060.2002.0"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // Label "4.7.2" and VersionOnly, matching the other 4.7 point sets.
                    _k2_4_7_2 = new ReleaseSet(ReleaseId.K2_4_7_2, "4.7.2", "4.16060.2002.0", InstallStateCheck.VersionOnly, "");
                    _k2_4_7_2.AddProduct(v);
                    _k2_4_7_2.AddProduct(k2Sf);
                    _k2_4_7_2.AddProduct(k2Sp);
                }
                return _k2_4_7_2;
            }
        }

        /// <summary>
        /// Build 4.16060.2001.0; the component lists match K2_4_7_2 and K2_4_7_4.
        /// </summary>
        public static ReleaseSet K2_4_7_1
        {
            get
            {
                if (_k2_4_7_1 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.7.1", "4.16060.2001.0", $"K2 belbera ({"4.16060.2001.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.7.1", "4.16060.2001.0", $"K2 smartforms ({"4.16060.2001.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.7.1", "4.16060.2001.0", $"K2 for SharePoint 4.7 ({"4.16060.2001.0"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // The last of the four 4.7 sets that have their own ReleaseId and GetReleaseId
                    // label. The three R sets that follow are all constructed with one shared ID.
                    _k2_4_7_1 = new ReleaseSet(ReleaseId.K2_4_7_1, "4.7.1", "4.16060.2001.0", InstallStateCheck.VersionOnly, "");
                    _k2_4_7_1.AddProduct(v);
                    _k2_4_7_1.AddProduct(k2Sf);
                    _k2_4_7_1.AddProduct(k2Sp);
                }
                return _k2_4_7_1;
            }
        }

        /// <summary>
        /// One of four sets built with label "4.7" and ReleaseId.K2_4_7. They differ only in the
        /// last part of the build: 4.16060.2000.3 here, then .2, .1 and .0 in K2_4_7R2, K2_4_7R1
        /// and K2_4_7. Component lists match K2_4_7_4.
        /// </summary>
        public static ReleaseSet K2_4_7R3
        {
            get
            {
                if (_k2_4_7r3 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.7", "4.16060.2000.3", $"K2 belbera ({"4.16060.2000.3"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.7", "4.16060.2000.3", $"K2 smartforms ({"4.16060.2000.3"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.7", "4.16060.2000.3", $"K2 for SharePoint 4.7 ({"4.16060.2000.3"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // The constructor receives ReleaseId.K2_4_7 rather than K2_4_7R3, so this set,
                    // K2_4_7R2, K2_4_7R1 and K2_4_7 are all given the same ID value. Only their
                    // keys in Releases, such as K2_4_7R3 for this one, tell them apart.
                    _k2_4_7r3 = new ReleaseSet(ReleaseId.K2_4_7, "4.7", "4.16060.2000.3", InstallStateCheck.VersionOnly, "");
                    _k2_4_7r3.AddProduct(v);
                    _k2_4_7r3.AddProduct(k2Sf);
                    _k2_4_7r3.AddProduct(k2Sp);
                }
                return _k2_4_7r3;
            }

        }

        /// <summary>
        /// Build 4.16060.2000.2; otherwise the same as K2_4_7R3. Releases adds it directly after
        /// that set.
        /// </summary>
        public static ReleaseSet K2_4_7R2
        {
            get
            {
                if (_k2_4_7r2 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.7", "4.16060.2000.2", $"K2 belbera ({"4.16060.2000.2"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.7", "4.16060.2000.2", $"K2 smartforms ({"4.16060.2000.2"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.7", "4.16060.2000.2", $"K2 for SharePoint 4.7 ({"4.16060.2000.2"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // Also constructed with ReleaseId.K2_4_7 and filed in Releases under K2_4_7R2.
                    _k2_4_7r2 = new ReleaseSet(ReleaseId.K2_4_7, "4.7", "4.16060.2000.2", InstallStateCheck.VersionOnly, "");
                    _k2_4_7r2.AddProduct(v);
                    _k2_4_7r2.AddProduct(k2Sf);
                    _k2_4_7r2.AddProduct(k2Sp);
                }
                return _k2_4_7r2;
            }

        }

        /// <summary>
        /// Build 4.16060.2000.1, the third of the four "4.7" sets in the Add order.
        /// </summary>
        public static ReleaseSet K2_4_7R1
        {
            get
            {
                if (_k2_4_7r1 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.7", "4.16060.2000.1", $"K2 belbera ({"4.16060.2000.1"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.7", "4.16060.2000.1", $"K2 smartforms ({"4.16060.2000.1"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.7", "4.16060.2000.1", $"K2 for SharePoint 4.7 ({"4.16060.2000.1"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // Constructed with ReleaseId.K2_4_7 and filed under K2_4_7R1.
                    _k2_4_7r1 = new ReleaseSet(ReleaseId.K2_4_7, "4.7", "4.16060.2000.1", InstallStateCheck.VersionOnly, "");
                    _k2_4_7r1.AddProduct(v);
                    _k2_4_7r1.AddProduct(k2Sf);
                    _k2_4_7r1.AddProduct(k2Sp);
                }
                return _k2_4_7r1;
            }

        }

        /// <summary>
        /// Build 4.16060.2000.0, the lowest of the four "4.7" sets. It is the only one whose
        /// Releases key equals the ID given to its constructor, and its ID is the one GetReleaseId
        /// returns for "4.7".
        /// </summary>
        public static ReleaseSet K2_4_7
        {
            get
            {
                if (_k2_4_7 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.7", "4.16060.2000.0", $"K2 belbera ({"4.16060.2000.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.7", "4.16060.2000.0", $"K2 smartforms ({"4.16060.2000.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.7", "4.16060.2000.0", $"K2 for SharePoint 4.7 ({"4.16060.2000.0"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // Releases adds this set after the three R sets and before K2_Appit_14.
                    _k2_4_7 = new ReleaseSet(ReleaseId.K2_4_7, "4.7", "4.16060.2000.0", InstallStateCheck.VersionOnly, "");
                    _k2_4_7.AddProduct(v);
                    _k2_4_7.AddProduct(k2Sf);
                    _k2_4_7.AddProduct(k2Sp);
                }
                return _k2_4_7;
            }
        }

        /// <summary>
        /// Three products, each with its own build: BelbeRa 4.12060.1741.0, SmartForms
        /// 4.12165.1742.0 and K2ForSharePoint 4.13350.1744.1. The label "for Appit 1.4" is shared
        /// by the three products, the set and the matching GetReleaseId case.
        /// </summary>
        public static ReleaseSet K2_Appit_14
        {
            get
            {
                if (_k2_Appit_14 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "for Appit 1.4", "4.12060.1741.0",
                        $"K2 belbera for Appit 1.4 ({"4.12060.1741.0"})");
                    // From this set down, the BelbeRa lists add CORE before SERVER; the 4.7 and
                    // 5.x lists add SERVER first.
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D4"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    // The SmartForms build differs from the platform build in its second and third
                    // parts, so each product here carries its own version.
                    var k2Sf = new Product(ProductType.SmartForms, "for Appit 1.4", "4.12165.1742.0",
                        $"K2 smartforms for Appit 1.4 ({"4.12165.1742.0"})");
                    // This SmartForms product has six components with SERVER_SF first, one more
                    // than the 4.7 and 5.x SmartForms products.
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SERVER_SF, "K2 smartforms Server", "052B5AC5-7EA7-0046-0109-4A02000CAAB1"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "for Appit 1.4", "4.13350.1744.1",
                        $"K2 for SharePoint Appit 1.4 ({"4.13350.1744.1"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));

                    // The set's version string is "4.6.12", which matches none of its product
                    // builds. It uses NamePartWithVersion like the 4.6.10 and 4.6.11 sets, not
                    // VersionOnly like the 4.7 sets.
                    _k2_Appit_14 = new ReleaseSet(ReleaseId.K2_Appit_14, "for Appit 1.4", "4.6.12",
                        InstallStateCheck.NamePartWithVersion, "");
                    _k2_Appit_14.AddProduct(v);
                    _k2_Appit_14.AddProduct(k2Sf);
                    _k2_Appit_14.AddProduct(k2Sp);
                }
                return _k2_Appit_14;
            }
        }

        /// <summary>
        /// Four products, BelbeRa, SmartForms, ControlPack and K2ForSharePoint, each with its own
        /// build and all with label "4.6.11". Releases adds this set directly after LP_4611.
        /// </summary>
        public static ReleaseSet K2_4611
        {
            get
            {
                if (_k2_4611 == null)
                {
                    // Seventeen platform components, VS2015 included, against sixteen in K2_4610
                    // and K2_4610_1.
                    var v = new Product(ProductType.BelbeRa, "4.6.11", "4.12060.1731.0",
                        $"K2 belbera 4.6.11 ({"4.12060.1731.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D4"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2015, "K2 for Visual Studio 2015", "052B5AC5-7EA7-0904-4691-4B0601087150"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.6.11", "4.12165.1732.0",
                        $"K2 smartforms 4.6.11 ({"4.12165.1732.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SERVER_SF, "K2 smartforms Server", "052B5AC5-7EA7-0046-0109-4A02000CAAB1"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    // The ControlPack product has four CP_* components. ControlPack appears only
                    // in the sets from K2_467 to K2_4611; K2_Appit_14, the 4.7 sets and the 5.x
                    // sets have none.
                    var k2Cp = new Product(ProductType.ControlPack, "4.6.11", "4.13180.1733.0",
                        $"K2 smartforms Control Pack 4.6.11 ({"4.13180.1733.0"})");
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SERVER,
                        $"K2 smartforms Control Pack Server", "052B5AC5-7EA7-AA46-C106-4A02000CAAB1"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_DESIGNER,
                        $"K2 smartforms Control Pack Designer", "052B5AC5-7EA7-AA46-C106-4A02000CAAB2"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_RUNTIME,
                        $"K2 smartforms Control Pack Runtime", "052B5AC5-7EA7-AA46-C106-4A02000CAAB3"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SETUP,
                        $"K2 smartforms Control Pack Setup", "052B5AC5-7EA7-AA46-C106-4A02000CAAB4"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.6.11", "4.13350.1734.1",
                        $"K2 for SharePoint 4.6.10 ({"4.13350.1734.1"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));
                    // Both set strings are "4.6.11", the label GetReleaseId maps to this ID.
                    // Products are added in the order platform, SmartForms, ControlPack,
                    // K2ForSharePoint.
                    _k2_4611 = new ReleaseSet(ReleaseId.K2_4611, "4.6.11", "4.6.11", InstallStateCheck.NamePartWithVersion, "");
                    _k2_4611.AddProduct(v);
                    _k2_4611.AddProduct(k2Sf);
                    _k2_4611.AddProduct(k2Cp);
                    _k2_4611.AddProduct(k2Sp);
                }
                return _k2_4611;
            }
        }

        /// <summary>
        /// Same four-product shape as K2_4611 with 4.6.10 builds. The BelbeRa list has no VS2015
        /// component, so it holds sixteen components to K2_4611's seventeen.
        /// </summary>
        public static ReleaseSet K2_4610
        {
            get
            {
                if (_k2_4610 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.6.10", "4.12060.1690.0",
                        $"K2 belbera 4.6.10 ({"4.12060.1690.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D4"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.6.10", "4.12165.1700.0",
                        $"K2 smartforms 4.6.10 ({"4.12165.1700.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SERVER_SF, "K2 smartforms Server", "052B5AC5-7EA7-0046-0109-4A02000CAAB1"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    // ControlPack build 4.13180.1710.0; K2_4610_1 uses the same components with
                    // build ending .1.
                    var k2Cp = new Product(ProductType.ControlPack, "4.6.10", "4.13180.1710.0",
                        $"K2 smartforms Control Pack 4.6.10 ({"4.13180.1710.0"})");
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SERVER,
                        $"K2 smartforms Control Pack Server", "052B5AC5-7EA7-AA46-C106-4A02000CAAB1"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_DESIGNER,
                        $"K2 smartforms Control Pack Designer", "052B5AC5-7EA7-AA46-C106-4A02000CAAB2"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_RUNTIME,
                        $"K2 smartforms Control Pack Runtime", "052B5AC5-7EA7-AA46-C106-4A02000CAAB3"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SETUP,
                        $"K2 smartforms Control Pack Setup", "052B5AC5-7EA7-AA46-C106-4A02000CAAB4"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.6.10", "4.13350.1720.1",
                        $"K2 for SharePoint 4.6.10 ({"4.13350.1720.1"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));
                    // Shares the label and version "4.6.10" with K2_4610_1. GetReleaseId("4.6.10")
                    // returns K2_4610, this set's ID, even though Releases adds K2_4610_1 earlier.
                    _k2_4610 = new ReleaseSet(ReleaseId.K2_4610, "4.6.10", "4.6.10", InstallStateCheck.NamePartWithVersion,
                        "");
                    _k2_4610.AddProduct(v);
                    _k2_4610.AddProduct(k2Sf);
                    _k2_4610.AddProduct(k2Cp);
                    _k2_4610.AddProduct(k2Sp);
                }
                return _k2_4610;
            }
        }

        /// <summary>
        /// A language-pack set: one LanguagePack product with five language components and no
        /// platform product. That single product type is why LatestRelease and InstalledRelease
        /// skip it.
        /// </summary>
        public static ReleaseSet LP_469
        {
            get
            {
                if (_lp_469 == null)
                {
                    // Label "4.6.9" and build 4.13500.1.0. The other two packs use builds
                    // 4.13500.0.1 and 4.13500.0.2.
                    var lp = new Product(ProductType.LanguagePack, "4.6.9", "4.13500.1.0",
                        $"K2 Language Pack 4.6.9 ({"4.13500.1.0"})");
                    // In this pack the component identifier is a short string of digits. LP_4610
                    // and LP_4611 pass a text name in that position instead.
                    lp.AddComponent(new InstallComponent(ComponentType.LP_AFRIKAANS, "Language Pack " +
                        "Afrikaans", "95"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_FRENCH, "Language Pack French",
                        "97"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_SIMCHIN, "Language Pack Simplified Chinese",
                        "918"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_TRADCHIN, "Language Pack Traditional " +
                        "Chinese", "919"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_GERMAN, "Language Pack German",
                        "96"));

                    // NamePartWithVersion with "4.6.9". GetReleaseId reaches this set's ID only
                    // through "Language Pack 4.6.9", since plain "4.6.9" maps to K2_469.
                    _lp_469 = new ReleaseSet(ReleaseId.LP_469, "4.6.9", "4.6.9", InstallStateCheck.NamePartWithVersion, "");
                    _lp_469.AddProduct(lp);
                }
                return _lp_469;
            }
        }

        /// <summary>
        /// Same five languages as LP_469, with build 4.13500.0.1. The identifiers repeat each
        /// component's display text, except that the two Chinese entries put an underscore where
        /// the display text has a space.
        /// </summary>
        public static ReleaseSet LP_4610
        {
            get
            {
                if (_lp_4610 == null)
                {
                    var lp = new Product(ProductType.LanguagePack, "4.6.10", "4.13500.0.1",
                        $"K2 Language Pack 4.6.10 ({"4.13500.0.1"})");
                    lp.AddComponent(new InstallComponent(ComponentType.LP_AFRIKAANS, "Language Pack Afrikaans",
                        "Language Pack Afrikaans"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_FRENCH, "Language Pack French",
                        "Language Pack French"));
                    // Example: display text "Language Pack Simplified Chinese" pairs with
                    // identifier "Language Pack Simplified_Chinese".
                    lp.AddComponent(new InstallComponent(ComponentType.LP_SIMCHIN, "Language Pack Simplified Chinese",
                        "Language Pack Simplified_Chinese"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_TRADCHIN, "Language Pack Traditional Chinese",
                        "Language Pack Traditional_Chinese"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_GERMAN, "Language Pack German",
                        "Language Pack German"));

                    // Reached from GetReleaseId through "Language Pack 4.6.10"; Releases adds it
                    // between K2_4610_1 and K2_4610.
                    _lp_4610 = new ReleaseSet(ReleaseId.LP_4610, "4.6.10", "4.6.10", InstallStateCheck.NamePartWithVersion, "");
                    _lp_4610.AddProduct(lp);
                }
                return _lp_4610;
            }
        }

        /// <summary>
        /// Ten languages: the five of LP_4610 plus Hebrew, Italian, Portuguese, Spanish and Czech,
        /// with the same identifier style.
        /// </summary>
        public static ReleaseSet LP_4611
        {
            get
            {
                if (_lp_4611 == null)
                {
                    var lp = new Product(ProductType.LanguagePack, "4.6.11", "4.13500.0.2",
                        $"K2 Language Pack 4.6.11 ({"4.13500.0.2"})");
                    lp.AddComponent(new InstallComponent(ComponentType.LP_AFRIKAANS, "Language Pack Afrikaans",
                        "Language Pack Afrikaans"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_FRENCH, "Language Pack French",
                        "Language Pack French"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_SIMCHIN, "Language Pack Simplified Chinese",
                        "Language Pack Simplified_Chinese"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_TRADCHIN, "Language Pack Traditional Chinese",
                        "Language Pack Traditional_Chinese"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_GERMAN, "Language Pack German",
                        "Language Pack German"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_HEBREW, "Language Pack Hebrew",
                        "Language Pack Hebrew"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_ITALIAN, "Language Pack Italian",
                        "Language Pack Italian"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_PORTUGUESE, "Language Pack Portuguese",
                        "Language Pack Portuguese"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_SPANISH, "Language Pack Spanish",
                        "Language Pack Spanish"));
                    lp.AddComponent(new InstallComponent(ComponentType.LP_CZECH, "Language Pack Czech",
                        "Language Pack Czech"));

                    // Releases adds this pack before K2_4611. So GetInstalledProduct, which does
                    // not skip language packs, asks it before the 4.6.11 platform set.
                    _lp_4611 = new ReleaseSet(ReleaseId.LP_4611, "4.6.11", "4.6.11", InstallStateCheck.NamePartWithVersion, "");
                    _lp_4611.AddProduct(lp);
                }
                return _lp_4611;
            }
        }

        /// <summary>
        /// Second 4.6.10 set, with the same four products, component types and identifier strings
        /// as K2_4610. The last part of the platform, SmartForms and ControlPack builds is .1
        /// instead of .0; the K2ForSharePoint build 4.13350.1720.1 is the same in both.
        /// </summary>
        public static ReleaseSet K2_4610_1
        {
            get
            {
                if (_k2_4610_1 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.6.10", "4.12060.1690.1",
                        $"K2 belbera 4.6.10 ({"4.12060.1690.1"})");
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D4"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.6.10", "4.12165.1700.1",
                        $"K2 smartforms 4.6.10 ({"4.12165.1700.1"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SERVER_SF, "K2 smartforms Server", "052B5AC5-7EA7-0046-0109-4A02000CAAB1"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    var k2Cp = new Product(ProductType.ControlPack, "4.6.10", "4.13180.1710.1",
                        $"K2 smartforms Control Pack 4.6.10 ({"4.13180.1710.1"})");
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SERVER,
                        $"K2 smartforms Control Pack Server", "052B5AC5-7EA7-AA46-C106-4A02000CAAB1"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_DESIGNER,
                        $"K2 smartforms Control Pack Designer", "052B5AC5-7EA7-AA46-C106-4A02000CAAB2"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_RUNTIME,
                        $"K2 smartforms Control Pack Runtime", "052B5AC5-7EA7-AA46-C106-4A02000CAAB3"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SETUP,
                        $"K2 smartforms Control Pack Setup", "052B5AC5-7EA7-AA46-C106-4A02000CAAB4"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.6.10", "4.13350.1720.1",
                        $"K2 for SharePoint 4.6.10 ({"4.13350.1720.1"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));
                    // Constructed with ReleaseId.K2_4610_1 and filed under that key, but no
                    // GetReleaseId case returns this ID.
                    _k2_4610_1 = new ReleaseSet(ReleaseId.K2_4610_1, "4.6.10", "4.6.10", InstallStateCheck.NamePartWithVersion,
                        "");
                    _k2_4610_1.AddProduct(v);
                    _k2_4610_1.AddProduct(k2Sf);
                    _k2_4610_1.AddProduct(k2Cp);
                    _k2_4610_1.AddProduct(k2Sp);
                }
                return _k2_4610_1;
            }
        }

        /// <summary>
        /// In every product of this set the component identifier strings are its own; none matches
        /// another set in this class. The BelbeRa list has sixteen components and no VS2015.
        /// </summary>
        public static ReleaseSet K2_468
        {
            get
            {
                if (_k2_468 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.6.8", "4.12060.1600.0",
                        $"K2 belbera 4.6.8 ({"4.12060.1600.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-0468-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-0468-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-0468-4B06010788D4"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-0468-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-0468-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-0468-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-0468-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-0468-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-0468-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-0468-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-0468-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-0468-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-0468-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-0468-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-0468-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-0468-DDDDDDDDDDD3"));
                    // The SmartForms, ControlPack and K2ForSharePoint display names carry their
                    // own numbers (1.0.7, 1.0.1 and 1.0.1) rather than 4.6.8. Only the label
                    // argument is 4.6.8.
                    var k2Sf = new Product(ProductType.SmartForms, "4.6.8", "4.12165.1635.0",
                        $"K2 smartforms 1.0.7 ({"4.12165.1635.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SERVER_SF, "K2 smartforms Server", "052B5AC5-7EA7-0046-0107-4A02000CAAB1"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0107-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0107-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0107-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0107-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0107-4A02000CAAB5"));
                    var k2Cp = new Product(ProductType.ControlPack, "4.6.8", "4.13180.1670.0",
                        $"K2 smartforms Control Pack 1.0.1 ({"4.13180.1670.0"})");
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SERVER,
                        $"K2 smartforms Control Pack Server", "052B5AC5-7EA7-AA46-C104-4A02000CAAB1"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_DESIGNER,
                        $"K2 smartforms Control Pack Designer", "052B5AC5-7EA7-AA46-C104-4A02000CAAB2"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_RUNTIME,
                        $"K2 smartforms Control Pack Runtime", "052B5AC5-7EA7-AA46-C104-4A02000CAAB3"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SETUP,
                        $"K2 smartforms Control Pack Setup", "052B5AC5-7EA7-AA46-C104-4A02000CAAB4"));
                    // K2ForSharePoint build 4.13350.1645.0 with its own five SP15_* identifier
                    // strings.
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.6.8", "4.13350.1645.0",
                        $"K2 for SharePoint 1.0.1 ({"4.13350.1645.0"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0004-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0004-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0004-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0004-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0004-CCCCCCCCCCC6"));
                    // GuidOnly, as in K2_467, K2_469 and K2_469_nova. The 4.6.10, 4.6.11, Appit
                    // and language-pack sets use NamePartWithVersion, and the 4.7 and 5.x sets
                    // VersionOnly.
                    _k2_468 = new ReleaseSet(ReleaseId.K2_468, "4.6.8", "4.6.8", InstallStateCheck.GuidOnly,
                        "");
                    _k2_468.AddProduct(v);
                    _k2_468.AddProduct(k2Sf);
                    _k2_468.AddProduct(k2Cp);
                    _k2_468.AddProduct(k2Sp);
                }
                return _k2_468;
            }
        }

        /// <summary>
        /// Like K2_468, every product here has its own identifier strings. Releases adds this set
        /// last.
        /// </summary>
        public static ReleaseSet K2_467
        {
            get
            {
                if (_k2_467 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.6.7", "4.12060.1590.0",
                        $"K2 belbera 4.6.7 ({"4.12060.1590.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-1575-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-1575-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-1575-4B06010788D4"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-1575-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-1575-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-1575-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-1575-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-1575-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-1575-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-1575-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-1575-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-1575-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-1575-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-1575-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-1575-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-1575-DDDDDDDDDDD3"));
                    // The display names again use separate numbers: 1.0.6 for SmartForms and 1.0
                    // for ControlPack and K2ForSharePoint.
                    var k2Sf = new Product(ProductType.SmartForms, "4.6.7", "4.12165.1625.0",
                        $"K2 smartforms 1.0.6 ({"4.12165.1625.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SERVER_SF, "K2 smartforms Server", "052B5AC5-7EA7-0046-0106-4A02000CAAB1"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0106-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0106-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0106-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0106-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0106-4A02000CAAB5"));
                    var k2Cp = new Product(ProductType.ControlPack, "4.6.7", "4.13180.1660.0",
                        $"K2 smartforms Control Pack 1.0 ({"4.13180.1660.0"})");
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SERVER,
                        $"K2 smartforms Control Pack Server", "052B5AC5-7EA7-AA46-C102-4A02000CAAB1"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_DESIGNER,
                        $"K2 smartforms Control Pack Designer", "052B5AC5-7EA7-AA46-C102-4A02000CAAB2"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_RUNTIME,
                        $"K2 smartforms Control Pack Runtime", "052B5AC5-7EA7-AA46-C102-4A02000CAAB3"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SETUP,
                        $"K2 smartforms Control Pack Setup", "052B5AC5-7EA7-AA46-C102-4A02000CAAB4"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.6.7", "4.13350.1690.0",
                        $"K2 for SharePoint 1.0 ({"4.13350.1690.0"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0003-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0003-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0003-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0003-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0003-CCCCCCCCCCC6"));
                    // GetReleaseId("4.6.7") returns this ID; GuidOnly as in K2_468.
                    _k2_467 = new ReleaseSet(ReleaseId.K2_467, "4.6.7", "4.6.7", InstallStateCheck.GuidOnly,
                        "");
                    _k2_467.AddProduct(v);
                    _k2_467.AddProduct(k2Sf);
                    _k2_467.AddProduct(k2Cp);
                    _k2_467.AddProduct(k2Sp);
                }
                return _k2_467;
            }
        }

        /// <summary>
        /// Builds end in .1 (4.12060.1640.1, 4.12165.1650.1, 4.13180.1675.1, 4.13350.1660.1).
        /// K2_469_nova, whose products carry the same "4.6.9" label, has the matching builds ending
        /// in .0. This set uses the identifier strings shared with K2_4610 and later.
        /// </summary>
        public static ReleaseSet K2_469
        {
            get
            {
                if (_k2_469 == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.6.9", "4.12060.1640.1",
                        $"K2 belbera 4.6.9 ({"4.12060.1640.1"})");
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-4691-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-4691-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-4691-4B06010788D4"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-4691-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-4691-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-4691-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-4691-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-4691-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-4691-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-4691-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-4691-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-4691-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-4691-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-4691-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-4691-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.6.9", "4.12165.1650.1",
                        $"K2 smartforms 4.6.9 ({"4.12165.1650.1"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SERVER_SF, "K2 smartforms Server", "052B5AC5-7EA7-0046-0109-4A02000CAAB1"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0109-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0109-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0109-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0109-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0109-4A02000CAAB5"));
                    // The ControlPack identifier strings here are the same ones used by K2_4610,
                    // K2_4610_1 and K2_4611.
                    var k2Cp = new Product(ProductType.ControlPack, "4.6.9", "4.13180.1675.1",
                        $"K2 smartforms Control Pack 4.6.9 ({"4.13180.1675.1"})");
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SERVER,
                        $"K2 smartforms Control Pack Server", "052B5AC5-7EA7-AA46-C106-4A02000CAAB1"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_DESIGNER,
                        $"K2 smartforms Control Pack Designer", "052B5AC5-7EA7-AA46-C106-4A02000CAAB2"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_RUNTIME,
                        $"K2 smartforms Control Pack Runtime", "052B5AC5-7EA7-AA46-C106-4A02000CAAB3"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SETUP,
                        $"K2 smartforms Control Pack Setup", "052B5AC5-7EA7-AA46-C106-4A02000CAAB4"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.6.9", "4.13350.1660.1",
                        $"K2 for SharePoint 4.6.9 ({"4.13350.1660.1"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0006-CCCCCCCCCCC6"));
                    // GetReleaseId("4.6.9") returns this set's ID; the other 4.6.9 set needs
                    // "4.6.9_NOVA". Releases adds this one first, so enumeration-order searches
                    // ask it before K2_469_nova.
                    _k2_469 = new ReleaseSet(ReleaseId.K2_469, "4.6.9", "4.6.9", InstallStateCheck.GuidOnly, "");
                    _k2_469.AddProduct(v);
                    _k2_469.AddProduct(k2Sf);
                    _k2_469.AddProduct(k2Cp);
                    _k2_469.AddProduct(k2Sp);
                }
                return _k2_469;
            }
        }

        /// <summary>
        /// Same product labels and component types as K2_469, but builds ending in .0 and
        /// identifier strings that no other set in this class uses.
        /// </summary>
        public static ReleaseSet K2_469_nova
        {
            get
            {
                if (_k2_469_nova == null)
                {
                    var v = new Product(ProductType.BelbeRa, "4.6.9", "4.12060.1640.0",
                        $"K2 belbera 4.6.9 ({"4.12060.1640.0"})");
                    v.AddComponent(new InstallComponent(ComponentType.CORE, "K2 Core", "052B5AC5-7EA7-0904-0469-4B060109AFFF"));
                    v.AddComponent(new InstallComponent(ComponentType.SERVER, "K2 belbera Server", "052B5AC5-7EA7-0904-0469-4B060107E78E"));
                    v.AddComponent(new InstallComponent(ComponentType.STUDIO, "K2 for Visual Studio Core", "052B5AC5-7EA7-0904-0469-4B06010788D4"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2010, "K2 for Visual Studio 2010", "052B5AC5-7EA7-0904-0469-4B0601087100"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2012, "K2 for Visual Studio 2012", "052B5AC5-7EA7-0904-0469-4B0601087120"));
                    v.AddComponent(new InstallComponent(ComponentType.VS2013, "K2 for Visual Studio 2013", "052B5AC5-7EA7-0904-0469-4B0601087130"));
                    v.AddComponent(new InstallComponent(ComponentType.MELNELIN, "MelneLin", "052B5AC5-7EA7-0904-0469-4B0601062788"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS, "K2 for SharePoint", "052B5AC5-7EA7-0904-0469-4B0601006677"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER, "BeltaTia for SharePoint", "052B5AC5-7EA7-0904-0469-4B060109EBDE"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2010, "K2 for SharePoint 2010", "052B5AC5-7EA7-0904-0469-4B0601006100"));
                    v.AddComponent(new InstallComponent(ComponentType.WEBDESIGNER2010, "BeltaTia for SharePoint 2010", "052B5AC5-7EA7-0904-0469-4B060109E100"));
                    v.AddComponent(new InstallComponent(ComponentType.MOSS2013, "K2 for SharePoint 2013 in SharePoint 2010 mode", "052B5AC5-7EA7-0904-0469-4B0601002013"));
                    v.AddComponent(new InstallComponent(ComponentType.WORKSPACE, "K2 Workspace", "052B5AC5-7EA7-0904-0469-4B0601096757"));
                    v.AddComponent(new InstallComponent(ComponentType.REPORTS, "K2 for Reporting Services", "052B5AC5-7EA7-0904-0469-4B060107E767"));
                    v.AddComponent(new InstallComponent(ComponentType.CONFIGURATION, "K2 belbera Setup Manager", "052B5AC5-7EA7-0904-0469-4B06010C66F4"));
                    v.AddComponent(new InstallComponent(ComponentType.CLIENT_PD, "K2 Package and Deployment", "052B5AC5-7EA7-0000-0469-DDDDDDDDDDD3"));
                    var k2Sf = new Product(ProductType.SmartForms, "4.6.9", "4.12165.1650.0",
                        $"K2 smartforms 4.6.9 ({"4.12165.1650.0"})");
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SERVER_SF, "K2 smartforms Server", "052B5AC5-7EA7-0046-0108-4A02000CAAB1"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.WEB_SF, "BeltaTia", "052B5AC5-7EA7-0046-0108-4A02000CAAB2"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.RUNTIME_SF, "K2 smartforms Runtime", "052B5AC5-7EA7-0046-0108-4A02000CAAB6"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.SHAREPOINT_SF,
                        "K2 smartforms SharePoint 2010 Web Parts", "052B5AC5-7EA7-0046-0108-4A02000CAAB3"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CLIENT_SF, "K2 smartforms Process Wizards",
                        "052B5AC5-7EA7-0046-0108-4A02000CAAB4"));
                    k2Sf.AddComponent(new InstallComponent(ComponentType.CONFIGURATION_SF, "K2 smartforms Setup Manager", "052B5AC5-7EA7-0046-0108-4A02000CAAB5"));
                    var k2Cp = new Product(ProductType.ControlPack, "4.6.9", "4.13180.1675.0",
                        $"K2 smartforms Control Pack 4.6.9 ({"4.13180.1675.0"})");
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SERVER,
                        $"K2 smartforms Control Pack Server", "052B5AC5-7EA7-AA46-C105-4A02000CAAB1"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_DESIGNER,
                        $"K2 smartforms Control Pack Designer", "052B5AC5-7EA7-AA46-C105-4A02000CAAB2"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_RUNTIME,
                        $"K2 smartforms Control Pack Runtime", "052B5AC5-7EA7-AA46-C105-4A02000CAAB3"));
                    k2Cp.AddComponent(new InstallComponent(ComponentType.CP_SETUP,
                        $"K2 smartforms Control Pack Setup", "052B5AC5-7EA7-AA46-C105-4A02000CAAB4"));
                    var k2Sp = new Product(ProductType.K2ForSharePoint, "4.6.9", "4.13350.1660.0",
                        $"K2 for SharePoint 4.6.9 ({"4.13350.1660.0"})");
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SERVER,
                        $"K2 Server for SharePoint 2013", "152B5AC5-0000-AAAA-0005-CCCCCCCCCCC1"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_WEB,
                        $"K2 Workspace for SharePoint 2013", "152B5AC5-0000-AAAA-0005-CCCCCCCCCCC4"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SMARTFORMS,
                        $"K2 smartforms for SharePoint 2013", "152B5AC5-0000-AAAA-0005-CCCCCCCCCCC3"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_CLIENT,
                        $"K2 Client for SharePoint 2013", "152B5AC5-0000-AAAA-0005-CCCCCCCCCCC5"));
                    k2Sp.AddComponent(new InstallComponent(ComponentType.SP15_SETUP,
                        $"K2 Setup Manager for SharePoint 2013", "152B5AC5-0000-AAAA-0005-CCCCCCCCCCC6"));
                    _k2_469_nova = new ReleaseSet(ReleaseId.K2_469_NOVA, "4.6.9 Dalrirex", "4.6.9.1",
                        InstallStateCheck.GuidOnly, "");
                    _k2_469_nova.AddProduct(v);
                    _k2_469_nova.AddProduct(k2Sf);
                    _k2_469_nova.AddProduct(k2Cp);
                    _k2_469_nova.AddProduct(k2Sp);
                }
                return _k2_469_nova;
            }
        }
        #endregion

        /// <summary>
        /// The master list. On a read that finds the backing dictionary empty, it reads every
        /// release property, building any set not yet built, and adds each under its ID. The Add
        /// order decides which set LatestRelease, InstalledRelease and GetInstalledProduct meet
        /// first, since each of them takes the first match in enumeration order.
        /// </summary>
        public static Dictionary<ReleaseId, ReleaseSet> Releases
        {
            get
            {
                // Filling is triggered by Count == 0, not by null. Assigning an empty dictionary
                // through the setter makes the next read fill that dictionary with all twenty-six
                // sets. Assigning null makes this line throw NullReferenceException on the next
                // read.
                if (_releases.Count == 0)
                {
                    // Dictionary.Add throws ArgumentException on a duplicate key, so each
                    // ReleaseId can appear only once. Each value is read through its property, so
                    // a set already built by an earlier read is the same object stored here.
                    _releases.Add(ReleaseId.K2_5_0001_1000_1,           K2_5_0001_1000_1);
                    _releases.Add(ReleaseId.K2_5_0001_1000_0,           K2_5_0001_1000_0);
                    _releases.Add(ReleaseId.K2_5_1000_1000_0,           K2_5_1000_1000_0);
                    _releases.Add(ReleaseId.K2_5_0000_1000_0,           K2_5_0000_1000_0);
                    _releases.Add(ReleaseId.K2_5_0000_0003_0,           K2_5_0000_0003_0);
                    _releases.Add(ReleaseId.K2_5_0000_0002_0,           K2_5_0000_0002_0);
                    _releases.Add(ReleaseId.K2_5_0000_0001_0,           K2_5_0000_0001_0);
                    // The 4.7 point sets run from 4.7.4 down to 4.7.1, then the R sets from R3
                    // down, then K2_4_7.
                    _releases.Add(ReleaseId.K2_4_7_4,                   K2_4_7_4);
                    _releases.Add(ReleaseId.K2_4_7_3,                   K2_4_7_3);
                    _releases.Add(ReleaseId.K2_4_7_2,                   K2_4_7_2);
                    _releases.Add(ReleaseId.K2_4_7_1,                   K2_4_7_1);
                    _releases.Add(ReleaseId.K2_4_7R3,                   K2_4_7R3);
                    _releases.Add(ReleaseId.K2_4_7R2,                   K2_4_7R2);
                    _releases.Add(ReleaseId.K2_4_7R1,                   K2_4_7R1);
                    _releases.Add(ReleaseId.K2_4_7,                     K2_4_7);
                    _releases.Add(ReleaseId.K2_Appit_14,                K2_Appit_14);
                    // The language packs sit among the platform sets: LP_4611 before K2_4611,
                    // LP_4610 before K2_4610, and LP_469 before K2_469.
                    _releases.Add(ReleaseId.LP_4611,                    LP_4611);
                    _releases.Add(ReleaseId.K2_4611,         K2_4611);
                    // K2_4610_1 is added ahead of K2_4610, so the enumeration-order searches meet
                    // it first.
                    _releases.Add(ReleaseId.K2_4610_1,        K2_4610_1);
                    _releases.Add(ReleaseId.LP_4610,                    LP_4610);
                    _releases.Add(ReleaseId.K2_4610,                    K2_4610);
                    _releases.Add(ReleaseId.LP_469,                     LP_469);
                    _releases.Add(ReleaseId.K2_469,                     K2_469);
                    // Keyed with the upper-case enum member K2_469_NOVA; the property it reads is
                    // K2_469_nova.
                    _releases.Add(ReleaseId.K2_469_NOVA,                K2_469_nova);
                    _releases.Add(ReleaseId.K2_468,                     K2_468);
                    // K2_467 is the last of the twenty-six entries.
                    _releases.Add(ReleaseId.K2_467,                     K2_467);
                }
                // Returns the live dictionary itself, not a copy. A caller that adds or removes
                // entries changes what every search in this class sees, and one that removes all
                // entries causes a refill on the next read.
                return _releases;
            }
            // The setter replaces the dictionary without touching the per-release caches or
            // _installedRelease. A set cached by InstalledRelease stays cached even if it is
            // absent from the new dictionary, until ResetInstalledRelease runs.
            set { _releases = value; }
        }

        /// <summary>
        /// Starts as an empty dictionary rather than null, which is what lets the Releases getter
        /// use Count == 0 as its fill test on the first read.
        /// </summary>
        private static Dictionary<ReleaseId, ReleaseSet> _releases = new Dictionary<ReleaseId, ReleaseSet>();

        /// <summary>
        /// Maps each of the five ProductType values used in this class to a display prefix, built
        /// on first read and kept. The map is a shared, mutable Dictionary, so a change made by one
        /// caller is seen by every later reader.
        /// </summary>
        public static Dictionary<ProductType, string> ProductFriendlyNames
        {
            get
            {
                if (_productFriendlyNames == null)
                {
                    // The collection initializer calls Add for each pair, so a repeated key would
                    // throw ArgumentException the first time the map is built. These prefixes are
                    // separate strings from the display names passed to each Product above.
                    _productFriendlyNames = new Dictionary<ProductType, string>()
                    {
                        { ProductType.BelbeRa, "K2 belbera" },
                        { ProductType.SmartForms, "K2 smartforms" },
                        { ProductType.ControlPack, "K2 smartforms Control Pack" },
                        { ProductType.K2ForSharePoint, "K2 for SharePoint" },
                        { ProductType.LanguagePack, "K2 Language Pack" }
                    };
                }
                return _productFriendlyNames;
            }
        }

        /// <summary>Will return the ReleaseId matching the friendly name, otherwise it will return the latest release ID.</summary>
        /// <param name="friendlyName">The friendly name of a K2 release.</param>
        public static ReleaseId GetReleaseId(string friendlyName)
        {
            // Logs the raw input before matching, so an unmatched label is still recorded even
            // though the method then returns the latest set's ID.
            Log.Write($"Get releaseID: {friendlyName}");

            // A C# switch on a string compares by exact, case-sensitive equality. So "4.7 " with a
            // trailing space, or "4.6.9_nova" in lower case, matches no case and falls to default.
            // A null friendlyName matches no case constant either and goes to default rather than
            // throwing.
            switch (friendlyName)
            {
                // Most platform labels equal the label argument given to that set's products; for
                // example "4.6.8" leads to K2_468. K2_469_NOVA is the exception, since its
                // products carry plain "4.6.9".
                case "4.6.7":
                    return ReleaseId.K2_467;
                case "4.6.8":
                    return ReleaseId.K2_468;
                // The label does not have to equal the name a set is built with. K2_469_nova is
                // built as "4.6.9 Dalrirex" but is reached here only by "4.6.9_NOVA".
                case "4.6.9_NOVA":
                    return ReleaseId.K2_469_NOVA;
                case "4.6.9":
                    return ReleaseId.K2_469;
                // "4.6.10" returns K2_4610 only; no label returns K2_4610_1.
                case "4.6.10":
                    return ReleaseId.K2_4610;
                case "4.6.11":
                    return ReleaseId.K2_4611;
                case "for Appit 1.4":
                    return ReleaseId.K2_Appit_14;
                // Language-pack labels carry a "Language Pack " prefix. So "4.6.10" alone returns
                // the platform set's ID, while "Language Pack 4.6.10" returns the pack's.
                case "Language Pack 4.6.9":
                    return ReleaseId.LP_469;
                case "Language Pack 4.6.10":
                    return ReleaseId.LP_4610;
                case "Language Pack 4.6.11":
                    return ReleaseId.LP_4611;
                // "4.7" maps to K2_4_7, the set with build 4.16060.2000.0. No label maps to
                // K2_4_7R1, K2_4_7R2 or K2_4_7R3.
                case "4.7":
                    return ReleaseId.K2_4_7;
                case "4.7.1":
                    return ReleaseId.K2_4_7_1;
                case "4.7.2":
                    return ReleaseId.K2_4_7_2;
                case "4.7.3":
                    return ReleaseId.K2_4_7_3;
                case "4.7.4":
                    return ReleaseId.K2_4_7_4;
                // The 5.x labels are full four-part versions matching the version strings passed
                // to those sets. "5.0000.1000.0" is not among them, so that string reaches
                // default.
                case "5.0000.0001.0":
                    return ReleaseId.K2_5_0000_0001_0;
                case "5.0000.0002.0":
                    return ReleaseId.K2_5_0000_0002_0;
                case "5.0000.0003.0":
                    return ReleaseId.K2_5_0000_0003_0;
                case "5.1000.1000.0":
                    return ReleaseId.K2_5_1000_1000_0;
                case "5.0001.1000.0":
                    return ReleaseId.K2_5_0001_1000_0;
                case "5.0001.1000.1":
                    return ReleaseId.K2_5_0001_1000_1;
                // The default case reads LatestRelease, which rescans Releases on every call. With
                // the built-in list in Add order it yields the ReleaseId carried by
                // K2_5_0001_1000_1. If no set qualified, LatestRelease would be null and reading
                // ReleaseId would throw NullReferenceException.
                default:
                    return LatestRelease.ReleaseId;
            }
        }
    }
}
