/*
 * Serves as the wizard page for a copy-document event. Initialize reads the activity's wizard
 * event XML and the host's input data, then sets up the SharePoint browser, fills its source
 * content field list and prefills the target content field name. SharePointBrowser_ValueChanged
 * proposes a target name when a library is picked for a new activity. TryFinish validates the
 * page, and ApplyToActivity writes the choices back into the XML. Initialize sets activityId,
 * currentDocName, friendlyContentFieldName and savedtargetContentFieldName, which the later steps
 * read, and SetWizardContainer must run before Initialize reaches any of its cancel paths.
 */
#region Namespaces.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

#endregion

namespace SourceCode.WebDesigner.Designer.Events.CopyDocument
{
    public partial class CopyDocument : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        #region Private Members

        /// <summary>
        /// Set by SetWizardContainer; Initialize calls InvokeCancel on it when the content field
        /// list holds a duplicate label or is empty.
        /// </summary>
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Set by OnClose or by Initialize after it cancels. It stops Initialize from cancelling a
        /// second time and hides its error messages once the window is gone.
        /// </summary>
        private bool windowClosed = false;
        private bool _isLoadingLeft = false;
        private bool _isLoadingRight = false;
        private bool _isDisposed = false;

        #endregion

        #region Overrides and History

        public CopyDocument()
        {
            InitializeComponent();
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// Always reads as false. The setter only overwrites its own parameter, so assigning to
        /// this property has no effect.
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

        /// <summary>
        /// Always reports complete; the checks that can block finishing are in TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;

        }

        /// <summary>
        /// Copies the page's choices into the activity XML. It writes the target site, library and
        /// folder from the browser, and the target process field as "WD_" plus the typed name. It
        /// also writes the key of the selected source content field and renames the field in the
        /// process lines when its name changed. Any failure is shown as a message and not rethrown.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            XDocument activityWizardEventXml = null;
            XElement targetSiteUrlElement = null;
            XElement targetDocLibNameElement = null;
            XElement targetDocLibNameFolderElement = null;
            XElement processNameElement = null;
            XElement processNameFieldNameElement = null;
            XElement processField = null;
            XElement eventPageDetailsElement = null;
            XElement fieldsNameElement = null;
            String oldContentFieldName = String.Empty;

