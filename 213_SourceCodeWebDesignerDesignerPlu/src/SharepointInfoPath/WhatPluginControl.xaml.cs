/*
 * Provides a wizard page that lists the views of an InfoPath form template and lets the user pick
 * one. Initialize reads the site URL, list name and server connection from the host's input data,
 * decides which template to query, and calls a SOAP web service asynchronously. getInfoPathViews
 * fills the list with one item control per returned view and preselects the saved view or the
 * first one. Item controls call SelectItem to change the selection, and GetResultXml saves it as a
 * View element whose value attribute Initialize reads back on the next visit.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using Sourcecode.WebDesigner.Designer.Loaders;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath
{
    public partial class WhatPluginControl : UserControl, IPlugin
    {
        #region Event to pass up new results

        public event EventHandler<System.Windows.Input.KeyEventArgs> KeyDown;
       
        #endregion

        #region IPlugin Members

        EndpointAddress address;
        BasicHttpBinding binding;
        SilverlightServiceSoapClient soapClient;

        /// <summary>
        /// _selectedItem stays null until a view is chosen, and CanFinish uses that as its
        /// completion test.
        /// </summary>
        object _selectedItem = null;
        private bool _isDisposed = false;
        /// <summary>
        /// Lets UserControl_Loaded stop the loading animation when the service answered before the
        /// control was loaded.
        /// </summary>
        private bool _finishedLoading = false;

        public WhatPluginControl()
        {
            InitializeComponent();
         
            MainFrame.Text = Resources.InfopathSettings_Text4;
            Heading.Text = Resources.InfopathSettings_Text5;
        }

        private string smoConnectionString = string.Empty;

        public string ContextBrowserType
        {
            get
            {
                return "";
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a binding with the maximum buffer and message size (Int32.MaxValue) and long
        /// timeouts, so large view lists and slow responses are not cut off. The caller chooses the
        /// security mode.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding binding = new BasicHttpBinding(securityMode);

            try
            {
                binding.MaxBufferSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;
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
                    binding = null;
            }
        }

        private string selValue = string.Empty;
        public void Initialize(string xmlData, string objectData)
        {
            XDocument objectDataDoc = null;

            if (!string.IsNullOrEmpty(objectData))
                objectDataDoc = XDocument.Parse(objectData);

            // When present, objectData is the View element from GetResultXml, and its first
            // attribute, value, is the previously selected view. Without saved data nothing
            // matches later, and the first view is selected.
            selValue = (objectDataDoc != null) ? objectDataDoc.Root.Attributes().First().Value : string.Empty;

            // The service URL is the application root plus a fixed path. An https root selects
            // Transport security; any other scheme selects none.
            string url = MainApplicationControl.RootURL + "EventWeb/SilverlightService.asmx";
            address = new EndpointAddress(url);

            binding = WhatPluginControl.GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") == true
                                                                                                  ? BasicHttpSecurityMode.Transport
                                                                                                  : BasicHttpSecurityMode.None);

            XDocument fullInitData = XDocument.Parse(MainApplicationControl.InputData);
            // Each lookup finds the Property whose Name child equals the given text and reads its
            // Value sibling. Single throws unless exactly one such Name exists.
            string siteURL = fullInitData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value;
            string docLibName = fullInitData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value;

            soapClient = new SilverlightServiceSoapClient(binding, address);

           
            // The server connection is read only on the first Initialize of this instance and
            // reused after that. It is attached to every request through CustomHeaderBehavior.
            if (string.IsNullOrEmpty(this.smoConnectionString))
                this.smoConnectionString = fullInitData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

            soapClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(this.smoConnectionString));

            soapClient.getViewsFromInfoPathLocationCompleted += new EventHandler<getViewsFromInfoPathLocationCompletedEventArgs>(getInfoPathViews);
            string settingsType = string.Empty;

            // The template name comes from the context browser parameter, using the text before
            // the first '|'.
            if (MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("InfoPathFormTemplate"))
                settingsType = MainApplicationControl.Process.ContextBrowserParameters["InfoPathFormTemplate"].Split('|')[0];

            // If the parameter is absent or empty, the SETTINGS plugin's initialization data
            // supplies the child that has a default attribute, and its name attribute is used.
            // SingleOrDefault yields null when no child has that attribute, and the .Attribute
            // call then throws.
            if (string.IsNullOrEmpty(settingsType))
            {
                settingsType = XElement.Parse(MainApplicationControl.Plugins["SETTINGS"].InitializationData.ToString())
                                       .Elements()
                                       .SingleOrDefault(x => x.Attribute("default") != null)
                                       .Attribute("name").Value;
            }

            // The animation runs until getInfoPathViews stops it; the views arrive through the
            // completed event wired above.
            loader.StartAnimation();
            soapClient.getViewsFromInfoPathLocationAsync(siteURL, docLibName, settingsType, false);
        }

        /// <summary>
        /// Displays the views for the template that was selected on the previous screen
        /// </summary>
        private void getInfoPathViews(object sender, getViewsFromInfoPathLocationCompletedEventArgs e)
        {
            try
            {
                // A failure is either a transport error or a result that starts with <Error>,
                // whose text is shown. In both cases the list stays empty.
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string errorMessage = string.Empty;

                    if (e.Error != null)
                        errorMessage = e.Error.Message;
                    else
                        errorMessage = XElement.Parse(e.Result).Value;

                    MainPage.ShowMessage(errorMessage, false);
                    return;
                }

                XElement allViews = XElement.Parse(e.Result);

                bool isMatched = false;

                foreach (XElement columnSettings in allViews.Elements())
                {   
                    // Each child element of the response is one view. Its first attribute value is
                    // the stored data, and the same value trimmed of leading and trailing newlines
                    // is the displayed text.
                    string colValue = columnSettings.Attributes().First().Value;
                    string text = columnSettings.Attributes().First().Value.Trim(new char[] { '\n', '\r' });
                    WhatPluginItemControl itemControl = new WhatPluginItemControl(this, text, colValue);
                    this.ItemsStack.Children.Add(itemControl);

                    // The saved value is compared with the untrimmed attribute value, and a match
                    // becomes the selection.
                    if (selValue == colValue)
                    {
                        this._selectedItem = colValue;
                        this._selectedText = text;
                        itemControl.IsSelected = true;
                        isMatched = true;
                    }
                }

                // When nothing matched, the first view is selected, so the page can finish as soon
                // as any view exists.
                if (!isMatched && this.ItemsStack.Children.Count > 0)
                {
                    this._selectedItem = ((WhatPluginItemControl)this.ItemsStack.Children[0]).Data;
                    this._selectedText = ((WhatPluginItemControl)this.ItemsStack.Children[0]).Name;
                    ((WhatPluginItemControl)this.ItemsStack.Children[0]).IsSelected = true;
                }
            }
            finally
            {
                // This runs even after an error or exception, so the animation stops and the
                // loaded flag is set in every case.
                loader.StopAnimation();
                this._finishedLoading = true;
            }
        }

        /// <summary>
        /// Can the plugin finish? This method check that all the
        /// selections and options are all valid for the plugin to finish.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            // Returns true once a view is selected. While views are still loading, or when none
            // were returned, it returns false.
            if (_selectedItem == null && showMessage)
                MainPage.ShowMessage(Resources.Message_SelectView, false);

            return (_selectedItem != null) ? true : false;
        }

        private string _selectedText = string.Empty;

        /// <summary>
        /// Returns the xml that is generated by the plugin.
        /// </summary>
        public string GetResultXml()
        {
            // Example: a view named Main gives <View value="Main"><![CDATA[Main]]></View>, where
            // the CDATA keeps the display text intact whatever characters it holds. With no
            // selection the result is an empty string.
            if (_selectedItem != null)
                return new XElement("View", new XAttribute("value", _selectedItem as string ?? string.Empty), new XCData(_selectedText ?? string.Empty)).ToString();
            else
                return string.Empty;
            
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public int HelpId
        {
            get { return 10156; }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        public void Dispose()
        {
            _isDisposed = true;

            // Disposes every item control before clearing the stack, so the item controls are
            // released along with the page.
            foreach(WhatPluginItemControl item in this.ItemsStack.Children)
                item.Dispose();

            this.ItemsStack.Children.Clear();
        }

        /// <summary>
        /// Called by item controls, which receive this page in their constructor. Every item is
        /// deselected first so that only one stays selected.
        /// </summary>
        internal void SelectItem(WhatPluginItemControl whatPluginItemControl)
        {
            foreach (WhatPluginItemControl item in this.ItemsStack.Children)
                item.IsSelected = false;

            this._selectedItem = whatPluginItemControl.Data;
            this._selectedText = whatPluginItemControl.Column.Text;
            whatPluginItemControl.IsSelected = true;
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            (wizardContainer as WizardContainer).Focus();
        }

        #endregion IPlugin Members

        #region Drag and Drop Support

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Returning null means nothing can be dropped on this page.
            return null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        #endregion Drag and Drop Support

        #region IDragDrop Members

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
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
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
        /// The callback fires at once, before the asynchronous view request finishes. The argument
        /// must be an OnPluginInitializationCompleted delegate.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        #endregion IDragDrop Members

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If the view response arrived before the control loaded, the animation is stopped
            // again here.
            if (this._finishedLoading)
                loader.StopAnimation();
        }
    }
}
