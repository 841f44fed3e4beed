/*
 * Routes drag, context-menu and keyboard input to the right part of the designer, opens help
 * pages, resolves simple XPath-like paths, and starts plugin loading and web-service calls.
 * Drag-over and context-menu handling both give an open wizard container priority over the process
 * canvas. The context menu then checks a modal popup before the selection, and input is ignored
 * while the designer is locked. Delete and expression validation each show the loader animation,
 * start an asynchronous SOAP call and hide the loader in the completion handler. Plugin loading,
 * highlight fading and delayed calls each keep shared state: a single loading flag, and a
 * lock-guarded dictionary and list.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.Xml.XPath;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.ProcessNavigator;
using SourceCode.WebDesigner.DesignerPlugin;
using SourceCode.WebDesigner.Designer.ObjectModel;

#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer
{
    public partial class MainApplication : UserControl, IDragDrop, IContent, IContextMenu
    {
        /// <summary>
        /// Left empty, so the application keeps no hover state of its own during a drag.
        /// </summary>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// A drop goes to the target OnDragOver handed back, never to the application itself.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Returns the first target that claims the drag, or null when the designer is locked or
        /// nothing claims it. While a wizard is open, only the wizard is asked, even when it
        /// returns null. Otherwise the ribbon gets first claim and the scrolled content is asked
        /// only after the ribbon declines.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop dragDrop = null;

            if (!_isLocked)
            {
                if (_currentWizardContainer != null)
                {
                    dragDrop = _currentWizardContainer.OnDragOver(dragData, e);
                }
                else
                {
                    if (dragDrop == null)
                        dragDrop = TopRibbon.OnDragOver(dragData, e);

                    // The content is asked only if it exists and implements IDragDrop; any other
                    // content leaves the result null.
                    if (dragDrop == null)
                        if (ContentScroller.Content != null)
                            if (ContentScroller.Content is IDragDrop)
                                dragDrop = (ContentScroller.Content as IDragDrop).OnDragOver(dragData, e);
                }
            }

            return dragDrop;
        }

        /// <summary>
        /// True exactly when the wizard div is hidden, so smart messages never show over a wizard.
        /// </summary>
        public bool ShowSmartMessages
        {
            get
            {
                return !IsWizardDivVisible;
            }
        }

        /// <summary>
        /// Picks one handler by precedence: the wizard, then an open modal popup, then the process
        /// selection. Nothing happens when Designer is null or the application is locked. A
        /// selection of two or more items falls through every branch and shows no menu.
        /// </summary>
        public void OnContextMenu(ContextMenuEventArgs e)
        {
            if (this.Designer != null && !_isLocked)
            {
                //Check if in the Wizard mode.
                if (_currentWizardContainer != null)
                {
                    //Show context menu for Wizard
                    _currentWizardContainer.OnContextMenu(e);
                    return;
                }
                else if (Page.MainPage.HasModalPopup())
                {
                    Page.MainPage.OnPopupContextMenu(e);
                    return;
                }

                //Show context menu for Process
                _designerControl.OnBeforeContextMenu(e.Location);

                // With exactly one selected item the loop runs once. The method returns after it
                // whether or not a menu was shown.
                if (_process.SelectionService.Selection.Count() == 1)
                {
                    foreach (object item in _process.SelectionService.Selection)
                    {
                        if (item is SourceCode.WebDesigner.Designer.ObjectModel.Activity)
                        {
                            GetActivityControl(item as SourceCode.WebDesigner.Designer.ObjectModel.Activity).OnContextMenu(e);
                            // When the activity control handled the event, the selection is
                            // cleared before returning.
                            if (e.Handled == true)
                            {
                                _process.SelectionService.Clear();
                                return;
                            }
                        }
                        else if (item is SourceCode.WebDesigner.Designer.ObjectModel.Line)
                        {
                            LineControl lc = _designerControl.GetLineControl(item as SourceCode.WebDesigner.Designer.ObjectModel.Line);

                            // A line that carries a DropBox sends the event to the DropBox instead
                            // of the line control.
                            if (lc.DropBox != null)
                            {
                                lc.DropBox.OnContextMenu(e);
                            }
                            else
                            {
                                lc.OnContextMenu(e);
                            }
                            // When neither the DropBox nor the line handled the event, a generic
                            // right-click popup opens at the click location.
                            if (e.Handled == false) //line context menu not handled by dropbox context menu
                            {
                                RightClickControl rightClickControl = new RightClickControl();
                                Popup p = Page.MainPage.ShowPopup(rightClickControl, null, false, e.Location);
                                // The handler is declared as null first so the delegate can refer
                                // to itself and unsubscribe. On close it shuts the popup, disposes
                                // the control and drops every reference.
                                EventHandler closedHandler = null;
                                closedHandler = delegate(object a, EventArgs b)
                                    {
                                        p.IsOpen = false;
                                        rightClickControl.Dispose();
                                        rightClickControl.Closed -= closedHandler;
                                        rightClickControl = null;
                                        p = null;
                                        closedHandler = null;
                                    };
                                rightClickControl.Closed += closedHandler;
                            }
                        }
                    }
                    return;
                }
                else if (_process.SelectionService.Selection.Count() == 0)
                {
                    if (_currentWizardContainer != null)
                    {
                        _currentWizardContainer.OnContextMenu(e);
                        return;
                    }

                    // With nothing selected, only the first line whose insert button is visible
                    // gets a paste popup. If no line shows its insert button, no menu appears.
                    foreach (SourceCode.WebDesigner.Designer.ObjectModel.Line line in _process.Lines)
                    {
                        if ((_designerControl.GetLineControl(line).InsertButtonGrid.Visibility == Visibility.Visible))
                        {
                            RightClickControl rc = new RightClickControl();
                            Popup p;

                            // The paste target line is set on the control before the popup is
                            // shown.
                            rc.InsertActivityOnPaste(line);

                            p = Page.MainPage.ShowPopup(rc, null, false, e.Location);
                            EventHandler closedHandler = null;
                            closedHandler = delegate(object a, EventArgs b)
                                {
                                    p.IsOpen = false;
                                    rc.Dispose();
                                    rc.Closed -= closedHandler;
                                    rc = null;
                                    p = null;
                                    closedHandler = null;
                                };
                            rc.Closed += closedHandler;
                            return;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Handles Ctrl+Alt shortcuts: A, E and N toggle the activity name, destination and line
        /// label settings, L toggles the layout, D or P open the deploy wizard, and S saves. Ctrl+C
        /// copies and Ctrl+V reads the clipboard. Nothing runs when Designer is null or the
        /// application is locked.
        /// </summary>
        public void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            if (this.Designer != null && !_isLocked)
            {
                // Read once for the paste case. The other cases test the modifiers inline.
                bool boolCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;


                switch (e.Key)
                {
                    case Key.A:
                        if (((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                            ToggleLabels(true, false, false, false);
                        break;
                    case Key.C:
                        if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                            _process.ToolService.OnCopy();
                        break;
                    case Key.E:
                        if (((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                            ToggleLabels(false, true, false, false);
                        break;
                    case Key.L:
                        if (((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                            ToggleLayout();
                        break;
                    case Key.N:
                        if (((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                            ToggleLabels(false, false, true, false);
                        break;
                    case Key.D:
                    case Key.P:
                        if (((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                        {
                            // The deploy wizard is shown first and then given its popup through
                            // Initialize, because the popup only exists after ShowPopup returns.
                            DeployWizardControl dwc = new DeployWizardControl(false);
                            Popup p = Page.MainPage.ShowPopup(dwc, null, true);
                            dwc.Initialize(p);
                            EventHandler closedHandler = null;
                            closedHandler = delegate(object a, EventArgs b)
                            {
                                dwc.Dispose();
                                p.IsOpen = false;
                                dwc.Closed -= closedHandler;
                                dwc = null;
                                p = null;
                                closedHandler = null;
                            };
                            dwc.Closed += closedHandler;
                            e.Handled = true;
                        }
                        break;
                    case Key.S:
                        if (((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                        {
                            // A process without a name opens the settings instead of saving, so a
                            // save always has a name to use.
                            if (String.IsNullOrEmpty(_process.Name))
                            {
                                ShowProcessSettings(true);
                            }
                            else
                            {
                                ShowLoaderAnimation();
                                // The one-shot handler is attached before SaveProcess, so a
                                // ProcessSaved raised during the call still hides the loader. It
                                // then detaches itself.
                                EventHandler savedHandler = null;
                                savedHandler = delegate(object a, EventArgs b)
                                {
                                    HideLoaderAnimation();
                                    ProcessSaved -= savedHandler;
                                    savedHandler = null;
                                };
                                ProcessSaved += savedHandler;
                                SaveProcess();
                            }
                            e.Handled = true;
                        }
                        break;
                    // Only whether GetText succeeds matters; the text is discarded. If it throws,
                    // the finally block marks the key as handled, and then the exception is
                    // rethrown to the caller.
                    case Key.V:
                        bool boolReturn = true;
                        
                        if (boolCtrl)
                        {
                            try
                            {
                                Page.MainPage.Clipboard.GetText();
                                break;
                            }
                            catch (Exception)
                            {
                                boolReturn = false;
                                throw;
                            }
                            finally
                            {
                                if (boolReturn == false)
                                {
                                    e.Handled = true;
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Flips the stored CenteredLayout flag and redraws so the new layout shows immediately.
        /// </summary>
        private void ToggleLayout()
        {
            IsolatedStorageSettings.ApplicationSettings["CenteredLayout"] = !(GetBooleanApplicationSetting("CenteredLayout"));
            this.Designer.Refresh();
        }

        /// <summary>
        /// Each true flag inverts its own stored setting, and a single Refresh follows even when
        /// every flag is false. Toggling transparency also clears the current activity highlight so
        /// no activity stays drawn with the old hover setting.
        /// </summary>
        private void ToggleLabels(bool toggleActivityName, bool toggleActivityDestinations, bool toggleLineLabels, bool toggleTransparency)
        {
            if (toggleActivityName)
            {
                IsolatedStorageSettings.ApplicationSettings["ShowActivityName"] = !(GetBooleanApplicationSetting("ShowActivityName"));
            }
            if (toggleActivityDestinations)
            {
                IsolatedStorageSettings.ApplicationSettings["ShowActivityDestinations"] = !(GetBooleanApplicationSetting("ShowActivityDestinations"));
            }
            if (toggleLineLabels)
            {
                IsolatedStorageSettings.ApplicationSettings["ShowLineLabels"] = !(GetBooleanApplicationSetting("ShowLineLabels"));
            }
            if (toggleTransparency)
            {
                IsolatedStorageSettings.ApplicationSettings["UseHoverTransparency"] = !(GetBooleanApplicationSetting("UseHoverTransparency"));
                this.Designer.UnhighlightActivity();
            }
            this.Designer.Refresh();
        }

        public void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Key-down is forwarded without the lock and Designer checks that OnKeyUp applies.
            _designerControl.OnKeyDown(e);
        }

        private void ZoomButton_Click(object sender, RoutedEventArgs e)
        {
            // ZoomIn runs only when ZoomOut reports false, so one button serves both directions.
            if (!_designerControl.ZoomOut())
                _designerControl.ZoomIn();
        }

        /// <summary>
        /// Open web browser with specified help id
        /// </summary>
        /// <param name="id">Help id</param>
        public void OpenHelp(int id)
        {
            // InputData is parsed on every call. The first root child whose Name element equals
            // "Product", ignoring case, supplies the Product parameter. For example, id 10100
            // without such a child opens RootURL + "WebWorkflowHelp.aspx?HelpID=10100" in a new
            // window.
            XElement ele = XDocument.Parse(MainApplication.MainApplicationControl.InputData).Root.Elements().FirstOrDefault(x => String.Equals(x.Element("Name").Value, "Product", StringComparison.OrdinalIgnoreCase));

            if (ele == null)
                HtmlPage.Window.Navigate(new Uri(RootURL + "WebWorkflowHelp.aspx?HelpID=" + id.ToString(), UriKind.Absolute), "_blank");
            else
                HtmlPage.Window.Navigate(new Uri(RootURL + "WebWorkflowHelp.aspx?HelpID=" + id.ToString() + "&Product=" + ele.Element("Value").Value, UriKind.Absolute), "_blank");
        }

        /// <summary>
        /// Open web browser with specified help url
        /// </summary>
        /// <param name="helpUrl">Help url</param>
        public void OpenHelp(string helpUrl)
        {
            // helpUrl is concatenated as given into the HelpURL query parameter.
            HtmlPage.Window.Navigate(new Uri(RootURL + "WebWorkflowHelp.aspx?HelpURL=" + helpUrl, UriKind.Absolute), "_blank");
        }

        /// <summary>
        /// Maps a screen to a fixed help id. Some screens use a different id when ContextType
        /// equals "infopath" exactly; for example, ProcessSettings gives 10101 there and 10102
        /// otherwise.
        /// </summary>
        public int GetHelpId(HelpIdScreens screen)
        {
            switch (screen)
            {
                case HelpIdScreens.WelcomeScreen:
                    return 10100;
                case HelpIdScreens.ProcessSettings:
                    if (this.ContextType == "infopath")
                        return 10101;
                    else
                        return 10102;
                case HelpIdScreens.NewProcess:
                    if (this.ContextType == "infopath")
                        return 10103;
                    else
                        return 10104;
                case HelpIdScreens.LoadProcess:
                    return 10209;
                case HelpIdScreens.GeneralWarning:
                    return 10165;
                case HelpIdScreens.ActivityWhat:
                    if (this.ContextType == "infopath")
                        return 10107;
                    else
                        return 10108;
                case HelpIdScreens.ActivityWho:
                    return 10109;
                case HelpIdScreens.ActivityNotes:
                    return 10110;
                case HelpIdScreens.ActivityEscalation:
                    return 10111;
                case HelpIdScreens.ClientWizard:
                    if (this.ContextType == "infopath")
                        return 10112;
                    else
                        return 10113;
                case HelpIdScreens.OutcomeRules:
                    return 10114;
                case HelpIdScreens.ActivityWhere:
                    if (this.ContextType == "infopath")
                        return 10115;
                    else
                        return 10116;
                case HelpIdScreens.MainDropdownMenu:
                    return 10117;
                case HelpIdScreens.SaveTemplate:
                    return 10118;
                case HelpIdScreens.Publish:
                    return 10120;
                case HelpIdScreens.Export:
                    if (this.ContextType == "infopath")
                        return 10121;
                    else
                        return 10122;
                case HelpIdScreens.ShareProcess:
                    return 10123;
                case HelpIdScreens.DesignerOptions:
                    return 10124;
                case HelpIdScreens.GeneralHelp:
                    return 10125;
            }

            // Reached by any screen without a case. The caller receives 0.
            return 0;
        }


        public string QueryString
        {
            get
            {
                // For a URL such as ".../Designer.aspx?a=1&b=2", this returns "a=1&b=2".
                string url = HtmlPage.Document.DocumentUri.ToString();
                // With no "?", IndexOf gives -1, Substring(0) applies, and the whole URL comes
                // back.
                return url.Substring(url.IndexOf("?") + 1);
            }
        }

        public static XElement SelectSingleNode(XElement xElement, string xPath)
        {
            try
            {
                // The first step names xElement itself and is dropped. "/Process/Activities"
                // becomes "Activities". When no further "/" exists, IndexOf is -1, Remove(0, 0)
                // changes nothing, and "/Process" is then looked up as a child named Process.
                if (xPath.StartsWith("/")) //strip out first node since it is not needed anymore
                {
                    xPath = xPath.Remove(0, 1);
                    xPath = xPath.Remove(0, xPath.IndexOf("/") + 1);
                }
                else
                {
                    xPath = xPath.Remove(0, xPath.IndexOf("/") + 1);
                }

                string[] xPathNodes = xPath.Split('/'); //children need to be individually handled
                XElement resultData = null;

                if (xPathNodes.Length == 0)
                    return null;

                resultData = xElement;

                for (int i = 0; i < xPathNodes.Length; i++)
                {
                    if (i > 0)
                    {
                        // A value filter (no @) in the previous step left resultData on the
                        // matched value element, such as Key in Item[Key='k']. The next step must
                        // therefore be resolved among that element's siblings.
                        if (xPathNodes[i - 1].Contains('['))
                        {
                            if (xPathNodes[i - 1].Split('[')[1].Split(']')[0].Split('=')[0].Contains('@'))
                                resultData = GetNextNode(resultData, xPathNodes[i], false);
                            else
                                resultData = GetNextNode(resultData, xPathNodes[i], true);
                        }
                        else
                            resultData = GetNextNode(resultData, xPathNodes[i], false);
                    }
                    else
                    {
                        // A null result from one step flows into the next GetNextNode call, where
                        // the exception is caught, so a missing step yields null at the end.
                        resultData = GetNextNode(resultData, xPathNodes[i], false);
                    }
                }

                return resultData;
            }
            catch
            {
                return null;
            }
        }

        private static XElement GetNextNode(XElement xElement, string xPath, bool SameLevel)
        {
            //this function gets the next node in the xml, if there are sub nodes, this function need to be called again for each for each child node
            XElement result = null;

            try
            {
                if (xPath.Contains('['))
                {
                    //search for node based on attribute search, e.g. Activity[@guid='a7c93ecb-d6ec-4e48-a99b-7518ab2f9720']
                    string filter = xPath.Split('[')[1].Split(']')[0];
                    string filterName = filter.Split('=')[0];
                    // For "Activity[@guid='abc']", filterName is "@guid" and filterVale is "abc"
                    // once the quotes are removed.
                    string filterVale = filter.Split('=')[1].Replace("'", "");

                    if (filterName.Contains('@'))
                    {
                        //search based on attribute
                        string nodeName = filterName.Replace("@", "");
                        // The step name before '[' is not compared in this branch, so any child of
                        // xElement can match. Single throws on zero or several matches, and the
                        // catch turns that into null.
                        result = xElement.Elements().Single(x => x.Attribute(nodeName).Value == filterVale);
                    }
                    else if (SameLevel)
                    {
                        //search based on element value in node at the same level (nodes that are on the same level)
                        result = xElement.Parent.Elements(xPath.Split('[')[0]).Elements().Single(x => x.Name == filterName && x.Value == filterVale);
                    }
                    else
                    {
                        // The result is the matching inner value element, not the element named
                        // before '['. SelectSingleNode relies on this when it chooses SameLevel
                        // for the following step.
                        result = xElement.Elements(xPath.Split('[')[0]).Elements().Single(x => x.Name == filterName && x.Value == filterVale);
                    }
                }
                else
                {
                    if (SameLevel)
                    {
                        // Moves through the parent, so the lookup finds a sibling of xElement,
                        // such as Value next to Key.
                        result = xElement.Parent.Element(xPath);
                    }
                    else
                    {
                        result = xElement.Element(xPath);
                    }
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Shows the loader, then starts the asynchronous delete. The recent-process list is
        /// updated at once, before the server answers. If the setup throws, a message is shown and
        /// the completion handler is called directly with a null user state, so it only hides the
        /// loader.
        /// </summary>
        internal void DeleteProcess(long processId)
        {
            ShowLoaderAnimation();

            try
            {
                FrameworkInteropSoapClient c = Page.GetFrameworkInteropSoapClient();
                c.DeleteProcessCompleted += c_DeleteProcessCompleted;
                // The id is passed again as the last argument and comes back as e.UserState in the
                // completion handler.
                c.DeleteProcessAsync((int)processId, MainApplicationControl.QueryString, (int)processId);
                RemoveRecentProcess((int)processId);
                LoadRecentProcesses();
            }
            catch (Exception ex)
            {   
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message, false);
                c_DeleteProcessCompleted(null, new DeleteProcessCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }

        void c_DeleteProcessCompleted(object sender, DeleteProcessCompletedEventArgs e)
        {
            // The loader is hidden before the user-state check, so every completion, including the
            // direct call on failure, removes it.
            HideLoaderAnimation();

            if (e.UserState != null)
            {
                int processId = (int)e.UserState;
                string xml = "";
                if (e.Error != null)
                    xml = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message + "</Error>";
                else
                    xml = e.Result;
                // An empty result parses to null and is treated as a successful delete.
                XDocument result = !string.IsNullOrEmpty(xml) ? XDocument.Parse(xml) : null;

                if (result != null)
                {
                    // Both "error" and "Error" roots count as failure. The method stops with a
                    // message, so the process is neither cleared nor removed from the recent list.
                    if (result.Root.Name == "error" || result.Root.Name == "Error")
                    {
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToDeleteProcess + " - " + Page.GetErrorMessage(result), false);
                        return;
                    }
                }

                // The page function is called only if the hosting page defines ProcessDeleted. It
                // receives the ID and CategoryId of the currently loaded process, not processId.
                if (HtmlPage.Window.GetProperty("ProcessDeleted") != null)
                {
                    HtmlPage.Window.Invoke("ProcessDeleted", MainApplicationControl.Process.ID.ToString(), MainApplicationControl.Process.CategoryId.ToString());
                }

                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ProcessDeleted, false);
                ClearProcess(true, false, true);
                RemoveRecentProcess(processId);
            }
        }

        /// <summary>
        /// Assignments are ignored; the value only changes through _isOnline.
        /// </summary>
        public bool IsOnline
        {
            get { return _isOnline; }
            set { }
        }

        /// <summary>
        /// Guides and the ribbon are updated on every resize. The navigator is updated only when it
        /// and both main scroll bars exist, and its exceptions are swallowed.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateGuidesVisuals();
            TopRibbon.OnSizeChanged();

            if (_navigator != null)
            {
                //modify the navigator's scale only if it is being displayed
                if (_mainVerticalScrollBar != null && _mainHorizontalScrollBar != null)
                {
                    try
                    {
                        _navigator.Update();
                    }
                    catch
                    {
                        //no need to update navigator
                    }
                }
            }
        }

        public double HighlightRemoveTimeDelay
        {
            get { return 250; }
        }

        public double HighlighFadeout
        {
            get { return 400; }
        }

        /// <summary>
        /// Removes the entry under the same lock that the start and stop methods use, without
        /// calling Stop.
        /// </summary>
        private void StopHighlightedObject(object highlightedObject)
        {
            lock (_unhighlightObjects)
            {
                _unhighlightObjects.Remove(highlightedObject);
            }
        }

        /// <summary>
        /// An existing entry is stopped first. Dictionary.Add throws on a duplicate key, so the key
        /// must be gone from _unhighlightObjects by the time Add runs.
        /// </summary>
        public void StartUnhighligh(object highlightedObject, OnUnhighlighBegin doUnhighligh)
        {
            lock (_unhighlightObjects)
            {
                if (_unhighlightObjects.ContainsKey(highlightedObject))
                {
                    _unhighlightObjects[highlightedObject].Stop();
                }

                _unhighlightObjects.Add(highlightedObject, new HighlightedObject(highlightedObject, doUnhighligh));
            }
        }

        /// <summary>
        /// Stops a running fade but leaves the entry in the dictionary.
        /// </summary>
        public void StopUnhighlight(object highlightedObject)
        {
            lock (_unhighlightObjects)
            {
                if (_unhighlightObjects.ContainsKey(highlightedObject))
                {
                    _unhighlightObjects[highlightedObject].Stop();
                }
            }
        }

        public bool ShowPlugin(DestinationTemplate template, ContextTemplatePlugin pluginData, string parentType, bool parentExtendedStringDragDrop, OnDestinationPluginFinished onPluginFinishedDelegate, bool showDesigntimeValuePage, string designTimeType, string designTimeValue, bool isDesignTimeValueOptional)
        {
            // Passes null for the loaded callback and returns the core overload's result
            // unchanged.
            if (ShowPlugin((object)template, pluginData, parentType, parentExtendedStringDragDrop, onPluginFinishedDelegate, null, showDesigntimeValuePage, designTimeType, designTimeValue, isDesignTimeValueOptional))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// False only while a plugin is still loading, which is the same condition that makes
        /// ShowPlugin refuse.
        /// </summary>
        public bool CanShowPlugin()
        {
            if (_isLoadingPlugin)
            {
                return false;
            }

            return true;
        }

        public bool ShowPlugin(ContextRuleTemplate template, string pluginData, string parentType, bool parentExtendedStringDragDrop, OnContextRulePluginFinished onPluginFinishedDelegate, OnPluginLoaded onPluginLoadedDelegate, bool showDesigntimeValuePage, string designTimeType, string designTimeValue, bool isDesignTimeValueOptional)
        {
            // An empty or null pluginData string becomes a null ContextTemplatePlugin instead of
            // being parsed.
            if (ShowPlugin(template, string.IsNullOrEmpty(pluginData) ? null : new ContextTemplatePlugin(pluginData), parentType, parentExtendedStringDragDrop, onPluginFinishedDelegate, onPluginLoadedDelegate, showDesigntimeValuePage, designTimeType, designTimeValue, isDesignTimeValueOptional))
            {
                return true;
            }

            return false;
        }

        public bool ShowPlugin(ContextRuleTemplate template, string pluginData, string parentType, bool parentExtendedStringDragDrop, OnContextRulePluginFinished onPluginFinishedDelegate, bool showDesigntimeValuePage, string designTimeType, string designTimeValue, bool isDesignTimeValueOptional)
        {
            // Same as the overload above, but without a loaded callback.
            if (ShowPlugin(template, string.IsNullOrEmpty(pluginData) ? null : new ContextTemplatePlugin(pluginData), parentType, parentExtendedStringDragDrop, onPluginFinishedDelegate, null, showDesigntimeValuePage, designTimeType, designTimeValue, isDesignTimeValueOptional))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lets only one plugin load at a time. A call made while _isLoadingPlugin is set returns
        /// false and creates nothing. A created PluginContent is kept in _pluginContents, and the
        /// method returns true even if loading is still under way.
        /// </summary>
        private bool ShowPlugin(object template, ContextTemplatePlugin pluginData, string parentType, bool parentExtendedStringDragDrop, object finishedCallback, OnPluginLoaded loadedCallback, bool showDesigntimeValuePage, string designTimeType, string designTimeValue, bool isDesignTimeValueOptional)
        {
            if (_isLoadingPlugin)
            {
                return false;
            }

            _isLoadingPlugin = true;

            PluginContent pc = new PluginContent(template, pluginData, parentType, parentExtendedStringDragDrop, finishedCallback, loadedCallback, showDesigntimeValuePage, designTimeType, designTimeValue, isDesignTimeValueOptional);
            _pluginContents.Add(pc);

            // The flag stays set until Loaded fires for a plugin that is still loading. Otherwise
            // it is cleared at once.
            if (pc.IsLoading)
            {
                pc.Loaded += (ct_Loaded);
            }
            else
            {
                _isLoadingPlugin = false;
            }

            return true;
        }

        void ct_Loaded(object sender, EventArgs e)
        {
            (sender as PluginContent).Loaded -= ct_Loaded;
            _isLoadingPlugin = false;
        }

        public void ValidateExpression(string expression, OnValidateExpressionFinished callback)
        {
            ShowLoaderAnimation();
            // One field holds the callback, so overlapping validations all report to the latest
            // caller.
            _validateExpressionCallback = callback;
            FrameworkInteropSoapClient c = Page.GetFrameworkInteropSoapClient();
            // A new client is fetched on each call, and the handler is attached before the request
            // starts.
            c.ValidateExpressionCompleted += c_ValidateExpressionCompleted;
            c.ValidateExpressionAsync(expression);
        }

        /// <summary>
        /// Always hands the callback a string: the connection message on a transport error, the
        /// extracted message for an error root, and otherwise the raw result. The raw result is
        /// also used when parsing fails. An empty result gives an empty string.
        /// </summary>
        void c_ValidateExpressionCompleted(object sender, ValidateExpressionCompletedEventArgs e)
        {
            HideLoaderAnimation();
            string xmlResult = string.Empty;

            if (e.Error != null) //server error
            {
                xmlResult = Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message;
            }
            else
            {
                if (!string.IsNullOrEmpty(e.Result))
                {
                    try
                    {
                        XDocument result = XDocument.Parse(e.Result);
                        if (result.Root.Name == "error" || result.Root.Name == "Error")
                        {
                            xmlResult = Page.GetErrorMessage(result);
                        }
                        else
                        {
                            xmlResult = e.Result;
                        }
                    }
                    catch
                    {
                        xmlResult = e.Result;
                    }
                }
            }

            if (_validateExpressionCallback != null)
            {
                _validateExpressionCallback(xmlResult);
            }
        }

        private void RemoveDelayedCallbackMethod(CallMethodWithDelayParameter parameter)
        {
            // Uses the same lock as CallMethodWithDelay, so adding and removing never overlap.
            lock (_delayedMethodCallbacks)
            {
                _delayedMethodCallbacks.Remove(parameter);
            }
        }

        public void CallMethodWithDelay(int milliseconds, CallMethodWithDelayCallback callback, params object[] parameters)
        {
            lock (_delayedMethodCallbacks)
            {
                // Each entry captures this application, the delay, the callback and its arguments,
                // and stays in _delayedMethodCallbacks until RemoveDelayedCallbackMethod takes it
                // out.
                _delayedMethodCallbacks.Add(new CallMethodWithDelayParameter(this, milliseconds, callback, parameters));
            }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        internal void CheckNavigatorHide()
        {
            // Unlike the resize handler, this does not check _navigator for null, so it must only
            // be called once a navigator exists.
            _navigator.OnLostFocus();
        }

        public string Client { get { return "Thin"; } }
    }
}
