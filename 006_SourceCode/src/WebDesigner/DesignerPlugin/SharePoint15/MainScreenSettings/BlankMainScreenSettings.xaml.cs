/*
 * Provides a wizard page for the SharePoint 2013 blank main screen settings, whose only editable
 * value is a folio expression. The constructor reads the list SmartObject names, title property
 * and two flags from the application's input XML and picks the SmartObject method name. Initialize
 * restores a saved folio and syncs item references. When the control loads, a default folio built
 * from the title field fills the box unless a saved one was restored. GetResultXml writes the
 * folio plus fixed manual settings, and drag-over only admits SmartObject item references onto the
 * folio box.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows;
using System.Xml.Linq;
using System.Text;
using System.Xml.XPath;
using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Helpers;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings
{
    public partial class BlankMainScreenSettings : UserControl, IExtendedPlugin, IPlugin
    {
        public event EventHandler<KeyEventArgs> KeyDown;

        private WizardContainer _wizardContainer;
        private readonly string _listSmartObjectSystemName = string.Empty;
        private readonly string _listSmartObjectDisplayName = string.Empty;
        private bool _isDocLib = false;
        private bool _isSharePoint2013Enabled = false;
        private readonly string _titlePropertyDisplayName = string.Empty;
        /// <summary>
        /// Method name used for item references and the default folio; it stays Load unless
        /// SharePoint 2013 processing is enabled, in which case the constructor replaces it.
        /// </summary>
        string SmartObjectMethodName = "Load";
        private const string ListSmartObjectMethodName = "GetListItem";
        private const string DocSmartObjectMethodName = "GetDocumentById";
        private const string ListSmartObjectMethodNameType = "read";
        private const string ItemReferenceType = "SmartObjectItem";
        private const string ItemReferenceCurrentItem = "CurrentItem";

        /// <summary>
        /// Set only when Initialize finds a saved Folio, so that UserControlLoaded keeps that folio
        /// instead of writing the default one.
        /// </summary>
        private bool FolioSet = false; 

        public BlankMainScreenSettings()
        {
            InitializeComponent();

            XDocument inputData = XDocument.Parse(MainApplicationControl.InputData);
                       
                // Each lookup's null check only covers a Property that has no Value child; the
                // field then keeps its empty or false default.
                var sourceLocation = inputData.XPathSelectElement("InputData/Property[Name='ListSmartObjectSystemName']").Element("Value");

                if (sourceLocation != null)
                {
                    _listSmartObjectSystemName = sourceLocation.Value;
                }

                var listSmartObjectDisplayName = inputData.XPathSelectElement("InputData/Property[Name='ListSmartObjectDisplayName']").Element("Value");

                if (listSmartObjectDisplayName != null)
                {
                    _listSmartObjectDisplayName = listSmartObjectDisplayName.Value.ToString();
                }

                var isSharePoint2013ProcessEnabled = inputData.XPathSelectElement("InputData/Property[Name='IsSharepoint2013ProcessEnabled']").Element("Value");

                if (isSharePoint2013ProcessEnabled != null)
                {
                    // bool.Parse accepts only true or false text, in any letter case, and throws
                    // on anything else, including an empty Value.
                    _isSharePoint2013Enabled = bool.Parse(isSharePoint2013ProcessEnabled.Value);
                }

                var isDocLib = inputData.XPathSelectElement("InputData/Property[Name='IsDocLib']").Element("Value");

                if (isDocLib != null)
                {
                    _isDocLib = bool.Parse(isDocLib.Value);
                }

                var listSmartObjectTitleName = inputData.XPathSelectElement("InputData/Property[Name='ListSmartObjectTitleName']").Element("Value");

                if (listSmartObjectTitleName != null)
                {
                    _titlePropertyDisplayName = listSmartObjectTitleName.Value.ToString();
                }

                if (_isSharePoint2013Enabled)
                {
                    // For example, with SharePoint 2013 enabled and IsDocLib true the method
                    // becomes GetDocumentById; enabled with IsDocLib false gives GetListItem;
                    // disabled keeps Load.
                    SmartObjectMethodName = _isDocLib ? DocSmartObjectMethodName : ListSmartObjectMethodName;
                }
            
        }
        #region IPlugin Members


        public void Initialize(string xmlData, string objectData)
        {

            lblFolio.Text = Properties.Resources.FolioLabel;
            folioFrame.Text = Properties.Resources.FolioDescription;

            // Wrapping the text in a root element lets objectData hold zero or several sibling
            // elements and still parse; an empty string gives an empty root.
            var element = XElement.Parse("<root>" + objectData + "</root>");

            if(element.Elements().Count(tmp=> tmp.Name == "Folio") > 0 )
            {
                FolioSet = true;
                // The Folio element's text content is itself XML, so it is parsed a second time
                // before being given to the folio box.
                txtFolio.SetValue(XElement.Parse(element.Element("Folio").Value)); 
            }

            var helper = new ItemReferences();

            // Registers the list item reference with the method name chosen in the constructor;
            // this runs on every Initialize call, whether or not a folio was restored.
            helper.SyncProcessItemReferences(_listSmartObjectSystemName, ItemReferenceType, _listSmartObjectDisplayName, _isDocLib, SmartObjectMethodName, ListSmartObjectMethodNameType, null, null, false); 
        }

        public bool CanFinish(bool showMessage)
        {
            // No validation is done here, so the page can always finish.
            return true;
        }

        public string GetResultXml()
        {
            StringBuilder b = new StringBuilder();

            // The result is two XML fragments concatenated with no enclosing root element.
            b.Append(new XElement("Folio", txtFolio.GetXml()));
            b.Append(Helpers.General.ReturnSharePoint15ManualSettings());

            return b.ToString();
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            if (_wizardContainer != null)
                {
                    // _wizardContainer stays null until SetWizardContainer is called, hence the
                    // guard before loading the context browser.
                    _wizardContainer.ContextBrowser.LoadContextBrowser("NoContextBrowserType", false, true, "");
                }
                // The default folio is only written when a title property name was supplied and no
                // saved folio was restored; document libraries use the LinkFilename field, lists
                // use the Title field.
                if (!String.IsNullOrEmpty(_titlePropertyDisplayName) && !FolioSet )
                {                    
                    string field = _isDocLib ? "LinkFilename" : "Title";                  
                    XElement folio = Helpers.General.DefaultFolio(_listSmartObjectSystemName, _listSmartObjectDisplayName, SmartObjectMethodName, ListSmartObjectMethodNameType, field, _titlePropertyDisplayName);
                    txtFolio.SetValue(folio);
                }
            }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public string ContextBrowserType
        {
            get { return "NoContextBrowserType"; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
            //DO NOTHING

        }

        public void OnPageSizeRestored()
        {
            //NOTHING
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            //DO NOTHING
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
            //DO NOTHING
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
            //DO NOTHING
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false ; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false ; }
        }

        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            OnPluginInitializationCompleted url = (onInitializationCompleted as OnPluginInitializationCompleted);
            // Anything that is not an OnPluginInitializationCompleted delegate, including null, is
            // ignored; otherwise the host is called back at once, because this page has no
            // asynchronous setup.
            if (url != null) url();
        }
    


        public int HelpId { get { return -1; } }

        private bool _isDisposed;
        
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            // Only marks the page as disposed; nothing else is released here.
            _isDisposed = true;
        }

        #endregion

        #region IExtendedPlugin Members

        public bool BeforeBack()
        {
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

        public void Initialize(Activity activity)
        {

        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public bool TryFinish()
        {
            return true;
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop item = null;
            Point point = e.GetPosition(txtFolio);
            // A drop target is returned only for a ContextRuleTemplate whose ContextType matches
            // SmartObjectItem, ignoring case. The pointer, measured from the folio box's origin,
            // must also have X strictly between 0 and ActualWidth and Y above 0 up to
            // ActualHeight; otherwise the result is null.
            if (((point.X > 0) && (point.X < ActualWidth)) && (((point.Y > 0) && (point.Y <= ActualHeight)) && (dragData is ContextRuleTemplate) && String.Equals(((ContextRuleTemplate)dragData).ContextType, ItemReferenceType, StringComparison.OrdinalIgnoreCase)))
            {
                item = txtFolio.OnDragOver(dragData, e);
            }
            return item;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion
    }
}
