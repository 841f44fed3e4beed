/*
 * Provides the settings page of a document workflow wizard, where the user picks how a process may
 * start (manually, when an item is created, when an item is changed) and defines a folio
 * expression. Initialize restores the checkboxes and folio from previously saved XML, or builds a
 * default folio from the context title when none was saved. GetResultXml writes the same elements
 * back as a rootless fragment that Initialize can read again. CanFinish blocks completion when no
 * start option is chosen, or when an automatic start is combined with any process activity whose
 * users are specified at runtime.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Text;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointDocuments
{
    public partial class MainScreenSettingsPluginControl : UserControl, IPlugin
    {
        #region Event to pass up new results

        public event EventHandler<System.Windows.Input.KeyEventArgs> KeyDown;
  
        #endregion

        #region Setup and create the event handlers

        /// <summary>
        /// Setup the plugin and its captions
        /// </summary>
        public MainScreenSettingsPluginControl()
        {
            
            InitializeComponent();
            this.MainFrame.Text = Resources.DocumentsSettings_Text1;
            this.StartManually.Content = Resources.DocumentsSettings_Text2;
            this.StartCreated.Content = Resources.DocumentsSettings_Text3;
            this.StartChanged.Content = Resources.DocumentsSettings_Text4;
            // These two captions are replaced in Initialize by the folio description and folio
            // name resources.
            this.txtFolioDescription.Text = Resources.DocumentsSettings_Text5;
            this.txtFolio.Text = Resources.DocumentsSettings_Text6;
        }

        #endregion Setup and create the event handlers

        #region Public Methods

        /// <summary>
        /// All of the previously saved settings are loaded into
        /// your plugin.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            // settingsValue stays empty when xmlData is empty, and an empty value skips the
            // default folio further down.
            string settingsValue = string.Empty;
            XDocument settingsXml = null;

            if (xmlData != "")
            {
                // The root element must be named Title, because XDocument.Element returns the root
                // only when its name matches; otherwise it returns null and the .Value access
                // throws.
                settingsXml = XDocument.Parse(xmlData);
                settingsValue = settingsXml.Element("Title").Value;
            }
            this.txtFolio.Text = Resources.FolioName;
            this.txtFolioDescription.Text = Resources.FolioDescription;



            // objectData is a sequence of sibling elements with no root, as written by
            // GetResultXml, so it is wrapped in a root element before parsing. An empty string
            // gives an empty root, and every default below then applies.
            XDocument updatedData = XDocument.Parse("<root>" + objectData + "</root>");

            // Each option uses its saved value when present and otherwise a default: manual start
            // true, created and changed false. Single throws if an element appears more than once,
            // and Boolean.Parse reads the True/False text that GetResultXml writes.
            this.StartManually.IsChecked = (updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartManually").Count() > 0) ?
                Boolean.Parse(updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartManually").Single().Value) :
              true;

            this.StartCreated.IsChecked = (updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartOnItemCreated").Count() > 0) ?
                Boolean.Parse(updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartOnItemCreated").Single().Value) :
              false;

            this.StartChanged.IsChecked = (updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartOnItemChanged").Count() > 0) ?
                Boolean.Parse(updatedData.Root.Elements().Where(tmp => tmp.Name == "AllowStartOnItemChanged").Single().Value) :
              false;
            
            // A saved folio takes precedence: it is restored and the method returns, so the
            // default folio below is built only for settings that never saved one.
            if (updatedData.Root.Elements().Where(tmp => tmp.Name == "Folio").Count() > 0)
            {
                this.Folio.SetValue(updatedData.Root.Element("Folio").Element("Expression"));
                return;
            }
            
            // With no saved folio and a non-empty title, a default folio expression is assembled
            // as XML text and parsed once at the end.
            if(!string.IsNullOrEmpty(settingsValue))
            {
                StringBuilder folioValue = new StringBuilder();

                // The Title element must carry a contextType attribute. When it equals list, the
                // folio refers to the Title column; any other value gives a folio that refers to
                // the document item.
                if (settingsXml.Element("Title").Attribute("contextType").Value == "list")
                {
                    // Serializing an XText escapes markup characters, so a title such as A&B is
                    // embedded as A&amp;B and the assembled string still parses.
                    string title = new XText(settingsValue).ToString();
                    folioValue.Append("<Expression Simple=\"True\" RichText=\"False\" MailTemplate=\"False\"> ");
                    folioValue.Append("<ExpressionField Type=\"template\">");
                    folioValue.Append("<Text>" + title + "</Text>");
                    folioValue.Append("<TemplateName>Title</TemplateName>");
                    folioValue.Append("<Template>System.String~SharePoint.Columns.SmartObjectFieldPart~Title~" + title + "~</Template>");
                    folioValue.Append("<ImageName>Edit16.png</ImageName>");
                    folioValue.Append("</ExpressionField>");
                    folioValue.Append("</Expression>");
                }
                else
                {
                    folioValue.Append("<Expression Simple=\"True\" RichText=\"False\" MailTemplate=\"False\"> ");
                    folioValue.Append("<ExpressionField Type=\"template\">");
                    folioValue.Append("<Text>" + Resources.DocumentName + "</Text>"); 
                    folioValue.Append("<TemplateName>Item</TemplateName>");
                    folioValue.Append("<Template>System.String~DocumentContext~Item~" + Resources.DocumentName +"~Items/Item/Item|/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='Item']|false</Template>");
                    folioValue.Append("<ImageName>DocumentUrl16.png</ImageName>");
                    folioValue.Append("</ExpressionField>");
                    folioValue.Append("</Expression>");
                }

             
                // Parse throws if the assembled text is not well-formed XML; otherwise the element
                // becomes the folio's expression.
                this.Folio.SetValue(XElement.Parse(folioValue.ToString()));
            }
        }

       
        /// <summary>
        /// Can the plugin finish? This method check that all the
        /// selections and options are all valid for the plugin to finish.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            // At least one start option must be checked. IsChecked is a nullable bool, so the
            // comparison with true treats null as unchecked.
            if (StartManually.IsChecked == true || StartCreated.IsChecked == true || StartChanged.IsChecked == true)
            {
               bool valid = true;
                
                // Automatic starts (on create or on change) cannot be combined with an activity
                // whose users are specified at runtime. MainScreenSettingsValidator checks the
                // same rule against saved settings.
                if (StartCreated.IsChecked == true || StartChanged.IsChecked == true)
                {
                    foreach (SourceCode.WebDesigner.Designer.ObjectModel.Activity activity in MainApplicationControl.Process.Activities)
                    {
                        if (activity.SpecifyUsersAtRuntime == true)
                        {
                            // Without showMessage the method returns false at the first offending
                            // activity. With it, the message is shown once and the loop stops.
                            if (showMessage) 
                                MainPage.ShowMessage(Resources.Message_DocumentNonManualStartUsersError, false);
                            else return false;
                            
                            valid = false;
                            break;
                        }
                    }
                }
                
                return valid;
            }
            else
            {
                if (showMessage) 
                    MainPage.ShowMessage(Resources.Message_SelectStartOptions, false);
                
                return false;
            }
        }

        /// <summary>
        /// Returns the xml that is generated by the plugin.
        /// </summary>
        public string GetResultXml()
        {
            StringBuilder result = new StringBuilder();
            // IsChecked.Value requires each checkbox to hold true or false. bool.ToString writes
            // True or False, which Initialize reads back with Boolean.Parse; the output is
            // rootless, e.g.
            // <AllowStartManually>True</AllowStartManually><AllowStartOnItemChanged>False</AllowStartOnItemChanged>...
            result.Append(@"<AllowStartManually>" + this.StartManually.IsChecked.Value.ToString() + @"</AllowStartManually>");
            result.Append(@"<AllowStartOnItemChanged>" + this.StartChanged.IsChecked.Value.ToString() + @"</AllowStartOnItemChanged>");
            result.Append(@"<AllowStartOnItemCreated>" + this.StartCreated.IsChecked.Value.ToString() + @"</AllowStartOnItemCreated>");

            // The folio expression XML is wrapped in a Folio element, matching the
            // Folio/Expression path that Initialize restores from.
            result.Append(@"<Folio>" + this.Folio.GetXml() + @"</Folio>");
            return result.ToString();
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public string ContextBrowserType
        {
            get
            {
                return string.Empty;
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }

        private bool _isDisposed = false;

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        public void Dispose()
        {
            // Dispose only sets the flag that IsDisposed reports.
            _isDisposed = true;
        }

        
        public int HelpId
        {
            get { return 10153; }
        }

        #endregion

        #region Drag and Drop Support

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Dragged data is handed to the folio control, so context fields can be dropped into
            // the folio expression.
            return Folio.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        #endregion Drag and Drop Support

        #region IDragDrop Members

        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {

        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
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
            get { return false; }
        }

        private void StartManually_Checked(object sender, RoutedEventArgs e)
        {
           
        }

        private void StartManually_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// The container must be a WizardContainer; any other object makes the as-cast null, and
        /// the Focus call then throws.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            (wizardContainer as WizardContainer).Focus();
        }

        #endregion IDragDrop Members

        #region IPlugin Members
        #region IPlugin Members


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
        /// All setup in Initialize is synchronous, so the host callback is invoked at once. The
        /// argument must be an OnPluginInitializationCompleted delegate.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        #endregion
        #endregion
    }
}
