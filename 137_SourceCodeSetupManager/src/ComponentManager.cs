using Microsoft.Win32;
using SourceCode.Install;
using SourceCode.Install.Common;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Factories;
using SourceCode.Install.Security.Cryptography;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using SourceCode.SetupManager.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SourceCode.SetupManager
{
	/// <summary>
	/// Keeps the loaded package components paired with their setup screen entries and decides what
	/// each one does for the chosen setup path.
	/// </summary>
	public static class ComponentManager
	{
		#region Properties

		/// <summary>
		/// Dictionary of package Components and their corresponding UI Component
		/// </summary>
		public static Dictionary<Component, SC_Component> InstallPackageComponents = new Dictionary<Component, SC_Component>();

		#endregion

		/// <summary>
		/// Attempts to get the <see cref="Component"/> object for the
		/// corresponding UI 
		/// if one exists in <see cref="InstallPackageComponents"/>
		/// </summary>
		/// <param name="uiComp">The UI Component to get the Component for</param>
		/// <returns>The Component, or null if not found</returns>
		public static Component GetComponentForUIComponent(SC_Component uiComp)
		{
			try
			{
                // First throws when no pair matches, so the catch turns a missing UI component
                // into a null result.
                var found = InstallPackageComponents.First(c => c.Value == uiComp);
				return found.Key;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the <see cref="SC_Component"/> object for the given
		/// <see cref="Component"/>
		/// if one exists in <see cref="InstallPackageComponents"/>
		/// </summary>
		/// <param name="comp">The Component to get the UI Component for</param>
		/// <returns>The UI Component, or null if not found</returns>
		public static SC_Component GetGuiComponentForComponent(Component comp)
		{
			// The indexer throws KeyNotFoundException for a component not in the dictionary; it
			// does not return null.
			return InstallPackageComponents[comp];
		}

		/// <summary>
		/// Gets the parent component for the given UI Component if it exists
		/// </summary>
		/// <param name="uiComp">The UI Component to get the parent for</param>
		/// <returns>The Parent Component for the given Component</returns>
		public static Component GetParentForComponent(SC_Component uiComp)
		{
			return GetParentForComponent(GetComponentForUIComponent(uiComp));
		}

		/// <summary>
		/// Gets the parent component for the given Component if one exists
		/// </summary>
		/// <param name="comp">The Component to get the Parent for</param>
		/// <returns>The Parent Component</returns>
		public static Component GetParentForComponent(Component comp)
		{
            // Returns null when no loaded component lists this one as a child.
            return InstallPackageComponents.Keys.FirstOrDefault(c => c.ChildComponents.Contains(comp));
		}

        /// <summary>
        /// Loads the packaged components from the specified directory, 
        /// adds them to <see cref="InstallPackageComponents"/>
        /// </summary>
        public static void LoadComponentsFromPackage(string directory)
		{
			Log.WriteIndent("Start LoadComponentsFromPackage");
			Log.Write(string.Format("Directory: {0}", directory));
			Log.Write(string.Format("ExecutionPath: {0}", Global.ScenarioHandler.ExecutionPath));

			// Reset the dictionary and list
			InstallPackageComponents = new Dictionary<Component, SC_Component>();
			List<InstallPackage> packages = new List<InstallPackage>();

			// Load First
			var installPackages = PackageFactory.LoadDirectory(directory, false);

			// Iterate over the packages
			foreach (InstallPackage package in installPackages)
			{
				try
				{
					// Handle the Package Components
					foreach (Component com in package.Components)
					{
						Log.Write("Loading component: {0}", com.Name);

						// Check if this is a known component in the UI
						var uiComponent = Global.ProductConfig.GetComponentFromName(com.Name);
						// Components the product config does not know get a silent UI entry that
						// is also added to the config.
						if (uiComponent == null)
						{
							uiComponent = CreateUIComponent(com);
						}

						// This will create the component if it doesn't exist.
						// By this point we know it is valid because we validated it
						// before
						if (!VersionData.ThisRelease.Components.Contains(com.Name) && !VersionData.ThisRelease.Components.Contains(com.DisplayName))
						{
							VersionData.AddDynamicComponent(com.Name);
						}

						// Add throws on a duplicate component key; the catch below logs it and
						// rethrows, stopping the whole load.
						InstallPackageComponents.Add(com, uiComponent);
						UpdateComponentState(com, uiComponent);
						
						Log.Write($"Component action for: {com.DisplayName} : {com.ComponentAction}");
					}

					// Add the packages to allow chaining components together
					packages.Add(package);

					// With dependency checks off, every component's dependency list is emptied
					// after its package loads.
					if (Global.NoDependency)
					{
						Log.WriteWarning("Dependency checks disabled.");

						package.Components.ForEach((Component com) =>
						{
							com.Dependencies.Clear();
						});
					}
				}
				catch (System.Exception ex)
				{
					Log.WriteError("Could not load patch: {0}", ex.ToString());
					throw;
				}
			}

			#region Chain Components
			// Chain the dependencies between components, loaded from all packages
			foreach (Component child in InstallPackageComponents.Keys)
			{
				// The parent is searched in every loaded package, so one child may be linked and
				// marked as Patch once for each package that holds its parent.
				foreach (InstallPackage package in packages)
				{
					if (child.HasParent)
					{
						// Try to get the parent
						Component parent = GetParentForComponent(child);
						if (parent == null)
						{
							// Handle the case where it existed in the same package as the current component
							if (package.Components[child.Parent] == null)
							{
								continue;
							}

							// A parent from another package is linked through the factory; the
							// result may still be null, so it is checked before use.
							parent = PackageFactory.LinkComponent(child, package);
						}

						// This can be null
						if (parent != null)
						{
							// Link the child and the parent
							LinkGuiComponents(child, parent);
						}

						// if the parent has been installed
						// and this child has not been
						// makr this child as a Patch
						if (parent != null && parent.Installed && !child.Installed)
						{
							// A child not yet installed under an installed parent is patched in,
							// overriding the action set by UpdateComponentState during loading.
							child.ComponentAction = ComponentAction.Patch;
						}
					}
				}
			}
			#endregion Chain Components

			// Ensure the list is in the correct order to make any UI checks
			InstallPackageComponents = SortComponents(InstallPackageComponents);

			Log.WriteUnindent("End LoadComponentsFromPackage, loaded: {0} components", InstallPackageComponents.Count);
		}

		#region Private Methods
		/// <summary>
		/// Sorts the components based on Parent-Child linkage
		/// </summary>
		/// <param name="installPackageComponents">The list of components to sort</param>
		/// <returns>The components, sorted, or the same set if there are no parents
		/// dependent on child components</returns>
		private static Dictionary<Component, SC_Component> SortComponents(Dictionary<Component, SC_Component> installPackageComponents)
		{
            Dictionary<Component, SC_Component> sortedComponentList = new Dictionary<Component, SC_Component>();
            List<Component> sortedComponents = new List<Component>();
            List<Component> queue = installPackageComponents.Keys.ToList();
            
			while (queue.Any())
			{
				// Components without a parent are appended at the end; a child is placed straight
				// after its parent once that parent is in the list. Example: queue [C(child of P),
				// P] takes C, finds no P yet, requeues it, then adds P, then inserts C after P,
				// giving [P, C]. A child whose parent is not among the components being sorted is
				// appended at the end like a component without a parent.
				Component component = queue.First();
				queue.Remove(component);
				if (component.HasParent)
				{
					// Check if the parent has already been included
                    Component parent = sortedComponents.FirstOrDefault(c => c.ID == component.Parent);
					
                    if (parent == null && queue.Any(c => c.ID == component.Parent))
					{
						// Requeue to be processed later
						queue.Add(component);
					}
					else if (parent == null)
					{
						// The parent is not loaded, so place the component as a base component
						sortedComponents.Add(component);
					}
					else
					{
						// Insert the component safely now knowing the parent aleady exists
                        sortedComponents.Insert(sortedComponents.IndexOf(parent) + 1, component);
					}
				}
				else
				{
					// Safe to insert a base component, guarantee index zero position
                    sortedComponents.Add(component);
				}
			}

            foreach (var comp in sortedComponents)
            {
                // The sorted dictionary is built in list order, and the code then relies on its
                // enumeration order matching.
                sortedComponentList.Add(comp, installPackageComponents[comp]);
            }

            return sortedComponentList;
		}

        /// <summary>
        /// Same as UpdateComponentState and uses ScenarioHandler.ExecutionPath to firgure out if a component should be selected for Removal, Install, Update or Config.
        /// </summary>
        /// <param name="com">The Component that needs to get updated</param>
        /// <param name="uiComponent">The UI COmponent Object that contains the current state of the seleted and ComponentAction</param>
		public static void UpdateComponentState(Component com, SC_Component uiComponent)
		{
			bool isSpecialDatabaseScenario = false;
			// The special database and site checks apply only to components with exactly these
			// names.
			if (com.Name == "K2 Database")
			{
				isSpecialDatabaseScenario = IsSpecialDatabaseScenario();
				Log.Write(string.Format("Special DB Scenario: {0}", isSpecialDatabaseScenario));
			}
            
			bool isSpecialSiteScenario = false;
			if (com.Name == "K2 Workspace")
			{
				isSpecialSiteScenario = IsSpecialSiteScenario();
				Log.Write(string.Format("Special Site Scenario: {0}", isSpecialSiteScenario));
			}

			bool isInstalled = UpdateHelper.IsInstalled(com.DisplayName, com.Name);
			
			Log.Write(string.Format("Is update: {0}", Global.Patching));
			Log.Write(string.Format("Execution path: {0}", Global.ScenarioHandler.ExecutionPath));

			// Choose action to do based on selected type from UI
			if (Global.Patching)
			{
				// No matter what we need to patch this component, if installed
				uiComponent.ComponentSelected = isInstalled;
				com.ComponentAction = isInstalled ? ComponentAction.Patch : ComponentAction.DoNothing;
			}
			else
			{
				// First level 
				if (isInstalled)
				{
					switch (Global.ScenarioHandler.ExecutionPath)
					{
						// Remove and Modify give the same result here: a selected installed
						// component is removed, an unselected one is kept.
						case ExecutionPaths.Remove:
							com.ComponentAction = uiComponent.ComponentSelected ? ComponentAction.Remove : ComponentAction.DoNothing;
							break;
						case ExecutionPaths.Modify:
							com.ComponentAction = uiComponent.ComponentSelected ? ComponentAction.Remove : ComponentAction.DoNothing;
							break;
						default:
							// No matter waht this component should be updated if it is aready installed
							com.ComponentAction = ComponentAction.Patch;
							break;
					}
				}
				else
				{
					switch (Global.ScenarioHandler.ExecutionPath)
					{
						case ExecutionPaths.Install:
							// Global.Patching is always false in this branch, so the else part
							// never runs.
							if (!Global.Patching)
								com.ComponentAction = uiComponent.ComponentSelected ? ComponentAction.Install : ComponentAction.DoNothing;
							else
								com.ComponentAction = ComponentAction.DoNothing;
							break;
						case ExecutionPaths.Patch:
						case ExecutionPaths.Remove:
						case ExecutionPaths.Repair:
						case ExecutionPaths.Configure:
							com.ComponentAction = ComponentAction.DoNothing;
							break;
						case ExecutionPaths.Modify:
							com.ComponentAction = uiComponent.ComponentSelected ? ComponentAction.Install : ComponentAction.DoNothing;
							break;
						default:
							com.ComponentAction = ComponentAction.Install;
							break;
					}
				}
			}

			// The special scenarios win over every action chosen above and force a Patch.
			if (isSpecialSiteScenario || isSpecialDatabaseScenario)
			{
				Log.Write(string.Format("Flag special component"));
				com.ComponentAction = ComponentAction.Patch;
			}

			Log.Write($"Component action for: {com.DisplayName} : {com.ComponentAction}");
		}
        
        /// <summary>
        /// Update the state of the components
        /// </summary>
		internal static void UpdateComponentStates()
		{
			Log.Write("Start Component State Update");
			foreach (KeyValuePair<Component, SC_Component> pair in InstallPackageComponents)
			{
				UpdateComponentState(pair.Key, pair.Value);
			}
			Log.Write("End Component State Update");
		}

        /// <summary>
        /// When the K2 Server is installed, these are the cases, when the K2 Database should be patched and not installed/updated.
        ///  1) K2 Database shows on the GUI (== SelectedComponent in Common.SC_Component)
        ///  2) If UpdateMode is on
        ///  3) If K2 Database is installed
        ///  4) If the K2 Server pathc have 'special instructions' for the database upgrade script, such that it will requrie the K2 Database not to be updated but patched
        /// </summary>
        /// <returns></returns>
		private static bool IsSpecialDatabaseScenario()
		{
			bool retVal = false;

			// Treated as not removing the server unless the server component is loaded with a
			// Remove action.
			bool isNotRemoveServer = true;

			// Check if the DB needs to be patched. This happens when the user selects to
			// remove K2 Server from that system. Then the database update folder
			// should be PATCHED
			var serverUIComponent = Global.ProductConfig.GetComponentFromName("K2 belbera Server");

            // Looked up before LoadComponentsFromPackage has added the server, this gives null and
            // the server is assumed not to be removed.
            var serverCom = GetComponentForUIComponent(serverUIComponent);
			if (serverCom is null == false)
			{
				isNotRemoveServer = serverCom.ComponentAction != ComponentAction.Remove;
			}

			// Check if the Server is installed
			var isServerInstalled = UpdateHelper.IsInstalled("K2 Server", "K2 belbera Server");

			if (Global.Patching)
			{
				retVal = isServerInstalled;
			}
			else
			{
				// Outside patching the database is patched when the server is selected or
				// installed and is not set to be removed.
				if (((serverUIComponent?.ComponentSelected ?? false) || isServerInstalled) && isNotRemoveServer)
				{
					// Installing K2 from a CD (complete install)
					// Patching
					retVal = true;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Scenario: When a K2 smartforms install is to be uppatched ie direct smartforms install 
		/// on a machine has K2 installed already. 
		/// 4.6.5 to 4.6.9 settings was not upgraded to the new DSX
		/// The plit source: 4.6.6 sets up K2 Smartforms WebSvc, but if no K2 smartforms installed
		/// ot will not upgrade machineSettings.Config as this does not exist.
		/// </summary>
		/// <returns></returns>
		private static bool IsSpecialSiteScenario()
		{
			bool retVal = false;

			// Check for any tricky cases where we need to force set the 
			// instltype for K2 Site to Run
			if (VersionData.InstalledRelease != null)
			{
                retVal = VersionData.InstalledRelease.InstalledComponents.Any(installedComp => installedComp == "BeltaTia" || installedComp == "K2 smartforms Runtime");
                
				if (retVal)
				{
					Log.Write("K2 smartforms detected. Updating K2 Site component.");
				}
			}
			return retVal;
		}
				/// <summary>
		/// Links the child component to the parent component 
		/// by setting the proper Dependent Types. This 
		/// is used to ensure that during installing, the
		/// run-time components install before their 
		/// parent components
		/// </summary>
		/// <param name="child">The child component to link</param>
		/// <param name="parent">The parent component to which
		/// the child will be linked and will depend upon</param>
		private static void LinkGuiComponents(Component child, Component parent)
		{
			SC_Component comChild = ComponentManager.GetGuiComponentForComponent(child);
			SC_Component comParent = ComponentManager.GetGuiComponentForComponent(parent);

			// The child takes the parent's component type as its dependant type, tying the child's
			// setup screen entry to its parent.
			comChild.DependantType = comParent.ComponentType;
		}

		private static SC_Component CreateUIComponent(Component com)
		{
			var ret = new SC_Component
			{
				Name = com.Name,
				ComponentType = com.ID,
				SetupType = SourceCode.Install.Common.SetupTypes.Silent,
				ComponentCategory = SourceCode.Install.Common.ComponentCategory.Component
			};

			Global.ProductConfig.Components.Add(ret);

			return ret;
		}
		#endregion
	}
}