            try
            {
                activityWizardEventXml = XDocument.Parse(activity.WizardEventXml);

                // These lookups assume the three target properties exist. A missing one yields
                // null, and the assignments below then throw into the catch, which leaves the
                // activity unchanged.
                targetSiteUrlElement = MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value");
                targetDocLibNameElement = MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value");
                targetDocLibNameFolderElement = MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetDocLibFolder']/Value");

                targetSiteUrlElement.Value = SharePointBrowser.SharePointUrlXML;
                targetDocLibNameElement.Value = SharePointBrowser.LibraryXML;
                targetDocLibNameFolderElement.Value = SharePointBrowser.Folder; ;

                // For example, typed text "Invoice" gives "WD_Invoice", which is the same prefix
                // that Initialize strips when it loads the name back.
                String newContentFieldName = "WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtTargetContentField.GetXml()), "Expression/Text").Value;
                // The part-of-process flag and the process field name are written only when the
                // XML already has a TargetProcessFieldName property.
                if (MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                {
                    processNameElement = MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetPartOfProcess']/Value");
                    processNameFieldNameElement = MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value");
                    processNameElement.Value = "true";
                    processNameFieldNameElement.Value = newContentFieldName;

                    if (MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventFields") != null)
                    {
                        // The old name of the matched EventFields field is kept so that, after the
                        // XML is updated, the process lines can be renamed from the old name to
                        // the new one.
                        fieldsNameElement = MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventFields/Field/Name");
                        oldContentFieldName = fieldsNameElement.Value;
                        fieldsNameElement.Value = newContentFieldName;
                    }
                }

                // Both ProcessField entries get the key of the selected source item, not its
                // display label. For the current document this key is "WFIProcessField".
                processField = MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                XElement processFieldName = MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
                processFieldName.Value = SharePointBrowser.ContentFields.SelectedItemData.ToString();
                processField.Value = SharePointBrowser.ContentFields.SelectedItemData.ToString();

                // Initialize reads this saved value next time to reselect the same source item.
                if (MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                {
                    eventPageDetailsElement = MainApplication.SelectSingleNode(activityWizardEventXml.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
                    eventPageDetailsElement.Value =  SharePointBrowser.ContentFields.SelectedItemData.ToString();
                }            
                
                // rename the content field in the process
                if (oldContentFieldName != string.Empty)
                    if (oldContentFieldName != newContentFieldName)
                        if (activity.Lines.Count > 0)
                            new WebDesigner.DesignerPlugin.General.Helpers.Functions().renameDocumentContentFieldInProcess(activity.Lines, oldContentFieldName, newContentFieldName, activity.Name);

                // Serializing is the last step, so an exception anywhere above leaves
                // activity.WizardEventXml as it was.
                activity.WizardEventXml = activityWizardEventXml.ToString();
            }
            catch (Exception exp)
            {
                // The error is only displayed. The caller sees a normal return whether or not the
                // XML was applied.
                MainPage.ShowMessage(exp.Message, false);
            }
            finally
            {
                if (activityWizardEventXml != null) activityWizardEventXml = null;
                if (targetSiteUrlElement != null) targetSiteUrlElement = null;
                if (targetDocLibNameElement != null) targetDocLibNameElement = null;
                if (targetDocLibNameFolderElement != null) targetDocLibNameFolderElement = null;
                if (processField != null) processField = null;
                if (processNameFieldNameElement != null) processNameFieldNameElement = null;
                if (fieldsNameElement != null) fieldsNameElement = null;
                if (eventPageDetailsElement != null) eventPageDetailsElement = null;
            }
        }

        public string PageTitle
        {
            get
            {
                return Events.Resources.WizardStepHeading;
            }
        }

        /// <summary>
        /// Empty until Initialize has copied the activity's DisplayName.
        /// </summary>
        public string PageHeading
        {
            get
            {
                return activityName;
            }
        }

        /// <summary>
        /// RequiredHeight and RequiredWidth are fixed sizes that this page asks the wizard host
        /// for.
        /// </summary>
        public double RequiredHeight
        {
            get
            {
                return 359;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return 558;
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
                return false;
            }
        }

        public bool BeforeNext()
        {
            return true;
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
        /// Collects every content-field error into one message. A missing library is checked last
        /// but takes priority: only its message is shown, and any collected errors are dropped.
        /// </summary>
        public bool TryFinish()
        {
            StringBuilder errorMsg = new StringBuilder();

            // An empty target name is reported here, and the clash check below is skipped.
            if (txtTargetContentField.IsEmpty())
            {
                errorMsg.Append(Events.Resources.MessageRequiredField.Replace("{0}", Events.Resources.DocumentItemContentField) + Environment.NewLine);
            }

            if (!txtTargetContentField.IsEmpty())
            {
                // The name clashes if "WD_" plus the typed text already exists as a process field
                // name for this activityId, or if the text equals the current-document label built
                // from currentDocName.
                string expressionValue = "WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtTargetContentField.GetXml()), "Expression/Text").Value;
                if (DesignerPlugin.General.Helpers.Functions.checkProcessFieldNameExists(expressionValue, activityId) || MainApplication.SelectSingleNode(XElement.Parse(txtTargetContentField.GetXml()), "Expression/Text").Value == Events.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName))
                {
                    // A clash is accepted when the text is unchanged from the name loaded in
                    // Initialize, so reopening the wizard does not flag the activity's own field.
                    if (txtTargetContentField.GetText() != savedtargetContentFieldName)
                    {
                        errorMsg.Append(Events.Resources.CreateDocumentsContentFieldExists + Environment.NewLine);
                    }
                }
            }

            // This check runs even when the field is empty. Any invalid characters found are
            // listed in the message together with the set of moderate invalid characters.
            string invalidChars = MVCBaseObject.GetInvalidChars(ValidationTypes.ReservedAndContentFieldProperties, txtTargetContentField.GetText());

            if (!string.IsNullOrEmpty(invalidChars))
            {
                errorMsg.Append(string.Format(Events.Resources.CopyDocumentContentTypeInvalidChar, invalidChars, MVCBaseObject.ModerateInvalidCharacters) + Environment.NewLine);
            }

            if (string.IsNullOrEmpty(SharePointBrowser.Library))
            {
                MainPage.ShowMessage(Events.Resources.CopyDocumentSelectLibraryMessage, false);
                return false;
            }
            else
            {
                if (errorMsg.Length > 0)
                {
                    MainPage.ShowMessage(errorMsg.ToString(),false);
                    return false;
                }
            }
            return true;

        }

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

        /// <summary>
        /// Later code in Initialize checks this flag, so closing the window suppresses its
        /// remaining cancels and messages.
        /// </summary>
        public void OnClose()
        {
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        public string ContextBrowserType
        {
            get
            {
                return "";
            }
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
        /// Reports initialization as complete at once, on the calling thread, before Initialize has
        /// run.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        private string currentItemfolders = "";
        private string currentDocumentName = string.Empty;
        private string currentSiteListId = string.Empty;
        /// <summary>
        /// Copied from activity.DisplayName in Initialize and shown as the page heading.
        /// </summary>
        private string activityName = string.Empty;
        /// <summary>
        /// Copied from activity.Name. TryFinish and ValueChanged pass it to the process field name
        /// checks.
        /// </summary>
        private string activityId = string.Empty;
        private string currentDocId = string.Empty;
        /// <summary>
        /// Saved target content field name with a leading "WD_" removed. ValueChanged restores it
        /// when the saved library is picked again.
        /// </summary>
        private string friendlyContentFieldName = string.Empty;
        /// <summary>
        /// Copy of the loaded name. TryFinish compares against it so that an unchanged name is not
        /// reported as a clash.
        /// </summary>
        private string savedtargetContentFieldName = string.Empty;            
        /// <summary>
        /// List name from the input data with braces removed. It is set only when the context type
        /// is "document".
        /// </summary>
        private string currentDocName = string.Empty;

        private string getFoldersFromTree(TreeViewItemControl currentTreeItem)
        {
            try
            {
                currentItemfolders = String.Empty;
                while (XElement.Parse(currentTreeItem.Data.ToString()).Name.LocalName == "Folder")
                {
                    if (!String.IsNullOrEmpty(currentItemfolders))
                    {
                        currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value + "/" + currentItemfolders;
                    }
                    else
                    {
                        currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value;
                    }
                    currentTreeItem = currentTreeItem.ParentItem;
                }
            }
            catch
            {
                return currentItemfolders;
            }

            return currentItemfolders;

        }

        private string getDocumentName(TreeViewItemControl currentTreeItem)
        {
            currentDocumentName = string.Empty;

            try
            {
                while (XDocument.Parse(currentTreeItem.Data.ToString()).Element("Folder") != null)
                {
                    currentTreeItem = currentTreeItem.ParentItem;
                }
            }
            catch
            {
                return currentTreeItem.Data.ToString();
            }

            return currentTreeItem.Data.ToString();
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {

        }

        public void OnDeactivated()
        {

        }

        #endregion

        /// <summary>
        /// Builds a BasicHttpBinding for the given security mode, with buffer and message size
        /// raised to Int32.MaxValue and extended open, close, send and receive timeouts. Clearing
        /// the local in finally does not affect the caller, because the return value is evaluated
        /// before finally runs.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding binding = null;

            try
            {
                binding = new BasicHttpBinding(securityMode);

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
                if (binding != null) binding = null;
            }
        }
        /// <summary>
        /// Sets up the page from the host input data and the activity XML. It configures the
        /// browser headings and saved location, loads the target name and builds the source content
        /// field list. It also picks which source item is selected and finally initializes the
        /// browser. Errors are shown as one message unless the window has already been closed.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            XDocument requiredData = null;
            XDocument activityWizardDetails = null;
            Dictionary<string, string> notAllowedAfterList = null;
            Dictionary<string, string> watchUniqueProcessFieldName = null;
            Dictionary<string, string> processFieldsDictionary = new Dictionary<string, string>();
            string contextType = string.Empty;
            string taragetContentField = string.Empty;

            try
            {
                // The host's InputData supplies the ContextType and, for document contexts,
                // ListName properties that are read below.
                requiredData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                activityWizardDetails = XDocument.Parse(activity.WizardEventXml);
                lblDestinationIdentifier.Text = Events.Resources.CopyDocumentDesinationDocument;

                SharePointBrowser.Heading = Events.Resources.CopyDocumentHeading;
                SharePointBrowser.HelperText = Events.Resources.CopyDocumentLibrariesHeading;
                SharePointBrowser.SharePointSiteHeading = Events.Resources.SiteUrl;
                SharePointBrowser.ContentFieldsHeading = Events.Resources.CopyDocumentSourceDocument;
                SharePointBrowser.ContainContentFields = true;
                SharePointBrowser.SharePointBrowserType = SharePointBrowser.BrowserType.Document;
                // The saved library, site and folder are taken from the XML. ValueChanged compares
                // SavedLibrary with the library the user picks.
                SharePointBrowser.SavedLibrary = MainApplication.SelectSingleNode(activityWizardDetails.Root, "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value.ToString();
                SharePointBrowser.SavedSharePointSiteURL = MainApplication.SelectSingleNode(activityWizardDetails.Root, "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value.ToString();
                SharePointBrowser.SavedFolder = MainApplication.SelectSingleNode(activityWizardDetails.Root, "/Event/EventItemProperties/Property/Property[Name='TargetDocLibFolder']/Value").Value.ToString();
                SharePointBrowser.ExcludeDocSets = false;

                txtTargetContentField.EnableSimpleExpressions();
                txtTargetContentField.TypeOnly();

                lblDestinationIdentifier.Text = Events.Resources.CopyDocumentDesinationDocument;

                // Single throws if there is no ContextType name element or more than one. The
                // catch then shows the exception message and the page is left partly set up.
                contextType = requiredData.Root.Elements("Property").Elements().Single(
                                                tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                activityName = activity.DisplayName;
                activityId = activity.Name;

                // New code for dynamic services
                string serviceDetails = MainApplication.SelectSingleNode(activityWizardDetails.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                // A relative service path is made absolute against the application root. An
                // address that already starts with "http" is assigned to the browser as it stands.
                if (!serviceDetails.ToLower().StartsWith("http"))
                {
                    SharePointBrowser.WebServiceAddressUrl = MainApplication.MainApplicationControl.RootURL + serviceDetails;
                }
                else
                {
                    SharePointBrowser.WebServiceAddressUrl = serviceDetails;
                }

                // The saved target process field name is read only if the property exists;
                // otherwise it stays empty.
                if (MainApplication.SelectSingleNode(activityWizardDetails.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value") != null)
                {
                    taragetContentField = MainApplication.SelectSingleNode(activityWizardDetails.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.ToString();
                }
                // Names of three characters or fewer leave the friendly name empty. "WD_Invoice"
                // becomes "Invoice", and a longer name without the prefix, such as "Invoice", is
                // used unchanged.
                if (taragetContentField.Length > 3)
                {
                    if (taragetContentField.StartsWith("WD_"))
                    {
                        friendlyContentFieldName = taragetContentField.Substring(3);
                    }
                    else
                    {
                        friendlyContentFieldName = taragetContentField;
                    }
                }

                // Must be set before any user edits, because TryFinish treats this value as the
                // page's own name.
                savedtargetContentFieldName = friendlyContentFieldName;
                txtTargetContentField.SetValue(friendlyContentFieldName);

                General gen = new General();

                // For a document context, a "WFIProcessField" entry is added first, labelled with
                // the current document name. For example, ListName "{abc}" produces currentDocName
                // "abc".
                if (string.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
                {
                    currentDocName = requiredData.Root.Elements("Property").Elements().Single(
                                                tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    processFieldsDictionary.Add("WFIProcessField", Events.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName));
                }
                // The helper receives the dictionary built so far and returns the one used from
                // here on, so the current-document entry only survives if the helper keeps it.
                processFieldsDictionary = gen.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, processFieldsDictionary);
                string requiredInternalEventDataValue = string.Empty;

                // A source item saved earlier by ApplyToActivity is preferred. If there is none, a
                // document context defaults to the current document.
                if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                {
                    requiredInternalEventDataValue = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                }
                else if (string.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
                {
                    requiredInternalEventDataValue = "WFIProcessField";
                }

                // Keys in this dictionary are left out of the source list.
                notAllowedAfterList = gen.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                watchUniqueProcessFieldName = new Dictionary<string, string>();

                // Adds each allowed field with its label as display text and its key as data. Two
                // fields with the same label cancel the wizard once, show a message and stop the
                // loop.
                foreach (KeyValuePair<string, string> item in processFieldsDictionary)
                {
                    if (!notAllowedAfterList.ContainsKey(item.Key))
                    {
                        if (!watchUniqueProcessFieldName.ContainsValue(item.Value))
                        {
                            SharePointBrowser.ContentFields.AddItem(item.Value, item.Key);
                            watchUniqueProcessFieldName.Add(item.Key, item.Value);
                        }
                        else
                        {
                            // When the window is already closed, a duplicate label is skipped
                            // without a message and the loop carries on.
                            if (!windowClosed)
                            {
                                _wizardContainer.InvokeCancel();
                                windowClosed = true;
                                MainPage.ShowMessage(Events.Resources.DuplicateStepNamesNotAllowed, false);
                                break;
                            }
                        }
                    }
                }

                // An empty list cancels the wizard and returns before the browser is initialized.
                // This is skipped if a duplicate label has already closed the window.
                if (SharePointBrowser.ContentFields.ItemCount == 0 && !this.windowClosed)
                {
                    _wizardContainer.InvokeCancel();
                    windowClosed = true;
                    MainPage.ShowMessage(Events.Resources.CopyDocumentsNoItems, false);
                    return;
                }

                // The saved or default key is selected by its data value, not by its label.
                if (!string.IsNullOrEmpty(requiredInternalEventDataValue))
                {
                    SharePointBrowser.ContentFields.SelectedItemData = requiredInternalEventDataValue;
                    SharePointBrowser.ContentFields.Select();
                }
                else
                {
                    if (SharePointBrowser.ContentFields.ItemCount > 0)
                    {
                        if (!notAllowedAfterList.ContainsKey("WFIProcessField") && string.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
                        {
                            SharePointBrowser.ContentFields.SelectedItemData = "WFIProcessField";
                            SharePointBrowser.ContentFields.Select();
                        }
                        else
                        {
                            // Falls back to the first listed field when no saved or document
                            // default applies.
                            SharePointBrowser.ContentFields.SelectFirst();
                            SharePointBrowser.ContentFields.Select();
                        }
                    }
                }

                // Runs last, after the saved location and the content field list have been set on
                // the browser.
                SharePointBrowser.Initialize();
            }
            catch (Exception exp)
            {
                // Once the window is closed, for example after a cancel above, later exceptions
                // are not shown, so no second message appears.
                if (!this.windowClosed)
                {
                    MainPage.ShowMessage(exp.Message, false);
                }
            }
            finally
            {
                if (requiredData != null) requiredData = null;
                if (activityWizardDetails != null) activityWizardDetails = null;
            }
        }
       
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        public int HelpId
        {
            get
            {
                return -1;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Safe to call more than once, because the browser reference is checked and then cleared
        /// after it is disposed.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            if (SharePointBrowser != null)
            {
                SharePointBrowser.Dispose();
                SharePointBrowser = null;
            }
        }

        /// <summary>
        /// Not required, not used.
        /// Required by IDragDrop.
        /// </summary>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Determines whether the drop is allowed here or if it should be passed to a child.
        /// Required by IDragDrop.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Delegates entirely to the browser, so drops are decided by its content.
            return SharePointBrowser.OnDragOver(dragData, e);
        }
        /// <summary>
        /// Required by IDragDrop.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Proposes a target content field name when the user picks a library, or restores the
        /// loaded name when the saved library is picked again.
        /// </summary>
        private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
        {
            // This branch runs only when no library was saved, as for a new activity, and a
            // library is now selected.
            if (string.IsNullOrEmpty(SharePointBrowser.SavedLibrary) && SharePointBrowser.SavedLibrary != SharePointBrowser.Library && !string.IsNullOrEmpty(SharePointBrowser.Library))
            {
                // The proposed name is the CopyDocumentDocument resource with the library name in
                // place of "{0}", prefixed with "WD_" for the existence check.
                String checkProcessNameFieldNameValue = "WD_" + Events.Resources.CopyDocumentDocument.Replace("{0}", SharePointBrowser.Library);
                // A name that already exists, or a source set to the current document, goes
                // through IncrementName. The current-document label with "WD_" is passed as well.
                if (DesignerPlugin.General.Helpers.Functions.checkProcessFieldNameExists(checkProcessNameFieldNameValue, activityId) ||
                     SharePointBrowser.ContentFields.SelectedItemData.ToString() == "WFIProcessField")
                {
                    string newValue = DesignerPlugin.General.Helpers.Functions.IncrementName("WD_" + Events.Resources.CopyDocumentDocument.Replace("{0}", SharePointBrowser.Library),
                        "WD_" + Events.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName), activityId);
                    txtTargetContentField.SetValue(newValue);
                }
                else
                {
                    if (!string.IsNullOrEmpty(SharePointBrowser.Library))
                    {
                        // With no clash, the plain resource text with the library name is used,
                        // without the "WD_" prefix.
                        txtTargetContentField.SetValue(Events.Resources.CopyDocumentDocument.Replace("{0}", SharePointBrowser.Library));
                    }
                }
            }
            else if (SharePointBrowser.SavedLibrary == SharePointBrowser.Library)
            {
                // Reselecting the saved library puts back the name loaded by Initialize and
                // discards any proposed one.
                txtTargetContentField.SetValue(friendlyContentFieldName);
            }
        }
    }
}
