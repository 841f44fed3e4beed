/*
 * Loads process definitions into the visual designer, rebuilds the designer and navigator around a
 * fresh process, and answers host-page queries such as user name, input data and configured URLs.
 * Web-service completion handlers either report a connection error and reset the designer, or pass
 * the returned XML to OnProcessXmlLoaded, which handles blank results, server error documents and
 * valid XML separately. Valid XML goes through the static LoadProcessXml, which parses it into the
 * current process and wires the designer's MVC to it. ClearProcess disposes and recreates
 * _designerControl, _navigator and _process, which most other members here read. Outcome
 * application, welcome and loader popups, and event-wizard drop checks share that same state.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Browser;
using System.Windows.Media;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.ProcessNavigator;

#endregion

namespace Sourcecode.WebDesigner.Designer
{
    public partial class MainApplication : UserControl, IDragDrop, IContent, IContextMenu
    {
        #region Load Process

        /// <summary>
        /// Handles the XML returned for a requested process. loadArguments supplies the process id
        /// and share type, and result is the raw service response. Three cases are handled: a blank
        /// response, an error document, or a usable process definition.
        /// </summary>
        private void OnProcessXmlLoaded(LoadProcessArguments loadArguments, string result)
        {
            // A response counts as blank when it is empty, or when its root has an "Xml" child
            // whose value is empty. A root with no "Xml" child at all is not treated as blank
            // here.
            bool foundBlankXmlElement = false;
            if (!string.IsNullOrEmpty(result))
            {
                XDocument doc2 = XDocument.Parse(result, LoadOptions.SetLineInfo);
                if (doc2.Root.Element("Xml") != null && string.IsNullOrEmpty(doc2.Root.Element("Xml").Value))
                {
                    foundBlankXmlElement = true;
                }
            }
                
            if (string.IsNullOrEmpty(result) || foundBlankXmlElement)
            {
                //call load blank process page and display error message
                bool removed;
                // The collection is changed inside the foreach, so each removal breaks out and the
                // scan starts again. The loop ends after a full pass that removes nothing.
                do
                {
                    removed = false;
                    foreach (string processXml in _recentProcesses)
                    {
                        try
                        {
                            // Each recent-process entry is an XML string whose root carries a
                            // numeric Id attribute. The entry that matches the failed process id
                            // is dropped.
                            if (int.Parse(XDocument.Parse(processXml).Root.Attributes().Single(tmp => tmp.Name == "Id").Value) == loadArguments.ProcessId)
                            {
                                _recentProcesses.Remove(processXml);
                                removed = true;
                                break;
                            }
                        }
                        catch
                        {
                            // An entry that cannot be parsed, has no Id attribute, or has a
                            // non-numeric Id is also dropped. Bad entries therefore never survive
                            // this cleanup.
                            _recentProcesses.Remove(processXml);
                            removed = true;
                            break;
                        }
                    }
                } while (removed);
                //save recent process list
                SaveRecentProcesses();

                //cleanup all recent processes
                _recentProcesses.Clear();

                // The blank-response path tells the user the process could not be loaded, then
                // replaces it with an empty process.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToLoadSpecifiedProcess);
                CreateBlankProcess();

                // Wires the designer's MVC to the blank process that was just created, so the
                // visible designer edits that process.
                MainApplicationControl.Designer.InitializeMVC(_process);


                //hide animations
                HideLoaderAnimation();

                // The designer and navigator are shown straight away so the user lands on an
                // editable empty process.
                _designerControl.Visibility = Visibility.Visible;
                _navigator.Visibility = Visibility.Visible;
                _designerControl.Refresh();
                // Listeners are told loading has finished even though it failed, so they can leave
                // their waiting state.
                if (ProcessLoaded != null)
                {
                    ProcessLoaded(this, EventArgs.Empty);
                }
            }
            else
            {
                // The response is parsed again without line info, only to inspect the root
                // element's name.
                var doc = XDocument.Parse(result);
                // The service reports failures as a document rooted at "error" or "Error". The
                // text shown to the user comes from Page.GetErrorMessage.
                if (doc.Root.Name == "error" || doc.Root.Name == "Error")
                {

                    Page.MainPage.ShowMessage(Page.GetErrorMessage(doc));

                    // ClearProcess is called before LocjaldaVex so that the lock applies to the
                    // newly created designer and not to the disposed one.
                    ClearProcess(true,false, true);

                    // ProcessLoaded is raised here directly because this path never reaches
                    // LoadProcessXml, which raises it on the other paths.
                    if (ProcessLoaded != null)
                    {
                        ProcessLoaded(this, EventArgs.Empty);
                    }
                    LocjaldaVex();
                }
                else
                {

                    // ShareType is copied before loading so the value is already on _process when
                    // the load runs. LoadProcessXml raises ProcessLoaded itself on this path.
                    _process.ShareType = loadArguments.ShareType;
                    LoadProcessXml(loadArguments.ProcessId, result, _process, false);

                    //clear dirty flag
                    _process.IsDirty = false;

                    // A process is accepted when it has no context type, or when its context type
                    // equals this application's ContextType. For example, a process with an empty
                    // ContextType is accepted and then stamped with the current one.
                    if (string.IsNullOrEmpty(_process.ContextType) || _process.ContextType == ContextType)
                    {

                        _process.SetContextType(ContextType);

                        //refresh designer
                        _designerControl.Refresh();

                        //after change to designer object model (control wiring), rerun map outcomes
                        PreprocessAfterLoad();

                    }
                    else
                    {
                        // A process built for another context is discarded. The arguments ask for
                        // a visible designer, drop the old settings, and initialize a new empty
                        // designer.
                        ClearProcess(true, false, true);
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_CantLoadProcessInvalidContextType);
                    }

                    // Runs whether or not the context check passed, so the shown name follows
                    // whatever _process now holds.
                    UpdateProcessName();

                    if (_navigator != null)
                        _navigator.Visibility = Visibility.Visible;

                }
            }
        }

        /// <summary>
        /// Completion handler for the load-by-id call. e.UserState is cast to LoadProcessArguments,
        /// so the call must have been started with one as its user state.
        /// </summary>
        void c_GetProcessXMLByIdCompleted(object sender, GetProcessXMLByIdCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // The message joins the connection error text, the service endpoint address and
                // the exception message, separated by carriage returns.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message);

                //hide animations
                HideLoaderAnimation();

                // The designer is rebuilt and shown, but the name, project, description, ID and
                // settings of the previous process are kept.
                ClearProcess(true, true, true);

                if (ProcessLoaded != null)
                {
                    ProcessLoaded(this, EventArgs.Empty);
                }
            }
            else
            {
                OnProcessXmlLoaded((LoadProcessArguments)e.UserState, e.Result);
            }
        }

        /// <summary>
        /// Completion handler for the plain GetProcessXML call. It follows the same error and
        /// success paths as c_GetProcessXMLByIdCompleted.
        /// </summary>
        void c_GetProcessXMLCompleted(object sender, GetProcessXMLCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message);

                //hide animations
                HideLoaderAnimation();

                ClearProcess(true, true, true);

                if (ProcessLoaded != null)
                {
                    ProcessLoaded(this, EventArgs.Empty);
                }
            }
            else
            {
                OnProcessXmlLoaded((LoadProcessArguments)e.UserState, e.Result);
            }
        }

        /// <summary>
        /// Loads process XML supplied directly, such as an imported definition, instead of fetching
        /// it from the service.
        /// </summary>
        internal void LoadProcess(string xml, bool resetLineLabelLocations)
        {
            // The current designer and navigator are hidden before ClearProcess disposes them and
            // builds collapsed replacements.
            _designerControl.Visibility = Visibility.Collapsed;
            _navigator.Visibility = Visibility.Collapsed;

            // No MVC initialization is done here because LoadProcessXml calls InitializeMVC after
            // it parses the XML.
            ClearProcess(false, false, false);

            // The id -1 is passed because an imported process has no server id yet.
            LoadProcessXml(-1, xml, _process, resetLineLabelLocations);

            //mark off process as imported
            _process.IsImported = true;
            // An imported process starts with no start rights and with those rights marked as
            // unsaved.
            _process.StartRightsSaved = false;
            _process.StartRights.Clear();

            // Uses the same context-type rule as OnProcessXmlLoaded. On success the new designer
            // is made visible, because ClearProcess left it collapsed.
            if (string.IsNullOrEmpty(_process.ContextType) || _process.ContextType == ContextType)
            {
                _process.SetContextType(ContextType);
                _designerControl.Refresh();
                _designerControl.Visibility = Visibility.Visible;
                _navigator.Visibility = Visibility.Visible;
                PreprocessAfterLoad();

            }
            else
            {
                ClearProcess(true, false, true);
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_CantLoadProcessInvalidContextType);

            }
        }

        /// <summary>
        /// Tears down the current designer, navigator and process, then builds new ones.
        /// showDesigner makes the new controls visible. keepProcessSettings copies identity and
        /// settings from the old process. initializeDesigner wires MVC to the new process right
        /// away.
        /// </summary>
        internal void ClearProcess(bool showDesigner, bool keepProcessSettings, bool initializeDesigner)
        {
            //destroy designer if any
            if (_designerControl != null)
            {
                _designerControl.Dispose();
            }

            //destroy process navigator if any
            if (_navigator != null)
            {
                _navigator.Dispose();
                // The navigator is removed from ProcessGuideGrid explicitly. The designer needs no
                // removal because it is replaced as the ContentScroller content further down.
                ProcessGuideGrid.Children.Remove(_navigator);
            }


            if (_process != null)
            {
                // The old process is unlocked before its activities and lines are cleared.
                UnlockCurrentProcess();
                _process.Activities.Clear();
                _process.Lines.Clear();

            }
            // Keeps the previous instance so its settings can be copied onto the process that
            // _process holds after CreateBlankProcess.
            Process oldProcess = this._process;
            
            CreateBlankProcess();

            _process.RibbonBarParameters.Clear();
      
            // The ribbon handler is attached to the new process's parameter collection so ribbon
            // changes reach it.
            _process.RibbonBarParameters.KeyValueChanged += TopRibbon.ribbonChangedEventArgs;
            TopRibbon.LoadDynamicSmartObjects();

            //restore process settings from before
            if (keepProcessSettings && oldProcess != null)
            {
                // Only these five members are carried over. The activities and lines of the old
                // process were already cleared above.
                _process.Name = oldProcess.Name;
                _process.Project = oldProcess.Project;
                _process.Description = oldProcess.Description;
                _process.ID = oldProcess.ID;
                _process.SettingsData = oldProcess.SettingsData;
            }

            //create designer
            _designerControl = new DesignerControl();
            _designerControl.Visibility = Visibility.Collapsed;

            // Assigning the new designer as the scroller content replaces the disposed one on
            // screen.
            ContentScroller.Content = _designerControl;

            // When this is false the caller must initialize MVC later, as LoadProcessXml does.
            if (initializeDesigner)
                _designerControl.InitializeMVC(_process);

            //create process navigator
            _navigator = new Navigator(this);
            _navigator.Visibility = Visibility.Collapsed;
            ProcessGuideGrid.Children.Add(_navigator);

            // Without showDesigner both new controls stay collapsed until a caller shows them.
            if (showDesigner)
            {
                _designerControl.Visibility = Visibility.Visible;
                _navigator.Visibility = Visibility.Visible;
            }


        }

        #endregion

        #region IDesignerHost

        /// <summary>
        /// Sends the parent browser window to ReturnURL. It first evaluates a script, and falls
        /// back to HtmlPage navigation with the "_parent" target if the script evaluation throws.
        /// </summary>
        public void ReturnToSource(string ReturnURL)
        {
            // Backslashes are doubled first and single quotes are escaped after, so the URL fits
            // inside a single-quoted script string. For example, a'b becomes a\'b, and a\b becomes
            // a\\b.
            string returnToSource = string.Format("window.parent.location.href='{0}';", new Uri(ReturnURL).ToString().Replace("\\", "\\\\").Replace("'", "\\'"));

            try
            {
                HtmlPage.Window.Eval(returnToSource);
            }
            catch
            {
                HtmlPage.Window.Navigate(new Uri(ReturnURL), "_parent");
            }

        }

        /// <summary>
        /// Read from the host page's "UserName" input on every access. The value also forms part of
        /// the recent-processes storage file name in ClearOffline.
        /// </summary>
        public string UserName
        {
            get
            {
                return HtmlPage.Document.GetElementById("UserName").GetAttribute("value");
            }
        }

        /// <summary>
        /// Read lazily from InputData and cached in _securityLabel. An empty label is not treated
        /// as cached, so the input data is parsed again on the next access.
        /// </summary>
        public string SecurityLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_securityLabel))
                {
                    XDocument doc = XDocument.Parse(this.InputData);
                    // Finds the single child element named "Name" with the value "SecurityLabel"
                    // under the root's Property elements, then returns the "Value" sibling under
                    // the same parent. Single throws when there is no such match or more than one.
                    _securityLabel = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SecurityLabel").Parent.Element("Value").Value;
                }
                return _securityLabel;
            }
        }

        /// <summary>
        /// Not cached: each access reads the host page's "txtInputData" input again.
        /// </summary>
        public string InputData
        {
            get
            {
                return HtmlPage.Document.GetElementById("txtInputData").GetAttribute("value");
            }
        }

        /// <summary>
        /// Each URL property passes its host-page input id to GetUrlFromPageConfiguration.
        /// </summary>
        public string RootURL
        {
            get
            {
                return GetUrlFromPageConfiguration("RootUrl");
            }
        }
        public string SiteURL
        {
            get
            {
                return GetUrlFromPageConfiguration("SiteUrl");
            }
        }
        public string ServiceURL
        {
            get { return GetUrlFromPageConfiguration("ServiceUrl"); }
        }
        public string VideoURL
        {
            get { return GetUrlFromPageConfiguration("VideoUrl"); }
        }

        /// <summary>
        /// Raw value of the host page's "DesignerPlugIns" input, returned without URL formatting.
        /// </summary>
        internal string DesignerPlugins
        {
            get
            {
                return HtmlPage.Document.GetElementById("DesignerPlugIns").GetAttribute("value");
            }
        }

        /// <summary>
        /// Reads the host-page input whose id is urlName. A null or empty value is returned as it
        /// is, without formatting.
        /// </summary>
        public static string GetUrlFromPageConfiguration(string urlName)
        {
            string url = HtmlPage.Document.GetElementById(urlName).GetAttribute("value");
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            // If Helpers.FormatUrl throws, the exception is swallowed and the unformatted value is
            // returned.
            try
            {
                url = Helpers.FormatUrl(url);
            }
            catch (Exception)
            {

            }

            return url;
        }
        #endregion

        #region IPlugin Impelmentation

        /// <summary>
        /// Turns each Outcome element in doc into a line leaving activity, together with the line's
        /// display name, action text and rules. parentLine is the line that leads into activity and
        /// is used for rework targets. activityControl receives a default destination icon when the
        /// activity has no destination sets.
        /// </summary>
        public void ApplyOutcomeToActivity(XDocument doc, Activity activity, Line parentLine, ActivityControl activityControl)
        {

            // Ensures the wizard no-back-outcomes message is shown at most once per call, however
            // many rework outcomes are skipped.
            bool muliipleBackOutcomesMessageDisplayed = false;
            //load from role action then
            if (doc != null)
            {
                foreach (XElement e in doc.Root.Elements().Where(tmp => tmp.Name == "Outcome"))
                {
                    Activity toActivity = null;

                    //determine type of arrow to create
                    string type = e.Attributes().Single(tmp => tmp.Name == "type").Value;
                    switch (type)
                    {
                        // A rework outcome points back to the activity the incoming line came
                        // from. A wizard activity, meaning one with non-empty WizardEventXml,
                        // cannot have one, so that outcome is skipped entirely.
                        case "rework":
                            if (string.IsNullOrEmpty(activity.WizardEventXml))
                            {
                                toActivity = parentLine.From;
                            }
                            else
                            {
                                if (!muliipleBackOutcomesMessageDisplayed)
                                {
                                    //wizard activities can't have return outcomes
                                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomesWizard_NoBackOutcomes);
                                    muliipleBackOutcomesMessageDisplayed = true;
                                }
                                continue;
                            }
                            break;

                        // For normal, none and close outcomes toActivity stays null, so the
                        // created line has no target.
                        case "normal": break;

                        case "none": break;

                        case "close": break;
                    }

                    //find a designation for the conjunction
                    string actionName = string.Empty;
                    // The first "standard" rule's Action text becomes the line name, but only for
                    // non-wizard activities. Wizard activities always use the outcome's name
                    // attribute.
                    foreach (XElement rule in e.Elements().Where(tmp => tmp.Name == "Rule"))
                    {
                        if (rule.Attributes().Single(tmp => tmp.Name == "type").Value == "standard" && string.IsNullOrEmpty(activity.WizardEventXml))
                        {
                            actionName = rule.Elements().Single(tmp => tmp.Name == "Action").Value;
                            break;
                        }
                    }

                    //default to using Outcome's name property if name is blank
                    if (string.IsNullOrEmpty(actionName))
                    {
                        actionName = e.Attributes().Single(tmp => tmp.Name == "name").Value;
                    }

                    //create a line for the outcome
                    Line parentOfToActivity = new Line(activity, toActivity);
                    parentOfToActivity.DisplayName = string.IsNullOrEmpty(actionName) ? e.Attributes().Single(tmp => tmp.Name == "name").Value : actionName;
                    if (string.IsNullOrEmpty(activity.WizardEventXml))
                    {
                        parentOfToActivity.Action = actionName;
                    }

                    //add the action to the current activity
                    if (string.IsNullOrEmpty(activity.WizardEventXml))
                    {
                        // Actions is kept as carriage-return-terminated text. For example,
                        // "Approve" becomes "Approve\r" and then "Approve\rReject\r" when Reject
                        // is appended.
                        if (activity.Actions.Length > 0 && activity.Actions[activity.Actions.Length - 1] != '\r')
                        {
                            activity.Actions += "\r";
                        }
                        activity.Actions += parentOfToActivity.DisplayName + "\r";
                    }

                    //check to make sure another activity on the same level doesn't contain the same named action
                    bool overlappedName = false;
                    foreach (Activity innerActivity in _process.Activities)
                    {
                        if (innerActivity != activity && innerActivity.Level == activity.Level)
                        {
                            foreach (Line innerLine in innerActivity.Lines)
                            {
                                if (string.Compare(innerLine.DisplayName, actionName, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    overlappedName = true;
                                    break;
                                }
                            }
                        }
                        if (overlappedName)
                        {
                            break;
                        }
                    }

                    //check to see if any other line alread has that name
                    bool displayNameAlreadyExits = false;
                    // The comparison is case-insensitive and skips the new line itself. Any other
                    // line on activity with the same display name marks it as a duplicate.
                    foreach (Line existingline in activity.Lines)
                    {
                        if (parentOfToActivity != existingline && string.Compare(parentOfToActivity.DisplayName, existingline.DisplayName, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            displayNameAlreadyExits = true;
                            break;
                        }
                    }

                    //make sure the action does not already exist
                    if (!displayNameAlreadyExits)
                    {
                        MainApplicationControl.Process.Lines.Add(parentOfToActivity);
                    }
                    else
                    {
                        // A duplicate line is not added to the process: its target is cleared and
                        // it is taken out of activity.Lines.
                        parentOfToActivity.To = null;
                        activity.Lines.Remove(parentOfToActivity);
                    }

                    // Rules are rebuilt from scratch, with ids numbered from 0 in the order they
                    // are added.
                    parentOfToActivity.Rules.Clear();

                    int ruleId = 0;

                    // Outcomes of type "none" get no rules, and this test ignores case.
                    if (type.ToLower() != "none")
                    {
                        //setup rules for the line
                        foreach (XElement rule in e.Elements().Where(tmp => tmp.Name == "Rule"))
                        {
                            Rule r = null;
                            // Standard rules become ActionRule objects, but only for non-wizard
                            // activities. All other rule types become ContextRule objects. For
                            // example, with a wizard activity and the rules [standard, context],
                            // only the context rule is added, and it gets Id 0.
                            if (rule.Attributes().Single(tmp => tmp.Name == "type").Value == "standard")
                            {
                                if (string.IsNullOrEmpty(activity.WizardEventXml))
                                {
                                    r = new ActionRule(rule);
                                }
                            }
                            else
                            {
                                r = new ContextRule(rule);
                            }

                            if (r != null)
                            {
                                r.Id = ruleId;
                                parentOfToActivity.Rules.Add(r);
                                ruleId++;
                            }
                        }
                    }
                }

                //make sure the activity has at least one action in it's actions window (when not a wizard event)
                if (string.IsNullOrEmpty(activity.WizardEventXml))
                {
                    // Passes an empty list, so EnsureActions works only from what the activity
                    // already holds.
                    activity.EnsureActions(new List<string>());
                }

                //if the activity doesn't have a destination already, add it (when not a wizard event)
                if (string.IsNullOrEmpty(activity.WizardEventXml) && activity.DestinationSets.Count == 0)
                {
                    activityControl.CreateDefaultDestinationIcon();
                }
            }
        }

        #endregion

        #region IsolatedStorage Settings

        /// <summary>
        /// Reads a boolean from isolated storage application settings, and returns false when the
        /// key is missing.
        /// </summary>
        public bool GetBooleanApplicationSetting(string settingName)
        {
            try
            {
                if (System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains(settingName))
                {
                    return (bool)System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings[settingName];
                }
                else
                {
                    return false;
                }
            }
            catch (System.IO.IsolatedStorage.IsolatedStorageException)
            {
                // When isolated storage fails, it is marked as unavailable. The three display
                // settings then default to true, matched case-insensitively, and every other
                // setting defaults to false. For example, "ShowLineLabels" becomes
                // "SHOWLINELABELS" and returns true.
                IsolatedStorageEnabled = false;
                string settName = settingName.ToUpper();
                if (settName == "SHOWLINELABELS" || settName == "SHOWACTIVITYNAME" || settName == "SHOWACTIVITYDESTINATIONS")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Shows the welcome screen as a popup and keeps a reference to it in _welcomeScrenControl
        /// until it closes. hideProcess collapses the designer and navigator while the popup is
        /// open.
        /// </summary>
        internal void ShowWelcomeScreen(bool hideProcess)
        {
            if (hideProcess)
            {
                _designerControl.Visibility = Visibility.Collapsed;
                _navigator.Visibility = Visibility.Collapsed;
            }

            WelcomeScreenControl ws = new WelcomeScreenControl();
            this._welcomeScrenControl = ws;
            Popup p = Page.MainPage.ShowPopup(ws, null, true, false);

            // del is declared before it is assigned so the handler can unsubscribe itself. Closing
            // the welcome screen shows the designer again, closes the popup and disposes the
            // control.
            EventHandler del = null;
            del = (a, b) =>
            {
                _designerControl.Visibility = Visibility.Visible;
                _navigator.Visibility = Visibility.Visible;
                this._welcomeScrenControl = null;
                p.IsOpen = false;
                ws.Closed -= del;
                ws.Dispose();
                ws = null;
            };

            ws.Closed += del;
        }

        /// <summary>
        /// These properties depend on the scroll bars that UserControl_Loaded looks up from the
        /// ContentScroller template.
        /// </summary>
        public bool IsVerticalScrollerVisible
        {
            get
            {
                return _mainVerticalScrollBar.Visibility == Visibility.Visible;
            }
        }
        public bool IsHorizontalScrollerVisible
        {
            get
            {
                return _mainHorizontalScrollBar.Visibility == Visibility.Visible;
            }
        }
        /// <summary>
        /// On load this method decides whether to show the welcome screen, using input data, the
        /// stored setting, _tempShowWelcome and whether a process id was supplied. It then looks up
        /// ContentScroller's scroll bars once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lock (this)
            {
                XDocument doc = XDocument.Parse(InputData);

                string displayWelcome = "";

         
                //See if the DisplayWelcome variable is defined in the input xml
                if (doc.Root.Elements().Count(tmp => tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "DisplayWelcome").Count() > 0) > 0)
                {
                    //Retrieve the DisplayWelcome value, indicating if the welcome screen should be hidden
                    displayWelcome = doc.Root.Elements().Single(tmp => tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "DisplayWelcome").Count() > 0).Elements().Single(tmp => tmp.Name == "Value").Value;
                    // The welcome flag is a Property whose Name child is "DisplayWelcome" and
                    // whose Value child is parsed as a bool. Its negation is stored in
                    // forceNotDisplayWelcome.
                    forceNotDisplayWelcome = !bool.Parse(displayWelcome);
                }


                //determine if we should show the welcome screen
                if (MainApplicationControl.GetBooleanApplicationSetting("ShowWelcomeScreen") && _tempShowWelcome && !_processIdProvided && displayWelcome != "false")
                {
                    //make welcome screen modal and show
                    if (_pluginToLoadCount > 0)
                    {
                        // While plugins are still loading (_pluginToLoadCount above zero), only
                        // the request is recorded in _showWelcomeAfterPluginsLoaded, instead of
                        // showing the screen now.
                        _showWelcomeAfterPluginsLoaded = true;
                    }
                    else
                    {
                        ShowWelcomeScreen(true);
                    }
                }
                else
                {
                    //make the blank process visible
                    _designerControl.Visibility = Visibility.Visible;
                    _navigator.Visibility = Visibility.Visible;
                }

                // Forces a layout pass so ContentScroller's template children exist before they
                // are searched.
                base.UpdateLayout();
                if (_foundMainScrollViewerScrollbars == false)
                {
                    // If the scroller has no visual children yet, nothing is set.
                    // _foundMainScrollViewerScrollbars stays false, so the lookup is tried again
                    // on a later Loaded event.
                    if (VisualTreeHelper.GetChildrenCount(ContentScroller) > 0)
                    {
                        // The scroll bars are found by their template part names. The handlers
                        // keep the navigator's selection in step with the visible area.
                        _mainVerticalScrollBar = VisualTreeHelper.GetChild(ContentScroller, 0).FindName("VerticalScrollBar") as ScrollBar;
                        _mainHorizontalScrollBar = VisualTreeHelper.GetChild(ContentScroller, 0).FindName("HorizontalScrollBar") as ScrollBar;
                        _mainVerticalScrollBar.Scroll += new ScrollEventHandler(_mainVerticalScrollBar_Scroll);
                        _mainHorizontalScrollBar.Scroll += new ScrollEventHandler(_mainHorizontalScrollBar_Scroll);
                        _foundMainScrollViewerScrollbars = true;
                    }
                }

            }
        }

        /// <summary>
        /// Horizontal scrolling moves the visible area, so the navigator's selection is updated.
        /// </summary>
        void _mainHorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            _navigator.UpdateSelection();
        }

        /// <summary>
        /// Vertical scrolling does the same for the navigator's selection.
        /// </summary>
        void _mainVerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            _navigator.UpdateSelection();
        }

        #region ProcessLoader Animation

        /// <summary>
        /// Shows the loader with its animation visible.
        /// </summary>
        public bool ShowLoaderAnimation()
        {
            return ShowLoaderAnimation(true);
        }

        /// <summary>
        /// Returns false without doing anything when a loader is already open, so only one modal
        /// loader exists at a time. showLoader set to false keeps the modal popup but hides the
        /// loader inside it.
        /// </summary>
        public bool ShowLoaderAnimation(bool showLoader)
        {
            if (_modalLoader != null)
            {
                return false;
            }
            //show modal loader animation
            _modalLoader = new ModalLoaderControl();
            _modalPopup = Page.MainPage.ShowPopup(_modalLoader, null, true);

            if (!showLoader)
            {
                _modalLoader.HideLoader();
            }

            // When the popup closes, the handler disposes the loader, clears both fields and
            // unsubscribes itself, so a later call can open a new one.
            EventHandler del = null;
            del = (a, b) => 
            {
                _modalLoader.Dispose();
                _modalLoader = null;
                _modalPopup.Closed -= del;
                _modalPopup = null;
                del = null;
            };

            _modalPopup.Closed += del;

            // Forces a layout pass so the popup is laid out before the caller continues.
            base.UpdateLayout();
            return true;
        }

        /// <summary>
        /// Closing the popup triggers the Closed handler above, which clears _modalLoader and
        /// _modalPopup. Calling this with no loader open does nothing.
        /// </summary>
        public void HideLoaderAnimation()
        {
            if (_modalLoader == null)
            {
                return;
            }
            _modalPopup.IsOpen = false;

        }
       
        #endregion

        // Runs through the connected activities and find out if there is any
        // activity which can be set to the required event, for that event 
        // to be able to dropped
        private void CheckRequiredDropEvent(EventedList<Line> lines, string requiredEvent, ref bool found)
        {
            // Only lines with a target, and whose source is at a lower Level than their target,
            // are followed. For each such line the source's WizardEventName is compared without
            // regard to case. If it does not match, the search continues through the source's
            // FromLines.
            foreach (Line line in lines)
            {
                if (line.To != null && line.From.Level < line.To.Level)
                {
                    if (string.Compare(line.From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        found = true;                          
                        break;
                    }

                    // For example, for lines A→B→C with levels 0, 1 and 2, starting from C's
                    // incoming lines, B is checked first and then A through B's FromLines.
                    this.CheckRequiredDropEvent(line.From.FromLines, requiredEvent, ref found);
                    if (found)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether an event wizard described by doc may be dropped where lines lead in. It
        /// reads pipe-separated RequiredEvent and NotAllowedAfter lists from EventPageDetails. Each
        /// required event must be found upstream, and no not-allowed event may be found. The first
        /// failure shows its configured message and returns false.
        /// </summary>
        internal bool CanDropEventWizard(EventedList<Line> lines, XDocument doc)
        {
            IEnumerable<XElement> events = doc.Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements();
            string docName = doc.Root.Attributes().Single(tmp => tmp.Name == "name").Value;
            string requiredEvents = string.Empty;
            string requiredMessage = string.Empty;
            // The message elements are read only when their matching event list is present and
            // non-empty.
            if (events.Count(tmp => tmp.Name == "RequiredEvent") > 0)
            {
                requiredEvents = events.Single(tmp => tmp.Name == "RequiredEvent").Value;
                if (!string.IsNullOrEmpty(requiredEvents))
                {
                    requiredMessage = events.Single(tmp => tmp.Name == "RequiredMessage").Value;
                }
            }

            string notAllowedAfterEvents = string.Empty;
            string notAllowedMessage = string.Empty;
            if (events.Count(tmp => tmp.Name == "NotAllowedAfter") > 0)
            {
                notAllowedAfterEvents = events.Single(tmp => tmp.Name == "NotAllowedAfter").Value;
                if (!string.IsNullOrEmpty(notAllowedAfterEvents))
                {
                    notAllowedMessage = events.Single(tmp => tmp.Name == "NotAllowedMessage").Value;
                }
            }

            bool found = false;

            if (!string.IsNullOrEmpty(requiredEvents))
            {
                // With RequiredEvent "Submit|Approve", both Submit and Approve must be found
                // upstream. The first one missing fails the check.
                foreach (string requiredEvent in requiredEvents.Split('|'))
                {
                    // found is reset for each required event, so every event gets its own check.
                    found = false;
                    this.CheckRequiredDropEvent(lines, requiredEvent, ref found);
                    if (!found)
                    {
                        Page.MainPage.ShowMessage(requiredMessage);
                        return false;
                    }
                }
            }

			if (!string.IsNullOrEmpty(notAllowedAfterEvents))
            {
                // A single reset is enough here, because the method returns as soon as any listed
                // event is found.
                found = false;
                foreach (string notAllowedAfter in notAllowedAfterEvents.Split('|'))
                {
                    this.CheckRequiredDropEvent(lines, notAllowedAfter, ref found);
                    if (found)
                    {
                        Page.MainPage.ShowMessage(notAllowedMessage);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clear the cache
        /// </summary>
        internal void ClearOffline()
        {
            // Clears the cached recent processes in memory and deletes the settings, process
            // guides and per-user recent-processes files. For example, user "u1" in context "c1"
            // maps to "RECENTPROCESSES_u1_c1".
            this._recentProcesses.Clear();
            Page.DeleteIsolatedStorageFile(SettingsFileName);
            Page.DeleteIsolatedStorageFile(ProcessGuidesFileName);

            Page.DeleteIsolatedStorageFile(("RECENTPROCESSES_" + UserName + "_" + ContextType));
        }

        internal ActivityControl GetActivityControl(Activity activity)
        {
            // Looks up the control for activity in the current designer instance, which
            // ClearProcess replaces.
            return this._designerControl.GetActivityControl(activity);
    
        }

        internal void UpdateDesigner()
        {
            // Redraws the current designer from its process.
            this._designerControl.Refresh();
        }


        /// <summary>
        /// Returns the instance created by the latest ClearProcess, so a held reference goes stale
        /// after the next clear.
        /// </summary>
        public DesignerControl Designer
        {
            get
            {
                return _designerControl;
            }
        }

        internal Designer.ProcessNavigator.Navigator Navigator
        {
            get
            {
                return this._navigator;
            }
        }

        /// <summary>
        /// Actual rendered height of the scroll viewer, which is 0 before layout.
        /// </summary>
        internal double DesignerHeight
        {
            get
            {
                return ContentScroller.ActualHeight;
            }
        }

        internal Point GetDesignerScrollOffset()
        {
            // Current scroll offsets of ContentScroller as an (x, y) point.
            return new Point(this.ContentScroller.HorizontalOffset, this.ContentScroller.VerticalOffset);
        }
        /// <summary>
        /// Overload that passes createLinkLine false and loadSettings true.
        /// </summary>
        internal static void LoadProcessXml(int processId, string xml, Process process, bool resetLineLabelLocations)
        {
            LoadProcessXml(processId, xml, process, false, true, resetLineLabelLocations);
        }

        /// <summary>
        /// Overload that passes loadSettings true.
        /// </summary>
        internal static void LoadProcessXml(int processId, string xml, Process process, bool createLinkLine, bool resetLineLabelLocations)
        {
            LoadProcessXml(processId, xml, process, createLinkLine, true, resetLineLabelLocations);
        }
        /// <summary>
        /// Parses xml into process through Process.LoadProcessXml, then wires the application's
        /// designer to it. ProcessLoaded is raised once on every path: at the error-document
        /// return, or at the end after success, empty input, or an exception shown to the user.
        /// </summary>
        internal static void LoadProcessXml(int processId, string xml, Process process, bool createLinkLine, bool loadSettings, bool resetLineLabelLocations)
        {
            //load the process
            try
            {
                if (!string.IsNullOrEmpty(xml))
                {

                    //remove the extra zero-width no-break space character
                    if (xml[0] == '\uFEFF')
                    {
                        xml = xml.Substring(1);
                    }
                    XDocument doc = XDocument.Parse(xml);
                    // An error document is reported together with the server's message, and the
                    // method returns early so ProcessLoaded is not raised twice.
                    if (doc.Root.Name == "error" || doc.Root.Name == "Error")
                    {
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToLoadProcess + "\r\r" + Page.GetErrorMessage(doc));
                        if (MainApplicationControl.ProcessLoaded != null)
                        {
                            MainApplicationControl.ProcessLoaded(Page.MainPage, EventArgs.Empty);
                        }
                        return;
                    }
                    else
                    {
                        // After the model is filled, InitializeMVC is called on the application's
                        // current designer.
                        Process.LoadProcessXml(processId, xml, process, createLinkLine, loadSettings, resetLineLabelLocations);
                        MainApplicationControl.Designer.InitializeMVC(process);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while parsing or building the process is shown to the user with its
                // message and stack trace, and is not rethrown.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorParsingProcessXml + "\r" + ex.Message + "\r" + ex.StackTrace);
            }

            // Also reached for empty xml, so listeners are told loading is done even when nothing
            // was loaded.
            if (MainApplicationControl.ProcessLoaded != null)
            {
                MainApplicationControl.ProcessLoaded(Page.MainPage, EventArgs.Empty);
            }
        }
    }
}
