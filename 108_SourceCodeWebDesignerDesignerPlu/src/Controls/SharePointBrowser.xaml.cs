/*
 * Provides a SharePoint picker control in which a designer chooses a site, list, library or form
 * library, either from a tree filled by a web service or by typing an expression. Callers set the
 * public properties first and then call Initialize. Initialize works out the site URL from the
 * saved value, the default value or the application input data, builds the SOAP client, and then
 * either shows a saved expression in text mode or starts the asynchronous service call that
 * matches SharePointBrowserType. Completion handlers pass the service result to
 * SharePointListAndLibraryHelper, whose start, error and finish events drive the loader animation
 * and the disabling overlay. List, Library, Folder and their XML variants read the tree selection
 * or the text box, whichever is visible, and Dispose detaches the handlers kept in fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.ServiceModel;
using System.Xml.Linq;
using System.Linq;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.General.Service;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using static Sourcecode.WebDesigner.Designer.MainApplication;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class SharePointBrowser : UserControl,IDisposable,IDragDrop 
    {
         /// <summary>
         /// Sets up the child controls before any properties are applied: the tree does not accept
         /// dragged items, the list or library text box takes simple expressions, and the site URL
         /// must have a design-time value.
         /// </summary>
         public SharePointBrowser()
        {
            InitializeComponent();
            Treeview.AllowDragDrop = false;
            this.txtListName.Watermark = General.Resources.ListName;
            this.txtListName.EnableSimpleExpressions();
            this.txtSiteUrl.IsDesignTimeValueOptional = false ;
            this.btnToggle.ShowExpression = false;
        }

        /// <summary>
        /// Builds the list or library tree and raises the folder-loading, error and finish events.
        /// buildListTreeview replaces it on every successful call, while buildLibaryTreeview reuses
        /// it.
        /// </summary>
        SharePointListAndLibraryHelper _helper;
        /// <summary>
        /// Created only in Initialize, so every populate method depends on Initialize having run
        /// first.
        /// </summary>
        SilverlightServiceSoapClient soapClient;
        /// <summary>
        /// Completion handlers are kept in fields so that each is subscribed only once, however
        /// often the tree is refreshed, and so that Dispose can unsubscribe the same instances.
        /// </summary>
        EventHandler<getSharepointListsPerSitesCompletedEventArgs> _getSharepointListsPerSitesCompletedEventArgs;
        /// <summary>
        /// The three helper event handlers. A null field tells buildLibaryTreeview that the handler
        /// still has to be attached.
        /// </summary>
        EventHandler _startloading;
        EventHandler _errorOccured;
        EventHandler _finishLoading;
        EventHandler<getSharepointLibrariesPerSitesExcludingDocSetsCompletedEventArgs> _getSharepointLibrariesPerSitesExcludingDocSetsCompleted;
        EventHandler<getSharepointLibrariesPerSitesCompletedEventArgs> _getSharepointLibrariesPerSitesCompleted;
        EventHandler<getSharepointFormLibrariesPerSitesCompletedEventArgs> _getSharepointFormLibrariesPerSitesCompleted;
        EventHandler<getSharepointSitesCompletedEventArgs> _getSharepointSitesCompleted;
        /// <summary>
        /// Set by the first Dispose call. It makes later Dispose calls return at once and makes the
        /// loading callbacks ignore late events.
        /// </summary>
        bool _isDisposed;

        public bool ContainContentFields
        {
            get
            {
                return _containContentFields;
            }
            set
            {
                _containContentFields = value;
            }
        }
        public string DefaultSharePointUrl { get; set; }
        public string SavedSharePointSiteURL { get; set; }
        public string SavedFolder { get; set; }
        public string SavedList { get; set; }
        public string SavedLibrary { get; set; }
        public string SharePointSiteHeading { get; set; }

        public string Heading { get; set; }
        /// <summary>
        /// Exposes the events combo box. Initialize collapses it and its layout row when
        /// ContainContentFields is false.
        /// </summary>
        public DropDownCombo ContentFields
        {
            get { return cboEvents; }
            set { cboEvents = value; }
        }
        public string ContentFieldsHeading { get { return lblContentFields.Text; } set { this.lblContentFields.Text = value; } }
        public string HelperText { get; set; }
        public string WebServiceAddressUrl { get; set; }
       
        /// <summary>
        /// Selects which service call fills the tree. Sites loads the site hierarchy and
        /// FormLibraries loads form libraries. Libraries and the document, list-item, context and
        /// output modes load libraries, and the list modes load lists. NotDefined loads nothing.
        /// </summary>
        public enum BrowserType
        {
            Libraries,
            FormLibraries,
            Lists,
            Sites,
            // Modes the event pages pick: those that select a library browse libraries, those that select a list browse lists.
            Document,
            DocumentContentOnly,
            DocSetNew,
            ListItems,
            ListItem,
            ContextBrowser,
            OutputLocation,
            List,
            MultipleList,
            ListBrowser,
            NotDefined
        }
        /// <summary>
        /// When true, library loading calls the service method that excludes document sets. The
        /// flag is also passed on to the helper.
        /// </summary>
        public  bool ExcludeDocSets { get; set; }
        bool _containContentFields;
        /// <summary>
        /// True while the text-input (expression) mode is active instead of the tree.
        /// btnToggle_Click and Initialize set it.
        /// </summary>
        public bool ToggledTextInput { get; set; }
        /// <summary>
        /// Read from the SmartObjectServer input property only when neither a saved nor a default
        /// site URL exists. In every other case the SOAP header behaviour receives an empty string.
        /// </summary>
        string smoConnectionString = String.Empty;
        private bool _listRequiresDesignTimeValue = true;
        string currentDocumentName = string.Empty;

        /// <summary>
        /// Starts true and is cleared when a load finishes or fails, so UserControl_Loaded can tell
        /// whether loading completed before the control was loaded.
        /// </summary>
        protected bool _isLoading = true;
        /// <summary>
        /// Set when the site URL falls back to the raw SiteUrl input property. finishLoading then
        /// shows the environment-fields warning once and clears the flag.
        /// </summary>
        bool popEnvironmentWarningMessage;
        string currentItemfolders = string.Empty;

        /// <summary>
        /// Gets or sets whether or not the List dropdown (SharepointList) should save an actual list expression or a design time value expression.
        /// If false, an actual list expression is saved e.g. <Source State="2">Product Catalogue</Source>
        /// If true, a design time value expression is saved e.g <Source State="2" Simple="true">Product Catalogue</Source>
        /// </summary>
        public bool ListRequiresDesignTimeValue
        {
            // The getter returns the opposite of the stored value. Initialize passes it to
            // IsDesignTimeValueOptional, so setting this property to true makes the design-time
            // value required.
            get { return !_listRequiresDesignTimeValue; }
            set { this._listRequiresDesignTimeValue = value; }
        }

        /// <summary>
        /// Gets the text of the site url
        /// </summary>
        public string SharePointUrl
        {
            get
            {
                return this.txtSiteUrl.GetText();
            }
        }

        /// <summary>
        /// Gets the expression xml of the site url
        /// </summary>
        public string SharePointUrlXML
        {
            get
            {
                // An empty site URL yields an empty string rather than the text box's expression
                // XML.
                if (!string.IsNullOrEmpty(this.SharePointUrl))
                    return txtSiteUrl.GetXml();
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the expression xml of the list
        /// e.g can be 
        /// <![CDATA[
        /// <Source State="2" Simple="true">Product Catalogue</Source> (design time value)
        /// ]]>
        /// or 
        /// <![CDATA[
        /// <Source State="2">Product Catalogue</Source>  (list expression) 
        /// ]]>
        /// </summary>
        public string ListXML
        {
            get
            {
                // The visible control decides the source. In tree mode the selected node's data is
                // parsed as XML, and in text mode the expression XML of the text box is returned.
                if (Treeview.Visibility == System.Windows.Visibility.Visible)
                {
                    if (Treeview.SelectedItem != null)
                    {
                        XElement treeItem = XElement.Parse(Treeview.SelectedItem.Data.ToString());
                       
                             // A selected folder is reported by the ListId of its parent list, so
                             // choosing a folder still identifies the list. Any other node returns
                             // its Name element.
                             if (string.Compare(treeItem.Name.ToString(),"Folder",StringComparison.OrdinalIgnoreCase) == 0)
                             {
                                 return treeItem.Element("ListId").Value;
                             }
                             return treeItem.Element("Name").Value;
                         }
                }
                else
                {
                    if (!string.IsNullOrEmpty(this.txtListName.GetText()))
                         return txtListName.GetXml();

                }
                return string.Empty ;

            }
        }

        public string ListDesignTimeValue
        {
            get
            {
                // A design-time value only exists in text mode. In tree mode the result is always
                // empty.
                if (Treeview.Visibility == System.Windows.Visibility.Collapsed && !string.IsNullOrEmpty(this.txtListName.GetDesigntimeValue()))
                     return this.txtListName.GetDesigntimeValue();

                return string.Empty;

            }
        }

        /// <summary>
        /// Gets the Name node of the list e.g. for the value
        /// <Source State="2" Simple="true">Product Catalogue</Source>
        /// it will return will only return Product Catalogue
        /// </summary>
        public string List
        {
            get
            {
                // Same selection rule as ListXML, but in text mode the plain text is returned
                // instead of the expression XML.
                if (Treeview.Visibility == System.Windows.Visibility.Visible)
                {
                    if (Treeview.SelectedItem != null)
                    {
                         
                         XElement treeItem = XElement.Parse(Treeview.SelectedItem.Data.ToString());

                         if (string.Compare(treeItem.Name.ToString(),"Folder",StringComparison.OrdinalIgnoreCase) == 0)
                         {
                             return treeItem.Element("ListId").Value;
                         }
                         return treeItem.Element("Name").Value;
                    }
                }
                else
                {
                    return txtListName.GetText();

                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the expression xml of the library
        /// e.g can be 
        /// <![CDATA[
        /// <Source State="2" Simple="true">Product Catalogue</Source> (design time value)
        /// ]]>
        /// or 
        /// <![CDATA[
        /// <Source State="2">Product Catalogue</Source>  (list expression) 
        /// ]]>
        /// </summary>
        public string LibraryXML
        {
            get
            {
                if (Treeview.Visibility == System.Windows.Visibility.Visible)
                {
                    if (Treeview.SelectedItem != null)
                    {
                        // The library is found by walking up from the selected node past every
                        // folder node, so selecting a folder still returns its library.
                        return getDocumentName(Treeview.SelectedItem);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(this.txtListName.GetText()))
                        return txtListName.GetXml();

                }
                return string.Empty;

            }
        }

        /// <summary>
        /// Gets the Name node of the library e.g. for the value
        /// <Source State="2" Simple="true">Product Catalogue</Source>
        /// it will return will only return Product Catalogue
        /// </summary>
        public string Library
        {
            get
            {
                if (Treeview.Visibility == System.Windows.Visibility.Visible)
                {
                    if (Treeview.SelectedItem != null)
                    {
                        return getDocumentName(Treeview.SelectedItem);
                    }
                }
                else
                {
                    // Text mode returns the entered text directly, which may be empty.
                    return txtListName.GetText();

                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Climbs from the given node through its parents while a node's Data is an XElement and
        /// returns the first node whose Data is not, as text. The loop relies on such a node
        /// existing above any folder, such as the library node.
        /// </summary>
        private string getDocumentName(TreeViewItemControl currentTreeItem)
        {
            currentDocumentName = string.Empty;

            while (currentTreeItem.Data is XElement)
            {
                currentTreeItem = currentTreeItem.ParentItem;
            }

            return currentTreeItem.Data.ToString() ;
        }

        /// <summary>
        /// Get the Folder Name
        /// </summary>
        public string Folder
        {
            // Folder names come only from the tree selection. With no selection the result is
            // empty, whatever the text box holds.
            get
            {
                if (Treeview.SelectedItem != null)
                {
                    return getFoldersFromTree(Treeview.SelectedItem);
                }
                return string.Empty;
            }
        }

        public BrowserType SharePointBrowserType { get; set; }

        public void Initialize()
        {
            try
            {
                // Copies the configured texts onto the labels and starts in tree mode with the
                // toggle unchecked.
                this.lblHeader.Text = Heading;
                this.lblHelperText.Text = HelperText;
                this.lblSiteUrl.Text = SharePointSiteHeading;
                this.btnToggle.DropDownToggle.IsChecked = false;
                this.txtListName.IsDesignTimeValueOptional = ListRequiresDesignTimeValue;
                // Without content fields, the second layout row is collapsed to zero height and
                // the tree grid takes a fixed 278 height instead.
                if (!this.ContainContentFields)
                {
                    this.LayoutRoot.RowDefinitions[1].Height = new GridLength(0);
                    this.LayoutRoot.RowDefinitions[1].MinHeight = 0;
                    this.LayoutRoot.UpdateLayout();
                    this.grdTreeview.Height = 278;
                    this.cboEvents.Visibility = System.Windows.Visibility.Collapsed;

                }

                // Site URL precedence is the default URL only when nothing is saved, then the
                // saved URL, then values from the application input data. Each value is first
                // tried as an expression XML element and otherwise set as plain text.
                if (string.IsNullOrEmpty(SavedSharePointSiteURL) && !string.IsNullOrEmpty(DefaultSharePointUrl))
                {
                    try
                    {
                        this.txtSiteUrl.SetValue(XElement.Parse(DefaultSharePointUrl));
                    }catch
                    {
                        this.txtSiteUrl.SetValue(DefaultSharePointUrl);
                    }
                }
                else if (!string.IsNullOrEmpty(SavedSharePointSiteURL))
                {
                    try
                    {
                        this.txtSiteUrl.SetValue(XElement.Parse(SavedSharePointSiteURL));
                    }
                    catch
                    {
                        txtSiteUrl.SetValue(SavedSharePointSiteURL);
                    }
                }
                else if (string.IsNullOrEmpty(SavedSharePointSiteURL) && string.IsNullOrEmpty(DefaultSharePointUrl))
                {
                    // Each property lookup uses Single, which throws when the named property is
                    // missing or repeated. The outer catch then shows that message and the rest of
                    // Initialize is skipped.
                    XDocument document = XDocument.Parse(MainApplicationControl.InputData);
                     smoConnectionString = document.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value== "SmartObjectServer").Parent.Element("Value").Value ;

                     // An environment-field expression is preferred. If none can be built and the
                     // context type is not Forms, the raw SiteUrl property is used and a warning
                     // is queued for when loading finishes.
                     XElement defaultValues = CreateDefaultValue();

                     if (defaultValues != null)
                     {
                         this.txtSiteUrl.SetValue(defaultValues);
                     }
                     else if (!string.Equals(document.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value, "Forms", StringComparison.OrdinalIgnoreCase))
                    {
                        txtSiteUrl.SetValue(document.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value);
                        popEnvironmentWarningMessage = true;
                    }
                    else
                        Loader.StopAnimation();
                }

                //We need these values to connect to the service regardless so put them up here
                EndpointAddress ad = new EndpointAddress(WebServiceAddressUrl);
                // An https endpoint gets transport security, and any other scheme gets none. The
                // comparison is done on the lower-cased absolute URI.
                var binding = GetWebServiceBinding(ad.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

                soapClient = new SilverlightServiceSoapClient(binding, ad);
                // Adds a custom header behaviour built from the SmartObject connection string to
                // every call made through this client.
                soapClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                
                // No service call is made unless the site URL text is an absolute URI. With an
                // invalid URL the tree stays empty.
                if (IsValidURL(this.SharePointUrl))
                {
                    XElement element = null ;
                    switch (this.SharePointBrowserType)
                    {
                        case BrowserType.Sites:
                                this.Loader.StartAnimation();
                                populateSiteTree();
                            break;
                        case BrowserType.Libraries:
                        case BrowserType.Document: case BrowserType.DocumentContentOnly: case BrowserType.DocSetNew: case BrowserType.ListItems:
                        case BrowserType.ListItem: case BrowserType.ContextBrowser: case BrowserType.OutputLocation:

                                // The empty-tree label text is chosen per mode before loading, so
                                // errorOccured and finishLoading can show the right message.
                                lblNoDataFields.Text = General.Resources.NoLibrariesAvailable;

                                // A saved library that is an XML expression means the user last
                                // chose text mode. That mode is restored and the tree is not
                                // loaded. Any other saved value goes through the tree, which can
                                // select it.
                                if (TryParseXElement(this.SavedLibrary, out element)) 
                                {
                                    this.txtListName.SetValue(element);
                                    this.btnToggle.ShowExpression = true;
                                    ShowHideTreeView(false);
                                    ToggledTextInput = true;
                                }
                                else
                                {
                                    this.Loader.StartAnimation();
                                    populateLibraryTree();
                                }
                            break;
                        case BrowserType.FormLibraries:

                                lblNoDataFields.Text = General.Resources.NoFormLibrariesAvailable;
                                                            
                                // Same restore rule as for libraries, applied to form libraries.
                                if (TryParseXElement(this.SavedLibrary, out element))
                                {
                                    this.txtListName.SetValue(element);
                                    this.btnToggle.ShowExpression = true;
                                    ShowHideTreeView(false);
                                    ToggledTextInput = true;
                                }
                                else
                                {
                                    this.Loader.StartAnimation();
                                    PopulateFormLibraryTree();
                                }
                                                           

                            break;
                        case BrowserType.Lists:
                        case BrowserType.List: case BrowserType.MultipleList: case BrowserType.ListBrowser:

                                lblNoDataFields.Text = General.Resources.NoListsAvailable;
                                
                                // Lists use SavedList with the same restore rule. The helper later
                                // receives SavedList to preselect a node when the tree is built.
                                if (TryParseXElement(this.SavedList, out element))
                                {
                                    this.txtListName.SetValue(element);
                                    this.btnToggle.ShowExpression = true;
                                    ShowHideTreeView(false);
                                    ToggledTextInput = true;
                                }
                                else
                                {
                                    this.Loader.StartAnimation();
                                    populateListTree();
                                }
  
                            break;
                        default:
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure during initialisation, including missing input properties, is
                // reported as a message rather than thrown to the caller.
                MainPage.ShowMessage(ex.Message, false);
            }
        }

        private bool TryParseXElement(string text, out XElement element)
        {
            // Text counts as XML only when its first character after leading whitespace is '<'.
            // For example, "<Source State=\"2\">X</Source>" parses, while "Product Catalogue"
            // returns false without any parse attempt.
            if (!string.IsNullOrEmpty(text) && text.TrimStart(new char[]{})[0] == '<')
            {
                try
                {
                    element = XElement.Parse(text);
                }
                catch
                {
                    element = null;
                }

            }
            else
                element = null ;

            return element != null;
        }
        /// <summary>
        /// Builds a simple expression whose template points to the site-URL environment field, or
        /// returns null when the environment field name or its value is empty.
        /// </summary>
        private XElement CreateDefaultValue()
        {
            XDocument document = XDocument.Parse(MainApplicationControl.InputData);

            // Reads four named properties from the application input data. Single throws when a
            // property is missing or duplicated, and the exception reaches the catch in
            // Initialize.
            string environmentProperty = document.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrlEnvironmentFieldName").Parent.Element("Value").Value;
            string environmentValue = document.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrlEnvironmentFieldValue").Parent.Element("Value").Value;
            string siteUrl = document.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value;
            string contextType = document.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "Scope").Parent.Element("Value").Value;

            XElement element = null;
            if (!string.IsNullOrEmpty(environmentProperty) && !string.IsNullOrEmpty(environmentValue))
            {
               
                 element = new XElement("Expression");
                 element.Add(new XElement("Default", environmentValue));

                 element.Add(new XAttribute("Simple", "true"));
                 element.Add(new XAttribute("Name", ""));
                 element.Add(new XAttribute("ReturnType", ""));
                 element.Add(new XAttribute("RichText", "False"));
                 element.Add(new XAttribute("MailTemplate", "False"));
                
                 //environment expression
                 XElement expressionField = new XElement("ExpressionField");
                 expressionField.Add(new XAttribute("Type", "template"));

                 string text = string.Empty;

                 bool defaultSelected = false;
                 // When the current site URL equals the environment value, ignoring case, the
                 // field is shown as the current site and counts as selected. Otherwise the
                 // environment field name is shown.
                 if (string.Equals(siteUrl, environmentValue,StringComparison.OrdinalIgnoreCase))
                 {
                     text = General.Resources.CurrentSite;
                     defaultSelected = true;
                 }
                 else
                 {
                     text = environmentProperty;
                     defaultSelected =false ;
                 }
                 expressionField.Add(new XElement("Text",text));        //this allows me to display the enviroment field name but override it when selected
                 expressionField.Add(new XElement("TemplateName", environmentProperty));
                 // The template string embeds the environment field name and the display text, so
                 // both must be known before this element is built.
                 expressionField.Add(new XElement("Template", "System.String~EnvironmentFields~" + environmentProperty + "~" + text + "~SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField|SourceCode.Workflow.Design, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"));
                 expressionField.Add(new XElement("ImageName", "CurrentSite16.png"));
                 expressionField.Add(new XElement("DesigntimeValue", environmentValue));
                 element.Add(expressionField);

                 // Only for a non-default selection outside the SmartForms scope. Unlike the
                 // equality check above, StartsWith here is case-sensitive.
                 if (!defaultSelected && !string.IsNullOrEmpty(environmentValue) && !string.Equals(contextType, "SmartForms",StringComparison.OrdinalIgnoreCase))
                 {
                     if (siteUrl.StartsWith(environmentValue))
                     {
                         //if current site url starts with the setting then we must have a subsite so update the text
                         expressionField.Element("Text").Value = General.Resources.CurrentSiteCollection;
                         // Appends the part of the site URL that follows the environment value.
                         // For example, environment value "A" and site URL "A/sub" give "/sub".
                         // Replace removes every occurrence of the value, not just the leading
                         // one.
                         element.Add(new XElement("Text", siteUrl.Replace(environmentValue, "")));
                     }
                 }

            }
              



            
            return element;
        }

        public void Dispose()
        {
            // A second call returns at once, so Dispose is safe to call repeatedly.
            if (_isDisposed)
                return;

            _isDisposed = true;

            if (this.Loader != null)
                Loader = null;

            // The tree is disposed before the field is cleared, because the second check sees the
            // same reference.
            if (this.Treeview != null)
                Treeview.Dispose();

            if (this.Treeview != null)
                this.Treeview = null;

            // Detaches the three helper handlers so that late helper events cannot reach this
            // disposed control.
            if (_helper != null)
            {
                _helper.FinishedLoading -= _finishLoading;
                _helper.ErrorOccured -= _errorOccured;
                _helper.StartloadingFolders -= _startloading;
                _helper = null;
            }

            if (this.soapClient != null)
            {
                // Each stored completion handler is removed only if it was ever created, because a
                // null field means the matching populate method never ran.
                if (this._getSharepointListsPerSitesCompletedEventArgs != null)
                    this.soapClient.getSharepointListsPerSitesCompleted -= _getSharepointListsPerSitesCompletedEventArgs;
                if (this._getSharepointLibrariesPerSitesExcludingDocSetsCompleted != null)
                    this.soapClient.getSharepointLibrariesPerSitesExcludingDocSetsCompleted -= _getSharepointLibrariesPerSitesExcludingDocSetsCompleted;
                if (this._getSharepointLibrariesPerSitesCompleted != null)
                    this.soapClient.getSharepointLibrariesPerSitesCompleted -= _getSharepointLibrariesPerSitesCompleted;
                if (this._getSharepointSitesCompleted != null)
                    this.soapClient.getSharepointSitesCompleted -= _getSharepointSitesCompleted;
                // Removing a new delegate for the same method and instance matches the one added
                // in PopulateFormLibraryTree, because delegates compare by target and method.
                this.soapClient.getSharepointFormLibrariesPerSitesCompleted -= new EventHandler<getSharepointFormLibrariesPerSitesCompletedEventArgs>(buildLibaryTreeview);

            }

        }

        /// <summary>
        /// Completion handler for the site query. An error is either a transport exception or a
        /// result string starting with "&lt;Error&gt;", whose element text is shown as the message.
        /// </summary>
        private void buildTreeView(object sender, getSharepointSitesCompletedEventArgs e)
        {

            TreeViewItemControl currentSite = null;
            XElement element = null;
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    string errorMessage = string.Empty ;
                    if (e.Error != null)
                    errorMessage = e.Error.Message;
                    else
                    {
                        element = XElement.Parse(e.Result);
                        errorMessage = element.Value; 
                    }
                        
                    MainPage.ShowMessage(errorMessage, false);
                }
                else
                {
                    var helper = new SharePointListAndLibraryHelper();
                    // A new helper builds the site tree each time and gets the current and default
                    // URLs, so it can place or select the matching site.
                    helper.BuildSharePointSitesTreeView(e.Result, this.Treeview, this.SharePointUrl, this.DefaultSharePointUrl);
                }


            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);

            }
            finally
            {
                // Runs on success and failure alike, so the animation always stops and loading is
                // marked finished once the site call returns.
                if (Loader != null)
                { 
                    Loader.StopAnimation();
                    _isLoading = false;
                }

                if (currentSite != null)
                    currentSite = null;

                if (element != null)
                    element = null;
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If loading already finished before the control was loaded, the animation and overlay
            // are cleared here, since the earlier stop may have happened before the visuals were
            // ready.
            if (!this._isLoading)
            {
                Loader.StopAnimation();
                this.disableRectangle.Visibility = Visibility.Collapsed;
            }
        }

        private void txtSiteUrl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter reloads the tree matching the browser type, and does not check the URL
                // is valid.
                populateTree();
            }
        }

        /// <summary>
        /// Populate tree and trew call service and refresh tree
        /// </summary>
        private void populateListTree()
        {
            // An empty URL only clears the tree. No service call is made and the loader is not
            // started.
            if (!string.IsNullOrEmpty(SharePointUrl))
            {
                this.disableRectangle.Visibility = Visibility.Visible;
                this.Loader.StartAnimation();
                this.Treeview.Clear();
                // Subscribes on the first call only. Later refreshes reuse the stored handler, so
                // each result is handled once.
                if (this._getSharepointListsPerSitesCompletedEventArgs == null)
                {
                    this._getSharepointListsPerSitesCompletedEventArgs = new EventHandler<getSharepointListsPerSitesCompletedEventArgs>(buildListTreeview);
                    soapClient.getSharepointListsPerSitesCompleted += _getSharepointListsPerSitesCompletedEventArgs;
                }
                soapClient.getSharepointListsPerSitesAsync(SharePointUrl);
            }
            else
            {
                this.Treeview.Clear();
            }
        }

        /// <summary>
        /// Completion handler for the list query. On error the loader and overlay are cleared here.
        /// On success they stay active until the helper raises FinishedLoading or ErrorOccured.
        /// </summary>
        private void buildListTreeview(object sender, getSharepointListsPerSitesCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null || e.Result.StartsWith("<Error>"))
                {
                    if (Loader != null)
                        Loader.StopAnimation();
                    if (disableRectangle != null)
                        disableRectangle.Visibility = Visibility.Collapsed;
                    _isLoading = false;
                    string errorMessage = string.Empty; ;
                    if (e.Error != null)
                        errorMessage = e.Error.Message;
                    else
                    {
                        errorMessage = XElement.Parse(e.Result).Value;
                    }
                        
                    MainPage.ShowMessage(errorMessage, false);
                }
                else
                {
                    // Every successful list result creates a new helper with new handlers. The
                    // previous helper is no longer referenced by this control.
                    _helper = new SharePointListAndLibraryHelper();
                    _startloading = new EventHandler(startLoading);
                    _errorOccured = new EventHandler(errorOccured);
                    _finishLoading = new EventHandler(finishLoading);

                    _helper.StartloadingFolders += _startloading;
                    _helper.ErrorOccured += _errorOccured;
                    _helper.FinishedLoading += _finishLoading;

                    // The helper receives SavedList and SavedFolder so it can reselect the
                    // previously saved node while building the tree.
                    _helper.BuildSharePointTreeview(e.Result, Treeview, SharePointUrl, this.SavedList, this.SavedFolder, this.WebServiceAddressUrl, SharePointListAndLibraryHelper.TreeType.List, ExcludeDocSets);
                }
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
        }
        /// <summary>
        /// Opens the progress animation and disables screen
        /// </summary>
        protected void startLoading(object sender, EventArgs e)
        {
            // Ignored after Dispose, because the helper can raise this after the control is gone.
            if (!_isDisposed)
            {
                if (Loader != null)
                    Loader.StartAnimation();
                if (disableRectangle != null)
                    disableRectangle.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// hides the progress animation and enables screen
        /// </summary>
        protected void errorOccured(object sender, EventArgs e)
        {
            if (!_isDisposed)
            {
                _isLoading = false;
                if (Loader != null)
                    Loader.StopAnimation();
                if (disableRectangle != null)
                    disableRectangle.Visibility = Visibility.Collapsed;

                // The helper passes the error text as the sender, so its string form is shown as
                // the message.
                MainPage.ShowMessage(sender.ToString(), false);
                // The error handler detaches itself after the first error, so later helper errors
                // are not shown until the handler is hooked up again.
                _helper.ErrorOccured -= _errorOccured;
                // Clearing the field lets buildLibaryTreeview attach a fresh error handler on the
                // next library load.
                _errorOccured = null;

                // The empty-data label appears only when the tree is showing and has no items, and
                // is hidden otherwise.
                if (this.Treeview.Items.Count == 0 && this.grdTreeview.Visibility == System.Windows.Visibility.Visible)
                    lblNoDataFields.Visibility = Visibility.Visible;
                else
                    lblNoDataFields.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// hides the progress animation and enables screen
        /// </summary>
        protected void finishLoading(object sender, EventArgs e)
        {
            if (!_isDisposed)
            {
                _isLoading = false;
                if (Loader != null)
                    Loader.StopAnimation();
                if (disableRectangle != null)
                    disableRectangle.Visibility = Visibility.Collapsed;
                // Shows the warning queued by Initialize after the raw SiteUrl fallback, once, at
                // the end of the first completed load.
                if (popEnvironmentWarningMessage)
                {
                    MainPage.ShowMessage(General.Resources.EnvironmentFieldsNotSet, false);
                    popEnvironmentWarningMessage = false;
                }
                if (this.Treeview.Items.Count == 0 && this.grdTreeview.Visibility == System.Windows.Visibility.Visible)
                    lblNoDataFields.Visibility = Visibility.Visible;
                else
                    lblNoDataFields.Visibility = Visibility.Collapsed;
                
            }
        }
        /// <summary>
        /// Populate the tree and trew call service and refresh tree
        /// </summary>
        private void populateLibraryTree()
        {
            if (!string.IsNullOrEmpty(SharePointUrl))
            {
                this.disableRectangle.Visibility = Visibility.Visible;
                this.Loader.StartAnimation();
                this.Treeview.Clear();

                // ExcludeDocSets decides which service operation is called, and each operation has
                // its own stored completion handler.
                if (ExcludeDocSets)
                {
                    if (this._getSharepointLibrariesPerSitesExcludingDocSetsCompleted == null)
                    {
                        this._getSharepointLibrariesPerSitesExcludingDocSetsCompleted = new EventHandler<getSharepointLibrariesPerSitesExcludingDocSetsCompletedEventArgs>(buildLibaryTreeview);
                        soapClient.getSharepointLibrariesPerSitesExcludingDocSetsCompleted += _getSharepointLibrariesPerSitesExcludingDocSetsCompleted;

                    }
                    soapClient.getSharepointLibrariesPerSitesExcludingDocSetsAsync(SharePointUrl);
                }
                else
                {
                    if (this._getSharepointLibrariesPerSitesCompleted == null)
                    {
                        this._getSharepointLibrariesPerSitesCompleted = new EventHandler<getSharepointLibrariesPerSitesCompletedEventArgs>(buildLibaryTreeview);
                        soapClient.getSharepointLibrariesPerSitesCompleted += _getSharepointLibrariesPerSitesCompleted;
                    }
                    soapClient.getSharepointLibrariesPerSitesAsync(SharePointUrl);
                }

            }
            else
            {
                this.Treeview.Clear();
            }
        }

        /// <summary>
        /// Same flow as populateLibraryTree but calls the form-library operation. Its result goes
        /// to the same library tree builder.
        /// </summary>
        private void PopulateFormLibraryTree()
        {
            if (!string.IsNullOrEmpty(SharePointUrl))
            {
                this.disableRectangle.Visibility = Visibility.Visible;
                this.Loader.StartAnimation();
                this.Treeview.Clear();

                if (this._getSharepointFormLibrariesPerSitesCompleted == null)
                {
                    this._getSharepointFormLibrariesPerSitesCompleted = new EventHandler<getSharepointFormLibrariesPerSitesCompletedEventArgs>(buildLibaryTreeview);
                    soapClient.getSharepointFormLibrariesPerSitesCompleted += _getSharepointFormLibrariesPerSitesCompleted;
                }
                soapClient.getSharepointFormLibrariesPerSitesAsync(SharePointUrl);

            }
            else
            {
                this.Treeview.Clear();
            }
        }
        /// <summary>
        /// Shared by the three library completion handlers. It reuses the helper and attaches each
        /// helper handler only if its field is null, so repeated loads do not stack subscriptions.
        /// </summary>
        private void buildLibaryTreeview(Exception asyncException, string  asyncResult)
        {
            try
            {
                if (asyncException != null || asyncResult.StartsWith("<Error>"))
                {
                    string errorMessage = string.Empty;
                    if (asyncException != null)
                        errorMessage = asyncException.Message;
                    else
                    {
                        errorMessage = XElement.Parse(asyncResult).Value;
                    }
                    // On error the overlay is hidden here, because the helper will not raise a
                    // finish event.
                    if (disableRectangle != null)
                        disableRectangle.Visibility = Visibility.Collapsed;

                    MainPage.ShowMessage(errorMessage, false);
                }
                else
                {
                    
                        if (_helper == null)
                        {
                            _helper = new SharePointListAndLibraryHelper();
                        }

                        if (this._startloading == null)
                        {
                            _startloading = new EventHandler(startLoading);
                            _helper.StartloadingFolders += _startloading;
                        }

                        if (this._errorOccured == null)
                        {
                            _errorOccured = new EventHandler(errorOccured);
                            _helper.ErrorOccured += _errorOccured;
                        }

                        if (this._finishLoading == null)
                        {
                            _finishLoading = new EventHandler(finishLoading);
                            _helper.FinishedLoading += _finishLoading;
                        }

                        // Builds the tree as a library tree, with SavedLibrary and SavedFolder
                        // used to reselect the saved node.
                        _helper.BuildSharePointTreeview(asyncResult, this.Treeview, this.SharePointUrl, this.SavedLibrary, this.SavedFolder, this.WebServiceAddressUrl, SharePointListAndLibraryHelper.TreeType.Library, ExcludeDocSets);
                    
                }

            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);

            }
            finally
            {
                // Stops the animation even on success. The helper's StartloadingFolders event can
                // start it again while folders load.
                if (Loader != null)
                {
                    Loader.StopAnimation();
                    _isLoading = false;
                }
                    
            }
        }

        /// <summary>
        /// Adapts the form-library completion arguments to the shared builder.
        /// </summary>
        private void buildLibaryTreeview(object sender, getSharepointFormLibrariesPerSitesCompletedEventArgs e)
        {
            buildLibaryTreeview(e.Error , e.Result);
        }

        private void buildLibaryTreeview(object sender, getSharepointLibrariesPerSitesCompletedEventArgs e)
        {
            buildLibaryTreeview(e.Error, e.Result);
        }

        private void buildLibaryTreeview(object sender, getSharepointLibrariesPerSitesExcludingDocSetsCompletedEventArgs e)
        {
            buildLibaryTreeview(e.Error, e.Result);
        }
        /// <summary>
        /// Make call to the service and populate the treeview
        /// </summary>
        private void populateSiteTree()
        {
            // Unlike the list and library loads, the site load does not show the disabling
            // overlay.
            if (!string.IsNullOrEmpty(SharePointUrl))
            {
                this.Loader.StartAnimation();
                this.Treeview.Clear();

                if (this._getSharepointSitesCompleted  == null)
                {
                    this._getSharepointSitesCompleted = new EventHandler<getSharepointSitesCompletedEventArgs>(buildTreeView);
                    soapClient.getSharepointSitesCompleted += _getSharepointSitesCompleted;
                }
                soapClient.getSharepointSitesAsync(SharePointUrl);
            }
            else
            {
                this.Treeview.Clear();
            }
        }
        /// <summary>
        /// Raised by the second refresh button, which is only visible in text mode, so a host can
        /// react when no tree is shown.
        /// </summary>
        public delegate void RefreshClicked(object sender, EventArgs e);
        public event RefreshClicked refreshClick;

        private void RefreshButton1_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to reload with an invalid URL and tells the user instead, unlike the Enter
            // key path.
            if (!IsValidURL(this.SharePointUrl))         
            {
                MainPage.ShowMessage(General.Resources.SpecifyValidUrl,false);
                return;
            }
            populateTree();
         }

        /// <summary>
        /// Chooses the load method with the same grouping of browser types as Initialize.
        /// NotDefined loads nothing.
        /// </summary>
        private void populateTree()
        {
            switch (SharePointBrowserType)
            {
                        case BrowserType.Sites:
                                populateSiteTree();
                            break;
                        case BrowserType.Libraries:
                        case BrowserType.Document: case BrowserType.DocumentContentOnly: case BrowserType.DocSetNew: case BrowserType.ListItems:
                        case BrowserType.ListItem: case BrowserType.ContextBrowser: case BrowserType.OutputLocation:
                            populateLibraryTree();
                            break;
                        case BrowserType.FormLibraries:
                            PopulateFormLibraryTree();
                            break;

                        case BrowserType.Lists:
                        case BrowserType.List: case BrowserType.MultipleList: case BrowserType.ListBrowser:
                                populateListTree();
                            break;

                        default:
                            break;
                    
                } 
         }
        


        private void RefreshButton2_Click(object sender, RoutedEventArgs e)
        {
            if (refreshClick != null)
            {
                refreshClick(sender, e);
            }
        }

        /// <summary>
        /// check if the url is valid e.g http://google.com
        /// </summary>
        private bool IsValidURL(string urlString)
        {
            Uri validUri;
            if (string.IsNullOrEmpty(urlString) || !Uri.TryCreate(urlString, UriKind.Absolute, out validUri) || validUri == null)
            {
                return false;
            }
            return true;
        }

       
        /// <summary>
        /// traverse tree up get the folders
        /// </summary>
        /// <param name="currentTreeItem"></param>
        /// <returns></returns>
        private string getFoldersFromTree(TreeViewItemControl currentTreeItem)
        {
            // Walks up from the selected node while each node is a Folder element and prepends
            // each name. For example, folder "B" inside folder "A" gives "A/B". A selected
            // non-folder node gives an empty string.
            currentItemfolders = string.Empty;

            while (currentTreeItem.Data is XElement && XElement.Parse(currentTreeItem.Data.ToString()).Name.LocalName == "Folder")
            {
                if (!string.IsNullOrEmpty(currentItemfolders))
                {
                    currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value + "/" + currentItemfolders;
                }
                else
                {
                    currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value;
                }
                currentTreeItem = currentTreeItem.ParentItem;
            }
            return currentItemfolders;
        }

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        /// <summary>
        /// Raised when the tree selection changes or the input mode is toggled, since both change
        /// what List and Library return.
        /// </summary>
        public event System.EventHandler ValueChanged;
        #region IDragDrop Members

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Passes the drag to whichever text box the pointer is over, the site URL box first and
        /// then the list name box. Outside both it returns null.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop dropTargetcontrol = null;

            Point mousePosition = e.GetPosition(this.txtSiteUrl);
            Point mousePosition1 = e.GetPosition(this.txtListName);

            // Bounds are exclusive at the left, right and top edges but inclusive at the bottom
            // edge.
            if (mousePosition.X > 0 && mousePosition.X < this.txtSiteUrl.ActualWidth && mousePosition.Y > 0 && mousePosition.Y <= this.txtSiteUrl.ActualHeight)
            {
                dropTargetcontrol = txtSiteUrl.OnDragOver(dragData, e);
            }
            else if (mousePosition1.X > 0 && mousePosition1.X < this.txtListName.ActualWidth && mousePosition1.Y > 0 && mousePosition1.Y <= this.txtListName.ActualHeight)
            {
                dropTargetcontrol = txtListName.OnDragOver(dragData, e);
            }

            return dropTargetcontrol;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        #endregion

        private void Treeview_SelectionChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(sender, e);
            }
        }


        /// <summary>
        /// Switches between tree mode and text mode. Only tree mode enables the first refresh
        /// button and shows the helper text.
        /// </summary>
        private void ShowHideTreeView(bool ShowTreeView)
        {
            if (ShowTreeView)
            {
                this.grdTreeview.Visibility = Visibility.Visible;
                this.txtListName.Visibility = Visibility.Collapsed;
                this.Treeview.Visibility = Visibility.Visible;
                this.lblHelperText.Visibility = Visibility.Visible;
                RefreshButton1.IsEnabled = true;


            }
            else
            {
                // In text mode no tree load is pending for the user, so the animation and overlay
                // are cleared as well.
                Loader.StopAnimation();
                this.disableRectangle.Visibility = Visibility.Collapsed ;
                this.grdTreeview.Visibility = Visibility.Collapsed;
                this.txtListName.Visibility = Visibility.Visible;
                this.Treeview.Visibility = Visibility.Collapsed;
                this.lblHelperText.Visibility = Visibility.Collapsed;
                RefreshButton1.IsEnabled = false ;

            }
        }


        private void btnToggle_Click(object sender, RoutedEventArgs e)
        {
            // An unchecked toggle returns to tree mode and recomputes the empty-data label. A
            // checked toggle switches to expression input and shows the second refresh button.
            if (!btnToggle.DropDownToggle.IsChecked.Value)
            {
                ShowHideTreeView(true);
                ToggledTextInput = false;
                RefreshButton2.Visibility = Visibility.Collapsed;

                if (this.Treeview.Items.Count == 0 && this.grdTreeview.Visibility == System.Windows.Visibility.Visible)
                    lblNoDataFields.Visibility = Visibility.Visible;
                else
                    lblNoDataFields.Visibility = Visibility.Collapsed;
           
            }
            else
            {
                ShowHideTreeView(false);
                lblNoDataFields.Visibility = Visibility.Collapsed;
                ToggledTextInput = true;
                RefreshButton2.Visibility = Visibility.Visible;
            }
            // Notifies listeners, because switching modes changes where List, Library and their
            // XML come from.
            if (this.ValueChanged != null)
            { 
                this.ValueChanged(sender,e);
            }
        }

        private void cboEvents_Selected(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds the binding used for the SOAP client with the given security mode. Initialize
        /// picks Transport for https and None otherwise.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            var webServiceBinding = new System.ServiceModel.BasicHttpBinding(securityMode);
            //If you see errors when trying to save a design with large expressions / attachments, tweak these values. 
            //FYI a base 64 of an Image(.gif) would be stored as an CDATA element and this is the biggest size string
            //experienced to date.
            webServiceBinding.MaxBufferSize = int.MaxValue;

            //Max size of String OR Number of elements in an array or maximum number of objects in a graph 
            webServiceBinding.MaxReceivedMessageSize = 2147483647;
            // Fixed timeouts of 59 minutes to close, 53 to open, 30 to receive and 21 to send.
            webServiceBinding.CloseTimeout = new TimeSpan(0, 59, 0);
            webServiceBinding.OpenTimeout = new TimeSpan(0, 53, 0);
            webServiceBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
            webServiceBinding.SendTimeout = new TimeSpan(0, 21, 0);
            // The mode was already given to the constructor and is assigned again here, so both
            // settings always agree.
            webServiceBinding.Security.Mode = securityMode;

            return webServiceBinding;
        }

    }
}
