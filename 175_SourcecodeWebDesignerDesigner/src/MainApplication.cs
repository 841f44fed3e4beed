/*
 * Handles what happens around saving, creating and opening processes in the designer, and builds
 * the exit URL for returning to the host page. Save results and property or dirty-state changes on
 * the current process keep the heading and the host page's title in step. The open dialog swaps
 * the designer for a popup list and hands the chosen item to MainApplicationControl.LoadProcess. A
 * one-shot ProcessLoaded handler then decides whether the loaded process is kept or turned into a
 * new, unsaved copy. The exit URL starts from the query string's exiturl and carries the current
 * process's id, name and start form back as query parameters.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.ProcessNavigator;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace

namespace Sourcecode.WebDesigner.Designer
{
    public partial class MainApplication : UserControl, IDragDrop, IContent, IContextMenu
    {
        #region Methods

        /// <summary>
        /// A numeric result is taken as the saved process's ID. Anything else, empty or not, ends
        /// in an error message and leaves ID and dirty state unchanged.
        /// </summary>
        private void OnProcessSaved(string result)
        {
            int id = 0;

            if (int.TryParse(result, out id))
            {
                MainApplicationControl.Process.ID = id;
                MainApplicationControl.Process.IsDirty = false;

                AddRecentProcess(MainApplicationControl.Process.FullName, MainApplicationControl.Process.GetHeaderXml());

                // The host page's ProcessSaved function is only invoked when the page defines it,
                // and it receives the ID and category as strings.
                if (HtmlPage.Window.GetProperty("ProcessSaved") != null)
                    HtmlPage.Window.Invoke("ProcessSaved", new object[] { MainApplicationControl.Process.ID.ToString(), MainApplicationControl.Process.CategoryId.ToString() });
            }
            else
            {
                if (!string.IsNullOrEmpty(result))
                {
                    // A non-numeric result that is not XML is reported as an unspecified error.
                    XDocument errorXml = Page.ParseErrorXml(result);

                    if (errorXml != null) // Is this designer error? if so, let user know it happened and why.
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToSaveProcess + " - " + Page.GetErrorMessage(errorXml), false);
                    else
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToSaveProcess + " - An unspecified error has occurred.", false);
                }
                else
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToSaveProcess + " - An unspecified error has occurred.", false);
                } 
            }

            // The event fires after both success and failure, so a subscriber must inspect the
            // process itself to tell which one happened.
            if (ProcessSaved != null)
                ProcessSaved(this, EventArgs.Empty);
        }

        /// <summary>
        /// Replaces the current process with a new one holding only a start activity and one start
        /// line.
        /// </summary>
        private void CreateBlankProcess()
        {
            if (_process != null)
            {
                // The handlers are detached before Dispose so the discarded process can no longer
                // call UpdateProcessName on this control.
                _process.IsDirtyChanged -= _process_IsDirtyChanged;
                _process.PropertyChanged -= _process_PropertyChanged;

                _process.Dispose();
            }

            _process = new Process(Page.MainPage.Clipboard, ContextType, DefaultCategory);
            _process.IsDirtyChanged += _process_IsDirtyChanged;
            _process.PropertyChanged += _process_PropertyChanged;

            // The collections are cleared so the new process holds exactly the start activity and
            // line added below, whatever its constructor put there.
            _process.Activities.Clear();
            _process.Lines.Clear();

            _process.Activities.Add(new Activity(MainApplicationControl.Process, 0));
            _process.StartActivity.DisplayName = Sourcecode.WebDesigner.Designer.Resources.StartActivityName;
            _process.StartActivity.Name = Sourcecode.WebDesigner.Designer.Resources.StartActivityName;

            // The start line begins at the start activity and has a null second argument.
            Line line = new Line(_process.StartActivity, null);
            line.DisplayName = Sourcecode.WebDesigner.Designer.Resources.StartActivityName;
            line.Name = Sourcecode.WebDesigner.Designer.Resources.StartActivityName;
            _process.Lines.Add(line);

            Unlock();
        }

        /// <summary>
        /// Only Name and Project changes refresh the displayed name; every other property change is
        /// ignored here.
        /// </summary>
        void _process_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                case "Project":
                    UpdateProcessName();
                    break;
            }
        }

        private void  _process_IsDirtyChanged(object sender, EventArgs e) 
	    {
		    UpdateProcessName();
	    }

        /// <summary>
        /// An asterisk marks unsaved changes: a process whose FullName is X shows as X* while
        /// IsDirty is true.
        /// </summary>
        public void UpdateProcessName()
        {
            TempHeading.Text = _process.FullName + (_process.IsDirty ? "*" : string.Empty);

            // Any exception from the host page's SetName call is swallowed, so the heading still
            // updates when the page lacks that function.
            try { HtmlPage.Window.Invoke("SetName", new object[] { _process.FullName + (_process.IsDirty ? "*" : string.Empty) }); }
            catch { }
        }

        /// <summary>
        /// Defaults fromWelcomeScreen to false and the share type to NotApplicable.
        /// </summary>
        public void ShowOpenProcessDialog(bool allowSelection, ProcessesListControl.ProcessesTypes processType)
        {
           ShowOpenProcessDialog(allowSelection, processType, false);
        }
        public void ShowOpenProcessDialog(bool allowSelection, ProcessesListControl.ProcessesTypes processType, bool fromWelcomeScreen, ProcessesListControl.AllowedShareTypes allowedShareType = ProcessesListControl.AllowedShareTypes.NotApplicable)
        {
            // A process with a single activity is the blank start-only process, so the designer
            // and navigator are hidden while the popup is open.
            if (_process.Activities.Count == 1)
            {
                _designerControl.Visibility = Visibility.Collapsed;
                _navigator.Visibility = Visibility.Collapsed;
            }

            ProcessesListControl plc = new ProcessesListControl(processType, allowedShareType);
            System.Windows.Controls.Primitives.Popup p = Page.MainPage.ShowPopup(plc, null, true, false);

            // The delegates are declared as null first so each lambda can unsubscribe itself and
            // the other one.
            EventHandler del3 = null;
            EventHandler del2 = null;

            // Cancel closes the popup, restores the designer, releases the list control and
            // handlers, and returns to the welcome screen when the dialog came from it.
            del3 = delegate
            {
                p.IsOpen = false;
                _designerControl.Visibility = Visibility.Visible;
                _navigator.Visibility = Visibility.Visible;
                plc.Dispose();
                plc.CancelClicked -= del3;
                plc.OKClicked -= del2;
                plc = null;
                del3 = null;
                del2 = null;
                p = null;

                if (fromWelcomeScreen)
                    ShowWelcomeScreen(true);
            };
            plc.CancelClicked += del3;

            del2 = (sender, e) =>
            {
                // With nothing selected, the list control and both handlers are released and no
                // load happens.
                if (plc.SelectedProcess == null)
                {
                    plc.Dispose();
                    plc.CancelClicked -= del3;
                    plc.OKClicked -= del2;
                    plc = null;
                    del3 = null;
                    del2 = null;
                    p = null;
                    return;
                }

                _designerControl.Visibility = Visibility.Collapsed;
                _navigator.Visibility = Visibility.Collapsed;
                plc.Disable();
                plc.LoaderAnimation.StartAnimation();

                EventHandler del = null;

                // Runs once when the selected process finishes loading, then detaches itself.
                del = delegate
                {
                    _designerControl.Visibility = Visibility.Visible;
                    _navigator.Visibility = Visibility.Visible;

                    p.IsOpen = false;

                    // A non-personal selection that is not an Instance share is reset into a new,
                    // unsaved copy: ID -1, empty name, default category and a new GUID, followed
                    // by the settings dialog.
                    if (plc.SelectedProcessType != ProcessesListControl.ProcessesTypes.Personal)
                    {
                        if (MainApplicationControl.Process.ShareType != SourceCode.WebDesigner.Designer.ObjectModel.ProcessShareTypes.Instance)
                        {
                            MainApplicationControl.Process.ID = -1;
                            MainApplicationControl.Process.Name = "";
                            MainApplicationControl.Process.Project = DefaultCategory;
                            MainApplicationControl.Process.ResetGuid();

                            ShowProcessSettings(false, fromWelcomeScreen);
                        }
                    }
                    else
                    {
                        // A personal selection is reset the same way only when selection is not
                        // allowed and the dialog was opened for Reusable or Personal processes.
                        if (!allowSelection)
                        {
                            if (processType == ProcessesListControl.ProcessesTypes.Reusable || processType == ProcessesListControl.ProcessesTypes.Personal)
                            {
                                MainApplicationControl.Process.ID = -1;
                                MainApplicationControl.Process.Name = "";
                                MainApplicationControl.Process.Project = DefaultCategory;
                                MainApplicationControl.Process.ResetGuid();

                                ShowProcessSettings(false, fromWelcomeScreen);
                            }
                        }
                    }

                    MainApplicationControl.ProcessLoaded -= del;
                    del = null;
                    plc.Dispose();
                    plc.CancelClicked -= del3;
                    plc.OKClicked -= del2;
                    plc = null;
                    del3 = null;
                    del2 = null;
                    p = null;
                };

                // The handler is attached before LoadProcess is called, so it is already in place
                // whenever loading completes.
                MainApplicationControl.ProcessLoaded += del;
                MainApplicationControl.LoadMenuButtonStatesFromInputData();
                MainApplicationControl.LoadProcess(plc.SelectedProcess.ID, plc.SelectedProcess.HistoryId, plc.SelectedProcess.GetShareType());
            };
            plc.OKClicked += del2;
        }
        internal bool ShowInstructionOnClientSteps
        {
            get
            {
                return _showInstructionOnClientSteps;
            }
        }

        /// <summary>
        /// InputData is read as XML. The root child whose Name element reads Menu is found, then
        /// the children of the first element inside its Value element are read. For example, a
        /// child element Save yields the key "save", with its text parsed case-insensitively as a
        /// MenuItemState. Single throws if several children are named Menu or there is not exactly
        /// one Value element, and Enum.Parse throws on text that matches no state.
        /// </summary>
        internal void LoadMenuButtonStatesFromInputData()
        {
            XDocument inputDocument = XDocument.Parse(this.InputData);
            //Check if input parameters contain a menu element
            if (inputDocument.Root.Elements().Count(tmp => tmp.Elements().Where(tmp2 => (tmp2.Name == "Name" && tmp2.Value == "Menu")).Count() > 0) > 0)
            {
                foreach (XElement ele in inputDocument.Root.Elements()
                                             .Single(tmp => tmp.Elements().Where(tmp2 => (tmp2.Name == "Name" && tmp2.Value == "Menu")).Count() > 0)
                                             .Elements()
                                             .Single(tmp => tmp.Name == "Value")
                                             .Elements()
                                             .First()
                                             .Elements())
                {
                    var key = ele.Name.LocalName.ToLower();
                    // An existing key is overwritten, so input values replace any earlier state
                    // for that menu item.
                    if (MenuItems.ContainsKey(key))
                    {
                        MenuItems[key] = (MenuItemState)Enum.Parse(typeof(MenuItemState), ele.Value.ToLower(), true);
                    }
                    else
                    {
                        MenuItems.Add(key, (MenuItemState)Enum.Parse(typeof(MenuItemState), ele.Value.ToLower(), true));
                    }


                }
            }
        }

        /// <summary>
        /// An exiturl that fails IsWebUrl is dropped, and the method then returns an empty string.
        /// Otherwise parameters are appended after "&amp;" if the URL already has a query, or after
        /// "?" if not.
        /// </summary>
        public string LoadCloseURLFromInputData()
        {
            var returnUrl = HtmlPage.Document.QueryString.ContainsKey("exiturl")
              ? HtmlPage.Document.QueryString["exiturl"]
              : string.Empty;

            if (!string.IsNullOrEmpty(returnUrl) && !IsWebUrl(returnUrl))
            {
                returnUrl = string.Empty;
            }

            if (!string.IsNullOrEmpty(returnUrl))
            {
                var returnParameters = GetReturnParameters();
                string oldEscapeString = "%5C";
                string escapeStringReplacement = "%5C%5C";
                returnUrl = returnUrl + (returnUrl.Contains("?") ? "&" : "?") + string.Join("&", returnParameters
                 .Select(m => m.Key + "=" + (m.Key.Equals("spuser") && CheckForDoubleSlash(m.Value) ? Uri.EscapeDataString(m.Value).Replace(oldEscapeString, escapeStringReplacement) : Uri.EscapeDataString(m.Value))));
            }

            return returnUrl;
        }

        /// <summary>
        /// Absolute URIs pass only with the http or https scheme.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url.Trim(), UriKind.RelativeOrAbsolute, out uri))
                return false;

            if (uri.IsAbsoluteUri)
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;

            // A relative string passes when it has no colon, or when its first colon comes after a
            // '/', '?' or '#'. For a/b:c, the colon at index 3 follows '/' at index 1, so it
            // passes.
            var colon = url.IndexOf(':');
            var end = url.IndexOfAny(new[] { '/', '?', '#' });
            return colon < 0 || (end >= 0 && colon > end);
        }

        /// <summary>
        /// Returns true when the value has no two consecutive backslashes, which tells the caller
        /// to double the escaped backslashes.
        /// </summary>
        bool CheckForDoubleSlash(string spuser)
        {
            var checkForDoubleSlash = true;
            if (spuser.Contains(@"\\"))
            {
                checkForDoubleSlash = false;
            }

            return checkForDoubleSlash;
        }

        /// <summary>
        /// Starts from a copy of the query string and writes the current process's data over it.
        /// Four keys the host passed in are removed, ignoring case, while the Set methods match
        /// keys exactly.
        /// </summary>
        IDictionary<string, string> GetReturnParameters()
        {
            var parameters = new Dictionary<string, string>(HtmlPage.Document.QueryString);

            SetProcessIdParameter(parameters);
            SetWorkflowNameParameter(parameters);
            SetStartFormIdParameter(parameters);

            return parameters.Except(parameters.Where(p =>
                    StringComparer.OrdinalIgnoreCase.Equals(p.Key, "exiturl") ||
                    StringComparer.OrdinalIgnoreCase.Equals(p.Key, "namereadonly") ||
                    StringComparer.OrdinalIgnoreCase.Equals(p.Key, "datafields") ||
                    StringComparer.OrdinalIgnoreCase.Equals(p.Key, "formrequired")))
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        private static void SetProcessIdParameter(IDictionary<string, string> parameters)
        {
            // An ID of -1 marks an unsaved process, so any id the host passed in is kept
            // unchanged.
            var processId = (int)MainApplicationControl.Process.ID;
            if (processId == -1)
            {
                return;
            }

            if (parameters.ContainsKey("id"))
            {
                parameters["id"] = processId.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                parameters.Add("id", processId.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The workflow name is always written, even when it is empty.
        /// </summary>
        private static void SetWorkflowNameParameter(IDictionary<string, string> parameters)
        {
            if (parameters.ContainsKey("workflowname"))
            {
                parameters["workflowname"] = MainApplicationControl.Process.Name;
            }
            else
            {
                parameters.Add("workflowname", MainApplicationControl.Process.Name);
            }
        }

        /// <summary>
        /// An existing startformid is removed when the process has no start form, so the host never
        /// receives a stale one.
        /// </summary>
        private void SetStartFormIdParameter(IDictionary<string, string> parameters)
        {
            var formId = GetStartFormId();

            if (parameters.ContainsKey("startformid"))
            {
                if (string.IsNullOrEmpty(formId))
                {
                    parameters.Remove("startformid");
                }
                else
                {
                    parameters["startformid"] = formId;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(formId))
                {
                    parameters.Add("startformid", formId);
                }
            }
        }

        private static string GetStartFormId()
        {
            // SettingsData is wrapped in a Root element so a fragment with several top-level
            // elements still parses.
            var formElement = XElement.Parse("<Root>" + MainApplicationControl.Process.SettingsData + "</Root>")
                .XPathSelectElement("FormSettings/Form");

            if (formElement != null)
            {
                // The Form element's text is itself XML and is parsed a second time.
                var formXmlData = XElement.Parse(formElement.Value);
                var formTemplate = formXmlData.XPathSelectElement("ExpressionField/Template");

                if (formTemplate != null)
                {
                    // The third '|'-separated piece is the form id, with empty pieces dropped
                    // first. a|b|c gives c, but a||b gives only two pieces, so the result is
                    // empty.
                    var formTemplateData = formTemplate.Value.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    return formTemplateData.Length <= 2 ? string.Empty : formTemplateData[2];
                }
            }

            return string.Empty;
        }
        #endregion
    }
}
