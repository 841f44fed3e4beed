/*
 * Reads the host's XML settings into the designer's fields, and builds event wizard and form
 * plugin pages once their assemblies finish loading. Each setting is found by scanning the root's
 * children for one whose Name child equals a key, then reading that entry's Value child; keys read
 * without a prior Count check must appear exactly once, or Single throws. Wizard pages are created
 * one per Pages entry, and each page receives the full list of its siblings. An optional
 * initializer runs next, followed by each page's own Initialize. The remaining methods query
 * activity names in the current process and lock every activity.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Browser;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System;
using System.Xml.XPath;
using SourceCode.WebDesigner.DesignerPlugin;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Specialized UserControl for our framework.
    /// </summary>
    public partial class MainApplication : UserControl, IDragDrop, IContent, IContextMenu
    {
        /// <summary>
        /// Gets the input the host has given us in a usuable manner.
        /// </summary>
        private void LoadContextDataOptions()
        {
            // InputData must be well-formed XML; a parse failure leaves this method before any
            // field is set.
            XDocument xDoc = XDocument.Parse(InputData);
            try
            {
                // bool.Parse accepts true or false in any letter case; a missing or repeated
                // DisplayInstruction entry, or any other text, falls into the catch.
                _showInstructionOnClientSteps = bool.Parse(
                       (from tmp in xDoc.Root.Elements()
                        where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "DisplayInstruction").Count() > 0
                        select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Value);
            }
            catch
            {
                // The fallback shows instructions on client steps.
                _showInstructionOnClientSteps = true;
            }
            
            // No fallback here: a missing or repeated UserSearch entry throws. The result is the
            // children of every DestTypes element directly under that entry's Value.
            DestinationSearchOptions = (from tmp in xDoc.Root.Elements()
                                        where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "UserSearch").Count() > 0
                                        select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Elements().Where(tmp => tmp.Name == "DestTypes").Elements();

            // Same lookup shape as above, for the StartRightsSearch key.
            DeployDestinationSearchOptions = (from tmp in xDoc.Root.Elements()
                                        where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "StartRightsSearch").Count() > 0
                                        select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Elements().Where(tmp => tmp.Name == "DestTypes").Elements();


            SearchDestinationSearchOptions = 
                (from tmp in xDoc.Root.Elements()
                 where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ShareSearch").Count() > 0
                 select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Elements().Where(tmp => tmp.Name == "DestTypes").Elements();

            EscalationUserSearchOptions =
                (from tmp in xDoc.Root.Elements()
                 where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "EscalationUserSearch").Count() > 0
                 select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Elements().Where(tmp => tmp.Name == "DestTypes").Elements();
            // Unlike DisplayInstruction, ShowAdvanced has no default. A missing entry or
            // non-boolean text throws out of the method, and every setting after it stays unread.
            _showAdvancedDeployScreen = bool.Parse(
                   (from tmp in xDoc.Root.Elements()
                    where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ShowAdvanced").Count() > 0
                    select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Value);
            ContextType = (from tmp in xDoc.Root.Elements()
                                                    where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ContextType").Count() > 0
                                                    select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Value;

            // The context type is handed to the process immediately, before any later read can
            // throw.
            _process.SetContextType(ContextType);

            DisplayRuntimeUsers = bool.Parse(
                   (from tmp in xDoc.Root.Elements()
                    where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "DisplayRuntimeUsers").Count() > 0
                    select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Value);

            // The value is split on commas and every piece is kept as is, including spaces and
            // empty pieces: "a,b," adds "a", "b" and "". The collection is not cleared first, so a
            // second call appends to it.
            foreach (string str in (from tmp in xDoc.Root.Elements()
                                    where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ClientEventCheck").Count() > 0
                                    select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Value.Split(','))
            {
                ClientEventChecks.Add(str);
            }

            // Menu is optional. This Count guard only covers absence; two Menu entries would still
            // make the Single below throw.
            if ((from tmp in xDoc.Root.Elements()
                 where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "Menu").Count() > 0
                 select tmp).Count() > 0)
            {
                // Only the first child of Value is used. Each of its children is one menu item,
                // named by the element and holding a state as text.
                foreach (XElement tmp in ((from tmp in xDoc.Root.Elements()
                                           where tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "Menu").Count() > 0
                                           select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Elements()).First().Elements())
                {
                    // Keys are lower-cased element names and states are parsed ignoring case. A
                    // repeated key, or an unknown state name, throws uncaught.
                    MenuItems.Add(tmp.Name.LocalName.ToLower(), (MenuItemState)Enum.Parse(typeof(MenuItemState), tmp.Value.ToLower(), true));
                }
            }

            // Set unconditionally, so the input has no way to change it.
            RecentProcessesState = MenuItemState.Enable;

            // The optional process settings are read only when a ProcessId entry exists. Only its
            // presence is checked; its value is not read here.
            if ((from tmp in xDoc.Root.Elements()
                                                where tmp.Elements()
                                                    .Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ProcessId")
                                                    .Count() > 0
                                                select tmp).Count() > 0)
            {
                try
                {
                    // Set before the reads below, so it stays true even when one of them throws
                    // into the empty catch.
                    _processIdProvided = true;

                    // Each optional key is guarded by a Count check, so an absent key keeps the
                    // field's previous value.
                    if ((from tmp in xDoc.Root.Elements()
                         where tmp.Elements()
                             .Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ReadOnly")
                             .Count() > 0
                         select tmp).Count() > 0)
                    {
                        _processIsReadonly = bool.Parse((from tmp in xDoc.Root.Elements()
                                                         where tmp.Elements()
                                                             .Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ReadOnly")
                                                             .Count() > 0
                                                         select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Value);
                    }

                    if ((from tmp in xDoc.Root.Elements()
                         where tmp.Elements()
                             .Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ProcessApprovalEnabled")
                             .Count() > 0
                         select tmp).Count() > 0)
                    {
                        _processApprovalEnabled = bool.Parse((from tmp in xDoc.Root.Elements()
                                                              where tmp.Elements()
                                                                  .Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ProcessApprovalEnabled")
                                                                  .Count() > 0
                                                              select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Value);
                    }

                    if ((from tmp in xDoc.Root.Elements()
                         where tmp.Elements()
                             .Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ProcessSharedType")
                             .Count() > 0
                         select tmp).Count() > 0)
                    {
                        string sharedType = (from tmp in xDoc.Root.Elements()
                                             where tmp.Elements()
                                                 .Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ProcessSharedType")
                                                 .Count() > 0
                                             select tmp).Single().Elements().Where(tmp => tmp.Name == "Value").Single().Value;

                        // An empty value leaves the shared type unchanged. Otherwise it must name
                        // a ProcessShareTypes member, ignoring case.
                        if (sharedType != "")
                        {
                            _processSharedType = (ProcessShareTypes)Enum.Parse(typeof(ProcessShareTypes), sharedType, true);
                        }
                    }

                    // Reached only if every read above succeeds. Any exception skips this line
                    // while _processIdProvided is already true.
                    _loadProcess = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Adjust the UI when the process is loaded for the first time.
        /// </summary>
        void StartupProcessLoaded(object sender, EventArgs e)
        {
            // The handler removes itself, so the designer is revealed and the loader hidden on the
            // first ProcessLoaded only.
            ProcessLoaded -= new EventHandler(StartupProcessLoaded);

            Designer.Visibility = System.Windows.Visibility.Visible;
            HideLoaderAnimation();
        }

        public bool ShowAdvancedDeployscreen
        {
            get
            {
                // Filled from the ShowAdvanced setting by LoadContextDataOptions.
                return this._showAdvancedDeployScreen;
            }
        }

        private bool IsWizardDivVisible
        {
            get
            {
                // A null wizard container counts as not visible. An open escalations view alone
                // still makes this true.
                return (_currentWizardContainer != null ? _currentWizardContainer.IsDivVisible : false)
                    || IsEscalationsOpen;
            }
        }

        /// <summary>
        /// Handle a new context (Step, Event, Field), adjust the UI to accommodate for it.
        /// </summary>
        void assembly_EventWizardAssemblyLoaded(object sender, System.EventArgs ea)
        {
            if (_currentWizardContainer != null)
            {
                _currentWizardContainer.HideLoading();
            }

            // The sender must be the EventWizardAssemblyList that raised AllAssembliesLoaded;
            // detaching keeps a later load of that list from running this handler again.
            EventWizardAssemblyList assembly = sender as EventWizardAssemblyList;

            assembly.AllAssembliesLoaded -= new EventHandler(assembly_EventWizardAssemblyLoaded);

            EventWizardAssemblyLoadedEventArgs _ea = assembly.MainAssemblyLoadedEventArgs;
            // Page classes are created from the last assembly in the list. Page names and the
            // activity come from the main assembly's event args.
            EventWizardAssembly wizardAssembly = assembly.Assemblies[assembly.Assemblies.Count - 1];
            List<IWizardControl> tempAllPages = new List<IWizardControl>();

            // The document root must have exactly one Pages child; each of its children holds a
            // class name as text.
            foreach (XElement page in _ea.Document.Root.Elements().Single(tmp => tmp.Name == "Pages").Elements())
            {
                UserControl obj = wizardAssembly.CreateEnhancedClass(page.Value);

                // A page that fails to create, or lacks either interface, is reported and skipped.
                // It never reaches the container or the SetPages list.
                if (obj == null)
                {
                    Page.MainPage.ShowMessage("Unable to load plugin: \"" + page.Value + "\".", false);
                }
                else if (!(obj is IWizardControl) ||
                       !(obj is IEventWizardControl))
                {

                    Page.MainPage.ShowMessage("Unable to load event wizard page: \"" + page.Value + "\" - the class does not implement the IWizardControl interface.", false);
                }
                else
                {
                    //Check for dynamic pages
                    if (page.Attribute("uiXml") != null && obj is IDynamicWizardPage)
                    {
                        // This method never clears the flag, so after the first dynamic page the
                        // popup check below is skipped for every later page.
                        _isDynamicPage = true;
                        _dynamicPagesCount++;
                        XElement uiXmlElement = XDocument.Parse(_ea.Activity.WizardEventXml).XPathSelectElement(page.Attribute("uiXml").Value);

                        (obj as IDynamicWizardPage).InitializeUI(uiXmlElement, _ea.Activity);
                    }
                    // Re-shows a collapsed popup while _popUpHidden is set, but only when no
                    // dynamic page has been seen.
                    if (!_isDynamicPage && _popUpHidden && _currentWizardContainer.GetPopup() != null && _currentWizardContainer.GetPopup().Visibility == System.Windows.Visibility.Collapsed)
                    {
                        _currentWizardContainer.GetPopup().Visibility = System.Windows.Visibility.Visible;
                    }

                    _ea.WizardContainer.AddPage(obj as IWizardControl);
                    tempAllPages.Add(obj as IWizardControl);
                }
            }

            // SetPages runs only after the loop, so every page receives all successfully created
            // siblings, not just those created before it.
            foreach (IWizardControl tmp in tempAllPages)
            {
                (tmp as IEventWizardControl).SetPages(tempAllPages);
            }

            // The initializer is optional. When present, it gets the pages and container and is
            // initialized before any page.
            IEventWizardControl initializer = wizardAssembly.CreateEnhancedInitializer();
            
            if (initializer != null)
            {
                initializer.SetPages(tempAllPages);
                initializer.SetWizardContainer(_ea.WizardContainer);
                initializer.Initialize(_process, _ea.Activity);
            }             

            // Pages initialize after the initializer, in creation order.
            foreach (IWizardControl wizardControl in tempAllPages)
            {
                (wizardControl as IEventWizardControl).Initialize(_process, _ea.Activity);               
            }           
            
            // For server events with at least one page, the container is sized to the first page
            // and given the popup's drag panel, then waits for its pages to initialize.
            if (_initWizardForServerEvents && _ea.WizardContainer.Pages != null && _ea.WizardContainer.Pages.Count > 0)
            {
                _ea.WizardContainer.DoResize(_ea.WizardContainer.Pages[0]);
                _ea.WizardContainer.HideLoading();

                var dragTest = Page.MainPage.GetPopupDragPanel(_ea.WizardPopup);
                _ea.WizardContainer.SetDragPanel(dragTest);
                _ea.WizardContainer.WaitForPagesToInitialize();
            }
            // A container left without pages, for example when every page failed, is disposed and
            // the current container reference is cleared.
            if (_ea.WizardContainer.Pages == null || _ea.WizardContainer.Pages.Count == 0)
            {
                _ea.WizardContainer.Dispose();
                _currentWizardContainer = null;
            }
        }

        /// <summary>
        /// Handles the plugin event wizard assembly loaded handler
        /// </summary>
        void plugin_ClientPluginLoaded(object sender, System.EventArgs e)
        {
            // A new screen list is made only when the plugin returns controls; with none, the
            // previous _userFormScreens list stays as it was.
            List<UserControl> children = _plugin.CreatePlugin(DesignerPluginTypes.Class, _activity.FormPluginData, _currentWizardContainer);

            if (children.Count > 0)
            {
                _userFormScreens = new List<PluginContainer>();
            }

            foreach (UserControl obj in children)
            {
                try
                {
                    // A control is skipped only when it implements IPluginHideOnFirstRun, asks to
                    // hide on first load, and this is the first run. Every other combination adds
                    // it.
                    if ((obj is IPluginHideOnFirstRun && !(obj as IPluginHideOnFirstRun).HidePageOnFirstLoad) || (!(obj is IPluginHideOnFirstRun) || (obj is IPluginHideOnFirstRun && !_isFirstRun)))
                    {
                        PluginContainer container = new PluginContainer("UserForm", obj as SourceCode.WebDesigner.DesignerPlugin.IPlugin);
                        _currentWizardContainer.AddPage(container);
                        _userFormScreens.Add(container);
                    }
                }
                catch (Exception ex)
                {
                    // A failing control is reported, and the loop continues with the rest.
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
            }

            // Runs after all plugin pages are added, using the settings stored on fields by
            // whoever started the plugin load.
            CreateClientControlContent(_activity);
            ConfigureCallBackAndOutcomes(_activity, _isClient, _goToEventPage, _isShowingSilverlightEventsWithPages, _assembly, _deleteOnCancel);
        }

        /// <summary>
        /// Ensures that the process has a unique activity system name
        /// </summary>
        /// <param name="activity">The activity to update</param>
        /// <param name="originalName">The original system name of the activity</param>
        private void EnsureUniqueActivitySystemName(ref Activity activity, string originalName)
        {
            // A number is appended to the cleaned name until no activity matches, ignoring case.
            // With Approve and Approve1 taken, the trace is Approve, then Approve1, then Approve2.
            string baseName = StripIllegalCharacters(originalName);
            string systemName = baseName;
            int count = 0;

            bool existingActivityExists = true;
            // The scan restarts from the first activity after each rename, because the new
            // candidate may match an activity already passed.
            while (existingActivityExists)
            {
                existingActivityExists = false;
                foreach (Activity tmp in MainApplication.MainApplicationControl.Process.Activities)
                {
                    if (String.Compare(tmp.Name, systemName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        count++;
                        systemName = baseName + count.ToString();
                        existingActivityExists = true;
                        break;
                    }
                }
            }
            
            activity.Name = systemName;
        }

        public bool CheckActivityDisplayNameExists(string activityDisplayName)
        {
           // Display names are compared ordinally, ignoring case, so "Review" and "REVIEW" count
           // as the same.
           return MainApplication.MainApplicationControl.Process.Activities.Any(x => String.Equals(x.DisplayName, activityDisplayName, StringComparison.OrdinalIgnoreCase));
        }

        public bool CheckActivitySystemNameExists(string activitySystemName)
        {
            // Uses the same comparison that EnsureUniqueActivitySystemName uses to pick names.
            return MainApplication.MainApplicationControl.Process.Activities.Any(x => String.Equals(x.Name, activitySystemName, StringComparison.OrdinalIgnoreCase));
        }

        public void DeployLockActivities()
        {
            // Every activity in the process is locked; nothing in this method unlocks them.
            foreach (var activity in MainApplicationControl.Process.Activities)
            {
                activity.IsLocked = true;                
            }
        }
    }
}
