/*
 * Wizard page for editing the folio expression of an event activity, stored as text in the Source
 * Value node of the activity's WizardEventXml. Initialize first checks the activities upstream of
 * this one to pick the context browser, then loads the saved value into the txtFolio expression
 * box. ApplyToActivity writes the box's XML back to the same node, and TryFinish refuses to finish
 * while the box is empty. The upstream check walks FromLines recursively, using the
 * _dropCheckedLines field as a visited set that each scan recreates and then drops. Drag-over goes
 * to txtFolio, and Enter advances the wizard through the container given to SetWizardContainer.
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
using System.Windows.Shapes;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.ServiceModel;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using SourceCode.WebDesigner.DesignerPlugin.General;
using System.ServiceModel.Channels;
using System.Net.NetworkInformation;
using System.ComponentModel;

namespace SourceCode.WebDesigner.Designer.Events.SetFolio
{
    public partial class SetFolio : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
    {
        #region declaration
        /// <summary>
        /// Returned as PageHeading; Initialize fills it from the activity's DisplayName, so it is
        /// empty until then.
        /// </summary>
        private string activityName = string.Empty;
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizardContainer;
        public bool IsBack = false;
        /// <summary>
        /// Set by OnClose; once true, Initialize no longer shows error messages, so failures after
        /// the page closes stay silent.
        /// </summary>
        private bool windowClosed = false;
        public Activity _activity;
        /// <summary>
        /// Visited set of FromLines collections shared by both upstream scans; each scan creates it
        /// fresh and sets it back to null afterwards, so it is non-null only while a scan runs.
        /// </summary>
        private List<EventedList<Line>> _dropCheckedLines = null;
        private bool _isLoading = false;
        /// <summary>
        /// Returned by ContextBrowserType; Initialize switches it to "NoContextWizards" when
        /// validateContext rejects the current context.
        /// </summary>
        private string contextBrowser = "Wizards";
        public bool selectionChanged = false;
        private bool _isDisposed;
        #endregion
        #region constructors
        public SetFolio()
        {
            InitializeComponent();
        }
        #endregion

        #region IWizardControl Members
        /// <summary>
        /// No asynchronous completion check exists here: this returns false and
        /// BeginAsynchronousIsComplete has an empty body.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        #region IWizardControl Members

        /// <summary>
        /// Accepts any state; the empty-folio check is done in TryFinish instead.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Writes the expression box's XML text into the Source Value node. WizardEventXml is
        /// reassigned only after that node has been updated, so a parse or lookup exception leaves
        /// the stored XML untouched and is shown as a message instead of being rethrown.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            XElement folioFilter = null;
            XDocument doc = null;
            try
            {
                doc = XDocument.Parse(activity.WizardEventXml);
                folioFilter = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='Source']/Value");
                // Stored as text; Initialize later reparses it with XElement.Parse, so the round
                // trip loads only if GetXml returns a single well-formed element.
                folioFilter.Value = txtFolio.GetXml();

                activity.WizardEventXml = doc.ToString();
            }
            catch (Exception ex)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (folioFilter != null)
                {
                    folioFilter = null;
                }

                if (doc != null)
                {
                    doc = null;
                }
            }
        }

        #endregion

        #region IWizardControlEvents Members
        /// <summary>
        /// Must run before either Enter key handler fires, because both call InvokeNext on this
        /// container.
        /// </summary>
        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }


        public string PageTitle
        {
            // The title comes from a resource shared by the event pages, not from the activity;
            // the activity name is shown through PageHeading.
            get { return global::SourceCode.WebDesigner.Designer.Events.Resources.WizardStepHeading; }
        }


        public string PageHeading
        {
            get
            {
                return this.activityName;
            }
        }


        public double RequiredHeight
        {
            get { return 299; }
        }

        public double RequiredWidth
        {
            get { return 558; }
        }


        public bool RequiresContextBrowser
        {
            get { return true; }
        }


        public bool RequiresIcon
        {
            get { return true; }
        }


        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public bool BeforeNext()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                return false;
            }
        }

        public bool BeforeBack()
        {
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


        /// <summary>
        /// Blocks finishing while txtFolio holds no expression; the "{0}" placeholder in the
        /// required-field message is replaced with the folio field description before it is shown.
        /// </summary>
        public bool TryFinish()
        {
            if (this.txtFolio.IsEmpty())
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.Designer.Events.Resources.MessageRequiredField.Replace("{0}", global::SourceCode.WebDesigner.Designer.Events.Resources.FolioFieldDescription), false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads always give default(Point), which is (0,0), and assigned values are discarded.
        /// </summary>
        public Point Location
        {
            get { return default(Point); }
            set { }
        }


        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }


        /// <summary>
        /// Only records the close; the flag is read by the error handler in Initialize.
        /// </summary>
        public void OnClose()
        {
            this.windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        /// <summary>
        /// "Wizards" by default, or "NoContextWizards" after Initialize has found the context
        /// incompatible with an upstream activity.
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


        /// <summary>
        /// Always reads false; assigning a value does not change what later reads return.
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


        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        #endregion

        #region IEventWizardControl Members

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Initialization is synchronous, so the callback runs immediately with this page, before
        /// the method returns.
        /// </summary>
        public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// The supplied page list is ignored; this page does not coordinate with other pages.
        /// </summary>
        public void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// validateContext runs first, so contextBrowser is decided even if the folio XML later
        /// fails to load. Every step sits in one try, so a failure stops the remaining label and
        /// txtFolio setup. Errors are shown unless OnClose has already run.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            XElement folioFilter = null;
            XDocument activityDoc = null;
            try
            {
                // validateContext has no catch of its own; its parse and Single() exceptions land
                // in this method's catch.
                if (!validateContext(activity))
                    contextBrowser = "NoContextWizards";

                activityDoc = XDocument.Parse(activity.WizardEventXml);
                folioFilter = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                    activityDoc.Root,
                    "/Event/EventItemProperties/Property/Property[Name='Source']/Value");


                this.lblFolio.Text = global::SourceCode.WebDesigner.Designer.Events.Resources.FolioFieldDescription;

                // An empty Value means no folio has been saved yet, and the box stays blank.
                // Otherwise the text must parse as a single XML element, or the catch reports the
                // error.
                if (!string.IsNullOrEmpty(folioFilter.Value))
                {
                    txtFolio.SetValue(XElement.Parse(folioFilter.Value));
                }
                this.txtPage1Field.Text = global::SourceCode.WebDesigner.Designer.Events.Resources.FolioFieldName;
                this.txtPage1Value.Text = global::SourceCode.WebDesigner.Designer.Events.Resources.FolioFieldValue;
                this.txtPage1Header.Text = global::SourceCode.WebDesigner.Designer.Events.Resources.FolioFiedHeader;
                activityName = activity.DisplayName;
                // These three calls let txtFolio accept extended string drag-drop and set both its
                // expression type and its parent type to system.string.
                txtFolio.EnableExtendedStringDragDrop();
                txtFolio.ExpressionType = "system.string";
                txtFolio.SetParentType("system.string", true);
            }
            catch (Exception ex)
            {
                if (!this.windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (folioFilter != null)
                {
                    folioFilter = null;
                }
            }
        }

        /// <summary>
        /// Returns true when context wizards may be offered. It reads ContextType, and ListId if
        /// present, from the application's InputData; without a ListId it returns true. In a
        /// "document" context it returns false if any upstream activity matches
        /// NoContextWizardsAllowedAfterDocuments. In any other context it returns false only if the
        /// ListId matches the RequiredInternalEventDataValue of an upstream activity that matches
        /// NoContextWizardsAllowedAfterLists.
        /// </summary>
        private bool validateContext(Activity activity)
        {
            string contextType = string.Empty;
            General genClass = new General();
            XDocument inputDoc = null;
            string contextListGuid = string.Empty;
            Dictionary<string, string> activities = null;
            try
            {
                inputDoc = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);
                // Single() throws unless exactly one Property is named "ContextType", so InputData
                // without one makes the whole Initialize call end in its catch.
                contextType = inputDoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                // The count check guards the Single() below, which still throws if ListId appears
                // more than once.
                if (inputDoc.Root.Elements("Property").Elements().Count(tmp => tmp.Name == "Name" && tmp.Value == "ListId") > 0)
                {
                    // Braces are stripped so the value compares equal to keys built the same way
                    // by noContextAllowAfterChilds; for example "{AB-12}" becomes "AB-12".
                    contextListGuid = inputDoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListId").Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    if (contextType == "document")
                    {
                        if (checkIfActivitiesExists(activity.FromLines, XDocument.Parse(activity.WizardEventXml)).Count > 0)
                            return false;
                        else
                            return true;
                    }
                    else
                    {
                        // Keys are the values taken from upstream activities. If ListId is
                        // "{AB-12}" and a matching ancestor stores "{AB-12}", both reduce to
                        // "AB-12", the key is found and false is returned.
                        activities = noContextAllowAfter(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                        if (activities.ContainsKey(contextListGuid))
                            return false;
                        else
                            return true;
                    }
                }
                else
                    return true;
            }
            finally
            {
                if (activities != null)
                {
                    activities = null;
                }

                if (genClass != null)
                {
                    genClass = null;
                }

                if (inputDoc != null)
                {
                    inputDoc = null;
                }
            }
        }

        /// <summary>
        /// Returns the upstream activities (key: Name without braces, value: DisplayName) whose
        /// WizardEventName appears in the pipe-separated NoContextWizardsAllowedAfterDocuments
        /// element of doc's EventPageDetails. If that element is absent, the dictionary is empty.
        /// The nulling in finally does not affect the caller, because the return value is taken
        /// before finally runs.
        /// </summary>
        internal Dictionary<String, string> checkIfActivitiesExists(EventedList<Line> lines, XDocument doc)
        {
            // A fresh visited set for this scan; the recursive helper requires it to be non-null.
            _dropCheckedLines = new List<EventedList<Line>>();
            IEnumerable<XElement> eventPageEles = null;
            Dictionary<String, string> dropList = null;

            try
            {
                // Single() throws unless the root has exactly one EventPageDetails child.
                eventPageEles = (from tmp in doc.Root.Elements() where tmp.Name == "EventPageDetails" select tmp).Single().Elements();
                dropList = new Dictionary<String, string>();
                string requiredActivity = string.Empty;

                if (eventPageEles.Count(tmp => tmp.Name == "NoContextWizardsAllowedAfterDocuments") > 0)
                {
                    requiredActivity = eventPageEles.Single(tmp => tmp.Name == "NoContextWizardsAllowedAfterDocuments").Value;
                    checkIfActivitiesExistsChilds(lines, requiredActivity, ref dropList);
                    // The visited set is dropped after the scan; finally also drops it when the
                    // element is absent or an exception is thrown.
                    _dropCheckedLines.Clear();
                    _dropCheckedLines = null;
                }

                return dropList;
            }
            finally
            {
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }

                if (eventPageEles != null)
                {
                    eventPageEles = null;
                }

                if (dropList != null)
                {
                    dropList = null;
                }
            }
        }

        /// <summary>
        /// Collects the preceding activities whose event matches one of the required events
        /// </summary>
        private void checkIfActivitiesExistsChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list)
        {
            // Each FromLines collection is walked only once, which ends the recursion on loops in
            // the process graph and avoids rescanning branches reached by several paths.
            if (_dropCheckedLines.Contains(lines))
                return;
            _dropCheckedLines.Add(lines);

            foreach (Line line in lines)
            {
                // For example, "EventA|EventB" splits into two names; GetUpperBound(0) + 1 equals
                // the array length, 2, and a match on either name adds the source activity. Names
                // are compared ignoring case under the current culture.
                string[] requiredEventData = requiredEvent.Split('|');
                for (int i = 0; i < requiredEventData.GetUpperBound(0) + 1; i++)
                {
                    if (string.Compare(line.From.WizardEventName, requiredEventData[i], StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        string activityKey = line.From.Name.ToString().Replace("{", "").Replace("}", "");
                        // Duplicate keys are skipped, so an activity reachable by several paths is
                        // listed once, with the first display name seen.
                        if (!list.ContainsKey(activityKey))
                        {
                            list.Add(activityKey, line.From.DisplayName);
                        }
                    }
                }
                // Recurses into the source activity's own incoming lines after testing it, so
                // every ancestor is checked, depth first.
                checkIfActivitiesExistsChilds(line.From.FromLines, requiredEvent, ref list);
            }

        }

        /// <summary>
        /// Same walk as checkIfActivitiesExists, driven by NoContextWizardsAllowedAfterLists. Here
        /// each matching ancestor is keyed by the RequiredInternalEventDataValue in its own event
        /// XML, so validateContext can look up the list's GUID directly.
        /// </summary>
        internal Dictionary<String, string> noContextAllowAfter(EventedList<Line> lines, XDocument doc)
        {
            IEnumerable<XElement> eventPageEles = null;
            Dictionary<String, string> dropList = null;

            try
            {
                _dropCheckedLines = new List<EventedList<Line>>();
                eventPageEles = (from tmp in doc.Root.Elements() where tmp.Name == "EventPageDetails" select tmp).Single().Elements();
                dropList = new Dictionary<String, string>();
                string requiredActivity = string.Empty;

                if (eventPageEles.Count(tmp => tmp.Name == "NoContextWizardsAllowedAfterLists") > 0)
                {
                    requiredActivity = eventPageEles.Single(tmp => tmp.Name == "NoContextWizardsAllowedAfterLists").Value;
                    noContextAllowAfterChilds(lines, requiredActivity, ref dropList);
                    _dropCheckedLines.Clear();
                    _dropCheckedLines = null;
                }
                return dropList;
            }
            finally
            {
                if (eventPageEles != null)
                {
                    eventPageEles = null;
                }

                if (dropList != null)
                {
                    dropList = null;
                }

                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }
            }
        }

        private void noContextAllowAfterChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list)
        {
            // This shares the visited set with the document scan; only one of the two scans may
            // run at a time, since each replaces the field.
            if (_dropCheckedLines.Contains(lines))
                return;
            _dropCheckedLines.Add(lines);
            string contextIdGuid = string.Empty;
            foreach (Line line in lines)
            {
                string[] requiredEventData = requiredEvent.Split('|');
                for (int i = 0; i < requiredEventData.GetUpperBound(0) + 1; i++)
                {
                    if (string.Compare(line.From.WizardEventName, requiredEventData[i], StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // The event XML of each matching ancestor must hold exactly one
                        // EventPageDetails with exactly one RequiredInternalEventDataValue;
                        // otherwise Single() throws and the whole scan stops.
                        contextIdGuid = (from tmp in XDocument.Parse(line.From.WizardEventXml).Root.Elements() where tmp.Name == "EventPageDetails" select tmp).Single().Elements().
                            Single(tmp => tmp.Name == "RequiredInternalEventDataValue").Value;
                        // Braces are removed both for the lookup and in the stored key, matching
                        // the ListId form used in validateContext.
                        if (!list.ContainsKey(contextIdGuid.Replace("{", "").Replace("}", "")))
                        {
                            list.Add(contextIdGuid.ToString().Replace("{", "").Replace("}", ""), line.From.DisplayName);
                        }
                    }
                }
                noContextAllowAfterChilds(line.From.FromLines, requiredEvent, ref list);
            }

        }

        /// <summary>
        /// Builds a BasicHttpBinding with the given security mode and maximum buffer and message
        /// sizes of int.MaxValue. The timeouts are 59 minutes to close, 53 to open, 30 to receive
        /// and 21 to send.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding rt = null;

            try
            {
                // Define the transport type.
                rt = new BasicHttpBinding(securityMode);

                // Allow for large documents.
                rt.MaxBufferSize = int.MaxValue;
                rt.MaxReceivedMessageSize = Int32.MaxValue;

                // Adjust time outs.
                rt.CloseTimeout = new TimeSpan(0, 59, 00);
                rt.OpenTimeout = new TimeSpan(0, 53, 00);
                rt.ReceiveTimeout = new TimeSpan(0, 30, 00);
                rt.SendTimeout = new TimeSpan(0, 21, 00);
                rt.Security.Mode = securityMode;
                // Finished.
                return rt;
            }
            finally
            {
                if (rt != null)
                    rt = null;
            }
        }

        /// <summary>
        /// Stops the Loader animation when the control loads, unless _isLoading is true.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoading)
            {
                this.Loader.StopAnimation();
            }
        }

        #endregion

        /// <summary>
        /// Only sets the selectionChanged flag; nothing here clears it again.
        /// </summary>
        private void cboContentType_Selected(object sender, EventArgs e)
        {
            this.selectionChanged = true;
        }



        #region IDisposable Members
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        /// <summary>
        /// Only sets the flag behind IsDisposed; no resources are released.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
        }
        #endregion

        #region IDragDrop Members
        /// <summary>
        /// Hands drag-over handling to txtFolio and returns its result as this page's drag target.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return txtFolio.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Enter in the object list advances the wizard as if Next were pressed; this needs
        /// SetWizardContainer to have run.
        /// </summary>
        private void ObjectList_KeyDown(object sender, KeyEventArgs e)
        {
            System.Windows.Input.Key eventKey = e.Key;
            if (eventKey == System.Windows.Input.Key.Enter)
            {
                this._wizardContainer.InvokeNext();
            }
        }

        /// <summary>
        /// The same Enter handling, applied to key presses anywhere on the control.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            System.Windows.Input.Key eventKey = e.Key;
            if (eventKey == System.Windows.Input.Key.Enter)
            {
                this._wizardContainer.InvokeNext();
            }
        }
    }
}
