/*
 * Hosts a mail-event wizard page that loads an activity's event XML into the embedded mail editor
 * and writes the edited values back. Initialize first decides whether context fields are allowed,
 * by walking the activity's incoming lines back through earlier steps. It then parses the event
 * XML twice: one copy stays in _activityXML for TryFinish's validation lookups, and the other
 * feeds the editor. ApplyToActivity reparses the activity's current XML, adds the IsHTMLTemplate,
 * Attachments, Importance, Cc and Bcc properties when they are absent, and stores the serialized
 * result back on the activity. Drag-and-drop and Enter-key handling are passed on to the mail
 * control and the wizard container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Text;
using System.Diagnostics;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.Designer.Events.MailEvent
{
    public partial class MailEvent : System.Windows.Controls.UserControl, IWizardControl, IEventWizardControl, IDragDrop, IDisposable
    {
        // Fields
        private bool active;
        /// <summary>
        /// Set from the activity's display name in Initialize and returned as PageHeading.
        /// </summary>
        private string activityName = string.Empty;
        /// <summary>
        /// Snapshot of the event XML as Initialize loaded it; TryFinish reads validation rules from
        /// it, so it must be filled before finishing.
        /// </summary>
        private XDocument _activityXML;
        /// <summary>
        /// Visited set for the recursive line walks, compared by reference; each walk creates it at
        /// the start and sets it to null afterwards, so two walks must not overlap.
        /// </summary>
        private List<EventedList<Line>> _dropCheckedLines;
        /// <summary>
        /// Reported through ContextBrowserType; Initialize switches it to "NoContextWizards" when
        /// validateContext returns false, and nothing in this class switches it back.
        /// </summary>
        private string contextBrowser = "Wizards";
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Set by OnClose so that a failing Initialize shows no message once the window has closed.
        /// </summary>
        private bool windowClosed;
        /// <summary>
        /// Size before the last maximize, used by OnPageSizeRestored.
        /// </summary>
        private Size _originalSize;
        private bool _isLoadingLeft;
        private bool _isLoadingRight;
        /// <summary>
        /// Raw From and To values read in Initialize; MailFrom is replaced by a default expression
        /// when empty.
        /// </summary>
        private string MailFrom;
        private string MailTo;
        private bool _isDisposed;
        
        // Methods
        public MailEvent()
        {
            this.InitializeComponent();
        }

        #region IWizardControl Members

        /// <summary>
        /// Returns true only between OnActivated and the next BeforeBack; showMessages is not used.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return this.active;
        }

        /// <summary>
        /// Completion is decided synchronously, so the host does not wait for
        /// BeginAsynchronousIsComplete, which never calls onFinishedMethod.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        /// <summary>
        /// Reparses activity.WizardEventXml rather than _activityXML, so edits are applied to the
        /// activity's current XML. If any of the six lookups below finds no node, the first
        /// assignment to it in the try block throws; the catch shows the message and WizardEventXml
        /// keeps its old value, because it is written only at the end.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {

            XDocument doc = XDocument.Parse(activity.WizardEventXml);
            XElement subject = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='Subject']/Value");
            XElement from = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='From']/Value");
            XElement to = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='To']/Value");
            XElement body = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='Body']/Value");
            XElement ishtmlEmail = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='HTMLEmail']/Value");
            XElement bodyHTML = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='Body']/Html");

            // Adds IsHTMLTemplate with a false value when it is absent, so the lookup that follows
            // always finds a Value node.
            if (MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='IsHTMLTemplate']") == null)
            {
                StringBuilder builderProperty = new StringBuilder();
                builderProperty.Append("     <Property> ");
                builderProperty.Append("         <Name>IsHTMLTemplate</Name> ");
                builderProperty.Append("         <Description>");
                builderProperty.Append(Events.Resources.SendMailIsHtmlTemplatePropDescription);
                builderProperty.Append("         </Description> ");
                builderProperty.Append("         <Type>System.Boolean</Type> ");
                builderProperty.Append("         <Parts /> ");
                builderProperty.Append("         <Value>false</Value> ");
                builderProperty.Append("         <Required>true</Required> ");
                builderProperty.Append("         <Exposed>false</Exposed> ");
                builderProperty.Append("     </Property> ");

                MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties").Add(XElement.Parse(builderProperty.ToString()));
            }

            XElement ishtmlTemplate = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='IsHTMLTemplate']/Value");


            try
            {
                // bool.ToString yields "True" or "False", and the same text is written to the
                // Body's Html node further down.
                ishtmlEmail.Value = this.mailControl.IsHtml.ToString();
                subject.Value = this.mailControl.Subject;
                from.Value = this.mailControl.From;
                to.Value = this.mailControl.To;
                body.Value = this.mailControl.Body;
                // The && short-circuits, so the body is parsed as XML only when it is non-empty
                // and marked HTML; an HTML body that is not a single XML element makes Parse throw
                // into the catch.
                if (!string.IsNullOrEmpty(this.mailControl.Body)
                    && mailControl.IsHtml && XElement.Parse(this.mailControl.Body).Attribute("MailTemplate") != null)
                {
                    // The template flag comes from the MailTemplate attribute on the body's root
                    // element and is lowercased, so "False" is stored as "false".
                    ishtmlTemplate.Value = XElement.Parse(this.mailControl.Body).Attribute("MailTemplate").Value.ToLower();
                }
                else
                {
                    ishtmlTemplate.Value = "false";
                }
                bodyHTML.Value = this.mailControl.IsHtml.ToString();
                // These optional nodes are found with XPathSelectElement and are null when the
                // property does not exist yet.
                XElement ccHtml = doc.XPathSelectElement("/Event/EventItemProperties/Property[Name='Cc']/Value");
                XElement bccHtml = doc.XPathSelectElement("/Event/EventItemProperties/Property[Name='Bcc']/Value");
                XElement properties = doc.XPathSelectElement("/Event/EventItemProperties");
                XElement importance = doc.XPathSelectElement("/Event/EventItemProperties/Property[Name='Importance']/Value");
                XElement attachment = doc.XPathSelectElement("/Event/EventItemProperties/Property[Name='Attachments']/Value");

                // An existing Attachments node is overwritten even with an empty string; a new
                // property is created only when there is attachment text.
                if (attachment != null)
                {
                    attachment.Value = this.mailControl.Attachment;
                }
                else if (this.mailControl.Attachment != "")
                {
                    // The new property is built with a fixed set of child elements, with the
                    // attachment text as its Value.
                    XElement newAttachementProp = new XElement("Property");
                    newAttachementProp.Add(new XElement("Name", "Attachments"));
                    newAttachementProp.Add(new XElement("Type", "Custom"));
                    newAttachementProp.Add(new XElement("Assembly", "SourceCode.WebDesigner.DynamicProperty, Version=4.0.0.0 , Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"));
                    newAttachementProp.Add(new XElement("Object", "SourceCode.WebDesigner.DynamicProperty.Methods"));
                    newAttachementProp.Add(new XElement("ExecuteMethod", "CreateMailAttachment"));
                    newAttachementProp.Add(new XElement("Parts"));
                    newAttachementProp.Add(new XElement("Value", this.mailControl.Attachment));
                    newAttachementProp.Add(new XElement("IsXmlField", "1"));
                    properties.Add(newAttachementProp);
                }

                // Unlike the other optional properties, Importance is always written, and is
                // created when missing even if the priority was never changed.
                if (importance != null)
                {
                    importance.Value = this.mailControl.Priority.ToString();
                }
                else
                {
                    XElement newImportanceProp = new XElement("Property");
                    newImportanceProp.Add(new XElement("Name", "Importance"));
                    newImportanceProp.Add(new XElement("Type", "System.Int32"));
                    newImportanceProp.Add(new XElement("Parts"));
                    newImportanceProp.Add(new XElement("Value", this.mailControl.Priority));
                    properties.Add(newImportanceProp);
                }

                // Cc and Bcc follow the Attachments rule: overwrite when the node exists, add a
                // new property only for non-empty text.
                if (ccHtml != null)
                {
                    ccHtml.Value = this.mailControl.Cc;
                }
                else if (this.mailControl.Cc != "")
                {
                    XElement newCCProp = new XElement("Property");
                    newCCProp.Add(new XElement("Name", "Cc"));
                    newCCProp.Add(new XElement("Type", "SourceCode.Workflow.Authoring.K2Field"));
                    newCCProp.Add(new XElement("Parts", "SourceCode.Workflow.Design.ValueTypePart"));
                    newCCProp.Add(new XElement("Value", this.mailControl.Cc));
                    properties.Add(newCCProp);
                }

                if (bccHtml != null)
                {
                    bccHtml.Value = this.mailControl.Bcc;
                }
                else if (this.mailControl.Bcc != "")
                {
                    XElement newBccProp = new XElement("Property");
                    newBccProp.Add(new XElement("Name", "Bcc"));
                    newBccProp.Add(new XElement("Type", "SourceCode.Workflow.Authoring.K2Field"));
                    newBccProp.Add(new XElement("Parts", "SourceCode.Workflow.Design.ValueTypePart"));
                    newBccProp.Add(new XElement("Value", this.mailControl.Bcc));
                    properties.Add(newBccProp);
                }

                // Reached only when every step above succeeded, so the activity gets either all of
                // the edits or none.
                activity.WizardEventXml = doc.ToString();

            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {

                // Clearing these locals leaves doc and the activity unchanged.
                ishtmlEmail = null;
                subject = null;
                from = null;
                to = null;
                body = null;
                bodyHTML = null;
                ishtmlTemplate = null;

            }
        }

        /// <summary>
        /// Returns false when the current context is blocked by an earlier step. A missing or
        /// duplicated ContextType makes Single throw; with no catch here, the exception reaches
        /// Initialize's catch, which shows it and skips loading the editor.
        /// </summary>
        bool validateContext(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            string contextType = string.Empty;
            Dictionary<string, string> oCollPlaceHolders = null;
            General general = new General();
            XDocument oWizardInputData = null;
            string isShowAllFields = string.Empty;
            try
            {
                oWizardInputData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                contextType = oWizardInputData.Root.Elements("Property").Elements().Single(tmp => (tmp.Name == "Name" && tmp.Value == "ContextType")).Parent.Element("Value").Value;
                // Without a ListId property, every context is allowed. The ListId value is taken
                // with its braces stripped, so "{ab-12}" becomes "ab-12".
                if (oWizardInputData.Root.Elements("Property").Elements().Count(tmp => (tmp.Name == "Name" && tmp.Value == "ListId")) > 0)
                {
                    isShowAllFields = oWizardInputData.Root.Elements("Property").Elements().Single(tmp => (tmp.Name == "Name" && tmp.Value == "ListId")).Parent.Element("Value").Value.Replace("{", "").Replace("}", "");


                    // In a document context, any upstream step whose event name is in the
                    // NoContextWizardsAllowedAfterDocuments list blocks context fields.
                    if (contextType == "document")
                    {
                        if (checkIfActivitiesExists(activity.FromLines, XDocument.Parse(activity.WizardEventXml)).Count > 0)
                        {
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        // In any other context, the block applies only when an upstream list
                        // step's RequiredInternalEventDataValue, with braces stripped, equals this
                        // ListId.
                        oCollPlaceHolders = noContextAllowAfter(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                        if (oCollPlaceHolders.ContainsKey(isShowAllFields))
                        {
                            return false;
                        }
                        return true;
                    }
                }
                return true;
            }
            finally
            {
                if (oCollPlaceHolders != null)
                    oCollPlaceHolders = null;
                if (general != null)
                    general = null;
                if (oWizardInputData != null)
                    oWizardInputData = null;
            }
        }

        /// <summary>
        /// Reads the pipe-separated event names from
        /// EventPageDetails/NoContextWizardsAllowedAfterDocuments and collects the matching
        /// upstream steps, keyed by step Name without braces and mapped to DisplayName. Returns an
        /// empty dictionary when that element is absent; Single throws if EventPageDetails is
        /// missing or repeated.
        /// </summary>
        internal Dictionary<string, string> checkIfActivitiesExists(EventedList<Line> lines, XDocument doc)
        {
            _dropCheckedLines = new List<EventedList<Line>>();
            IEnumerable<System.Xml.Linq.XElement> oElement = null;
            Dictionary<string, string> oCollPlaceHolders = null;
            try
            {
                oElement = doc.Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements();
                oCollPlaceHolders = new Dictionary<string, string>();
                string strRequiredEventname = string.Empty;

                if (oElement.Count(tmp => tmp.Name == "NoContextWizardsAllowedAfterDocuments") > 0)
                {
                    strRequiredEventname = oElement.Single(tmp => tmp.Name == "NoContextWizardsAllowedAfterDocuments").Value;
                    checkIfActivitiesExistsChilds(lines, strRequiredEventname, ref oCollPlaceHolders);
                    _dropCheckedLines.Clear();
                    _dropCheckedLines = null;
                }

                return oCollPlaceHolders;
            }
            finally
            {
                // Clears only local references; the dictionary already chosen as the return value
                // is still returned.
                if (_dropCheckedLines != null)
                    _dropCheckedLines = null;
                if (oElement != null)
                    oElement = null;
                if (oCollPlaceHolders != null)
                    oCollPlaceHolders = null;
            }
        }

        /// <summary>
        /// Depth-first walk backwards through each step's FromLines. Skipping a line collection
        /// already visited stops cycles and repeated branches. Names match ignoring case under the
        /// current culture; with requiredEvent "A|B", a step named "b" matches the second entry.
        /// </summary>
        private void checkIfActivitiesExistsChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list)
        {
            if (_dropCheckedLines.Contains(lines))
                return;
            _dropCheckedLines.Add(lines);

            for (int i = 0; i < lines.Count; i++)
            {
                string[] strSplitEvent = requiredEvent.Split('|');
                for (int cnt = 0; cnt < strSplitEvent.GetUpperBound(0) + 1; cnt++)
                {
                    if (string.Compare(lines[i].From.WizardEventName, strSplitEvent[cnt], StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // A matching step reached along more than one path is recorded once, as
                        // in the list walk, which also checks the key before adding.
                        if (!list.ContainsKey(lines[i].From.Name.ToString().Replace("{", "").Replace("}", "")))
                            list.Add(lines[i].From.Name.ToString().Replace("{", "").Replace("}", ""), lines[i].From.DisplayName);
                    }
                }
                // Recurses after checking the step itself, so predecessors at every depth are
                // examined.
                checkIfActivitiesExistsChilds(lines[i].From.FromLines, requiredEvent, ref list);
            }
        }

        /// <summary>
        /// Same walk as checkIfActivitiesExists, but it uses the NoContextWizardsAllowedAfterLists
        /// entry. The dictionary key is the matched step's RequiredInternalEventDataValue rather
        /// than its name, which lets validateContext compare it with ListId.
        /// </summary>
        internal Dictionary<string, string> noContextAllowAfter(EventedList<Line> lines, XDocument doc)
        {
            IEnumerable<System.Xml.Linq.XElement> oElement = null;
            Dictionary<string, string> oCollPlaceHolders = null;
            try
            {
                _dropCheckedLines = new List<EventedList<Line>>();
                oElement = doc.Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements();
                oCollPlaceHolders = new Dictionary<string, string>();

                string strRequiredEventname = string.Empty;

                if (oElement.Count(tmp => tmp.Name == "NoContextWizardsAllowedAfterLists") > 0)
                {
                    strRequiredEventname = oElement.Single(tmp => tmp.Name == "NoContextWizardsAllowedAfterLists").Value;
                    noContextAllowAfterChilds(lines, strRequiredEventname, ref oCollPlaceHolders);
                    _dropCheckedLines.Clear();
                    _dropCheckedLines = null;
                }

                return oCollPlaceHolders;
            }
            finally
            {
                if (oElement != null)
                    oElement = null;
                if (oCollPlaceHolders != null)
                    oCollPlaceHolders = null;
                if (_dropCheckedLines != null)
                    _dropCheckedLines = null;
            }
        }

        private void noContextAllowAfterChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list)
        {
            if (_dropCheckedLines.Contains(lines))
                return;
            _dropCheckedLines.Add(lines);
            for (int i = 0; i < lines.Count; i++)
            {
                string[] strSplitEvent = requiredEvent.Split('|');
                string name = string.Empty;
                for (int cnt = 0; cnt < strSplitEvent.GetUpperBound(0) + 1; cnt++)
                {
                    if (string.Compare(lines[i].From.WizardEventName, strSplitEvent[cnt], StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // Each matched step's own event XML must contain exactly one
                        // EventPageDetails holding exactly one RequiredInternalEventDataValue,
                        // otherwise Single throws.
                        name = XDocument.Parse(lines[i].From.WizardEventXml).Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements().Single(tmp => tmp.Name == "RequiredInternalEventDataValue").Value;
                        if (!list.ContainsKey(name.Replace("{", "").Replace("}", "")))
                        {
                            list.Add(name.ToString().Replace("{", "").Replace("}", ""), lines[i].From.DisplayName);
                        }
                    }
                }
                noContextAllowAfterChilds(lines[i].From.FromLines, requiredEvent, ref list);
            }
        }

        /// <summary>
        /// Must run before OnActivated or any Enter key press, since both dereference
        /// _wizardContainer.
        /// </summary>
        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
            this._wizardContainer.SetSearchResultProperty("Email");
            this._wizardContainer.SetUserSearchDefaults(false, false, false, false);
        }

        /// <summary>
        /// Marks the page complete, then has the container re-check its buttons now that IsComplete
        /// returns true.
        /// </summary>
        public void OnActivated()
        {
            this.active = true;
            this._wizardContainer.CheckButtons();
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get
            {
                return Events.Resources.WizardStepHeading;
            }
        }

        public string PageHeading
        {
            get
            {
                return activityName;
            }
        }

        /// <summary>
        /// Together with RequiredWidth, requests a fixed 637 by 400 page.
        /// </summary>
        public double RequiredHeight
        {
            get
            {
                return 400;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return 637;
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool RequiresIcon
        {
            get
            {
                return true;
            }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return true;
            }
        }

        public bool BeforeNext()
        {
            return true;
        }

        /// <summary>
        /// Clears completion so that going back leaves IsComplete false until the page is activated
        /// again.
        /// </summary>
        public bool BeforeBack()
        {
            active = false;
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Collects every validator message into one string; an empty string means all checks
        /// passed. The From and To property nodes must exist in _activityXML or the lookup throws.
        /// Each call passes the property's parent, the EventItemProperties element, together with
        /// the edited value.
        /// </summary>
        public bool TryFinish()
        {
            StringBuilder sbErrors = new StringBuilder();
            Validation oValidations = new Validation();

            try
            {
                // These lookups read the XML loaded by Initialize, not the edited values, so Cc
                // and Bcc are checked only when the matching property node already existed at load
                // time; one that finishing adds carries no validation rule.
                sbErrors.Append(oValidations.validateProperties(MainApplication.SelectSingleNode(this._activityXML.Root, "/Event/EventItemProperties/Property[Name='From']").Parent, mailControl.From, Events.Resources.MailRequiredFrom));
                sbErrors.Append(oValidations.validateProperties(MainApplication.SelectSingleNode(this._activityXML.Root, "/Event/EventItemProperties/Property[Name='To']").Parent, mailControl.To, Events.Resources.MailRequiredTo));

                if (mailControl.Cc != "" && MainApplication.SelectSingleNode(this._activityXML.Root, "/Event/EventItemProperties/Property[Name='Cc']") != null)
                    sbErrors.Append(oValidations.validateProperties(MainApplication.SelectSingleNode(this._activityXML.Root, "/Event/EventItemProperties/Property[Name='Cc']").Parent, mailControl.Cc, ""));
                if (mailControl.Bcc != "" && MainApplication.SelectSingleNode(this._activityXML.Root, "/Event/EventItemProperties/Property[Name='Bcc']") != null)
                    sbErrors.Append(oValidations.validateProperties(MainApplication.SelectSingleNode(this._activityXML.Root, "/Event/EventItemProperties/Property[Name='Bcc']").Parent, mailControl.Bcc, ""));
                sbErrors.Append(oValidations.validateFromEmailCount(mailControl.From));

                // Any message at all blocks finishing, and all messages are shown together in one
                // dialog.
                if (sbErrors.Length > 0)
                {
                    MainPage.ShowMessage(sbErrors.ToString(), false);
                    return false;
                }

                return true;
            }
            finally
            {
                if (sbErrors != null)
                    sbErrors = null;
                if (oValidations != null)
                    oValidations = null;
            }
        }

        /// <summary>
        /// Always reports the origin; assignments are ignored.
        /// </summary>
        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {
            }
        }

        public void OnClose()
        {
            this.windowClosed = true;
        }

        #endregion

        #region IContextBrowserContainer Members
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reflects the outcome of validateContext in Initialize.
        /// </summary>
        public string ContextBrowserType
        {
            get
            {
                return this.contextBrowser;
            }
        }

        public string ContextBrowserHeading
        {
            get
            {
                return "";
            }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        #endregion

        #region IIsMinMaxButtonEnabled Members

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = true;
            }
        }

        #endregion

        #region IMinimizableWizardPage Members

        /// <summary>
        /// Saves the current size before resizing so that OnPageSizeRestored can return to it;
        /// restoring expects a prior maximize.
        /// </summary>
        public void OnPageSizeMaximized(Size newSize)
        {
            this._originalSize = new Size(this.Width, this.Height);
            this.Height = newSize.Height;
            this.Width = newSize.Width;
        }

        public void OnPageSizeRestored()
        {
            this.Height = this._originalSize.Height;
            this.Width = this._originalSize.Width;
        }
        #endregion
        

        public int HelpId
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// The page is fully set up within Initialize, so the host is told at once that
        /// initialization has finished.
        /// </summary>
        public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            
        }

        /// <summary>
        /// Raises both message size limits to int.MaxValue and sets the close, open, receive and
        /// send timeouts to 59, 53, 30 and 21 minutes. The finally clears only the local variable;
        /// the binding itself is returned.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {

            System.ServiceModel.BasicHttpBinding oBinding = new System.ServiceModel.BasicHttpBinding(securityMode);
            try
            {
                oBinding.MaxBufferSize = int.MaxValue;
                oBinding.MaxReceivedMessageSize = int.MaxValue;
                oBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                oBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                oBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                oBinding.SendTimeout = new TimeSpan(0, 21, 0);
                oBinding.Security.Mode = securityMode;
                return oBinding;
            }
            finally
            {
                if (oBinding != null)
                    oBinding = null;
            }
        }

        /// <summary>
        /// Validates the context first, then fills the editor from the event XML. Any exception,
        /// including a missing Subject, From, To, Body or HTMLEmail node, is caught and shown
        /// unless the window has closed, and the editor is then left partly filled.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument doc = null;

            try
            {
                if (!validateContext(activity))
                {
                    contextBrowser = "NoContextWizards";
                }
                activityName = activity.DisplayName;
                // The first parse is kept for TryFinish; the second one is read here.
                _activityXML = XDocument.Parse(activity.WizardEventXml);
                doc = XDocument.Parse(activity.WizardEventXml);
                string subject = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='Subject']/Value").Value;
                this.MailFrom = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='From']/Value").Value;
                this.MailTo = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='To']/Value").Value;
                string body = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='Body']/Value").Value;
                string ishtmlEmail = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property[Name='HTMLEmail']/Value").Value;


                // The optional properties come from the kept copy and are copied into the editor
                // only when present, so missing ones leave the editor's own defaults.
                XElement Bcc = _activityXML.XPathSelectElement("/Event/EventItemProperties/Property[Name='Bcc']/Value");
                XElement Cc = _activityXML.XPathSelectElement("/Event/EventItemProperties/Property[Name='Cc']/Value");
                XElement Importance = _activityXML.XPathSelectElement("/Event/EventItemProperties/Property[Name='Importance']/Value");
                XElement Attachment = _activityXML.XPathSelectElement("/Event/EventItemProperties/Property[Name='Attachments']/Value");
                if (Bcc != null)
                    mailControl.Bcc = Bcc.Value;
                if (Cc != null)
                    mailControl.Cc = Cc.Value;
                if (Importance != null)
                    mailControl.Priority = Importance.Value;
                if(Attachment != null)
                    mailControl.Attachment = Attachment.Value;
                // An empty HTMLEmail keeps the editor's current setting. Boolean.Parse accepts
                // "True" or "false" in any case and throws on any other text.
                if (ishtmlEmail != string.Empty)
                {
                    mailControl.IsHtml = Boolean.Parse(ishtmlEmail);
                }

                // An empty From is replaced by the default expression built below, before the
                // editor receives it.
                if (string.IsNullOrEmpty(MailFrom))
                {
                    CreateDefaultFromField();
                }
                mailControl.Body = body;
                mailControl.Subject = subject;
                mailControl.From = MailFrom;
                mailControl.To = MailTo.Trim();
                // Called after every value has been assigned, so the editor updates its UI from
                // the complete state.
                mailControl.CheckUIStatus();
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }

                if (doc != null)
                    doc = null;
            }
        }

        /// <summary>
        /// Builds an Expression element holding one template field that refers to the environment's
        /// From Address setting, with its display text taken from resources. The serialized element
        /// becomes MailFrom and then the editor's From value.
        /// </summary>
        private void CreateDefaultFromField()
        {
            string fromName = "From Address";
            XElement exp = new XElement("Expression");
            exp.Add(new XAttribute("Simple", "true"));
            exp.Add(new XAttribute("Name", ""));
            exp.Add(new XAttribute("ReturnType", ""));
            exp.Add(new XAttribute("RichText", "False"));
            exp.Add(new XAttribute("MailTemplate", "False"));
            exp.Add(new XElement("Default", ""));

            XElement expField = new XElement("ExpressionField");
            expField.Add(new XAttribute("Type", "template"));
            expField.Add(new XElement("Text", Events.Resources.MailDefaultFromAddress));
            expField.Add(new XElement("TemplateName", fromName));
            expField.Add(new XElement("Template", "System.String~EnvironmentFields~" + fromName + "~" + fromName + "~SourceCode.Workflow.Design.EnvironmentSettings.SMTPField|SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"));
            expField.Add(new XElement("ImageName", "EnvironmentField16.png"));
            expField.Add(new XElement("DesigntimeValue", ""));
            exp.Add(expField);

            MailFrom = exp.ToString();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Marks the page disposed, disposes the mail editor and drops the references to it and to
        /// the loaded XML.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            mailControl.Dispose();
            
            if (mailControl != null)
                mailControl = null;
            if (_activityXML != null)
                _activityXML = null;
        }
        #endregion

        #region IDragDropCallback Members

        /// <summary>
        /// Called when we drag data over this client
        /// </summary>
        /// <param name="dragdata">Data dragged over the client</param>
        /// <param name="e">Mouse event args</param>
        /// <returns>IDropTarget of the client over which this client was dragged</returns>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // The mail control decides which of its inner parts, if any, accepts the drag.
            return mailControl.OnDragOver(dragData, e);
        }

        /// <summary>
        /// Called when we drag leave this client
        /// </summary>
        /// <param name="dragdata">Data associated with the drag</param>
        /// <param name="e">Mouse event args</param>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Called when we drop the data on this client
        /// </summary>
        /// <param name="dragData">Drag data</param>
        /// <param name="e">Mouse event args</param>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            mailControl.OnDrop(dragData, e);
        }
        #endregion

        /// <summary>
        /// Enter moves the wizard to the next page unless a multiline field has focus, so that line
        /// breaks can still be typed in fields such as the body.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if(!mailControl.MultilineFocussed && e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        private void mailControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Same rule as UserControl_KeyDown, for key events raised by the mail control.
            if (!mailControl.MultilineFocussed && e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
    }
}
