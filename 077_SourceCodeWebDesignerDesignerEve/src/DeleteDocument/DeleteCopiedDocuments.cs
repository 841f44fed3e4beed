/*
 * Lets the user choose which document field a delete-document event acts on, from a combo box of
 * the content fields available at this step of the process. Initialize builds the list from
 * General.GetRelatedContentFields, adds a current-document entry when the host input data's
 * context type is "document", drops keys returned by NotAllowedAfterInternalEventData, and
 * preselects the saved or a default choice. ApplyToActivity writes the selected key into the
 * activity's event XML. The page cancels the wizard through the container given to
 * SetWizardContainer when no fields remain, when display names repeat, or when it is activated
 * with an empty list. So SetWizardContainer must be called before Initialize or OnActivated, and
 * windowClosed prevents a second cancellation.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.DeleteDocument
{
    public partial class DeleteCopiedDocuments : UserControl, IWizardControl, IEventWizardControl, IDisposable
    {


        /// <summary>
        /// Set from the activity in Initialize and returned by PageHeading.
        /// </summary>
        private string activityName = string.Empty;

        #region Context Browsing / Drag & Drop Support

        /// <summary>
        /// Used to cancel, finish or move the wizard to the next step; set by SetWizardContainer
        /// and cleared by Dispose.
        /// </summary>
        private WizardContainer _wizContainer;
        #endregion
        public bool contentTypeChanged = false;
        public bool IsBack = false;
        /// <summary>
        /// Set when the page cancels itself or OnClose runs. It blocks a second cancellation and
        /// stops caught exceptions from showing messages.
        /// </summary>
        private bool windowClosed;
        private string contextType = string.Empty;
        private Activity _activity;
        /// <summary>
        /// True while Initialize fills the combo box; UserControl_Loaded uses it to leave the
        /// loader animating during that time.
        /// </summary>
        private bool _isLoading = false;
        private bool _isDisposed;
        private string currentListId = string.Empty;

        public DeleteCopiedDocuments()
        {
            InitializeComponent();

        }

        #region IWizardStep Members



        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        /// <summary>
        /// Always true; the check that a field is selected happens in TryFinish instead.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Apply the settings in the UserControl to the underlying business object.
        /// </summary>
        /// <param name="activity">The Activity settings go here.</param>
        public void ApplyToActivity(Activity activity)
        {
            XElement fieldValue = null;
            XElement name = null;
            XElement Internaldata = null;
            XDocument doc = null;
            try
            {
                doc = XDocument.Parse(activity.WizardEventXml);
                // Two separate nodes, ProcessFieldName's Value and ProcessField's FieldName, both
                // receive the same selected key.
                fieldValue = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                name = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
                // RequiredInternalEventDataValue is optional and is written only when present;
                // Initialize reads it back to restore the selection.
                if (MainApplication.SelectSingleNode(doc.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                {
                    Internaldata = MainApplication.SelectSingleNode(doc.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
                    Internaldata.Value = cboEvents.SelectedItemData.ToString();
                }
                string temp = string.Empty;
                // SelectedItemData is the key passed to AddItem (for example "WFIProcessField"),
                // not the text shown. If nothing is selected, ToString throws, the catch reports
                // it, and the activity XML is left unchanged.
                temp = cboEvents.SelectedItemData.ToString();
                fieldValue.Value = temp;
                name.Value = temp;


                // Runs only after every write above has succeeded.
                activity.WizardEventXml = doc.ToString();
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {

                if (fieldValue != null)
                {
                    fieldValue = null;
                }
                if (name != null)
                {
                    name = null;
                }
                if (doc != null)
                {
                    doc = null;
                }
                if (Internaldata != null)
                {
                    Internaldata = null;
                }
            }

        }
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }


        public void OnActivated()
        {
            // An empty combo box on activation cancels the wizard once. windowClosed is set before
            // the message so that later calls do nothing. The message resource used here is not
            // the one Initialize uses.
            if (cboEvents.ItemCount == 0 && !windowClosed)
            {
                _wizContainer.InvokeCancel();
                windowClosed = true;
                Page.MainPage.ShowMessage(Events.Resources.DeleteListItemNoItemsToDelete, false);
                return;
            }
        }

        public void OnDeactivated()
        {
        }

        /// <summary>
        /// The title to be displayed in the "other pages" window for this step - used to help users orient themselves.
        /// </summary>
        public string PageTitle
        {
            get
            {
                return Events.Resources.WizardStepHeading;
            }
        }

        /// <summary>
        /// The heading to appear on the wizard step above the panel area.
        /// </summary>
        public string PageHeading
        {
            get
            {
                return activityName;
            }
        }

        /// <summary>
        /// The ideal height to use for this wizard. The wizard container will always open this page as tall as this value (in pixels).
        /// </summary>
        public double RequiredHeight
        {
            get { return 184; }
        }

        /// <summary>
        /// The ideal width to use for this wizard. The wizard container will always open this page as wide as this value (in pixels).
        /// </summary>
        public double RequiredWidth
        {
            get { return 558; }
        }

        /// <summary>
        /// The wizard container has the ability to slide out a panel showing the process context and allowing the developer to drag both fields and URLs into
        /// the rule. This property indicates where this wizard step makes use of this feature or not  
        /// </summary>
        public bool RequiresContextBrowser
        {
            get { return false; }
        }


        /// <summary>
        /// It is possible to have steps of requires similar but optional UI display (eg. content/security option display, where
        /// you're generally expected to add one or both of the content and security rules). For these kind of cases, you may wish 
        /// to display a specific icon next to the title bar to nudge the user in the right direction.
        /// </summary>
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


        public bool TryFinish()
        {
            // Finish is blocked until a field is selected. This message is shown even after the
            // page is closed.
            if (cboEvents.SelectedItemData == null)
            {
                Page.MainPage.ShowMessage(Events.Resources.DeleteListItemRequireItemToDelete.ToString(), false);
                return false;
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

        public void OnClose()
        {
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return false; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        /// <summary>
        /// Do you show data fields in the context browser?
        /// </summary>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Do you show reference fields in the context browser?
        /// </summary>
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }
        #endregion

        #region IWizardStep Members - enable/disable min max


        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set
            {
                // The setter ignores the assigned value, so the property always reads false.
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
        #region IWizardStep Members - call back to wizard about events for us

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Reports to the host right away that initialization is finished.
            onInitializationCompleted((IWizardControl)this);
        }

        #endregion

        #region IWizardStep Members - handle help

        public int HelpId
        {
            get { return -1; }
        }

        #endregion

        #region IWizardStep Members - control next/prev step

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        #endregion


        #region IWizardStep Members - loading existing settings

        /// <summary>
        /// Populates the UserControl with the settings from the underlying object.
        /// </summary>
        /// <param name="process">The business object containing Process settings.</param>
        /// <param name="activity">The business object containing Activity settings.</param>
        public void Initialize(Process process, Activity activity)
        {
            // _isLoading is set before the animation starts, so a Loaded event during setup does
            // not stop the loader.
            _isLoading = true;
            Loader.StartAnimation();
            XDocument xmlDocument = null;
            Dictionary<string, string> availableFields = new Dictionary<string, string>();
            string contentName = string.Empty;
            XDocument doc = null;
            Dictionary<string, string> RetVal = null;
            string documentContext = string.Empty;
            Dictionary<string, string> gFields = null;
            try
            {
                frameControl.Text = Events.Resources.DeleteDocumentHeading;
                txtEvents.Text = Events.Resources.DeleteDocumentSelect;
                activityName = activity.DisplayName;

                xmlDocument = XDocument.Parse(activity.WizardEventXml);

				string webAdd = MainApplication.SelectSingleNode(xmlDocument.Root, @"Event/EventPageDetails/WebServiceURL").Value.ToString();

                General general = new General();

                doc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                // Single throws unless the input data has exactly one ContextType property; in
                // that case the catch reports the error and the combo box stays empty.
                documentContext = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                // The case-insensitive "document" context offers the current document under the
                // key "WFIProcessField". Its text is a resource with {0} replaced by the list name
                // minus braces, so "{Shared Documents}" becomes "Shared Documents".
                if (string.Equals("document", documentContext, StringComparison.OrdinalIgnoreCase))
                {
                    contentName = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    availableFields.Add("WFIProcessField", Events.Resources.SelectCurrentDocumentContentField.Replace("{0}", contentName));
                }

                // The dictionary, possibly already holding WFIProcessField, is passed in, and the
                // returned dictionary replaces availableFields.
                availableFields = general.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, availableFields);

                string currentValue = string.Empty;
                
                    // The saved choice comes from RequiredInternalEventDataValue. Without it,
                    // document context defaults to WFIProcessField; otherwise currentValue stays
                    // empty.
                    if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                    {
                        currentValue = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                    }
                    else if (string.Equals("document", documentContext, StringComparison.OrdinalIgnoreCase))
                    {
                        currentValue = "WFIProcessField";
                    }
                
                gFields = null;
                // Keys that may not be offered at this point; the loop below skips them.
                gFields = general.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));

                RetVal = new Dictionary<string, string>();
                // Each allowed key is added once, and RetVal records the display texts already
                // used. Two keys with the same text cancel the wizard and stop the loop; for
                // example, if A and B both show "Doc", A is added and B cancels. If the page is
                // already closed, such a duplicate is skipped and the loop goes on.
                foreach (var kv in availableFields)
                {
                    if (!gFields.ContainsKey(kv.Key.ToString()))
                    {
                        if (!RetVal.ContainsValue(kv.Value))
                        {
                            cboEvents.AddItem(kv.Value, kv.Key);

                            RetVal.Add(kv.Key, kv.Value);
                        }
                        else
                        {
                            if (!windowClosed)
                            {
                                _wizContainer.InvokeCancel();
                                windowClosed = true;
                                Page.MainPage.ShowMessage(Events.Resources.DuplicateStepNamesNotAllowed, false);
                                break;
                            }
                        }
                    }
                }

                // When filtering leaves nothing, the wizard is cancelled with a message and the
                // method returns before any selection is made.
                if (cboEvents.ItemCount == 0 && !windowClosed)
                {
                    _wizContainer.InvokeCancel();
                    windowClosed = true;
                    Page.MainPage.ShowMessage(Events.Resources.DeleteDocumentsNoItemsToDelete, false);
                    return;
                }

                // The saved value wins. Otherwise WFIProcessField is chosen when it is not
                // excluded and the context is document; otherwise the first item is chosen.
                if (!string.IsNullOrEmpty(currentValue))
                {
                    cboEvents.SelectedItemData = currentValue;
                    cboEvents.Select();
                }
                else if (cboEvents.ItemCount > 0)
                {
                    if (!gFields.ContainsKey("WFIProcessField") && string.Equals("document", documentContext, StringComparison.OrdinalIgnoreCase))
                    {
                        cboEvents.SelectedItemData = "WFIProcessField";
                        cboEvents.Select();
                    }
                    else
                    {
                        cboEvents.SelectFirst();
                        cboEvents.Select();
                    }


                }

                _isLoading = false;
                Loader.StopAnimation();

                // This counts availableFields before filtering, not the combo items. With exactly
                // one candidate, for example only WFIProcessField, the wizard finishes at once
                // without waiting for the user.
                if (availableFields.Count == 1)
                {
                    _wizContainer.InvokeFinish();
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (xmlDocument != null)
                {
                    xmlDocument = null;
                }
                if (availableFields != null)
                {
                    availableFields = null;
                }
                if (doc != null)
                {
                    doc = null;
                }
                if (RetVal != null)
                {
                    RetVal = null;
                }
                if (gFields != null)
                {
                    gFields = null;
                }
            }
        }
        #endregion

        #region Element Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Stops the loader only if Initialize is not running; otherwise Initialize stops it
            // when it is done.
            if (!_isLoading)
            {
                Loader.StopAnimation();
            }
        }
        private void cboContentType_Selected(object sender, EventArgs e)
        {

        }
        #endregion

        #region IDisposable Members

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
            if (cboEvents != null)
            {
                // The combo box is disposed and set to null, so any later call that uses cboEvents
                // throws a NullReferenceException.
                cboEvents.Dispose();
                cboEvents = null;
            }
            if (_wizContainer != null)
            {
                _wizContainer = null;
            }
            if (_activity != null)
            {
                _activity = null;
            }
        }

        #endregion

        /// <summary>
        /// Pressing Enter in the combo box moves the wizard to the next step.
        /// </summary>
        private void cboEvents_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }

        /// <summary>
        /// Pressing Enter anywhere on the page also moves to the next step.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }

    }
}
