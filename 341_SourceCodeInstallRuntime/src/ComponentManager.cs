/*
 * Keeps the process-wide list of install components loaded from package files and decides what
 * setup does with each one. LoadComponentsFromDirectory fills InstallPackageComponents. Each
 * component gets a default type and category, an action chosen from the current execution mode,
 * and a link to its parent. The current mod is then applied to its package, and SortComponents
 * gives it a place in the install order. The lookup, grouping and selection members all read that
 * one static list, so their answers change whenever a load replaces it. ProductConfig and the
 * current mod stay cached in static fields until ClearCache empties them along with the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SourceCode.Install.Common;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Actions.Xml;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Factories;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Validation;
using SourceCode.Install.Windows;
using ComponentCategory = SourceCode.Install.Package.Components.ComponentCategory;
using SetupTypes = SourceCode.Install.Common.SetupTypes;
using System.Diagnostics;

namespace SourceCode.Install.Runtime
{
    public static class ComponentManager
    {
        #region Properties/Fields

        /// <summary>
        /// Display heading for each component category.
        /// </summary>
        public static Dictionary<ComponentCategory, string> Categories { get; set; } = new Dictionary<ComponentCategory, string>
        {
            {ComponentCategory.Core, "Required Components"},
            {ComponentCategory.Server, "Server Components"},
            {ComponentCategory.Web, "Web Components"},
            {ComponentCategory.Client, "Client Components"},
            {ComponentCategory.Unknown, "Unkown Components"}

        };

        #region SingleTon

        /// <summary>
        /// Built lazily by ProductConfig and kept until ClearCache.
        /// </summary>
        private static Common.SC_Product _productConfig;

        /// <summary>
        /// Setting this alone changes no package; it is read by ApplyModToPackage during the next
        /// load or by ApplyMod.
        /// </summary>
        private static InstallMod _currentMod;

        public static List<InstallPackage> GetLoadedPackages()
        {
            // Packages come from the components themselves, so a package that contributed no
            // component is not returned; Distinct keeps first-seen order.
            return InstallPackageComponents.Select(c => c.Package).Distinct().ToList();
        }

        public static Component GetComponent(string type)
        {
            // Matches on ComponentType, which SetCreatedCompData may have set to the component's
            // ID; the first match wins.
            var comp = InstallPackageComponents.Find(c => c.ComponentType == type);
            // Returns a NullComponent placeholder instead of null when nothing matches.
            return comp ?? new NullComponent();
        }

        /// <summary>
        /// The mod the next load applies to its packages.
        /// </summary>
        public static InstallMod Mod
        {
            get => _currentMod;
            set => _currentMod = value;
        }

        /// <summary>
        /// Stores the mod and applies it at once to every package that has loaded components, as
        /// well as to later loads.
        /// </summary>
        public static void ApplyMod(InstallMod mod)
        {
            _currentMod = mod;
            foreach (var pkg in GetLoadedPackages())
            {
                ApplyModToPackage(pkg);
            }
        }

        

        public static bool ComponentPresent(string type)
        {
            // Reports the flag of the matching component, or of the NullComponent placeholder when
            // no type matches.
            return GetComponent(type)?.ComponentPresent ?? false;
        }



        public static SC_Product ProductConfig
        {
            get
            {
                // Resolved once; later reads return the cached object until ClearCache resets it.
                if (_productConfig == null)
                {
                    var cfgFileName = "Product.Config";
                    var procName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);

                    Log.Write("ProcName: {0}", procName);

                    // When the host process is the app-deployment executable, a different config
                    // file is read, and patches load from an SP_Apps folder beside this assembly.
                    if (procName.Equals("SourceCode.AppDeployment", StringComparison.OrdinalIgnoreCase))
                    {
                        cfgFileName = "AppDeployment.Product.config";
                        Settings.PatchLoadDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"SP_Apps");
                    }

                    // Either file name is resolved against DefaultFolderPaths.CurrentFolder, not
                    // against the working directory.
                    cfgFileName = Path.Combine(DefaultFolderPaths.CurrentFolder, cfgFileName);
                    _productConfig = new SC_Product(cfgFileName);
                }
                return _productConfig;
            }
        }

        public static void ClearCache()
        {
            _currentMod = null;
            _productConfig = null;
            InstallPackageComponents.Clear();
        }

        #endregion SingleTon

        /// <summary>
        /// Replaced wholesale by LoadComponentsFromDirectory and reordered by SortComponents at its
        /// end.
        /// </summary>
        public static List<Component> InstallPackageComponents = new List<Component>();

        /// <summary>
        /// Grouping is by component Name against the ComponentData name lists, not by
        /// ComponentCategory.
        /// </summary>
        public static IEnumerable<Component> ServerComponents => InstallPackageComponents.Where(comp => ComponentData.ServerComponents.Contains(comp.Name));

        public static IEnumerable<Component> WebComponents => InstallPackageComponents.Where(comp => ComponentData.WebComponents.Contains(comp.Name));

        public static IEnumerable<Component> ClientComponents => InstallPackageComponents.Where(comp => ComponentData.ClientComponents.Contains(comp.Name));

        /// <summary>
        /// A group counts as selected when any member is selected or is already set to Upgrade.
        /// </summary>
        public static bool ServerComponentsSelected => ServerComponents.Any(comp => comp.ComponentAction == ComponentAction.Upgrade || comp.ComponentSelected);

        public static bool WebComponentsSelected => WebComponents.Any(comp => comp.ComponentAction == ComponentAction.Upgrade || comp.ComponentSelected);

        public static bool ClientComponentsSelected => ClientComponents.Any(comp => comp.ComponentAction == ComponentAction.Upgrade || comp.ComponentSelected);

        /// <summary>
        /// True when no loaded component is named as a server or web component, including when
        /// nothing is loaded.
        /// </summary>
        [Logging.CommonAttribute.AvailableAsVariable]
        public static bool ClientComponentsOnlyLoaded => !InstallPackageComponents.Any(comp => ComponentData.ServerComponents.Contains(comp.Name)) && !InstallPackageComponents.Any(comp => ComponentData.WebComponents.Contains(comp.Name));

        public static Component GetParentForComponent(Component comp)
        {
            // The parent is the loaded component whose ChildComponents holds this one, so the
            // result is null until parent links exist.
            return InstallPackageComponents.FirstOrDefault(c => c.ChildComponents.Contains(comp));
        }

        public static void LoadComponentsFromDirectory(string directory)
        {
            if (!Directory.Exists(directory)) { throw new DirectoryNotFoundException($"Unable to load kifx from: {directory}"); }

            // Any components loaded earlier are discarded, because the list is replaced before the
            // packages are walked.
            Log.WriteIndent("Start LoadComponentsFromPackage");
            Log.Write("Directory: {0}", directory);

            var installPackages = PackageFactory.LoadDirectory(directory);
            InstallPackageComponents = new List<Component>();

            foreach (var installPackage in installPackages)
            {
                try
                {
                    foreach (var com in (List<Component>)installPackage.Components)
                    {
                        Log.Write("Loading component: {0}", com.Name);

                        // Type and category defaults must be set before the action is aligned and
                        // before dialogs are registered by ComponentType.
                        SetCreatedCompData(com);

                        // Components whose Name or DisplayName is not listed for this release are
                        // registered as dynamic components.
                        if (!(VersionData.ThisRelease.Components.Contains(com.Name) || VersionData.ThisRelease.Components.Contains(com.DisplayName)))
                        {
                            VersionData.AddDynamicComponent(com.Name);
                        }

                        InstallPackageComponents.Add(com);

                        // The component is already in the list here, so the special-scenario
                        // checks inside can see components added before it in the same load.
                        AlignComponentActionToExecutionType(com);
                        Log.Write("Component action for: {0} : {1}", com.DisplayName, com.ComponentAction);
                    }

                    // Dependencies are cleared only after every component of the package has been
                    // added and aligned.
                    if (Settings.NoDependency)
                    {
                        Log.WriteWarning("Dependency checks disabled.");
                        ((List<Component>)installPackage.Components).ForEach(com => com.Dependencies.Clear());
                    }

                }
                catch (Exception e)
                {
                    // Any failure aborts the whole load after being logged.
                    Log.WriteError("Could not load patch: {0}", e);
                    throw;
                }
            }

            // In a client-only load, the upgrade-only restriction is lifted from every component.
            if (ClientComponentsOnlyLoaded)
            {
                InstallPackageComponents.ForEach(comp => comp.UpgradeOnlyComponent = false);
            }

            foreach (var component in InstallPackageComponents)
            {
                // Runs once per component-package pair, so the parent lookup and the mod
                // application repeat for each package.
                foreach (var installPackage in installPackages)
                {
                    if (component.HasParent)
                    {
                        var parent = GetParentForComponent(component);
                        if (parent == null)
                        {
                            // LinkComponent gives null when the parent is not in this package;
                            // try the next one.
                            parent = PackageFactory.LinkComponent(component, installPackage);
                            if (parent == null)
                                continue;
                        }

                        // A child that is missing while its parent is installed is upgraded along
                        // with the parent.
                        if (parent.Installed && !component.Installed)
                        {
                            component.ComponentAction = ComponentAction.Upgrade;
                        }
                    }

                    ApplyModToPackage(installPackage);
                }
            }
            // Sorting runs after parent links are made, because SortComponents orders children by
            // parent ID.
            InstallPackageComponents = SortComponents(InstallPackageComponents);

            foreach (var com in InstallPackageComponents)
            {
                // Dialogs are keyed by ComponentType, so a component without a type contributes
                // none.
                if (com.ComponentType == null) continue;
                if (com.Dialogs?.Any() ?? false)
                {
                    ProductConfig.Dialogs.AddComponentDialogs(com.ComponentType, com.Dialogs);
                }
            }

            Log.WriteUnindent("Done. Loaded: {0} components", InstallPackageComponents.Count);

        }

        private static void ApplyModToPackage(InstallPackage package)
        {
            if (_currentMod != null)
            {
                Log.Write($"Apply '{_currentMod.Name}' to '{package.FriendlyName}'");
                _currentMod.ApplyToPackage(package);
            }
            else
            {
                Log.Write($"No mods loaded");
            }

        }

        public static Component GetComponentById(string id)
        {
            // Case-insensitive ID match; null when there is none.
            return InstallPackageComponents.FirstOrDefault(c => c.ID.Equals(id, StringComparison.OrdinalIgnoreCase));
        }

        public static List<Component> SortComponents(IEnumerable<Component> installPackageComponents)
        {
            Log.Write("Start.");
            var sortedList = new List<Component>();
            var orderedComponents = new List<Component>();
            // Work queue. A child whose parent is in the input but not yet placed is sent to the
            // back and retried later.
            var toVisit = installPackageComponents.ToList();

            while (toVisit.Any())
            {
                var component = toVisit.First();
                toVisit.Remove(component);
                // A Parent ID that no input component has is treated like no parent, and the
                // component is appended.
                if (component.HasParent && installPackageComponents.Any(comp => comp.ID == component.Parent))
                {
                    var placeAfter = orderedComponents.FirstOrDefault(c => c.ID == component.Parent);
                    if (placeAfter == null)
                    {
                        toVisit.Add(component);
                    }
                    else
                    {
                        // A child goes directly after its parent, so later siblings land before
                        // earlier ones: parent P, then X, then Y gives P, Y, X. For queue C(parent
                        // B), B(parent A), A, the first pass requeues C and B and places A; the
                        // second requeues C and places B after A; the third gives A, B, C.
                        orderedComponents.Insert(orderedComponents.IndexOf(placeAfter) + 1, component);
                    }
                }
                else
                {
                    orderedComponents.Add(component);
                }
            }

            // After the parent pass, fixed IDs are moved: COR to the front, KDB right after it,
            // and BPS just before WEB or at the end.
            var kHost = orderedComponents.Find(c => c.ID == "COR");
            var kDB = orderedComponents.Find(c => c.ID == "KDB");
            var kBPS = orderedComponents.Find(c => c.ID == "BPS");
            var kWeb = orderedComponents.Find(c => c.ID == "WEB");

            if (kHost != null) { orderedComponents.Remove(kHost); orderedComponents.Insert(0, kHost); }
            if (kDB != null)
            {
                orderedComponents.Remove(kDB);
                // If COR is absent, KDB goes first.
                var kDBposition = kHost != null ? orderedComponents.IndexOf(kHost) + 1 : 0;
                orderedComponents.Insert(kDBposition, kDB);
            }
            if (kBPS != null)
            {
                orderedComponents.Remove(kBPS);
                // The WEB index is read after BPS is removed. For COR, KDB, WEB, X this gives 2,
                // and the order becomes COR, KDB, BPS, WEB, X.
                var kBPSposition = (kWeb != null) ? orderedComponents.IndexOf(kWeb) : orderedComponents.Count;
                orderedComponents.Insert(kBPSposition, kBPS);
                // Each BPS child is inserted at the same index, so the children end up before BPS
                // in reverse order. A single child c1 gives COR, KDB, c1, BPS, WEB, X.
                foreach (var dependant in kBPS.ChildComponents)
                {
                    orderedComponents.Remove(dependant);
                    orderedComponents.Insert(kBPSposition, dependant);
                }
            }

            // Shared components move to the end. The snapshot keeps their order relative to one
            // another.
            foreach (var shared in orderedComponents.Where(c => c.ComponentCategory == ComponentCategory.Shared).ToList())
            {
                orderedComponents.Remove(shared);
                orderedComponents.Insert(orderedComponents.Count, shared);
            }

            foreach (var comp in orderedComponents)
            {
                sortedList.Add(comp);
            }

            Log.Write("Done sorting:");
            sortedList.ForEach(comp => Log.Write(comp.DisplayName));
            return sortedList;
        }

        /// <summary>
        /// Chooses the action from the execution mode. Update runs upgrade installed components and
        /// skip the rest. Remove or modify runs mark selected installed components for removal.
        /// Other runs upgrade installed components. Uninstalled components are installed only when
        /// selected in a clean-install or modify run. Two named components can then be forced to
        /// Upgrade by the special-scenario checks.
        /// </summary>
        public static void AlignComponentActionToExecutionType(Component com)
        {
            var specialDBScenario = false;
            // Only the component with this exact Name runs the database check.
            if (com.Name == "CALRELIO Database") { specialDBScenario = IsSpecialDatabaseScenario(); Log.Write($"Special DB Scenario: {specialDBScenario}"); }

            var specialSiteScenario = false;
            // Only the component with this exact Name runs the site check.
            if (com.Name == "CALRELIO Workspace") { specialSiteScenario = IsSpecialSiteScenario(); Log.Write($"Special Site Scenario: {specialSiteScenario}"); }

            var isInstalled = Executor.IsInstalled(com.DisplayName, com.Name);

            Log.Write($"Is update: {Execution.IsUpdate}");
            Log.Write($"Execution path: {Execution.GetCurrentInstallState()}");

            if (Execution.IsUpdate)
            {
                com.ComponentAction = isInstalled ? ComponentAction.Upgrade : ComponentAction.None;
            }
            else if (isInstalled)
            {
                if (Execution.IsRemove)
                {
                    com.ComponentAction = com.ComponentSelected ? ComponentAction.Remove : ComponentAction.None;
                }
                else if (Execution.IsModify)
                {
                    com.ComponentAction = com.ComponentSelected ? ComponentAction.Remove : ComponentAction.None;
                }
                else
                {
                    com.ComponentAction = ComponentAction.Upgrade;
                }
            }
            else if (Execution.IsCleanInstall)
            {
                com.ComponentAction = Execution.IsUpdate ? ComponentAction.None : (com.ComponentSelected ? ComponentAction.Install : ComponentAction.None);
            }
            else if (Execution.IsModify)
            {
                com.ComponentAction = com.ComponentSelected ? ComponentAction.Install : ComponentAction.None;
            }
            else
            {
                com.ComponentAction = ComponentAction.None;
            }

            // A special scenario overrides whatever action was chosen above.
            if ((specialSiteScenario || specialDBScenario) == true)
            {
                Log.Write("Flag special component");
                com.ComponentAction = ComponentAction.Upgrade;
            }

            Log.Write($"Component action for: {com.DisplayName} : {com.ComponentAction}");
        }

        private static void SetCreatedCompData(Component com)
        {
            // When GetComponentTypeFromName returns the name unchanged, the component's ID becomes
            // its type.
            if (ComponentData.GetComponentTypeFromName(com.Name) == com.Name)
            {
                com.ComponentType = com.ID;
            }

            if (com.SetupType == SetupTypes.Undefined) { com.SetupType = SetupTypes.Undefined; }
            // Components with no known category are grouped as server components.
            if (com.ComponentCategory == ComponentCategory.Unknown) { com.ComponentCategory = ComponentCategory.Server; }
        }

        public static Component GetComponentFromName(string name)
        {
            // First throws InvalidOperationException when no loaded component has this exact name.
            return InstallPackageComponents.First(c => c.Name == name);
        }

        #region Special Scenario

        /// <summary>
        /// In an update run, the result is just whether the named server product is installed.
        /// Otherwise it is true when the server component is selected or that product is installed,
        /// unless the server component is set to Remove.
        /// </summary>
        private static bool IsSpecialDatabaseScenario()
        {
            var isSpecialUpgradeDB = false;

            var backwards = true;
            // During loading, this sees only components already added, so the server component's
            // action depends on load order.
            var serverComponent = GetComponent("SERVER");
            if (serverComponent != null)
            {
                backwards = !(serverComponent.ComponentAction == ComponentAction.Remove);
            }
            var installed = Executor.IsInstalled("CALRELIO Server", "CALRELIO belbera Server");
            if (Execution.IsUpdate)
            {
                isSpecialUpgradeDB = installed;
            }
            else if (((serverComponent?.ComponentSelected ?? false) || installed) && backwards)
            {
                isSpecialUpgradeDB = true;
            }

            return isSpecialUpgradeDB;
        }

        private static bool IsSpecialSiteScenario()
        {
            var isSpecialSiteUpgrade = false;
            // Returns false when no installed release is recorded.
            if (VersionData.InstalledRelease != null)
            {
                // Exact-name match against the installed release's component list; one match is
                // enough.
                isSpecialSiteUpgrade = VersionData.InstalledRelease.InstalledComponents.Any(installedComp => installedComp == "CALRELIO Designer" || installedComp == "CALRELIO smartforms Runtime");
                if (isSpecialSiteUpgrade)
                {
                    Log.Write("CALRELIO smartforms detected. Updating CALRELIO Site component.");
                }
            }

            return isSpecialSiteUpgrade;
        }

        #endregion Special Scenario
        #region Dependencies

        /// <summary>
        /// Depth-first over all descendants. Each child whose dependencies are met is set to
        /// Install before its own children are visited.
        /// </summary>
        public static void SetChildComponentState(Component comp)
        {
            foreach (var childComp in comp.ChildComponents)
            {
                if (childComp.DependenciesMet)
                {
                    childComp.ComponentAction = ComponentAction.Install;
                }
                else
                {
                    // The first child that fails its dependencies stops the walk. Children set to
                    // Install before it keep that action.
                    throw new ComponentDependencyException(string.Format("Required child component {0} does not meet the prerequisites", childComp.DisplayName), childComp.GetDescendantsNotMeetingDependecies(), childComp.GetDescendantDependencies(true));
                }
                SetChildComponentState(childComp);
            }
        }

        /// <summary>
        /// Copies the component's action up the chain to each ancestor found through
        /// GetParentForComponent.
        /// </summary>
        public static void SetParentComponentState(Component component)
        {
            if (component.HasParent)
            {
                var par = GetParentForComponent(component);
                par.ComponentAction = component.ComponentAction;
                SetParentComponentState(par);
            }
        }

        #endregion Dependencies

        public static void EnableClientComponentsToBeInstalled()
        {
            Log.WriteIndent("Start.");
            // Manifests are read from an Apps folder under the setup directory, one XML file per
            // client component name.
            var appManifestPath = Path.Combine(DefaultFolderPaths.SetupDir, "Apps");
            foreach (var component in ComponentData.CurrentClientComponents)
            {
                // Sets the upgradeOnlyComponent attribute on the manifest's Component element with
                // this name to "False", with a single retry.
                var xmlU = new XmlUpdate
                {
                    FileName = Path.Combine(appManifestPath, $"{component}.xml"),
                    Targets = new List<Target>
                    {
                        new Target($"Enable Installation of '{component}'", new[]
                        {
                            new KeyValuePair<string,string>("Action", XmlUpdate.XmlAction.Update.ToString()),
                            new KeyValuePair<string,string>("Xpath", $"/Package/Components/Component[@name='{component}']/@upgradeOnlyComponent"),
                            new KeyValuePair<string,string>("Value", false.ToString()),
                            new KeyValuePair<string,string>("MaxRetries", "1")
                        })
                    }
                };

                try
                {
                    xmlU.Targets.ForEach(t => xmlU.Execute(t));
                }
                catch (FileNotFoundException)
                {
                    // A missing manifest is only logged, and the loop goes on to the next
                    // component; other errors propagate.
                    Log.WriteWarning($"Could not find component metadata '{xmlU.FileName}' to enable installation of client component.");
                }
            }
            Log.Write("Done.");
        }

        #endregion
    }
}
