/*
 * Presents a wizard panel with a tree of components grouped by category. It either records an
 * install, remove or no-action choice for each component, or, in execution mode (always on while
 * patching), runs the update itself. ActivatePanel resets state, wires the refresh button and
 * progress handlers, and rebuilds the tree through PopulateTree. PopulateTree fills the shared
 * TreeHelper.ComponentTreeNodeLookup map from Component to TreeNode, which every later check
 * reads. Clicking a node toggles its check state, and ValidateSelectedNodes enables Next only when
 * every relevant component has its dependencies met. FinishPanel then either runs a chain of
 * checks and the update on a background thread while pumping UI messages, or turns checked nodes
 * into component actions and reloads the panels that follow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SourceCode.Install.Common;
using SourceCode.Install.Licensing;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;
using SourceCode.Install.Windows.InstallChecking;
using SourceCode.Install.Windows.WindowsShellFunctions;
using SourceCode.SetupManager.Files;
using SourceCode.SetupManager.UI.Common;
using SourceCode.SetupManager.UI.Popups;
using static SourceCode.Install.Package.Components.Component;

namespace SourceCode.SetupManager.UI.Panels {
    /// <summary>
    /// Summary for ComponentPanel
    /// </summary>
    public class ComponentPanel : ContentBasePanel
    {
        /// <summary>
        /// <para>When true ComponentPanel will Execute an Install in the background.</para>
        /// <para>When no Action specific Users Inputs are required.</para>
        /// <para>We Setup the required components.</para>
        /// </summary>
        public bool ExecutionMode;
        /// <summary>
        /// Set by GetUserInputIfRequired after a validated license entry and cleared on each
        /// first-run execution activation; while true, FinishPanel skips the database license check
        /// and prompt.
        /// </summary>
        public bool HasUpdatedLicenseKey;

        /// <summary>
        /// Gates the one-time setup in ActivatePanel (refresh wiring, localization, tree rebuild);
        /// forced back to true while patching or when leaving execution mode so the tree is rebuilt
        /// with the right flags.
        /// </summary>
        private bool _firstRun = true;
        /// <summary>
        /// Guards the static Component and ProgressCounter event subscriptions so they happen once
        /// per panel instance, even though the first-run branch can run on every activation while
        /// patching.
        /// </summary>
        private bool _progressHandlersAdded;

        /// <summary>
        /// Overall bar advanced once per completed target; its maximum is raised in FinishPanel by
        /// the target count of every component in the lookup.
        /// </summary>
        private XpProgressBar TotalProgress;
        /// <summary>
        /// Shows the running target's display name and latest message, set from the update's
        /// background thread.
        /// </summary>
        private Label CurrentProgress;
        /// <summary>
        /// Nodes[0] is the root; its children are category nodes, whose direct children are
        /// component nodes keyed in TreeHelper.ComponentTreeNodeLookup.
        /// </summary>
        private TreeView ComponentsTree;
        private ImageList TreeIcons;
        /// <summary>
        /// Hidden until execution starts, then shown where lblInfo was.
        /// </summary>
        private Panel ProgressPanel;
        private System.ComponentModel.IContainer components;

        public ComponentPanel()
        {
            InitializeComponent();
            // Reading Handle creates the window handle; adding WS_EX_COMPOSITED makes Windows
            // paint the panel and its children together double-buffered, which reduces flicker
            // while the tree redraws.
            var exStyle = NativeWinAPI.GetWindowLong(Handle, NativeWinAPI.GWL_EXSTYLE);
            exStyle |= (int)NativeWinAPI.WS_EX_COMPOSITED;
            NativeWinAPI.SetWindowLong(Handle, NativeWinAPI.GWL_EXSTYLE, exStyle);
        }

        #region Panel Overrides

        /// <summary>
        /// Runs each time the wizard shows this panel. The tree must be populated before
        /// ValidateSelectedNodes runs at the end, because validation walks the tree and looks up
        /// each node in the shared map.
        /// </summary>
        public override void ActivatePanel()
        {
            if (Global.Patching)
            {
                ExecutionMode = true;
                _firstRun = true;
            }

            // ExecutionMode can only still be true here from an earlier patching activation;
            // returning to selection mode needs a fresh tree built with selectable flags.
            if (ExecutionMode && !Global.Patching)
            {
                ExecutionMode = false;
                _firstRun = true;
            }

            if (!Program.InTestMode)
            {
                InstallForm.AlwaysEnableNext = true;
            }

            if (_firstRun)
            {
                if (!Program.InTestMode)
                {
                    // Removed first, because while patching every activation is a first run; so
                    // Refresh handlers do not stack.
                    InstallForm.btnRefresh.SC_Button_Clicked -= RefreshTree;
                    InstallForm.btnRefresh.SC_Button_Clicked += RefreshTree;
                }

                _firstRun = false;

                if (ExecutionMode)
                {
                    // The events are static, so subscribing again on each patching activation
                    // would make every progress callback fire several times.
                    if (!_progressHandlersAdded)
                    {
                        _progressHandlersAdded = true;

                        // Before each target runs, the update helper restores host server
                        // connection strings when it decides they need it.
                        Component.BeforeTargetBegins += (target, args) =>
                        {
                            UpdateHelper.RestoreHostServerConnectionStringsIfNeccesary(target);
                        };

                        // These handlers are raised while UpdateHelper.ExecuteUpdate runs on the
                        // background thread, so each one sets control properties through the
                        // thread-safe helper.
                        ProgressCounter.Completed += TargetCompleted;
                        ProgressCounter.Progress += TargetProgress;
                        ProgressCounter.Started += TargetStarted;
                    }

                    // This should only be run if the Connection string is not already set..
                    string connection = "";
                    // connection starts empty and is filled by reference, either from stored
                    // system variables or from a connection popup, and the result seeds the
                    // default variables.
                    CommonMessages.LoadVariablesFromSystemOrShowConnectionPopup(ref connection, InstallForm);
                    UIHelper.SetDefaultVariablesIfNeeded(connection, InstallForm);
                    // Each execution activation starts with no newly entered key, so FinishPanel
                    // checks the database license again.
                    HasUpdatedLicenseKey = false;
                }

                LocalizePanel();

                // If running in Test Mode the Global.ProductConfig.InstallType must be set for this to work correctly..
                PopulateTree();
            }

            UIHelper.LaunchOldOnUmetRequirements(false, InstallForm);

            // In automatic UI mode the panel brings itself to front and advances straight away by
            // simulating a Next click.
            if (Global.AutoUI)
            {
                BringToFront();
                InstallForm.btnNext_Click_1(this, EventArgs.Empty);
            }

            base.ActivatePanel();

            // Runs after the base activation so the Next and Refresh buttons reflect the tree just
            // built.
            ValidateSelectedNodes();
        }

        /// <summary>
        /// Recursive Call to Validate all sub Node
        /// </summary>
        /// <param name="rootNode"></param>
        /// <returns></returns>
        public bool AllTreeNodesValid(TreeNode rootNode)
        {
            // Only category nodes and their direct children are examined, and each child must be a
            // value in ComponentTreeNodeLookup or First throws. Required components must always
            // have dependencies met, optional ones only when their own node is checked, and other
            // categories only when their category node is checked. Execution mode treats every
            // component as selected. Example: an unchecked optional component with unmet
            // dependencies leaves valid true in selection mode but makes it false in execution
            // mode.
            bool valid = true;

            foreach (TreeNode categoryNode in rootNode.Nodes)
            {
                foreach (TreeNode child in categoryNode.Nodes)
                {
                    var componentLookup = TreeHelper.ComponentTreeNodeLookup.First(n => n.Value == child);
                    var component = componentLookup.Key;
                    var guiComponent = ComponentManager.GetGuiComponentForComponent(component);

                    switch (guiComponent.ComponentCategory)
                    {
                        case ComponentCategory.Required:
                            if (!component.DependenciesMet)
                            {
                                valid = false;
                            }
                            break;
                        case ComponentCategory.Optional:
                            if (child.Checked || ExecutionMode)
                            {
                                if (!component.DependenciesMet)
                                {
                                    valid = false;
                                }
                            }
                            break;
                        default:
                            if (categoryNode.Checked || ExecutionMode)
                            {
                                if (!component.DependenciesMet)
                                {
                                    valid = false;
                                }
                            }
                            break;
                    }

                    // Stops at the first failure; the outer check below then leaves the category
                    // loop as well.
                    if (!valid)
                    {
                        break;
                    }
                }

                if (!valid)
                {
                    break;
                }
            }

            return valid;
        }

        /// <summary>
        /// Returning false keeps the wizard on this panel. In execution mode it checks processes,
        /// SQL version, admin rights and license, then runs the update; otherwise it converts tree
        /// check states into component actions and reloads the following dialogs.
        /// </summary>
        public override bool FinishPanel()
        {
            if (ExecutionMode)
            {
                if (!UIHelper.TerminateProcesses(InstallForm))
                {
                    return false;
                }

                // The stored host server connection string drives the SQL version, blocking,
                // database and role checks below.
                var storedConnection = Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]");

                if (!CommonMessages.AllowSqlVerion(storedConnection, ParentForm))
                {
                    return false;
                }

                // Before any processing takes places we need to check whether the key has been updated and if we have Admin Rights
                if (SourceCode.Install.VersionData.ServerInstalled)
                {
                    if (!UpdateHelper.AdminRightsCheck(ParentForm))
                    {
                        return false;
                    }

                    // A license prompt is needed only when no key was entered during this
                    // activation and the database license in the license folder is not valid for
                    // this connection.
                    if (!HasUpdatedLicenseKey && !Licensing.CurrentDatabaseLicenseIsValid(Global.LicenseFolderPath, storedConnection))
                    {
						var user = Config.GetVariable("[USERSNAME]");	// get the domain\user from variable
                        var oldServiceExists = Services.Exists(Environment.MachineName, "K2 belbera Server");

						if(oldServiceExists)        // fix for case 0146026 and case 0145114 associated calls.  If K2 belbera Service exists, is it still running from a K2 Server default service account?
						{
							// When the old server service exists, its actual logon account
							// replaces the install variable so the prompt is pre-filled with the
							// account really running it; a null or empty account keeps the
							// variable's user.
							var serviceAccount = Services.GetServiceUser("K2 belbera Server");

							if (!string.IsNullOrEmpty(serviceAccount))
							{
								if (!user.Equals(serviceAccount, StringComparison.InvariantCultureIgnoreCase))
								{
									Log.Write($"Using user from service '{serviceAccount}' rather than user from install variable '{user}'");
									user = serviceAccount;
								}
							}

							Log.Write($"Current service account user: {user}");
                        }
                        else
                        {
							user = String.Empty;	// We are running in configuration only with installed host server; the computer has been deleted from our domain.
                        }

                        // Passing oldServiceExists makes the prompt handler also store new service
                        // credentials; a cancelled prompt stops FinishPanel.
                        if (!GetUserInputIfRequired(user, oldServiceExists))
                        {
                            return false;
                        }
                    }
                }

                // Buttons are disabled and the progress area replaces the info label before the
                // remaining checks and the update.
                ToggleForm(false);
                ProgressPanel.Visible = true;

                lblInfo.Visible = false;
                Global_Setup.StopBusy(ParentForm, 0);

                if (!ShowValidatorIfRequired())
                {
                    return false;
                }

                if (BlockFromExecuting(storedConnection))
                {
                    return false;
                }

                // On a failed role check only Cancel and Back are re-enabled, so the user can
                // leave the panel but not proceed.
                if (!Common.Database.CheckRoleExcludes(storedConnection, ParentForm))
                {
                    InstallForm.btnCancel.Enabled = true;
                    InstallForm.btnBack.Enabled = true;
                    return false;
                }

                // Set the Progress Max
                TotalProgress.PositionMin = 0;
                // TargetCompleted adds one per finished target, so the maximum grows by the sum of
                // target counts over every component in the lookup; components with 2, 4 and 1
                // targets add 7.
                foreach (var component in TreeHelper.ComponentTreeNodeLookup.Keys)
                {
                    TotalProgress.PositionMax += component.Targets.Count;
                }

                // Requires Admin rights
                // Run file installer as a thread so to not block the UI's Paint method
                var backgroundThread = new Thread(() =>
                {
                    UpdateHelper.ExecuteUpdate(TreeHelper.ComponentTreeNodeLookup, ComponentsTree, CurrentProgress);
                });

                backgroundThread.Start();

                // The UI thread polls and pumps messages until the update thread ends, so the
                // panel keeps repainting and the progress handlers' marshalled updates are
                // processed, while FinishPanel itself returns only after the update is done.
                while (backgroundThread.IsAlive)
                {
                    Application.DoEvents();
                }

                PerformanceMonitor.LogPerformanceReport();

                ToggleForm(true);

                if (!Global.AutoUI)
                {
                    CommonMessages.SpawnAnalysisTool(InstallForm, this);
                }

                InstallForm.btnCancel.SC_Button_Clicked -= (sender, e) => { Global.ShowLaunchOld(); };
                // After the update, Cancel is wired to the form's standard cancel handler.
                InstallForm.btnCancel.SC_Button_Clicked += InstallForm.btnCancel_Click;
            }
            else
            {
                // Replicate the bRemoval setting.
                foreach (TreeNode categoryNode in ComponentsTree.Nodes[0].Nodes)
                {
                    // Each category's check state is copied onto its children and their children,
                    // so a per-component check inside a category is overwritten by the category's
                    // state.
                    foreach (TreeNode nav in categoryNode.Nodes)
                    {
                        nav.Checked = categoryNode.Checked;
                        foreach (TreeNode component in nav.Nodes)
                        {
                            component.Checked = nav.Checked;
                        }
                    }
                }

                // Setup-required components always install. Installed components install when
                // checked (or take no action in modify mode) and are removed when unchecked.
                // Components not installed install when checked and otherwise take no action.
                // Example: an installed, unchecked component ends with ComponentSelected false and
                // action Remove.
                foreach (var kvp in TreeHelper.ComponentTreeNodeLookup)
                {
                    var guiComponent = ComponentManager.GetGuiComponentForComponent(kvp.Key);

                    if (guiComponent.SetupType.HasFlag(SetupTypes.Required))
                    {
                        guiComponent.ComponentSelected = true;
                        kvp.Key.ComponentAction = ComponentAction.Install;
                    }
                    else if (guiComponent.ComponentInstalled)
                    {
                        if (kvp.Value.Checked)
                        {
                            // In modify mode a checked, already installed component is left as it
                            // is rather than installed again.
                            if (Global_Setup.bModify == true)
                            {
                                guiComponent.ComponentSelected = false;
                                kvp.Key.ComponentAction = ComponentAction.None;
                            }
                            else
                            {
                                guiComponent.ComponentSelected = true;
                                kvp.Key.ComponentAction = ComponentAction.Install;
                            }
                        }
                        else
                        {
                            guiComponent.ComponentSelected = false;
                            kvp.Key.ComponentAction = ComponentAction.Remove;
                        }
                    }
                    else
                    {
                        if (kvp.Value.Checked)
                        {
                            guiComponent.ComponentSelected = true;
                            kvp.Key.ComponentAction = ComponentAction.Install;
                        }
                        else
                        {
                            guiComponent.ComponentSelected = false;
                            kvp.Key.ComponentAction = ComponentAction.None;
                        }
                    }

                    Log.Write($"Set component {guiComponent.DisplayName} state to selected: {guiComponent.ComponentSelected}, action: {kvp.Key.ComponentAction}");
                }

                // Dialog levels are reset before the dialog list is recomputed; a silent install
                // forces the default install type first.
                Global.ProductConfig.ResetDialogLevels();
                if (Global.bSilentInstall)
                {
                    Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.INS_Default;
                }

                if (!Program.InTestMode)
                {
                    // Dialogs for the chosen install type and UI type are loaded, then the form
                    // rebuilds the panels after this one from Global.aDialogs.
                    Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);
                    InstallForm.ResetNextPanels(this, Global.aDialogs, -1);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true to stop execution, and re-enables the buttons when it does. Checks run only
        /// when a server component is installed.
        /// </summary>
        private bool BlockFromExecuting(string connection)
        {
            // If there is a problem then don't set the next Panel..
            if (SourceCode.Install.ComponentData.AnyServerComponentInstalled())
            {
                bool? databaseSignedOff = true;
                
                // Conditions short-circuit in order: blocking processes, an invalid role, an
                // unsupported Exchange version the user declines, then the database connection
                // check. Only a null connection result blocks; true and false both pass.
                if (CommonMessages.BlockK2NetProcessesFound(connection, false, ParentForm) ||
                    CommonMessages.BlockInvalidRole(ParentForm) ||
                    !CommonMessages.WarnUnsupportedExchangeVersionAndContinue(ParentForm) ||
                    (databaseSignedOff = CommonMessages.DatabaseConnectionValid(ParentForm, connection, false)) == null)
                {
                    ToggleForm();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the minimal license input dialog pre-filled with user and returns false when it is
        /// cancelled. On success it stores the machine key, license key and this machine as host
        /// server. When the old service exists it also stores the new service credentials, marks
        /// the service user as changed and sets the new service name.
        /// </summary>
        private bool GetUserInputIfRequired(string user, bool oldServiceExists)
        {
            // No valid license file was found - Get New License Key..
            MinimalInput input = MinimalInput.Show(ParentForm, user);

            // Set values if someone did not cancel.
            if (input.Validated)
            {
                Config.SetVariableInGlobalAndStore("[MACHINEKEY]", input.Licensing.MachineKey);
                Config.SetVariableInGlobalAndStore("[LICENSEKEY]", input.Licensing.LicenseKey);
                Config.SetVariableInGlobalAndStore("[HOSTSERVERNAME]", Environment.MachineName);
                HasUpdatedLicenseKey = true;

                if (oldServiceExists)
                {
                    Config.SetVariableInGlobalAndStore("[USERSNAME]", input.Credentials.UserName);
                    Config.SetVariableInGlobalAndStore("[USERSPASS]", input.Credentials.Password);
                    Config.SetVariableInGlobalAndStore("[SERVICEUSERCHANGED]", "true");
                    Config.SetVariableInGlobalAndStore("[SERVICE_NAME]", "K2 Server");
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public sealed override void LocalizePanel()
        {
            // Patching switches the heading and info to their update texts.
            lblHeading.Text = Global.GetString(Global.Patching ? "COMPONENT_PANEL_UPDATE_HEADING" : "COMPONENT_PANEL_HEADING");
            lblInfo.Text = Global.GetString(Global.Patching ? "COMPONENT_PANEL_UPDATE_INFO" : "COMPONENT_PANEL_INFO");

            CurrentProgress.Text = string.Empty;

            _helpIndex = Global.GetString("UPDATE_INDEX");

            ComponentsTree.Font = new Font(Global.GetString("FONTTYPE"), 8);

            // The tree is owner-drawn for text, but DrawNode sets DrawDefault, so Windows still
            // draws each node normally.
            ComponentsTree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            ComponentsTree.DrawNode += DrawNode;
            ComponentsTree.Cursor = Cursors.Hand;
        }

        private void ComponentsTree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Selecting a node is the gesture that toggles its check (see AfterSelect), so
            // cancelling the selection blocks the change. Nodes without the Selectable flag are
            // refused, and so are nodes with any child component whose dependencies are unmet. A
            // Tag that is not a NodeFlags value throws, and the catch also cancels.
            try
            {
                // Prevent any selection that is not selectable
                if (!((TreeHelper.NodeFlags)e.Node.Tag).HasFlag(TreeHelper.NodeFlags.Selectable))
                {
                    e.Cancel = true;
                }

                var dependenciesMet = true;
                foreach (TreeNode child in e.Node.Nodes)
                {
                    // Find the component assiated with this node
                    Component component = TreeHelper.ComponentTreeNodeLookup.Select(kvp => kvp).FirstOrDefault(kvp => kvp.Value == child).Key;
                    if (component != null)
                    {
                        dependenciesMet &= component.DependenciesMet;
                    }

                    if (!dependenciesMet)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch
            {
                e.Cancel = true;
            }
        }

        private void ComponentsTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Clearing the selection at once leaves no node selected, so the next click on any
            // node selects it anew and toggles it again.
            this.ComponentsTree.SelectedNode = null;

            // Use Selection to toggle Checked state
            var state = !e.Node.Checked;
            TreeHelper.SetNodeCheckedState(e.Node, state);

            ValidateSelectedNodes();
        }

        private void DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Lets Windows draw the node as usual.
            e.DrawDefault = true;
        }

        #region Tree manipulation
        /// <summary>
        /// Reset the tree nodes to reflect their current state..
        /// </summary>
        private void PopulateTree()
        {
            // Rebuilds from scratch. The shared lookup is replaced, so earlier component-to-node
            // pairs are dropped, and the root's children are cleared. A category node is made for
            // every configured category and filled with components, and only categories with
            // children are attached to the root.
            UpdateHelper.FlagComponentsAsNotUpgradeOnly();

            // Init the Lookup
            TreeHelper.ComponentTreeNodeLookup = new Dictionary<Component, TreeNode>();

            // Create Categories
            Dictionary<ComponentCategory, TreeNode> categories = new Dictionary<ComponentCategory, TreeNode>();

            // Reset Tree
            TreeNode root = ComponentsTree.Nodes[0];
            // With no flags, the root is refused by BeforeSelect.
            root.Tag = TreeHelper.NodeFlags.None;
            root.Nodes.Clear();
            root.ImageIndex = 19;
            root.Name = "Root";

            //Create Categories 
            foreach (var item in Global.ProductConfig.Categories)
            {
                // Required categories are marked Required and the rest Selectable, both collapsing
                // children; execution mode replaces these with the Execution flag alone.
                TreeNode categoryNode = new TreeNode(item.Value)
                {
                    Tag = item.Key == ComponentCategory.Required
                        ? TreeHelper.NodeFlags.Required | TreeHelper.NodeFlags.CollapseChildren
                        : TreeHelper.NodeFlags.Selectable | TreeHelper.NodeFlags.CollapseChildren,
                    NodeFont = new Font(ComponentsTree.Font.FontFamily, 8, FontStyle.Bold),
                    Text = item.Value + "   "
                };

                if (ExecutionMode)
                {
                    categoryNode.Tag = TreeHelper.NodeFlags.Execution;
                }
                // Every category starts checked; the dependency pass below may uncheck it.
                TreeHelper.SetNodeCheckedState(categoryNode, true);
                categories.Add(item.Key, categoryNode);
            }

            // Create Componets for Each Category
            foreach (var guiComponent in ComponentManager.InstallPackageComponents.Keys.ToList())
            {
                // Ignore the BPS if it is not installed when patching as we are upgradeing the KDB. (A patch that updates BPS)
                if (Global.Patching && !ComponentManager.GetGuiComponentForComponent(guiComponent).ComponentInstalled)
                {
                    // While patching, components that are not installed are skipped, except KDB,
                    // which is kept when BPS is installed or is absent from the package.
                    if (guiComponent.ID == "KDB")
                    {
                        var bpsComponent = ComponentManager.InstallPackageComponents.Keys.FirstOrDefault(c => c.ID == "BPS");
                        if (bpsComponent != null)
                        {
                            if (!ComponentManager.GetGuiComponentForComponent(bpsComponent).ComponentInstalled)
                                continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                var guiGuiComponent = ComponentManager.GetGuiComponentForComponent(guiComponent);
                var category = guiGuiComponent.ComponentCategory;

                // Execution mode marks every component node with Execution; otherwise the flags
                // follow the category through GetFlagsForCategory.
                TreeHelper.NodeFlags flags = ExecutionMode
                    ? TreeHelper.NodeFlags.Execution
                    : GetFlagsForCategory(category);

                // If the upgrade only component is not installed remove it.
                if (guiGuiComponent.UpgradeOnlyComponent && !guiGuiComponent.ComponentInstalled)
                {
                    // Besides being left off the tree, the component is cleared so FinishPanel
                    // gives it no action.
                    guiComponent.ComponentAction = ComponentAction.None;
                    guiGuiComponent.ComponentSelected = false;
                    continue;
                }

                //If component has dependency which is also in the wizard (If we also install that Dependency) SKIP over.
                if (TreeHelper.ComponentTreeNodeLookup.ContainsKey(guiComponent))
                {
                    continue;
                }

                // Indexing categories throws if a component's category is not one of the
                // configured categories.
                TreeHelper.AddComponentToTree(guiComponent, categories[category], flags);
            }

            // Add the Category to tree if it has Childeren
            foreach (var categoryNode in categories)
            {
                // Empty categories stay off the tree, so the validation walks never meet them.
                if (categoryNode.Value.Nodes.Count > 0)
                {
                    categoryNode.Value.Expand();
                    foreach (TreeNode tn in categoryNode.Value.Nodes)
                    {
                        // Don't expand any nodes that are Actions
                        if (tn.Name != "Actions")
                        {
                            tn.Expand();
                        }
                    }

                    root.Nodes.Add(categoryNode.Value);
                }
            }

            // Checked nodes that satisfy dependencies
            foreach (TreeNode nav in root.Nodes)
            {
                // A category ends checked only when every direct child has its dependencies met;
                // the first failure unchecks it and stops.
                nav.Checked = true;
                foreach (TreeNode child in nav.Nodes)
                {
                    var c = TreeHelper.ComponentTreeNodeLookup.First(n => n.Value == child).Key;
                    if (!c.DependenciesMet)
                    {
                        nav.Checked = false;
                        break;
                    }
                }
            }

            if (!root.IsExpanded)
            {
                root.Expand();
            }

            // Leaving nothing selected lets the first click on any node raise a selection.
            ComponentsTree.SelectedNode = null;
            root.EnsureVisible();
        }

        /// <summary>
        /// Required maps to Required and Optional to Selectable; any other category gets None, so
        /// its nodes are not selectable. In execution mode every category maps to Required.
        /// </summary>
        private TreeHelper.NodeFlags GetFlagsForCategory(ComponentCategory category)
        {
            TreeHelper.NodeFlags flags = TreeHelper.NodeFlags.None;
            if (!ExecutionMode)
            {
                switch (category)
                {
                    case ComponentCategory.Required:
                        flags = TreeHelper.NodeFlags.Required;
                        break;
                    case ComponentCategory.Optional:
                        flags = TreeHelper.NodeFlags.Selectable;
                        break;
                }
            }
            else
            {
                flags = TreeHelper.NodeFlags.Required;
            }
            
            return flags;
        }
        #endregion

        private void RefreshTree(object sender, EventArgs args)
        {
            // Install-check and dependency caches are cleared first, so DependenciesMet is worked
            // out again for the current machine before the tree is rebuilt and revalidated behind
            // a busy indicator.
            Global_Setup.ShowBusy(InstallForm);
            InstallCheckingService.ClearCache();
            foreach (Component component in ComponentManager.InstallPackageComponents.Keys)
            {
                component.Dependencies.ForEach(dep => dep.ClearCache());
            }
            PopulateTree();
            ValidateSelectedNodes();
            Global_Setup.StopBusy(InstallForm);
        }

        // Build completed progress method...
        private void TargetCompleted(object obj, EventArgs e)
        {
            // Each completed target advances the overall bar by one.
            UIHelper.SetControlPropertyThreadSafe(TotalProgress, "Position", TotalProgress.Position + 1);
        }

        private void TargetProgress(object message, EventArgs e)
        {
            // The message arrives as the sender argument and is shown after the current target's
            // display name.
            UIHelper.SetControlPropertyThreadSafe(CurrentProgress, "Text",
                UpdateHelper.GetTargetDisplayName(ProgressCounter.CurrentTarget.ID) + ": " + message);
        }

        private void TargetStarted(object obj, EventArgs e)
        {
            UIHelper.SetControlPropertyThreadSafe(CurrentProgress, "Text",
                UpdateHelper.GetTargetDisplayName(ProgressCounter.CurrentTarget.ID));
        }

        private void ToggleForm(bool enabled = true)
        {
            // With the default of true this re-enables Cancel, Next and Back; in test mode it
            // changes nothing.
            if (!Program.InTestMode)
            {
                InstallForm.btnCancel.Enabled = enabled;
                InstallForm.btnNext.Enabled = enabled;
                InstallForm.btnBack.Enabled = enabled;
            }
        }

        /// <summary>
        /// When applicable update the Nxt Button to reflect the current state of the tree nodes..
        /// </summary>
        private void ValidateSelectedNodes()
        {
            if (Program.InTestMode)
            {
                return;
            }

            // Next is enabled only when AllTreeNodesValid passes; Refresh stays visible while any
            // listed component has unmet dependencies, so the user can check again after
            // installing them.
            InstallForm.btnNext.Enabled = AllTreeNodesValid(ComponentsTree.Nodes[0]);
            InstallForm.btnRefresh.Visible = !AllDependenciesMet();
        }

        /// <summary>
        /// Determine if all dependencies of all components are met
        /// </summary>
        /// <returns>True if all are met, false otherwise</returns>
        private bool AllDependenciesMet()
        {
            // Unlike AllTreeNodesValid, this ignores check state and category: any listed
            // component with an unmet dependency gives false.
            foreach (TreeNode categoryNode in ComponentsTree.Nodes[0].Nodes)
            {
                foreach (TreeNode componentNode in categoryNode.Nodes)
                {
                    var componentTreeNodePair = TreeHelper.ComponentTreeNodeLookup.First(n => n.Value == componentNode);
                    if (!componentTreeNodePair.Key.DependenciesMet)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        #region ONLY FOR HACK
        private void ComponentsTree_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Resets the colours and selected image of the node under the cursor and clears
                // the selection, so the clicked node never looks selected; a click on empty space
                // gives a null node, and the exception is swallowed.
                TreeNode nodeAtCoordinates = this.ComponentsTree.GetNodeAt(e.Location);
                nodeAtCoordinates.BackColor = Color.White;
                nodeAtCoordinates.ForeColor = Color.Black;
                nodeAtCoordinates.SelectedImageIndex = nodeAtCoordinates.ImageIndex;
                this.ComponentsTree.SelectedNode = null;
            }
            catch { }
        }

        private void ComponentsTree_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                var nodeAtCoordinates = ComponentsTree.GetNodeAt(e.Location);
                // If the thing we clicked on is a Dependeny with Unerliined font.. Then show its download information..
                if (!(nodeAtCoordinates.Tag is ComponentDependency) || !nodeAtCoordinates.NodeFont.Underline)
                {
                    return;
                }

                var dependency = (ComponentDependency)nodeAtCoordinates.Tag;
                var dependencyName = dependency.Name;
                // The version is appended when present, so a name Foo with version 2 reads "Foo
                // 2".
                if (!string.IsNullOrEmpty(dependency.Version))
                {
                    dependencyName += " " + dependency.Version;
                }

                var linkText = string.Format(Global.GetString("DEPENDENCY_MISSING_INFO_LINK_TEXT"), dependencyName);
                var message = string.Format(Global.GetString("DEPENDENCY_MISSING_INFO_MESSAGE"), dependencyName) + "\n\n" + linkText;

                // The link covers the linkText portion of message, found with IndexOf, and carries
                // the dependency's download link as its data.
                var downloadLink = new LinkLabel.Link(
                    message.IndexOf(linkText),
                    linkText.Length, dependency.DownloadLink);

                Global.MsgBox(
                    ParentForm,
                    Global.GetString("DEPENDENCY_MISSING_LABEL"),
                    string.Empty,
                    MessageBoxButtons.OK,
                    MsgBoxType.Info,
                    true,
                    message,
                    downloadLink);
            }
            catch { }
        }
        #endregion

        #region Code Added by the Designer

        protected override void Dispose(bool disposing)
        {
            // Disposes designer-created components such as the image list before the base cleanup.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a tree with one unnamed root node that PopulateTree reuses as Nodes[0],
        /// an image list loaded from resources, and the progress panel hidden until execution.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComponentPanel));
            this.TotalProgress = new SourceCode.SetupManager.UI.Panels.XpProgressBar();
            this.CurrentProgress = new System.Windows.Forms.Label();
            this.ComponentsTree = new System.Windows.Forms.TreeView();
            this.TreeIcons = new System.Windows.Forms.ImageList(this.components);
            this.ProgressPanel = new System.Windows.Forms.Panel();
            this.ProgressPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(20, 23);
            this.lblHeading.Size = new System.Drawing.Size(110, 18);
            this.lblHeading.Text = "Components";
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblInfo.Location = new System.Drawing.Point(22, 332);
            this.lblInfo.MaximumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.MinimumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.Size = new System.Drawing.Size(478, 38);
            // 
            // TotalProgress
            // 
            this.TotalProgress.ColorBackGround = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.TotalProgress.ColorBarBorder = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(239)))), ((int)(((byte)(229)))));
            this.TotalProgress.ColorBarCenter = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(231)))), ((int)(((byte)(247)))));
            this.TotalProgress.ColorText = System.Drawing.Color.Black;
            this.TotalProgress.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TotalProgress.Location = new System.Drawing.Point(0, 0);
            this.TotalProgress.Margin = new System.Windows.Forms.Padding(0);
            this.TotalProgress.Name = "TotalProgress";
            this.TotalProgress.Position = 0;
            this.TotalProgress.PositionMax = 100;
            this.TotalProgress.PositionMin = 0;
            this.TotalProgress.ShadowColor = System.Drawing.Color.Black;
            this.TotalProgress.ShadowX = 0;
            this.TotalProgress.ShadowY = 0;
            this.TotalProgress.Size = new System.Drawing.Size(504, 19);
            this.TotalProgress.SteepDistance = 0;
            this.TotalProgress.SteepWidth = 1;
            this.TotalProgress.TabIndex = 39;
            // 
            // CurrentProgress
            // 
            this.CurrentProgress.AutoSize = true;
            this.CurrentProgress.Location = new System.Drawing.Point(-2, 21);
            this.CurrentProgress.Name = "CurrentProgress";
            this.CurrentProgress.Size = new System.Drawing.Size(81, 13);
            this.CurrentProgress.TabIndex = 41;
            this.CurrentProgress.Text = "Lorem ipsum";
            // 
            // ComponentsTree
            // 
            this.ComponentsTree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ComponentsTree.ImageIndex = 19;
            this.ComponentsTree.ImageList = this.TreeIcons;
            this.ComponentsTree.Indent = 19;
            this.ComponentsTree.LineColor = System.Drawing.Color.DarkGray;
            this.ComponentsTree.Location = new System.Drawing.Point(25, 59);
            this.ComponentsTree.Name = "ComponentsTree";
            treeNode1.ImageIndex = 19;
            treeNode1.Name = "Node0";
            treeNode1.Text = "";
            this.ComponentsTree.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
            this.ComponentsTree.SelectedImageIndex = 19;
            this.ComponentsTree.ShowPlusMinus = false;
            this.ComponentsTree.ShowRootLines = false;
            this.ComponentsTree.Size = new System.Drawing.Size(502, 264);
            this.ComponentsTree.TabIndex = 42;
            this.ComponentsTree.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.DrawNode);
            this.ComponentsTree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.ComponentsTree_BeforeSelect);
            this.ComponentsTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.ComponentsTree_AfterSelect);
            this.ComponentsTree.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ComponentsTree_MouseClick);
            this.ComponentsTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ComponentsTree_MouseDown);
            // 
            // TreeIcons
            // 
            this.TreeIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("TreeIcons.ImageStream")));
            this.TreeIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.TreeIcons.Images.SetKeyName(0, "18_Install.gif");
            this.TreeIcons.Images.SetKeyName(1, "K2Logo16.ico");
            this.TreeIcons.Images.SetKeyName(2, "Busy.png");
            this.TreeIcons.Images.SetKeyName(3, "Success.png");
            this.TreeIcons.Images.SetKeyName(4, "Error.png");
            this.TreeIcons.Images.SetKeyName(5, "0_HNT.gif");
            this.TreeIcons.Images.SetKeyName(6, "1_HTI.gif");
            this.TreeIcons.Images.SetKeyName(7, "2_HT.gif");
            this.TreeIcons.Images.SetKeyName(8, "3_Remove.gif");
            this.TreeIcons.Images.SetKeyName(9, "4_InstalledIndeterminant.gif");
            this.TreeIcons.Images.SetKeyName(10, "5_Installed.gif");
            this.TreeIcons.Images.SetKeyName(11, "6_Install.gif");
            this.TreeIcons.Images.SetKeyName(12, "7_Required.gif");
            this.TreeIcons.Images.SetKeyName(13, "8_Not Installed.gif");
            this.TreeIcons.Images.SetKeyName(14, "9_HTID.gif");
            this.TreeIcons.Images.SetKeyName(15, "10_HNTD.gif");
            this.TreeIcons.Images.SetKeyName(16, "11_Dependancies.gif");
            this.TreeIcons.Images.SetKeyName(17, "12_InstallDisable.gif");
            this.TreeIcons.Images.SetKeyName(18, "13_InstalledDisable.gif");
            this.TreeIcons.Images.SetKeyName(19, "14_HNT.jpg");
            this.TreeIcons.Images.SetKeyName(20, "15_Install - Copy.gif");
            this.TreeIcons.Images.SetKeyName(21, "16_NotInstalledDisabled.gif");
            this.TreeIcons.Images.SetKeyName(22, "17_HTD.gif");
            this.TreeIcons.Images.SetKeyName(23, "18_Install.gif");
            this.TreeIcons.Images.SetKeyName(24, "19.jpg");
            this.TreeIcons.Images.SetKeyName(25, "Pending.png");
            this.TreeIcons.Images.SetKeyName(26, "Remove_Disabled.gif");
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.Controls.Add(this.TotalProgress);
            this.ProgressPanel.Controls.Add(this.CurrentProgress);
            this.ProgressPanel.Location = new System.Drawing.Point(24, 329);
            this.ProgressPanel.Name = "ProgressPanel";
            this.ProgressPanel.Size = new System.Drawing.Size(510, 41);
            this.ProgressPanel.TabIndex = 43;
            this.ProgressPanel.Visible = false;
            // 
            // ComponentPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.Controls.Add(this.ComponentsTree);
            this.Controls.Add(this.ProgressPanel);
            this.Name = "ComponentPanel";
            this.Controls.SetChildIndex(this.ProgressPanel, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.Controls.SetChildIndex(this.ComponentsTree, 0);
            this.ProgressPanel.ResumeLayout(false);
            this.ProgressPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
