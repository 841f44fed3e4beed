/*
 * Lets the user pick an InfoPath form template and one of its views for a SharePoint list, and
 * edit a folio expression, as one wizard page. Initialize reads the saved settings and calls
 * refreshInfoPathForms, which asks the service for the list's templates. Its callback,
 * getInfoPathForms, hands the reply to PopulateInfoPathForms, which preselects a template and then
 * calls PopulateInfoPathFormViews to request that template's views; getInfoPathViews fills the
 * view list from the reply. Choosing another template re-requests views through the same
 * soapClient, and GetResultXml writes the choices in the shape Initialize reads back.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Windows.Browser;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.Text;
using System.ServiceModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath
{
    public partial class SettingsPluginControl : UserControl, IPlugin, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
    {
        /// <summary>
        /// Replaced by refreshInfoPathForms and again by PopulateInfoPathFormViews; the template
        /// SelectItem overload calls it without creating one, so it relies on the client from
        /// PopulateInfoPathFormViews, which has getInfoPathViews attached.
        /// </summary>
        private SilverlightServiceSoapClient soapClient;
        /// <summary>
        /// Read from the SmartObjectServer input property only while empty, then reused for every
        /// client's CustomHeaderBehavior.
        /// </summary>
        string smoConnectionString = string.Empty;
        private string _siteUrl = string.Empty;
        /// <summary>
        /// Saved view name from the View element; getInfoPathViews compares it with each view's
        /// raw, untrimmed name.
        /// </summary>
        string selValue = string.Empty;
        string _currentListName = string.Empty;
        /// <summary>
        /// Saved template name from the InfoPathForm value attribute; PopulateInfoPathForms matches
        /// it ignoring case.
        /// </summary>
        string _selInfoPathForm = string.Empty;
        /// <summary>
        /// Set when the saved ProcessSettings element is true; PopulateInfoPathFormViews then swaps
        /// the MainFrame heading text.
        /// </summary>
        private bool changeHeading;
        /// <summary>
        /// Chosen view; CanFinish needs this and _selectedFormTemplateItem both non-null.
        /// </summary>
        private Object _selectedItem;
        private Object _selectedFormTemplateItem;
        private bool _isDisposed;
        private EndpointAddress address;
        private BasicHttpBinding binding;
        /// <summary>
        /// Template whose XsnUrl and XsnName came from the last views reply; GetResultXml builds
        /// FormTemplatePath from it.
        /// </summary>
        private FormTemplatePluginItemControl _selectedFormTemplatePluginItemControl;
        private string _selectedText = string.Empty;
        private string _selectedFormTemplateText = string.Empty;
        /// <summary>
        /// Set in the finally blocks of the two callbacks, so UserControl_Loaded can stop a loader
        /// whose reply arrived before the control was loaded.
        /// </summary>
        private bool _finishedLoading;
        private bool _finishedLoadingForms;

        /// <summary>
        /// Only sets captions; the folio header is set here to one resource and overwritten with
        /// FolioDescription by Initialize.
        /// </summary>
        public SettingsPluginControl()
        {
            InitializeComponent();
            MainFrame.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.InfopathSettings_Text4;
            Heading.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.InfopathSettings_Text5;
            FormTemplateFrame.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.InfoPathSelectFormTemplateHeader;
            lblFormTemplatesHeading.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.InfoPathName;
            lblFormTemplatesDateModified.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.InfoPathDateModified;
            txtFolioHeader.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.InfopathSettings_Text3;
            txtFolio.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.FolioName;
        }

        #region IPlugin Members

        public event EventHandler<KeyEventArgs> KeyDown;

        public string ContextBrowserType
        {
            get { return string.Empty; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// objectData is a run of sibling elements with no root, as written by GetResultXml, so it
        /// is wrapped in a root element before parsing; empty objectData leaves doc null and only
        /// the reload runs.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            txtFolio.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.FolioName;
            txtFolioHeader.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.FolioDescription;
            #region Persisted Data
            XDocument doc = null;
            if (!string.IsNullOrEmpty(objectData))
            {
                doc = XDocument.Parse("<root>" + objectData + "</root>");
            }

            if (doc != null && doc.Root.Elements().Count(tmp => tmp.Name == "Folio") > 0)
            {
                Folio.SetValue(doc.Root.Element("Folio").Element("Expression"));
            }
            // bool.Parse accepts only "true" or "false" (any case) and throws on any other text.
            if (doc != null && doc.Root.Element("ProcessSettings") != null && bool.Parse(doc.Root.Element("ProcessSettings").Value))
            {
                changeHeading = true;
            }

            // Folio and ProcessSettings are read before this, so a payload holding only one
            // element, such as just "<Folio></Folio>", drops doc and skips the View and
            // InfoPathForm lookups.
            if (doc != null && doc.Root.Elements().Count() == 1)
            {
                doc = null;
            }

            if (doc != null && doc.Root.Element("View") != null)
            {
                selValue = doc.Root.Element("View").Value;
            }

            if (doc != null && doc.Root.Element("InfoPathForm") != null)
            {
                _selInfoPathForm = doc.Root.Element("InfoPathForm").Attribute("value").Value;
            }
           
                // Runs whether or not saved data exists, starting the template load and, through
                // its callback, the views load.
                refreshInfoPathForms();
            
            #endregion
        }

        /// <summary>
        /// Each child must have name, dateModified and url attributes; dateModified is parsed as an
        /// XML dateTime in UTC, then shown in the current culture's format.
        /// </summary>
        private void PopulateInfoPathForms(string xmlData)
        {
            XDocument formdoc = XDocument.Parse(xmlData);
            string selectedItemText = string.Empty;
            string defItemText = string.Empty;
            FormTemplatePluginItemControl selectedFP = null;
            FormTemplatePluginItemControl defFP = null;

            foreach (XElement item in formdoc.Root.Elements())
            {
                var v = item.Attribute("name").Value;
                FormTemplatePluginItemControl formTemplatePluginItemControl = new FormTemplatePluginItemControl(this, v, v, XmlConvert.ToDateTime(item.Attribute("dateModified").Value, XmlDateTimeSerializationMode.Utc).ToString(), item.Attribute("url").Value);

                ItemsStackFormTemplates.Children.Add(formTemplatePluginItemControl);
                // A case-insensitive name match with the saved template wins over the default
                // flag; because of the else, a matching item is never taken as the default, and
                // with several defaults the last one wins.
                if (item.Attribute("name").Value.ToLower() == _selInfoPathForm.ToLower())
                {
                    selectedItemText = _selInfoPathForm;
                    selectedFP = formTemplatePluginItemControl;
                }
                else if (item.Attribute("default") != null && item.Attribute("default").Value.ToLower() == "true")
                {
                    defItemText = v;
                    defFP = formTemplatePluginItemControl;
                }
            }

            // With no saved match and no default, nothing is selected, _selectedFormTemplateItem
            // keeps its earlier value, and PopulateInfoPathFormViews sends no views request when
            // that value is null.
            if (!string.IsNullOrEmpty(selectedItemText))
            {
                _selectedFormTemplateItem = selectedItemText;
                _selectedFormTemplateText = selectedItemText;
                selectedFP.IsSelected = true;
                // Only the name is stored at this point; getInfoPathViews later replaces it with
                // "name|url|fileName" once the template's location is known.
                if (!MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("InfoPathFormTemplate"))
                {
                    MainApplicationControl.Process.ContextBrowserParameters.Add("InfoPathFormTemplate", selectedItemText);
                }
                else
                {
                    MainApplicationControl.Process.ContextBrowserParameters["InfoPathFormTemplate"] = selectedItemText;
                }
            }
            else if (!string.IsNullOrEmpty(defItemText))
            {
                _selectedFormTemplateItem = defItemText;
                _selectedFormTemplateText = defItemText;
                defFP.IsSelected = true;
                if (!MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("InfoPathFormTemplate"))
                {
                    MainApplicationControl.Process.ContextBrowserParameters.Add("InfoPathFormTemplate", defItemText);
                }
                else
                {
                    MainApplicationControl.Process.ContextBrowserParameters["InfoPathFormTemplate"] = defItemText;
                }
            }

            formloader.StopAnimation();
            // Always called after the forms reply is processed, which is what leaves soapClient as
            // the views client.
            PopulateInfoPathFormViews();

        }
        /// <summary>
        /// Rebuilds the endpoint from the application root and reads SiteUrl and ListName from the
        /// input data before asking for the selected template's views.
        /// </summary>
        private void PopulateInfoPathFormViews()
        {
            string strServerAddress = MainApplicationControl.RootURL + "EventWeb/SilverlightService.asmx";
            address = new EndpointAddress(strServerAddress);
            // An https root gets Transport security; any other scheme gets none.
            binding = GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);


            var xmlInput = XDocument.Parse(MainApplicationControl.InputData);

            // Input properties look like
            // <Property><Name>SiteUrl</Name><Value>...</Value></Property>; Single throws if there
            // is not exactly one Name element with that text.
            _siteUrl = xmlInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value;
            _currentListName = xmlInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value;

            loader.StartAnimation();
            soapClient = new SilverlightServiceSoapClient(binding, address);

            if (string.IsNullOrEmpty(smoConnectionString))
            {
                smoConnectionString = xmlInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
            }

            // The behavior carries the SmartObject connection string with each call on this
            // client.
            soapClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
            soapClient.getViewsFromInfoPathLocationCompleted += new EventHandler<getViewsFromInfoPathLocationCompletedEventArgs>(getInfoPathViews);
            if (_selectedFormTemplateItem != null)
            {
                soapClient.getViewsFromInfoPathLocationAsync(_siteUrl, _currentListName, _selectedFormTemplateItem.ToString(), false);
            }

            if (changeHeading)
            {
                MainFrame.Text = SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.InfopathSettings_Text8;
            }
        }

        /// <summary>
        /// Can show both messages in one call; returns true only when both a view and a template
        /// are chosen.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            if (_selectedItem == null && showMessage)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.Message_SelectView, false);
            }
            if (_selectedFormTemplateItem == null && showMessage)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath.Resources.Message_SelectFormTemplate, false);
            }

            return _selectedItem != null && _selectedFormTemplateItem != null;
        }

        /// <summary>
        /// Builds sibling elements with no root, matching what Initialize wraps. Folio is always
        /// written, empty when the expression is empty; Initialize does not read FormTemplatePath
        /// back.
        /// </summary>
        public string GetResultXml()
        {
            StringBuilder xml = new StringBuilder();


            if (!Folio.IsEmpty())
            {
                xml.Append("<Folio>" + Folio.GetXml() + "</Folio>");
            }
            else
            {
                xml.Append("<Folio></Folio>");
            }

            if (_selectedItem != null)
            {
                // The value attribute holds the view's data when it is a string, otherwise empty;
                // the display text goes in CDATA.
                xml.Append(new XElement("View", new XAttribute("value", _selectedItem as string ?? string.Empty), new XCData(_selectedText ?? string.Empty)));
            }

            if (_selectedFormTemplateItem != null)
            {
                xml.Append(new XElement("InfoPathForm", new XAttribute("value", _selectedFormTemplateItem as string ?? string.Empty)));
            }

            if (_selectedFormTemplatePluginItemControl != null)
            {
                xml.Append(new XElement("FormTemplatePath", _selectedFormTemplatePluginItemControl.XsnUrl + "/" + _selectedFormTemplatePluginItemControl.XsnName));
            }

            return xml.ToString();
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public int HelpId
        {
            get { return 10154; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Disposes and clears the view items; the template list is left as is.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            foreach (WhatPluginItemControl whatPluginItemControl in ItemsStack.Children)
            {
                whatPluginItemControl.Dispose();
            }

            ItemsStack.Children.Clear();
        }

        #endregion

        /// <summary>
        /// Clears every view's highlight before marking the clicked one, so at most one view shows
        /// as selected.
        /// </summary>
        internal void SelectItem(WhatPluginItemControl whatPluginItemControl)
        {
            foreach (WhatPluginItemControl pluginItemsControl in ItemsStack.Children)
            {
                pluginItemsControl.IsSelected = false;
            }

            _selectedItem = whatPluginItemControl.Data;
            _selectedText = whatPluginItemControl.Column.Text;
            whatPluginItemControl.IsSelected = true;
            // Lets the wizard container refresh its buttons after the selection changes.
            MainApplicationControl.CurrentProcessSettingsWizardContainer.ResetButtonStates();
        }

        /// <summary>
        /// Static helper used by both loaders; it raises buffer and message limits to
        /// Int32.MaxValue and sets close, open, receive and send timeouts of 59, 53, 30 and 21
        /// minutes.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding(securityMode);
            try
            {
                //#Set open timeout to 53 minutes. This is to avoid https://support.microsoft.com/kb/922721

                //#Even if WCF is configured to Buffered transfer mode, we get streamed messages, 
                //# but no SslStreamSecurity and BufferedStreamSecurity in the binding.
                //#This will allow sending 2GB data from the client, should have a performance
                //#impact as well as risk of app pool timeout and high memory consumption
                binding.MaxBufferSize = int.MaxValue;
                // MaxReceivedMessageSize is a long, so Int32.MaxValue is widened before
                // assignment.
                System.Int64 maxSetting = Int32.MaxValue;
                binding.MaxReceivedMessageSize = maxSetting; //#max file size allowed

                binding.CloseTimeout = new TimeSpan(0, 59, 0);
                binding.OpenTimeout = new TimeSpan(0, 53, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 21, 0);

                binding.Security.Mode = securityMode;
                return binding;
            }
            finally
            {
                if (binding != null)
                {
                    binding = null;
                }
            }
        }

        /// <summary>
        /// Deselects all templates, stores the new choice, empties the view list and requests the
        /// new template's views.
        /// </summary>
        internal void SelectItem(FormTemplatePluginItemControl formTemplatePluginItemControl)
        {
            foreach (FormTemplatePluginItemControl item in ItemsStackFormTemplates.Children)
            {
                item.IsSelected = false;
            }

            _selectedFormTemplateItem = formTemplatePluginItemControl.Data;
            // This assignment replaces the one above, so the stored template value ends up as the
            // control's XsnName.
            _selectedFormTemplateItem = formTemplatePluginItemControl.XsnName;
            formTemplatePluginItemControl.IsSelected = true;
            MainApplicationControl.CurrentProcessSettingsWizardContainer.ResetButtonStates();

            ItemsStack.Children.Clear();
            loader.StartAnimation();
            soapClient.getViewsFromInfoPathLocationAsync(_siteUrl, _currentListName, _selectedFormTemplateItem.ToString(), false);
        }

        /// <summary>
        /// Clears the current view choice and list first, so after a failed reply CanFinish stays
        /// false until views load again.
        /// </summary>
        void getInfoPathViews(object sender, getViewsFromInfoPathLocationCompletedEventArgs e)
        {
            _selectedItem = null;
            _selectedText = null;
            ItemsStack.Children.Clear();
            try
            {
                // The service reports failures either as a transport error or as a reply starting
                // with "<Error>", whose text content is shown.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string strResult = string.Empty;
                    if (e.Error != null)
                    {
                        strResult = e.Error.Message;
                    }
                    else
                    {
                        strResult = XElement.Parse(e.Result).Value;
                    }

                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(strResult, false);
                    return;
                }

                // A good reply is a root element with url and fileName attributes and one child
                // per view.
                XElement forms = XElement.Parse(e.Result);
                string url = forms.Attribute("url").Value;
                string fileName = forms.Attribute("fileName").Value;

                if (_selectedFormTemplateItem != null)
                {
                    foreach (FormTemplatePluginItemControl item in ItemsStackFormTemplates.Children)
                    {
                        if (item.IsSelected)
                        {
                            item.XsnName = fileName;
                            item.XsnUrl = url;
                            _selectedFormTemplatePluginItemControl = item;
                            if (!MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("InfoPathFormTemplate"))
                            {
                                MainApplicationControl.Process.ContextBrowserParameters.Add("InfoPathFormTemplate", _selectedFormTemplateItem.ToString() + "|" + url + "|" + fileName);
                            }
                            else
                            {
                                MainApplicationControl.Process.ContextBrowserParameters["InfoPathFormTemplate"] = _selectedFormTemplateItem.ToString() + "|" + url + "|" + fileName;
                            }
                        }
                    }
                }


                bool anySelected = false;
                foreach (XElement view in forms.Elements())
                {
                    // The first attribute of each view element is its name; the display copy has
                    // leading and trailing CR and LF removed, while the raw copy is compared with
                    // the saved selValue.
                    string viewName = view.Attributes().First().Value;
                    string viewNameFormatted = view.Attributes().First().Value.Trim(new char[] { '\r', '\n' });

                    WhatPluginItemControl whatPluginItemControl = new WhatPluginItemControl(this, viewNameFormatted, viewName);
                    ItemsStack.Children.Add(whatPluginItemControl);
                    if (selValue == viewName)
                    {
                        _selectedItem = viewName;
                        _selectedText = viewNameFormatted;
                        whatPluginItemControl.IsSelected = true;
                        anySelected = true;
                    }
                }

                // With no saved view matched, the first view in the list is selected so the page
                // can still finish.
                if (!anySelected && ItemsStack.Children.Count > 0)
                {
                    _selectedItem = ((WhatPluginItemControl)ItemsStack.Children[0]).Data;
                    _selectedText = ((WhatPluginItemControl)ItemsStack.Children[0]).Name;
                    ((WhatPluginItemControl)ItemsStack.Children[0]).IsSelected = true;
                }

            }
            finally
            {
                // Runs on the error return too, so the loader stops and the loaded flag is set
                // either way.
                loader.StopAnimation();
                _finishedLoading = true;
            }
        }

        public void OnActivate(object wizardContainer, object parent, Object[] allPages)
        {
            (wizardContainer as WizardContainer).Focus();
        }

        /// <summary>
        /// Drag-over is delegated to the folio editor, so dragged fields can be dropped into the
        /// folio expression.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return Folio.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }


        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return false;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return false;
            }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        /// <summary>
        /// Calls the host's callback at once, so the host is told the page is ready while the
        /// service requests may still be running.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();

        }

        /// <summary>
        /// Replies can arrive before Loaded; stopping loaders again here covers an animation
        /// started after the reply.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_finishedLoading)
            {
                loader.StopAnimation();
            }
            if (_finishedLoadingForms)
            {
                formloader.StopAnimation();
            }
        }

        /// <summary>
        /// Reloads templates, which clears both lists and, through the callback chain, requests
        /// views again.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            refreshInfoPathForms();
        }

        /// <summary>
        /// Uses ListId here, while the views request uses ListName; each call builds a fresh client
        /// with the forms handler attached.
        /// </summary>
        private void refreshInfoPathForms()
        {
            string strServerAddress = MainApplicationControl.RootURL + "EventWeb/SilverlightService.asmx";
            address = new EndpointAddress(strServerAddress);
            binding = GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

            // Both lists are emptied before the request, so nothing stale remains if the reply
            // fails.
            ItemsStack.Children.Clear();
            ItemsStack.UpdateLayout();
            ItemsStackFormTemplates.Children.Clear();
            ItemsStackFormTemplates.UpdateLayout();

            var xmlInput = XDocument.Parse(MainApplicationControl.InputData);

            _siteUrl = xmlInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value;
            string _listId = xmlInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListId").Parent.Element("Value").Value;

            formloader.StartAnimation();
            soapClient = new SilverlightServiceSoapClient(binding, address);

            if (string.IsNullOrEmpty(smoConnectionString))
            {
                smoConnectionString = xmlInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
            }

            soapClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
            soapClient.getInfoPathFormsCompleted += new EventHandler<getInfoPathFormsCompletedEventArgs>(getInfoPathForms);
            soapClient.getInfoPathFormsAsync(_siteUrl, _listId);
        }

        /// <summary>
        /// Same error handling as getInfoPathViews; on success PopulateInfoPathForms fills the list
        /// and starts the views request.
        /// </summary>
        void getInfoPathForms(object sender, getInfoPathFormsCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string strResult = string.Empty;
                    if (e.Error != null)
                    {
                        strResult = e.Error.Message;
                    }
                    else
                    {
                        strResult = XElement.Parse(e.Result).Value;
                    }

                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(strResult, false);
                    return;
                }

                PopulateInfoPathForms(e.Result);
            }
            finally
            {
                // PopulateInfoPathForms also stops this loader; this stops it on the error path
                // and sets the flag checked in UserControl_Loaded.
                formloader.StopAnimation();
                _finishedLoadingForms = true;
            }
        }
    }
}
