using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.ProductConfig;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// Represents an "incoming" component and operations about this component.
    /// </summary>
    public class SC_Component
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SC_Component()
        {
            HostServerArgs = string.Empty;
            ComponentUpdates = new List<string>();
            Flags = string.Empty;
            Dependancies = new List<Dependency>();
            Conflicts = new List<string>();
            CanInstall = false;
            LatestVersion = false;
            NewComponent = true;
            ComponentSelected = true;
            ComponentAddedToConfigList = false;
            AlternateComponents = new List<string>();
            ComponentInstalled = false;
            DependantType = string.Empty;
            Properties = new NameValueCollection();
            Solutions = new ArrayList();
            Features = new ArrayList();
            Updates = new SortedList<string, string>();
            Assemblies = new List<String[]>();
            ComponentCategory = 0;
            MsiFileCost = 0;
        }

        /// <summary>
        /// Retrieves the component defined info from our product xml file. Based on component, product and platform name.
        /// </summary>
        /// <param name="componentName">Name of the component we are loading</param>
        /// <param name="nProductInfo">Product info xml node</param>
        public SC_Component(string componentName, XmlNode nProductInfo)
            : this()
        {
            // Load may clear ComponentSelected and set the install directory.
            // IsComponentConfigured then reads the component type that Load set, so the order
            // matters.
            Load(componentName, nProductInfo);
            IsComponentConfigured();
            // This runs last, so every component built from XML starts as Unknown, whatever Load
            // found.
            SetupState = SetupStates.Unknown;
        }

        /// <summary>
        /// Gets or sets install files.
        /// </summary>
        public List<InstallFile> InstallFiles { get; set; }

        /// <summary>
        /// Gets or sets alternate components.
        /// </summary>
        public List<string> AlternateComponents { get; set; }

        /// <summary>
        /// Gets list of GAC assemblies for folders to be GAC'd
        /// </summary>
        public List<string[]> Assemblies { get; set; }

        /// <summary>
        /// Gets or sets backup files.
        /// </summary>
        public List<BackupFile> BackupFiles { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether component can install.
        /// </summary>
        public bool CanInstall { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether component added to save list.
        /// </summary>
        public bool ComponentAddedToConfigList { get; set; }

        /// <summary>
        /// Gets or sets component category.
        /// </summary>
        public int ComponentCategory { get; set; }

        /// <summary>
        /// Gets or sets claims configuration descriptions.
        /// </summary>
        public List<ClaimsConfig> ClaimsConfigs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the component is configured.
        /// </summary>
        public bool ComponentConfigured
        {
            get
            {
                return this._componentConfigured;
            }

            set
            {
                this._componentConfigured = value;
                // Setting this property writes straight to Configuration.Config under
                // ComponentInstallDirectory. The constructor's check assigns the backing field
                // directly so that it never writes to disk.
                this.SetComponentConfigured(this._componentConfigured);
            }
        }

        /// <summary>
        /// Gets the component conflicts.
        /// </summary>
        public string[] ComponentConflicts { get; private set; }

        /// <summary>
        /// Gets or sets the directory in which the component is installed.
        /// </summary>
        public string ComponentInstallDirectory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether component is installed.
        /// </summary>
        public bool ComponentInstalled { get; set;  }

        /// <summary>
        /// Gets a value indicating whether the component is selected or installed.
        /// </summary>
        public bool ComponentPresent
        {
            get
            {
                return this.ComponentInstalled || this.ComponentSelected;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether not an msi component.
        /// </summary>
        public bool NoMsiComponent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the component is selected.
        /// </summary>
        public bool ComponentSelected
        {
            get
            {
                return this._componentSelected;
            }

            set
            {
                this._componentSelected = value;
            }
        }

        /// <summary>
        /// Gets component type.
        /// </summary>
        public string ComponentType { get; private set; }

        /// <summary>
        /// Gets component updates.
        /// </summary>
        public List<string> ComponentUpdates { get; private set; }

        /// <summary>
        /// Gets or sets conditional copy.
        /// </summary>
        public List<ConditionalCopy> ConditionalCopy { get; set; }

        /// <summary>
        /// Gets or sets component conflicts.
        /// </summary>
        public List<string> Conflicts { get; set; }

        /// <summary>
        /// Gets or sets current installed GUID.
        /// </summary>
        public string CurrentInstalledGUID { get; set; }

        /// <summary>
        /// Gets or sets current installed version.
        /// </summary>
        public string CurrentInstalledVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the component is only for upgrades.
        /// </summary>
        public bool UpgradeOnlyComponent { get; set;  }

        /// <summary>
        /// Gets or sets md5 hash of MSI.
        /// </summary>
        public string MD5Hash { get; set; }

        /// <summary>
        /// Gets or sets custom install level.
        /// </summary>
        public CustomInstallLevel CustomType { get; set; }

        /// <summary>
        /// Gets  dependencies.
        /// </summary>
        public List<Dependency> Dependancies { get; set; }

        /// <summary>
        /// Gets dependant type
        /// </summary>
        public string DependantType { get; private set; }

        /// <summary>
        /// Gets or sets dialogs.
        /// </summary>
        public SC_Dialogs Dialogs { get; set; }

        /// <summary>
        /// Gets or sets features
        /// </summary>
        public ArrayList Features { get; set; }

        /// <summary>
        /// Gets or sets flags
        /// </summary>
        public string Flags { get; set; }

        /// <summary>
        /// Gets or sets list of folder to find the GAC assemblies in.
        /// </summary>
        public List<string> Gacfolders { get; set; }

        /// <summary>
        /// Gets or sets component GUID.
        /// </summary>
        public string Guid { get; private set; }

        /// <summary>
        /// Gets or sets host server arguments.
        /// </summary>
        public string HostServerArgs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this component is a null component.
        /// </summary>
        public bool IsNullComponent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is the latest version of the installed build.
        /// </summary>
        public bool LatestVersion { get; set; }

        /// <summary>
        /// Gets or sets localize files.
        /// </summary>
        public List<LocalizeFile> LocalizeFiles { get; set; }

        /// <summary>
        /// Gets MSI location.
        /// </summary>
        public string Msi { get; private set; }

        /// <summary>
        /// Gets or sets MSI cost.
        /// </summary>
        public double MsiFileCost { get; set; }

        /// <summary>
        /// Gets MSI Version.
        /// </summary>
        public string MsiVersion { get; private set; }

        /// <summary>
        /// Gets component name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether new component.
        /// </summary>
        public bool NewComponent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is a newer version installed.
        /// </summary>
        public bool NewerVersionInstalled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether at least one child is required.
        /// </summary>
        public bool OneChildRequired { get; set; }

        /// <summary>
        /// Gets or sets preserved hashes.
        /// </summary>
        public List<PreservedHash> PreservedHashes { get; set; }

        /// <summary>
        /// Gets or sets previous component release GUIDs
        /// </summary>
        public List<string> PreviousGuids { get; set; }

        /// <summary>
        /// Gets component properties.
        /// </summary>
        public NameValueCollection Properties { get; set; }

        /// <summary>
        /// Gets or sets whether the component must be reconfigured on upgrade.
        /// </summary>
        public bool ReConfigureOnUpgrade { get; set; }

        /// <summary>
        /// Gets or sets , registry keys the component will use.
        /// </summary>
        public List<ComponentRegistry> RegistryKeys { get; set; }

        /// <summary>
        /// Gets or sets scripts to run
        /// </summary>
        public List<Script> Scripts { get; set; }

        /// <summary>
        /// Gets or sets setupState
        /// </summary>
        public SetupStates SetupState { get; set; }

        /// <summary>
        /// Gets or sets type of setup.
        /// </summary>
        public SetupTypes SetupType { get; set; }

        /// <summary>
        /// Gets or sets set of solutions the component uses.
        /// </summary>
        public ArrayList Solutions { get; set; }

        /// <summary>
        /// Gets the order the controls will be displayed.
        /// </summary>
        public int SortOrder { get; private set; }

        /// <summary>
        /// Gets or sets whether a component can be installed or updated.
        /// </summary>
        public bool ToBeConfigured { get; set; }

        /// <summary>
        /// Gets or sets whether we need to unconfigure the component on upgrade
        /// </summary>
        public bool UnconfigureOnUpgrade { get; set; }

        /// <summary>
        /// Gets the GUID in which the installed component will be updated to.
        /// </summary>
        public string UpdateComponentGUID
        {
            get
            {
                // Index 5 must exist in UpdateComponentInfo. Nothing in this class fills that
                // list, so reading this throws until someone else assigns it.
                return this.UpdateComponentInfo[5];
            }
        }

        /// <summary>
        /// Gets updated component info.
        /// </summary>
        public List<string> UpdateComponentInfo { get; private set; }

        /// <summary>
        /// Gets updates.
        /// </summary>
        public SortedList<string, string> Updates { get; private set; }

        /// <summary>
        /// Gets set of xml attributes to be preserved.
        /// </summary>
        public List<XMLPreserve> XMLPreservations { get; private set; }

        /// <summary>
        /// should this component be the default tool shown during post install configuration
        /// </summary>
        public bool ShowTool;
        
        /// <summary>
        /// the nodes from the product xml that for solution configs.
        /// </summary>
        public XmlNodeList SolutionNodes;

        /// <summary>
        /// A collection of the names of other components that could be installed instead of this one.
        /// Used in MissingInstallFilesInfo for a custom control.
        /// </summary>
        public List<string> OtherValidComponents = new List<string>();

        private bool _componentConfigured;
        private bool _componentSelected;

        /// <summary>
        /// Adds updates to the updates string array
        /// </summary>
        /// <param name="update">Update string array</param>
        public void AddUpdate(string[] update)
        {
            // Updates is a SortedList, so adding a key that is already present throws. The array
            // must hold at least two entries.
            this.Updates.Add(update[0], update[1]);
        }

        /// <summary>
        /// Gets the flag list.
        /// </summary>
        /// <returns>The flag list.</returns>
        public Dictionary<string, bool> GetFlagList()
        {
            var flagList = new Dictionary<string, bool>();

            // Flags is built by LoadDependantFlags as name="value" pairs joined with ';'. Empty
            // entries are dropped, so an empty Flags string yields an empty dictionary.
            var flags = this.Flags.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var flag in flags)
            {
                var flagData = flag.Split(new[] { '=' });

                // Each entry must be name="0" or name="1" (or any integer). The quotes are
                // stripped, the integer is parsed, and any non-zero value becomes true. A
                // duplicate name, a missing '=' or a non-numeric value throws.
                flagList.Add(flagData[0], Convert.ToBoolean(Convert.ToInt32(flagData[1].Replace("\"", string.Empty).Trim())));
            }

            return flagList;
        }

        /// <summary>
        /// Load the component
        /// </summary>
        /// <param name="componentType">Type of component</param>
        /// <param name="productInfo">Product Info</param>
        public void Load(string componentType, XmlNode productInfo)
        {
            // baselines
            this.LoadComponentInformation(componentType, productInfo);

            // In quick-load mode only the base attributes and release GUID are read. Install
            // state, MSI info, dependencies and file lists stay at their constructor defaults, or
            // null for the lists this method would create.
            if (SC_Product.QuickLoad)
            {
                // we're just interested in loading the bare bones at the moment
                return;
            }

            this.LoadClaimsConfig(productInfo);
            this.LoadConditionalCopyNodes(productInfo);
            this.LoadScripts(productInfo);
            this.LoadHashPreserves(productInfo);
            this.LoadPreservations(productInfo);

            // The platform follows the bitness of the running process, not of the operating
            // system. A 32-bit process on 64-bit Windows gets "x86".
            var platformDir = GetPlatform();

            // LoadMSIInfo checks ComponentInstalled before LoadPreviousReleases has set it, so at
            // this point the selection depends only on whether the MSI file exists.
            this.LoadMSIInfo(productInfo, platformDir);
            // The customInstallLevel check here also sees ComponentInstalled as false, because
            // installed state is detected only on the next line.
            this.LoadAlternateComponents(productInfo);
            // This sets ComponentSelected to true when an earlier release is installed, which
            // overrides a deselection caused by a missing MSI.
            this.LoadPreviousReleases(productInfo, this.Guid);
           
            this.LoadAssemblies(productInfo);
            this.LoadFeaturesAndSolutions(productInfo);
            
            this.LoadFilesToGac(productInfo);
            this.LoadComponentMetadata(productInfo);

            // localization nodes
            this.LoadLocalizationNodes(productInfo.SelectSingleNode("current/localization"));

            // load install files
            this.LoadInstallFiles(productInfo.SelectSingleNode("current/installfiles"));

            // Preserve XML attributes
            this.LoadXMLPreservations(productInfo.SelectSingleNode("current/preserve/xmlpreserve"));

            // Dependencies are evaluated after install detection and can clear ComponentSelected
            // again. CanInstall is set here and may later be cleared by the conflict check.
            this.LoadDependantInfo(componentType, productInfo.SelectSingleNode("current/release/dependancies"));
            // This runs after LoadDependantInfo so that an installed conflicting product forces
            // CanInstall back to false.
            this.LoadConflictInfo(productInfo.SelectSingleNode("current/release/conflicts"));
            this.LoadDependantFlags(componentType, productInfo.SelectSingleNode("current/release/flags"));

            this.LoadRegistryKeys(productInfo);
            this.LoadHostserverArgs(productInfo);

            SC_Trace.Write("Component: {0}", this.Name);
            SC_Trace.Write("Selected: {0}", this.ComponentSelected);
            SC_Trace.Write("Installed: {0}", this.ComponentInstalled);
            SC_Trace.Write("ComponentInstallDirectory: {0}", this.ComponentInstallDirectory);
        }

        /// <summary>
        /// Returns the component name.
        /// </summary>
        /// <returns>Component name</returns>
        public override string ToString()
        {
            return this.Name;
        }

        private void LoadClaimsConfig(XmlNode productInfo)
        {
            var claimsNode = productInfo.SelectSingleNode("current/claims");

            this.ClaimsConfigs = new List<ClaimsConfig>();
            if (claimsNode != null)
            {
                SC_Trace.Write("Found claims node to load");
                foreach (XmlNode node in claimsNode.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Comment)
                    {
                        this.ClaimsConfigs.Add(new ClaimsConfig(node));
                    }
                }
            }
            else
            {
                SC_Trace.Write("Found no claims node to load");
            }
        }

        private void LoadInstallFiles(XmlNode installFileNode)
        {
            SC_Trace.WriteIndent("Start load installFiles node");
            this.InstallFiles = new List<InstallFile>();
            if (installFileNode == null)
            {
                SC_Trace.Write("No install nodes available");
            }
            else
            {
                foreach (XmlNode node in installFileNode.SelectNodes("file"))
                {
                    this.InstallFiles.Add(new InstallFile(node));
                }
            }

            SC_Trace.WriteUnindent("End load installFiles node");
        }

        private void LoadXMLPreservations(XmlNode xmlPreserveNode)
        {
            SC_Trace.WriteIndent("Start load xmlpreserve node");
            this.XMLPreservations = new List<XMLPreserve>();
            if (xmlPreserveNode == null)
            {
                SC_Trace.Write("No xmlpreserve nodes available");
            }
            else
            {
                foreach (XmlNode node in xmlPreserveNode.SelectNodes("file"))
                {
                    this.XMLPreservations.Add(new XMLPreserve(node));
                }
            }

            SC_Trace.WriteUnindent("End load installFiles node");
        }

        /// <summary>
        /// used in conjunction with our "Null Component" in our Product xml.
        /// </summary>
        public void LoadNull()
        {
            this.CanInstall = false;
            this.ComponentSelected = false;
            this.Msi = string.Empty;
            this.IsNullComponent = true;
            this.Guid = string.Empty;
        }

        /// <summary>
        /// retrieves attribute value
        /// </summary>
        /// <param name="node">Xml node</param>
        /// <param name="attribute">attribute name</param>
        /// <param name="ignoreMissing">flag to throw exception if not found.</param>
        /// <returns>Attribute value</returns>
        private static string GetAttributeValue(XmlNode node, string attribute, bool ignoreMissing = false)
        {
            try
            {
                // A missing attribute gives a null item and a NullReferenceException. This is
                // caught, and the method then either returns empty or rethrows wrapped, depending
                // on ignoreMissing.
                return node.Attributes.GetNamedItem(attribute).Value;
            }
            catch (Exception ex)
            {
                if (ignoreMissing)
                {
                    return string.Empty;
                }

                throw new Exception("Error retrieving attribute ", ex);
            }
        }

        /// <summary>
        /// Calculates estimated size of file
        /// </summary>
        /// <param name="msiPackage">File location</param>
        /// <returns>Size in Mb</returns>
        private static double GetFileCost(string msiPackage)
        {
            // Doubles the on-disk size as the cost estimate and converts with 1024 then 1000.
            // Integer division runs before the result widens to double, so the fractions are
            // dropped. A 3,000,000-byte package gives 6,000,000 / 1024 = 5859, then 5859 / 1000 =
            // 5.
            return ((new FileInfo(msiPackage).Length * 2) / 1024) / 1000;
        }

        /// <summary>
        /// Finds the platform for which the msi should be installed.
        /// </summary>
        /// <returns>
        /// x64 or x86
        /// </returns>
        public static string GetPlatform()
        {
            var platform = "x86";

            if (IntPtr.Size == 8)
            {
                platform = "x64";
            }

            return platform;
        }

        /// <summary>
        /// retrieves attribute from xml object
        /// </summary>
        /// <param name="sAttribute">attribute to find</param>
        /// <param name="nNode">xml node</param>
        /// <returns>Attribute value</returns>
        private string GetAttributeValue(string sAttribute, XmlNode nNode)
        {
            try
            {
                XmlNode att = nNode.Attributes.GetNamedItem(sAttribute);
                // Unlike the static overload, any failure, including a null node, returns an empty
                // string.
                return att.Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        // Two component types map to different config element names. Every other type uses its
        // lower-cased name.
        private string ConfigNodeName => this.ComponentType == "REPORTS" ? "sqlreport" : this.ComponentType == "WORKSPACE" ? "web" : this.ComponentType.ToLower();

        /// <summary>
        /// method used to check whether or not the component is configured. Uses the configs node in the configuration file to check whether the configured attr is set.
        /// </summary>
        private void IsComponentConfigured()
        {
            try
            {
                var xconfig = new XmlDocument();
                // The path is relative, so it resolves against the process's current directory,
                // not ComponentInstallDirectory, which is where SetComponentConfigured writes.
                xconfig.Load("Configuration.Config");
                var xconfigurations = xconfig.DocumentElement.SelectSingleNode("configs");
                XmlNode xcomponentNode;

                xcomponentNode = xconfigurations.SelectSingleNode(ConfigNodeName);
                
                // This leaves the field false if the file, the element or the attribute is
                // missing. Any of those throws and is only traced.
                this._componentConfigured =
                    Convert.ToBoolean(xcomponentNode.Attributes.GetNamedItem("configured").Value);
            }
            catch (Exception)
            {
                SC_Trace.Write("Could not determine if component is configured.");
            }
        }

        /// <summary>
        /// Load other valid components. If the MSI is not detected, load the "alternate components" attribute.
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadAlternateComponents(XmlNode productInfo)
        {
            try
            {
                // With no otherValid attribute the indexer returns null, this throws, and the list
                // keeps its empty default.
                this.OtherValidComponents = productInfo.Attributes["otherValid"].Value.Split(new[] { ';' }).ToList();
            }
            catch (Exception)
            {
                SC_Trace.Write("Component has no otherValid components");
            }

            try
            {
                this.OtherValidComponents = productInfo.Attributes["otherValid"].Value.Split(new[] { ';' }).ToList();
            }
            catch (Exception)
            {
                SC_Trace.Write("Component has no otherValid components");
            }

            try
            {
                // Alternate names are comma-separated, unlike otherValid, which uses ';'. They are
                // appended, so calling Load twice duplicates them.
                foreach (var component in productInfo.Attributes.GetNamedItem("alternateComponents").Value.Split(new[] { ',' }))
                {
                    this.AlternateComponents.Add(component);
                }
            }
            catch (Exception)
            {
                SC_Trace.Write("No alternate components found.", this.Msi);
            }

            try
            {
                // The custom install level is read only for a present, not-yet-installed MSI. An
                // unparsable or missing value also falls back to Unknown.
                if (File.Exists(this.Msi) && !this.ComponentInstalled)
                {
                    this.CustomType = (CustomInstallLevel)
                        Enum.Parse(typeof(CustomInstallLevel), productInfo.Attributes.GetNamedItem("customInstallLevel").Value);
                }
                else
                {
                    this.CustomType = CustomInstallLevel.Unknown;
                }
            }
            catch
            {
                this.CustomType = CustomInstallLevel.Unknown;
            }
        }

        /// <summary>
        /// Retrieves a list of dlls that need to be gac'd
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadAssemblies(XmlNode productInfo)
        {
            this.Assemblies.Clear();
            foreach (XmlNode node in productInfo.SelectNodes("current/assemblies/assembly"))
            {
                SC_Trace.Write("Loading assembly: {0}", node.InnerXml);
                string friendlyName;
                try
                {
                    // The name attribute is optional and falls back to the component name. The
                    // type and assembly attributes are required and throw if missing.
                    friendlyName = GetAttributeValue(node, "name", false);
                }
                catch 
                {
                    friendlyName = this.Name;
                }

                // Entries are ordered type, assembly path, friendly name.
                var assemblyData = new[] { GetAttributeValue(node, "type", false), GetAttributeValue(node, "assembly", false), friendlyName };

                SC_Trace.Write("Added assembly: {0}", assemblyData[0]);
                this.Assemblies.Add(assemblyData);
            }
        }

        /// <summary>
        /// Load the XML configuration, some general assumptions and calculations
        /// </summary>
        /// <param name="componentType">Type of Component</param>
        /// <param name="productInfo">Product Info</param>
        private void LoadComponentInformation(string componentType, XmlNode productInfo)
        {
            this.ComponentType = componentType;
            // These attributes are all required. A missing one throws a NullReferenceException and
            // aborts the whole load.
            this.Name = productInfo.Attributes.GetNamedItem("name").Value;
            this.DependantType = productInfo.Attributes.GetNamedItem("dependantType").Value;
            this.OneChildRequired = Convert.ToBoolean(productInfo.Attributes.GetNamedItem("atleastOneChild").Value);
            this.UnconfigureOnUpgrade = Convert.ToBoolean(productInfo.Attributes.GetNamedItem("unconfigureOnUpgrade").Value);
            this.ReConfigureOnUpgrade = Convert.ToBoolean(productInfo.Attributes.GetNamedItem("reConfigureOnUpgrade").Value);
            this.SortOrder = int.Parse(productInfo.Attributes.GetNamedItem("sortOrder").Value);

            // The release node and its guid are required. This GUID is the one checked first for
            // an existing install.
            this.Guid = GetAttributeValue(productInfo.SelectSingleNode("current/release"), "guid", false);

            try
            {
                this.MD5Hash = productInfo.Attributes.GetNamedItem("md5hash").Value;
            }
            catch (Exception)
            {
                this.MD5Hash = string.Empty;
            }

            try
            {
                this.UpgradeOnlyComponent = bool.Parse(
                    productInfo.Attributes.GetNamedItem("upgradeOnlyComponent").Value);
            }
            catch (Exception)
            {
                this.UpgradeOnlyComponent = false;
            }
        }

        /// <summary>
        /// Loads meta data about component.
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadComponentMetadata(XmlNode productInfo)
        {
            try
            {
                // An absent or unparsable showTool defaults to true.
                this.ShowTool = bool.Parse(productInfo.Attributes.GetNamedItem("showTool").Value);
            }
            catch (Exception)
            {
                this.ShowTool = true;
            }

            try
            {
                this.ComponentCategory = Convert.ToInt32(productInfo.Attributes.GetNamedItem("category").Value);
            }
            catch
            {
                this.ComponentCategory = 0;
            }

            // component properties
            this.Properties.Clear();

            var propertyNodes = productInfo.SelectNodes("current/properties/add");
            foreach (XmlNode node in propertyNodes)
            {
                var name = node.Attributes.GetNamedItem("name").Value;
                
                var value = node.Attributes.GetNamedItem("value").Value;
                // NameValueCollection merges duplicate names into one comma-joined value rather
                // than throwing.
                this.Properties.Add(name, value);
            }
        }

        /// <summary>
        /// load conditional copy nodes
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadConditionalCopyNodes(XmlNode productInfo)
        {
            var xmlNode = productInfo.SelectSingleNode("current/conditionalcopy");
            this.ConditionalCopy = new List<ConditionalCopy>();

            if (xmlNode != null)
            {
                var nodes = xmlNode.SelectNodes("file");
                foreach (XmlNode node in nodes)
                {
                    this.ConditionalCopy.Add(new ConditionalCopy(node));
                }
            }
        }

        /// <summary>
        /// Loads conflict info.
        /// </summary>
        /// <param name="xmlNode">Product Info</param>
        private void LoadConflictInfo(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                return;
            }

            var nodeArray = xmlNode.SelectNodes("dep");
            foreach (XmlNode node in nodeArray)
            {
                var key = this.GetAttributeValue("key", node);
                // The dependency indexer is expected to know every key listed here. An unknown key
                // is not guarded against in this method.
                if (SC_Product.Dependancies[key].DependantInstalled)
                {
                    this.Conflicts.Add(SC_Product.Dependancies[key].Name);
                    this.CanInstall = false;
                }
            }
        }

        /// <summary>
        /// loads dependant flags into a ; delimited string.key=value
        /// </summary>
        /// <param name="componentType">Component type</param>
        /// <param name="nFlagInfo">Product Info</param>
        private void LoadDependantFlags(string componentType, XmlNode nFlagInfo)
        {
            if (nFlagInfo != null)
            {
                foreach (XmlNode node in nFlagInfo)
                {
                    try
                    {
                        var key = this.GetAttributeValue("key", node);
                        string value;
                        // Keys starting with '#' name a dependency, and their flag value becomes 1
                        // or 0 depending on whether it is installed. Any other key is stored as
                        // its own literal text, which GetFlagList will then fail to parse as an
                        // integer.
                        if (key.StartsWith("#"))
                        {
                            var dependantComponent = new Dependency(node);
                            value = Convert.ToInt32(dependantComponent.DependantInstalled).ToString();
                        }
                        else
                        {
                            value = key;
                        }

                        // The separator is added only between entries, so the string stays in
                        // name="value";name="value" form.
                        if (!this.Flags.Equals(string.Empty))
                        {
                            this.Flags = this.Flags + ";" + node.Attributes.GetNamedItem("value").Value + "=\"" + value + "\"";
                        }
                        else
                        {
                            this.Flags = this.Flags + node.Attributes.GetNamedItem("value").Value + "=\"" + value + "\"";
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error Loading Dependant info ", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Loads dependant info
        /// </summary>
        /// <param name="componentType">Component Type</param>
        /// <param name="dependantInfo">dependant info</param>
        private void LoadDependantInfo(string componentType, XmlNode dependantInfo)
        {
            this.Dependancies.Clear();

            // loop through our release requirements from the release xml file for this specific component.
            if (dependantInfo != null)
            {
                // Every child node is read, comments included, and a bad one aborts the load.
                foreach (XmlNode node in dependantInfo)
                {
                    try
                    {
                        this.Dependancies.Add(new Dependency(node));
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error Loading Dependant info ", ex);
                    }
                }
            }

            // if the dependants are not installed, then we need to set our "to be installed" flag to false...
            var flagDependents = false;

            // A single missing dependency blocks installation and deselects the component. With no
            // dependencies CanInstall is true.
            foreach (var depend in this.Dependancies)
            {
                if (!depend.DependantInstalled)
                {
                    flagDependents = true;
                }
            }

            if (flagDependents)
            {
                this.CanInstall = false;
                this.ComponentSelected = false;
            }
            else
            {
                this.CanInstall = true;
            }
        }

        /// <summary>
        /// Loads features and solution
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadFeaturesAndSolutions(XmlNode productInfo)
        {
            this.Features.Clear();
            var nFeatureNodes = productInfo.SelectNodes("current/features/add");
            foreach (XmlNode node in nFeatureNodes)
            {
                // The condition is optional and left empty when absent. The key is required.
                var data = new string[2]; // create a new var FeatureData{key;condition}
                data[0] = GetAttributeValue(node, "key", false);
                data[1] = GetAttributeValue(node, "condition", true);

                this.Features.Add(data);
            }

            this.Solutions.Clear();
            var nSolutionNodes = productInfo.SelectNodes("current/solutions/add");
            foreach (XmlNode node in nSolutionNodes)
            {
                var solution = new ArrayList();
                // Order is key, deployArgs, retractArgs, deleteArgs, deleteOnUpgrade. All of them
                // are required.
                var solutionData = new string[5];
                solutionData[0] = node.Attributes.GetNamedItem("key").Value;
                solutionData[1] = node.Attributes.GetNamedItem("deployArgs").Value;
                solutionData[2] = node.Attributes.GetNamedItem("retractArgs").Value;
                solutionData[3] = node.Attributes.GetNamedItem("deleteArgs").Value;
                solutionData[4] = node.Attributes.GetNamedItem("deleteOnUpgrade").Value;
                // Each solution entry is a two-item ArrayList: the string[5] of solution data,
                // then the ArrayList of its feature arrays.
                solution.Add(solutionData);

                var featureNode = node.SelectSingleNode("features");
                var features = new ArrayList();
                if (featureNode != null)
                {
                    foreach (XmlNode featureNode1 in featureNode)
                    {
                        // Order is key, activate, name, activateArgs, deactivateOnUpgrade. Child
                        // nodes such as comments have no attributes and would throw here.
                        var featureData = new string[5];
                        featureData[0] = featureNode1.Attributes.GetNamedItem("key").Value;
                        featureData[1] = featureNode1.Attributes.GetNamedItem("activate").Value;
                        featureData[2] = featureNode1.Attributes.GetNamedItem("name").Value;
                        featureData[3] = featureNode1.Attributes.GetNamedItem("activateArgs").Value;
                        featureData[4] = featureNode1.Attributes.GetNamedItem("deactivateOnUpgrade").Value;
                        features.Add(featureData);
                    }
                }

                solution.Add(features);
                this.Solutions.Add(solution);
            }

            this.SolutionNodes = productInfo.SelectNodes("current/solutionconfigs/Solution");
            if (this.SolutionNodes.Count == 0)
            {
                SC_Trace.Write("No solution nodes found");
            }
            else
            {
                SC_Trace.Write("Found {0} solution nodes", this.SolutionNodes.Count);
            }
        }

        /// <summary>
        /// Gets the list of directories to search for GAC assemblies
        /// </summary>
        /// <param name="productInfo">Xml product info</param>
        private void LoadFilesToGac(XmlNode productInfo)
        {
            this.Gacfolders = new List<string>();

            var childNodes = productInfo.SelectNodes("current/gacfolders/gacfolder");

            // SelectNodes returns an empty list rather than null here, so the else branch does not
            // run for a missing element.
            if (childNodes != null)
            {
                foreach (XmlNode child in childNodes)
                {
                    this.Gacfolders.Add(child.InnerText);
                    SC_Trace.Write("Added gacfolder: {0}", child.InnerText);
                }
            }
            else
            {
                SC_Trace.Write("No gacfolders for component");
            }
        }

        /// <summary>
        /// Loads hashes to preserve
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadHashPreserves(XmlNode productInfo)
        {
            var preservedHashesNode = productInfo.SelectSingleNode("current/preserve/hash");
            this.PreservedHashes = new List<PreservedHash>();

            if (preservedHashesNode != null)
            {
                var nodes = preservedHashesNode.SelectNodes("file");
                foreach (XmlNode node in nodes)
                {
                    this.PreservedHashes.Add(new PreservedHash(node));
                }
            }
        }

        /// <summary>
        /// Loads host server configuration
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadHostserverArgs(XmlNode productInfo)
        {
            try
            {
                var nodeToAdd = productInfo.SelectSingleNode("current/hostserverargs/add");
                this.HostServerArgs = nodeToAdd.Attributes.GetNamedItem("value").Value;
            }
            catch
            {
                this.HostServerArgs = string.Empty;
            }
        }

        /// <summary>
        /// loads localization nodes
        /// </summary>
        /// <param name="localizationNode">Xml localization node</param>
        private void LoadLocalizationNodes(XmlNode localizationNode)
        {
            SC_Trace.WriteIndent("Start load localization node");
            this.LocalizeFiles = new List<LocalizeFile>();
            if (localizationNode == null)
            {
                SC_Trace.Write("No localization nodes available");
            }
            else
            {
                foreach (XmlNode node in localizationNode.SelectNodes("file"))
                {
                    this.LocalizeFiles.Add(new LocalizeFile(node));
                }
            }

            SC_Trace.WriteUnindent("End load localization node");
        }

        /// <summary>
        /// Loads msi components
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        /// <param name="platformDir">Platform target (x64 or x86)</param>
        private void LoadMSIInfo(XmlNode productInfo, string platformDir)
        {
            // check if there is an MSI
            if (productInfo.Attributes["msi"] != null)
            {
                this.NoMsiComponent = false;

                // The [PLATFORMDIR] token is replaced so one description can point at either the
                // x86 or the x64 package.
                this.Msi = productInfo.Attributes.GetNamedItem("msi").Value.Replace(
                    "[PLATFORMDIR]", platformDir);

                // is this component already installed? or missing the msi??? if so, set selected to false
                if (!File.Exists(this.Msi) || this.ComponentInstalled)
                {
                    this.ComponentSelected = false;
                }

                try
                {
                    // A bad setupType skips the cost and version reading entirely, because both
                    // sit in the same try block.
                    this.SetupType =
                        (SetupTypes)Enum.Parse(typeof(SetupTypes), productInfo.Attributes.GetNamedItem("setupType").Value);

                    if (File.Exists(this.Msi))
                    {
                        // The cost and version are only known when the package is on disk.
                        // Otherwise MsiFileCost stays 0 and MsiVersion stays null.
                        this.MsiFileCost = GetFileCost(this.Msi); // calculate the estimated size of the file

                        try
                        {
                            this.MsiVersion = InstallChecker.GetMsiVersion(this.Msi);
                        }
                        catch
                        {
                            this.MsiVersion = "0.0.0.0";
                        }
                    }
                }
                catch (Exception)
                {
                    SC_Trace.Write("Could not load MSI version for: {0}", this.Msi);
                }
            }
            else
            {
                SC_Trace.Write("No MSI found to load");

                // no MSI. but maybe we have some scripts to run som of this components functionality...?
                this.ComponentSelected = true;
                this.NoMsiComponent = true;
                this.Msi = string.Empty;
            }
        }

        /// <summary>
        /// Load XML attributes and files to preserve.
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadPreservations(XmlNode productInfo)
        {
            var preserveNode = productInfo.SelectSingleNode("current/preserve/backup");

            this.BackupFiles = new List<BackupFile>();

            if (preserveNode != null)
            {
                var nodes = preserveNode.SelectNodes("file");
                foreach (XmlNode node in nodes)
                {
                    var fileToPreserve = node.InnerXml;
                    var alwaysRestore = false;
                    var destinationPath = string.Empty;

                    if (node.Attributes["alwaysRestore"] != null)
                    {
                        // A value other than true or false throws and is not caught here.
                        alwaysRestore = bool.Parse(node.Attributes["alwaysRestore"].Value);
                    }

                    if (node.Attributes["destination"] != null)
                    {
                        destinationPath = node.Attributes["destination"].Value;
                    }

                    if (string.IsNullOrEmpty(destinationPath))
                    {
                        // Without a destination, the file is restored to the same path it was
                        // backed up from.
                        destinationPath = fileToPreserve;
                    }

                    var file = new BackupFile()
                                   {
                                       SourceFile = fileToPreserve,
                                       DestinationFile = destinationPath,
                                       Restore = alwaysRestore
                                   };

                    this.BackupFiles.Add(file);
                }
            }
        }

        /// <summary>
        /// Detect whether or not the component is already installed on the system & any version updated.
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        /// <param name="guid">Component GUID</param>
        private void LoadPreviousReleases(XmlNode productInfo, string guid)
        {
            // are there any prev. releases, or is there a GUID for this component?
            var previousNodes = productInfo.SelectNodes("previous/release");

            SC_Trace.Write("Checking guid: {0}", guid);

            // is the product installed?
            if (InstallChecker.IsProductInstalledByGUID(guid))
            {
                this.NewComponent = false;
                this.ComponentInstalled = true;
                this.CurrentInstalledGUID = guid;
                this.CurrentInstalledVersion = InstallChecker.GetInstallVersionByGUID(guid);
                this.ComponentUpdates = InstallChecker.ListProductUpdateGuids(guid);
                this.ComponentInstallDirectory = InstallChecker.GetInstallDirectoryByGUID(guid);
                this.LatestVersion = true;

                SC_Trace.Write("Product is installed");
            }
            else
            {
                // product is not installed, so see if there is previous releases that need to be checked for
                SC_Trace.Write("Product install not detected checking other guids");

                // The first installed earlier release wins and is marked as not the latest, so the
                // install becomes an upgrade.
                foreach (XmlNode node in previousNodes)
                {
                    var previousGuid = GetAttributeValue(node, "guid", false);
                    SC_Trace.Write("Checking GUID: {0}", previousGuid);

                    if (InstallChecker.IsProductInstalledByGUID(previousGuid))
                    {
                        SC_Trace.Write("GUID installed");
                        this.NewComponent = false;
                        this.ComponentInstalled = true;
                        this.CurrentInstalledGUID = previousGuid;
                        this.CurrentInstalledVersion = InstallChecker.GetInstallVersionByGUID(previousGuid);
                        this.ComponentUpdates = InstallChecker.ListProductUpdateGuids(previousGuid);
                        this.ComponentInstallDirectory = InstallChecker.GetInstallDirectoryByGUID(previousGuid);
                        this.ComponentSelected = true;
                        this.LatestVersion = false;
                        break;
                    }

                    SC_Trace.Write("GUID not installed");
                }
            }

            // load the previous releases whether we are upgrading or installing
            this.PreviousGuids = new List<string>();
            // All earlier GUIDs are recorded even when none is installed or the current one is.
            foreach (XmlNode node in previousNodes)
            {
                this.PreviousGuids.Add(GetAttributeValue(node, "guid", false));
            }
        }

        /// <summary>
        /// Loads componente registry keys
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadRegistryKeys(XmlNode productInfo)
        {
            // being lazy , if no keys then who cares...
            this.RegistryKeys = new List<ComponentRegistry>();
            try
            {
                // The leading // searches the whole document, not just this component's node, so
                // every component picks up every registry key.
                var nRegNodes = productInfo.SelectNodes("//registrykeys/registrykey");
                foreach (XmlNode node in nRegNodes)
                {
                    this.RegistryKeys.Add(new ComponentRegistry(node));
                }
            }
            catch
            {
                SC_Trace.Write("No registry keys to load.");
            }
        }

        /// <summary>
        /// Loads other installer scripts
        /// </summary>
        /// <param name="productInfo">Product Info</param>
        private void LoadScripts(XmlNode productInfo)
        {
            var scripts = productInfo.SelectSingleNode("current/scripts");
            this.Scripts = new List<Script>();

            if (scripts != null)
            {
                var scriptDetails = scripts.SelectNodes("script");
                foreach (XmlNode scriptNode in scriptDetails)
                {
                    this.Scripts.Add(new Script(scriptNode));
                }
            }
        }
        
        /// <summary>
        /// set the bool value of whether or not the component is configured
        /// </summary>
        /// <param name="bConfigured">Whether or not project is configured</param>
        private void SetComponentConfigured(bool bConfigured)
        {
            // ComponentInstallDirectory must be set first. Path.Combine throws on null, which
            // happens when no install was detected.
            SetComponentConfigured(bConfigured, this.ComponentInstallDirectory);
        }

        /// <summary>
        /// set the bool value of whether or not the component is configured.
        /// </summary>
        /// <param name="bConfigured">Whether or not project is configured</param>
        /// <param name="installDir">Installation directory for project</param>
        private void SetComponentConfigured(bool bConfigured, string installDir)
        {
            var xconfigDoc = new XmlDocument();

            // The file is looked for at the install root first, then in a Configuration subfolder.
            // If neither exists, the value is not saved.
            var configFile = Path.Combine(installDir, "Configuration.Config");
            if (!File.Exists(configFile))
            {
                configFile = Path.Combine(installDir, "Configuration\\Configuration.Config");
            }

            if (File.Exists(configFile))
            {
                xconfigDoc.Load(configFile);
                // A missing configs element throws.
                var nNode = xconfigDoc.DocumentElement.SelectSingleNode("configs").SelectSingleNode(ConfigNodeName);
                if (nNode != null)
                {
                    var addAttr = xconfigDoc.CreateAttribute("configured");
                    addAttr.Value = bConfigured.ToString().ToLower();
                    // Appending an attribute with an existing name replaces the old one, so the
                    // element keeps a single configured value.
                    nNode.Attributes.Append(addAttr);
                    xconfigDoc.Save(configFile);
                }
            }
        }
    }
}
