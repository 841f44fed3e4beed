/*
 * Lets a user configure a step that writes content into a named content control of a referenced
 * document, taking that content from text, another referenced document or a list. Initialize reads
 * the activity's WizardEventXml and the host's InputData, restores the chosen source and its
 * inputs, and fills the two field combo boxes. The radio button handlers then keep
 * selectedUpdateDocFrom and the visible input panel in step. TryFinish checks that the chosen
 * source's input, the output field and the content control name are all filled. ApplyToActivity
 * writes the choices back into the same XML. Initialize must run before the other two, because
 * they read the controls and the selectedUpdateDocFrom value it sets up.
 */
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;


namespace SourceCode.WebDesigner.Designer.Events.WDE.UpdateDocumentContentControl
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// TEXT, REFERENCEDDOCUMENT and LIST are the values stored in the SourceLocationType
        /// property of the event XML. They are also the keys used for selectedUpdateDocFrom and
        /// SetStackPanel.
        /// </summary>
        private const string TEXT = "Text";
        private const string REFERENCEDDOCUMENT = "ItemReference";
        private const string LIST = "List";

        /// <summary>
        /// Set by OnClose, and by Initialize when duplicate field labels cancel the wizard. While
        /// it is true, exceptions caught in Initialize and ApplyToActivity are dropped without
        /// showing a message.
        /// </summary>
        bool windowClosed = false;

        public string activityName = string.Empty;       
        public string outputContentControlName = string.Empty;   
        /// <summary>
        /// Holds the current source choice as one of the three constants. Initialize and the radio
        /// button handlers write it. TryFinish and ApplyToActivity read it to decide which input is
        /// checked and saved.
        /// </summary>
        public string selectedUpdateDocFrom = string.Empty;
        /// <summary>
        /// Raw SourceLocationType read from the XML. Initialize treats an empty or unrecognised
        /// value as TEXT.
        /// </summary>
        public string sourceSelected = string.Empty;
        public string sourceItemReferenceFieldName = string.Empty;
        public string outputReferenceFieldName = string.Empty;
        /// <summary>
        /// Returned by ContextBrowserType. Initialize sets it to "Wizards", and changes it to
        /// "NoContextWizards" when WFIProcessField is among the not-allowed keys.
        /// </summary>
        string contextBrowser = string.Empty;
        public string savedList = string.Empty;
        public string currentListName = string.Empty;
        string SharePointUrl = string.Empty;
        string fromText = string.Empty;
        string siteUrl = string.Empty;
        string currentDocName = string.Empty;

        private WizardContainer _wizardContainer;
        /// <summary>
        /// Stays false until OnActivated runs, so IsComplete reports false before the page has been
        /// activated.
        /// </summary>
        private bool _isComplete = false;
        bool _isDisposed;

        #region UI Component Variables
        XDocument docSitesXML;
        #endregion

        public bool isBack = false;
        public bool ListSelectionChanged = false;

        public Page1()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returning false tells the host that no asynchronous completion check is needed, and
        /// BeginAsynchronousIsComplete does nothing.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }
        #region Public Code
        /// <summary>
        /// get Help ans index number
        /// </summary>
        public int HelpId { get { return -1; } }
        /// <summary>
        /// get required content browsertype
        /// </summary>
        public bool ShowDataFieldsInContextBrowser { get { return true; } }
        /// <summary>
        /// get required content browser trype
        /// </summary>
        public bool ShowReferenceFieldsInContextBrowser { get { return true; } }
        /// <summary>
        /// minimum or maximize property of wizard
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = false;
            }
        }
        /// <summary>
        /// maximize the frame
        /// </summary>
        /// <param name="newSize"></param>
        public void OnPageSizeMaximized(Size newSize)
        {
            //Not required now
        }
        /// <summary>
        /// restore the frame if already full screen
        /// </summary>
        public void OnPageSizeRestored()
        {
            //Not required now
        }
        /// <summary>
        /// return required property is there/done or not
        /// </summary>
        /// <param name="showMessages"></param>
        /// <returns></returns>
        public bool IsComplete(bool showMessages)
        {
            // The inputs are not looked at here; the required fields are checked in TryFinish.
            return _isComplete;
        }
        /// <summary>
        /// set the object selected properties to current activity
        /// </summary>
        /// <param name="activity"></param>
        public void ApplyToActivity(Activity activity)
        {
            XDocument siteXmlDoc = null;
            XElement ControlItemSourceText = null;
            XElement ControlItemOutputContentControlName = null;
            XElement ControlItemSourceLocationType = null;
            XElement ControlItemOutputLocationType = null;
            XElement ControlItemOutputItemReferenceFieldName = null;
            XElement ControlItemSourceListName = null;

            try
            {
                // The stored XML is parsed again here. Only the properties below are changed, and
                // everything else in WizardEventXml is kept as it was.
                siteXmlDoc = XDocument.Parse(activity.WizardEventXml);

                var eventItemProperty = from _prop in siteXmlDoc.Root.Element("EventItemProperties").Elements()
                                        select _prop;
                // Each Single call throws if the Property with that Name is missing or appears
                // more than once. The catch below then shows the message, and
                // activity.WizardEventXml stays unchanged because it is only assigned at the very
                // end.
                ControlItemSourceText = eventItemProperty.Single(tmp => tmp.Element("Name").Value == "SourceText").Element("Value");
                ControlItemOutputContentControlName = eventItemProperty.Single(tmp => tmp.Element("Name").Value == "OutputContentControlName").Element("Value");
                ControlItemSourceLocationType = eventItemProperty.Single(tmp => tmp.Element("Name").Value == "SourceLocationType").Element("Value");
                ControlItemOutputLocationType = eventItemProperty.Single(tmp => tmp.Element("Name").Value == "OutputLocationType").Element("Value");
                // Unlike the others, OutputItemReferenceField keeps its value in a FieldName child
                // rather than in Value.
                ControlItemOutputItemReferenceFieldName = eventItemProperty.Single(tmp => tmp.Element("Name").Value == "OutputItemReferenceField").Element("FieldName");
                ControlItemSourceListName = eventItemProperty.Single(tmp => tmp.Element("Name").Value == "SourceList").Element("Value");
               
                // For any source other than a referenced document, the FieldName child of
                // SourceItemReferenceField is removed. This keeps a reference left over from an
                // earlier choice out of the saved XML.
                if (selectedUpdateDocFrom != REFERENCEDDOCUMENT)
                {
                    if (eventItemProperty.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName") != null)
                    {
                        eventItemProperty.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName").Remove();
                    }
                }
             
                switch (selectedUpdateDocFrom)
                {
                    case TEXT:
                        {
                            // Text and List inputs are saved as the XML that the expression
                            // editors return, which Initialize later parses back with
                            // XElement.Parse.
                            ControlItemSourceLocationType.Value = TEXT;
                            ControlItemSourceText.Value = TextTxt.GetXml();
                            break;
                        }
                    case REFERENCEDDOCUMENT:
                        {
                            ControlItemSourceLocationType.Value = REFERENCEDDOCUMENT;
                            // The FieldName child is created on demand, because an earlier save
                            // with another source may have removed it.
                            if (eventItemProperty.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName") == null)
                            {
                                eventItemProperty.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Add(new XElement("FieldName"));
                            }

                            // The key of the chosen field (SelectedItemData) is stored, not its
                            // display label. TryFinish reports a null selection as a missing
                            // field; if the selection is null here, ToString throws and the catch
                            // shows the message.
                            eventItemProperty.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName").Value = RefDocCbo.SelectedItemData.ToString();
                            break;
                        }
                    case LIST:
                        {
                            ControlItemSourceLocationType.Value = LIST;
                            ControlItemSourceListName.Value = ListTxt.GetXml();
                            break;
                        }
                    // Unknown source values are saved as TEXT, but unlike the TEXT case,
                    // SourceText is not rewritten.
                    default: { ControlItemSourceLocationType.Value = TEXT; break; }
                }
                // The output is always a referenced document. The chosen field's key is stored,
                // and OutputLocationType is set to REFERENCEDDOCUMENT whatever the source is.
                ControlItemOutputItemReferenceFieldName.Value = RefDocIntoCbo.SelectedItemData.ToString();
                ControlItemOutputLocationType.Value = REFERENCEDDOCUMENT;
                ControlItemOutputContentControlName.Value = ContentControlNameTxt.GetXml();                
                // Assigned only after every step above has succeeded, so a failure anywhere leaves
                // the activity's XML as it was.
                activity.WizardEventXml = siteXmlDoc.ToString();
            }
            catch (Exception exc)
            {
                // Once OnClose has run or Initialize has cancelled the wizard, errors are not
                // shown.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(exc.Message, false);
                }
            }
            finally
            {
                if (siteXmlDoc != null)
                {
                    siteXmlDoc = null;
                }
                if (ControlItemSourceText != null)
                {
                    ControlItemSourceText = null;
                }
                if (ControlItemOutputContentControlName != null)
                {
                    ControlItemOutputContentControlName = null;
                }
                if (ControlItemSourceLocationType != null)
                {
                    ControlItemSourceLocationType = null;
                }
                if (ControlItemOutputLocationType != null)
                {
                    ControlItemOutputLocationType = null;
                }
                if (ControlItemOutputItemReferenceFieldName != null)
                {
                    ControlItemOutputItemReferenceFieldName = null;
                }
            }
        }
        /// <summary>
        /// set wizard container from mvc
        /// </summary>
        /// <param name="wizardContainer"></param>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            // Kept so that Initialize can cancel the wizard through InvokeCancel when it finds
            // duplicate field labels. Initialize relies on this having been called first.
            _wizardContainer = wizardContainer;
        }
        /// <summary>
        /// method from multipage start point
        /// </summary>
        public void OnActivated()
        {
            // Marks the page complete as soon as it is activated; any input problems are reported
            // later by TryFinish.
            this._isComplete = true;
        }
        /// <summary>
        /// method is  from multipage end
        /// </summary>
        public void OnDeactivated()
        {
        }
        /// <summary>
        /// get title of content summary heading
        /// </summary>
        public string PageTitle
        {
            get { return WDE.Resources.WizardStepHeading; }
        }
        /// <summary>
        /// get heading of page content
        /// </summary>
        public string PageHeading
        {
            // Shows the activity's DisplayName captured in Initialize; it is empty before
            // Initialize runs.
            get { return this.activityName; }
        }
        /// <summary>
        /// get required height of wizard
        /// </summary>
        public double RequiredHeight
        {
            get
            {
                // Fixed page size requested from the host: 558 wide by 235 high.
                return 235.0;
            }
        }
        /// <summary>
        /// get required width of wizard
        /// </summary>
        public double RequiredWidth
        {
            get
            {
                return 558.0;
            }
        }
        /// <summary>
        /// get required content browsertype
        /// </summary>
        public bool RequiresContextBrowser { get { return true; } }
        /// <summary>
        /// get required content browser trype
        /// </summary>
        public bool RequiresIcon { get { return true; } }
        /// <summary>
        /// get required content browser trype
        /// </summary>
        public bool RequiresUsersSearch { get { return false; } }
        /// <summary>
        /// override next method
        /// </summary>
        /// <returns></returns>
        public bool BeforeNext()
        {
            return true;
        }
        /// <summary>
        /// override backclick mehtod
        /// </summary>
        /// <returns></returns>
        public bool BeforeBack()
        {
            return true;
        }
        /// <summary>
        /// override "AllowNext" mehtod
        /// </summary>
        /// <returns></returns>
        public bool ForceAllowNextButton()
        {
            return false;
        }
        /// <summary>
        /// override "ForceAllowBackButton" mehtod
        /// </summary>
        /// <returns></returns>
        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// call try finish method to finish up the wizard
        /// </summary>
        /// <returns></returns>
        public bool TryFinish()
        {
            // Collects one line for each missing field, so every problem is reported in a single
            // message instead of stopping at the first one.
            StringBuilder msgBuilder = new StringBuilder();

            try
            {
                // Only the input for the chosen source is checked. The default branch checks
                // TextTxt, matching the TEXT fallback used by Initialize and ApplyToActivity.
                switch (selectedUpdateDocFrom)
                {
                    case TEXT:
                        {
                            if (TextTxt.IsEmpty())
                            {
                                // The {0} in MessageRequiredField is filled by plain string
                                // replacement, not string.Format, so any other braces in the
                                // resource text are left as they are.
                                msgBuilder.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.Text.ToString()) + Environment.NewLine);
                            }
                            break;
                        }

                    case REFERENCEDDOCUMENT:
                        {
                            if (RefDocCbo.SelectedItemData == null)
                            {
                                msgBuilder.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.ReferencedDocument.ToString()) + Environment.NewLine);
                            }
                            break;
                        }
                    case LIST:
                        {
                            if (ListTxt.IsEmpty())
                            {
                                msgBuilder.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.List.ToString()) + Environment.NewLine);
                            }
                            break;
                        }
                    default:
                        {
                            if (TextTxt.IsEmpty())
                            {
                                msgBuilder.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.Text.ToString()) + Environment.NewLine);
                            }
                            break;
                        }
                }
                // The output field is required whatever the source is.
                if (RefDocIntoCbo.SelectedItemData == null)
                {
                    msgBuilder.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.ReferencedDocument.ToString()) + Environment.NewLine);
                }
                if (ContentControlNameTxt.IsEmpty())
                {
                    msgBuilder.Append(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.ContentControlName.ToString()) + Environment.NewLine);
                }                      
                // Any line appended means failure. For example, an empty content control name plus
                // no output field gives two lines in one message, and the method returns false.
                if (msgBuilder.Length > 0)
                {
                    MainPage.ShowMessage(msgBuilder.ToString(), false);
                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                // Any exception during checking is shown and counted as not finished.
                MainPage.ShowMessage(exc.Message, false);
                return false;
            }
        }
        /// <summary>
        /// Gets or sets the location of this activity in the Designer surface
        /// </summary>
        public Point Location
        {
            // Location is not tracked: get returns a new Point (0,0) and set ignores the value.
            get { return new Point(); }
            set { }
        }

        /// <summary>
        /// wizard closed
        /// </summary>
        public void OnClose()
        {
            // Only sets the flag; errors raised later in Initialize or ApplyToActivity are then
            // not shown.
            windowClosed = true;
        }

        /// <summary>
        /// use to check whether slverlight drag drop is in use or not
        /// </summary>
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }
        /// <summary>
        /// to get the context browser type
        /// </summary>
        public string ContextBrowserType
        {
            get { return contextBrowser; }
        }
        /// <summary>
        /// used to get context browser headline
        /// </summary>
        public string ContextBrowserHeading
        {
            get { return ""; }
        }
        /// <summary>
        /// set drag panel
        /// </summary>
        /// <param name="panel"></param>
        public void SetDragPanel(Panel panel)
        {
            //Not required now
        }

        /// <summary>
        /// make wizard container initilized from mvc
        /// </summary>
        /// <param name="onInitializationCompleted"></param>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Reports initialization as finished at once, on the calling thread.
            onInitializationCompleted(this);
        }
        /// <summary>
        /// used in multipage start here
        /// </summary>
        /// <param name="eventWizardPages"></param>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Builds a BasicHttpBinding with int.MaxValue buffer and message-size limits. The timeouts
        /// are 59 minutes for close, 53 for open, 30 for receive and 21 for send.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding binding = null;
            try
            {
                binding = new BasicHttpBinding(securityMode);
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                binding.CloseTimeout = new TimeSpan(0, 59, 00);
                binding.OpenTimeout = new TimeSpan(0, 53, 00);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 00);
                binding.SendTimeout = new TimeSpan(0, 21, 00);
                // Sets the same securityMode that was already passed to the constructor.
                binding.Security.Mode = securityMode;
                return binding;
            }
            finally
            {
                // Only the local variable is cleared here; the return value was already taken, so
                // the caller still receives the binding.
                if (binding != null)
                {
                    binding = null;
                }
            }
        }

        /// <summary>
        /// initialize all controls on wizard and set the value
        /// </summary>
        /// <param name="process"></param>
        /// <param name="activity"></param>
        public void Initialize(Process process, Activity activity)
        {
            XDocument eventXmlDoc = null;
            XDocument inputXmlDoc = null;
            Dictionary<string, string> eventWithXpath = new Dictionary<string, string>();
            Dictionary<string, string> eventWithXpathSorted = null;
            string contextType = string.Empty;

            try
            {
                // Each of the three expression editors takes a system.string expression and
                // accepts extended string drag-drop from the context browser.
                ContentControlNameTxt.ExpressionType = "system.string";
                ContentControlNameTxt.EnableExtendedStringDragDrop();
                ListTxt.ExpressionType = "system.string";
                ListTxt.EnableExtendedStringDragDrop();
                TextTxt.ExpressionType = "system.string";
                TextTxt.EnableExtendedStringDragDrop();
                // Default context browser type, which may change to "NoContextWizards" at the end
                // of this method.
                this.contextBrowser = "Wizards";
                this.frameControl.Text = WDE.Resources.UpdateDocumentContentControlPage1HelperText;
                this.FromText.Text = WDE.Resources.From;
                this.TextRdb.Content = WDE.Resources.Text;
                this.RefDocRdb.Content = WDE.Resources.ReferencedDocument;
                this.ListRdb.Content = WDE.Resources.List;
                this.IntoText.Text = WDE.Resources.Into;
                this.RefDocIntoText.Text = WDE.Resources.ReferencedDocument;
                this.ContentControlNameText.Text = WDE.Resources.ContentControlName;
                this.activityName = activity.DisplayName;
                
                // InputData is read as a list of Property elements with Name and Value children.
                // ContextType is always read from it, and ListName is read when the context is a
                // document.
                inputXmlDoc = XDocument.Parse(MainApplicationControl.InputData);
                eventXmlDoc = XDocument.Parse(activity.WizardEventXml);
                // Single throws if the ContextType property is missing or repeated. Initialize
                // then ends in the catch with the controls only partly filled.
                contextType = inputXmlDoc.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Single().Parent.Element("Value").Value;
                // Each SelectSingleNode(...).Value expects its node to exist. Only
                // SourceItemReferenceField/FieldName is checked for null first, because
                // ApplyToActivity removes it when the source is not a referenced document.
                fromText = MainApplication.SelectSingleNode(eventXmlDoc.Root, "/Event/EventItemProperties/Property[Name='SourceText']/Value").Value.ToString();              
                outputContentControlName = MainApplication.SelectSingleNode(eventXmlDoc.Root, "/Event/EventItemProperties/Property[Name='OutputContentControlName']/Value").Value.ToString();

                sourceSelected = MainApplication.SelectSingleNode(eventXmlDoc.Root, "/Event/EventItemProperties/Property[Name='SourceLocationType']/Value").Value.ToString();
                if (MainApplication.SelectSingleNode(eventXmlDoc.Root, "/Event/EventItemProperties/Property[Name='SourceItemReferenceField']/FieldName") != null)
                {
                    sourceItemReferenceFieldName = MainApplication.SelectSingleNode(eventXmlDoc.Root, "/Event/EventItemProperties/Property[Name='SourceItemReferenceField']/FieldName").Value.ToString();
                }
                outputReferenceFieldName = MainApplication.SelectSingleNode(eventXmlDoc.Root, "/Event/EventItemProperties/Property[Name='OutputItemReferenceField']/FieldName").Value.ToString();
                string sourceList = MainApplication.SelectSingleNode(eventXmlDoc.Root, "/Event/EventItemProperties/Property[Name='SourceList']/Value").Value.ToString();
                
                // Restores the radio choice and shows its panel. Stored Text and List values are
                // XML fragments that are parsed back into the editors, and empty strings leave the
                // editors blank.
                switch (sourceSelected)
                {
                    case TEXT:
                        {
                            this.TextRdb.IsChecked = true;
                            if (!string.IsNullOrEmpty(fromText))
                            {
                                TextTxt.SetValue(XElement.Parse(fromText));
                            }
                            SetStackPanel(TEXT);
                            selectedUpdateDocFrom = TEXT;
                            break;
                        }
                    case REFERENCEDDOCUMENT:
                        {
                            // The reference field itself is selected further down, once RefDocCbo
                            // has been filled.
                            this.RefDocRdb.IsChecked = true;
                            SetStackPanel(REFERENCEDDOCUMENT);
                            selectedUpdateDocFrom = REFERENCEDDOCUMENT;
                            break;
                        }
                    case LIST:
                        {
                            this.ListRdb.IsChecked = true;
                            if (!string.IsNullOrEmpty(sourceList))
                            {
                                ListTxt.SetValue(XElement.Parse(sourceList));
                            }
                            SetStackPanel(LIST);
                            selectedUpdateDocFrom = LIST;
                            break;
                        }
                    default:
                        {
                            this.TextRdb.IsChecked = true;
                            if (!string.IsNullOrEmpty(fromText))
                            {
                                TextTxt.SetValue(XElement.Parse(fromText));
                            }
                            SetStackPanel(TEXT);
                            selectedUpdateDocFrom = TEXT;
                            break;
                        }
                }                
                if (!string.IsNullOrEmpty(outputContentControlName))
                {
                    ContentControlNameTxt.SetValue(XElement.Parse(outputContentControlName));
                }
                
                General generalInstance = new General();
                // In a document context, the current document is offered as an extra field under
                // the key WFIProcessField. Its name comes from ListName with the braces removed,
                // so "{Invoices}" becomes "Invoices".
                if (String.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
                {
                    currentDocName = inputXmlDoc.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Single().Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    eventWithXpath.Add("WFIProcessField", WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName));
                }
                 
                // GetRelatedContentFields is given the dictionary, including any WFIProcessField
                // entry already added. Its return value replaces the dictionary and becomes the
                // source of both combo boxes.
                eventWithXpath = generalInstance.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, eventWithXpath);

                Dictionary<string, string> NotAllowedAfterInternal = null; ;
                // Keys in NotAllowedAfterInternal are left out of the combo boxes. A
                // WFIProcessField key in this set also changes the default selections and the
                // context browser type below.
                NotAllowedAfterInternal = generalInstance.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));

                // Records the entries already added, and is used here only to spot repeated
                // labels.
                eventWithXpathSorted = new Dictionary<string, string> { };
                // Both combo boxes get the same items, with the label shown and the key as data.
                // Two keys with the same label count as a duplicate. In that case a message is
                // shown unless the window is closed, the wizard is cancelled through
                // _wizardContainer, windowClosed is set, and filling stops, so the boxes keep only
                // the items added so far.
                foreach (KeyValuePair<string, string> tempEntry in eventWithXpath)
                {
                    if (!NotAllowedAfterInternal.ContainsKey(tempEntry.Key.ToString()))
                    {
                        if (!eventWithXpathSorted.ContainsValue(tempEntry.Value))
                        {
                            RefDocIntoCbo.AddItem(tempEntry.Value, tempEntry.Key);
                            RefDocCbo.AddItem(tempEntry.Value, tempEntry.Key);
                            eventWithXpathSorted.Add(tempEntry.Key, tempEntry.Value);
                        }
                        else
                        {
                            // Show a warning if we find duplicates...
                            if (!windowClosed)
                            {
                                MainPage.ShowMessage(WDE.Resources.DuplicateStepNamesNotAllowed, false);
                            }
                            _wizardContainer.InvokeCancel();
                            windowClosed = true;
                            break;
                        }
                    }
                }
               
                // Choosing the output field: a saved key comes first. Otherwise, in a document
                // context where WFIProcessField is allowed, the current document is preselected;
                // failing that, the first item is. With no items, nothing is selected and
                // TryFinish reports the field as missing.
                if (!string.IsNullOrEmpty(outputReferenceFieldName))
                {
                    RefDocIntoCbo.SelectedItemData = outputReferenceFieldName;
                    RefDocIntoCbo.Select();
                }
                else
                {
                    if (RefDocIntoCbo.ItemCount > 0)
                    {
                        if (!NotAllowedAfterInternal.ContainsKey("WFIProcessField") && string.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
                        {
                            RefDocIntoCbo.SelectedItemData = "WFIProcessField";
                            RefDocIntoCbo.Select();
                        }
                        else
                        {
                            RefDocIntoCbo.SelectFirst();
                            RefDocIntoCbo.Select();
                        }
                    }
                }
                // The source reference field is chosen in the same order, starting from the saved
                // SourceItemReferenceField key.
                if (!string.IsNullOrEmpty(sourceItemReferenceFieldName))
                {
                    RefDocCbo.SelectedItemData = sourceItemReferenceFieldName;
                    RefDocCbo.Select();
                }
                else
                {
                    if (RefDocCbo.ItemCount > 0)
                    {
                        if (!NotAllowedAfterInternal.ContainsKey("WFIProcessField") && string.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
                        {
                            RefDocCbo.SelectedItemData = "WFIProcessField";
                            RefDocCbo.Select();
                        }
                        else
                        {
                            RefDocCbo.SelectFirst();
                            RefDocCbo.Select();
                        }
                    }
                }
                // When WFIProcessField is not allowed, the host is asked for a different context
                // browser type through ContextBrowserType.
                if (NotAllowedAfterInternal.ContainsKey("WFIProcessField"))
                {
                    contextBrowser = "NoContextWizards";
                }
            }
            catch (Exception exc)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(exc.Message, false);
                }
            }
            finally
            {
                if (inputXmlDoc != null)
                {
                    inputXmlDoc = null;
                }
                if (eventXmlDoc != null)
                {
                    eventXmlDoc = null;
                }
            }
        }

        /// <summary>
        /// property to get the disposed wizard
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        /// <summary>
        /// dispose the object
        /// </summary>
        public void Dispose()
        {
            // Only marks the page as disposed and drops the docSitesXML reference; no controls are
            // released here.
            _isDisposed = true;
            if (docSitesXML != null)
            {
                docSitesXML = null;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
         
        }

        /// <summary>
        /// Each radio handler keeps selectedUpdateDocFrom and the visible panel in step, so the
        /// choice on screen is the one TryFinish checks and ApplyToActivity saves.
        /// </summary>
        private void RefDocRdb_Checked(object sender, RoutedEventArgs e)
        {
            SetStackPanel(REFERENCEDDOCUMENT);
            selectedUpdateDocFrom = REFERENCEDDOCUMENT;
        }
        private void ListRdb_Checked(object sender, RoutedEventArgs e)
        {
            SetStackPanel(LIST);
            selectedUpdateDocFrom = LIST;
        }
        private void TextRdb_Checked(object sender, RoutedEventArgs e)
        {
            SetStackPanel(TEXT);
            selectedUpdateDocFrom = TEXT;
        }
        /// <summary>
        /// Shows exactly one of the three input panels, and an unknown name shows the Text panel.
        /// Only the Text case checks that TextStackPanel exists; the other cases expect all three
        /// panels to be present.
        /// </summary>
        private void SetStackPanel(string stackPanelName)
        {
            switch (stackPanelName)
            {
                case TEXT:
                    {
                        if (TextStackPanel != null)
                        {
                            TextStackPanel.Visibility = Visibility.Visible;
                            RefDocStackPanel.Visibility = Visibility.Collapsed;
                            ListStackPanel.Visibility = Visibility.Collapsed;
                        }
                        break;
                    }
                case REFERENCEDDOCUMENT:
                    {
                        TextStackPanel.Visibility = Visibility.Collapsed;
                        RefDocStackPanel.Visibility = Visibility.Visible;
                        ListStackPanel.Visibility = Visibility.Collapsed;
                        break;
                    }
                case LIST:
                    {
                        TextStackPanel.Visibility = Visibility.Collapsed;
                        RefDocStackPanel.Visibility = Visibility.Collapsed;
                        ListStackPanel.Visibility = Visibility.Visible;
                        break;
                    }
                default: { TextStackPanel.Visibility = Visibility.Visible; RefDocStackPanel.Visibility = Visibility.Collapsed; ListStackPanel.Visibility = Visibility.Collapsed; break; }
            }
        }

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
            // left empty intentionally
        }

        /// <summary>
        /// Asks ControlDragOverHelper about the List, Text and content control name editors in that
        /// order, and returns the first non-null result. It returns null when none of them gives
        /// one. The combo boxes are never offered as drop targets.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop results = null;
            results = ControlDragOverHelper.ControlDragOver(ListTxt, dragData, e);
            if (results != null)
            {
                return results;
            }
            results = ControlDragOverHelper.ControlDragOver(TextTxt, dragData, e);
            if (results != null)
            {
                return results;
            }
            results = ControlDragOverHelper.ControlDragOver(ContentControlNameTxt, dragData, e);
            return results;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            // left empty intentionally
        }


        #endregion
        #endregion
    }
}
