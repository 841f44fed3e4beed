using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.Designer.Events.DeleteListItem
{
    /// <summary>
    /// selects the list item to delete
    /// </summary>
    public partial class SelectCreatedListItems : UserControl, IWizardControl, IEventWizardControl, IDisposable
    {
        #region Class level Variables
        private WizardContainer _wizContainer;
        public bool contentTypeChanged = false;
        public bool IsBack = false;
        bool windowClosed = false;
        Activity _activity = null;
        bool _isLoading = false;
        bool _isDisposed = false;
        string activityName = string.Empty;
        string deleteProcessFieldName = string.Empty;
        string contextType = string.Empty;
        #endregion

        string currentListId = string.Empty;

        /// <summary>
        /// Constructor for the Delete list item wizard page
        /// </summary>
        public SelectCreatedListItems()
        {
            InitializeComponent();
        }

        #region IWizardControl implementaton

        /// <summary>
        /// Returns true if there is an asynchronous operation in progress that we need to wait on
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            //non-asynch
            return false;
        }

        /// <summary>
        /// Performs any asynchronous validation that may be required by the wizard control
        /// onFinishedMethod is the method that the wizard container should call once the
        /// asynchrouns ops are complete
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            //non-asynch
        }

        /// <summary>
        /// Returns true if all required values have been entered after prompting user for validation messages
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Applies the values that the user has set in this particular step of the wizard
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            XElement deleteFieldNameValue = null;
            XElement deleteFieldNameFieldName = null;
            XElement requiredInternalEventDataValue = null;
            XDocument eventWizardDoc = null;

            try
            {
                eventWizardDoc = XDocument.Parse(activity.WizardEventXml);
                deleteFieldNameValue = MainApplication.SelectSingleNode(eventWizardDoc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                deleteFieldNameFieldName = MainApplication.SelectSingleNode(eventWizardDoc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
                requiredInternalEventDataValue = MainApplication.SelectSingleNode(eventWizardDoc.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");

                // Selecting the entry whose data equals the bare list ID is stored as
                // "CurrentListItem", so validators see the same key Initialize adds.
                if (currentListId == cboEvents.SelectedItemData.ToString())
                {
                    requiredInternalEventDataValue.Value = "CurrentListItem";
                }
                else
                {
                    // Throws if nothing is selected; the exception is shown as a message instead
                    // of reaching the caller, and the XML is then left unsaved.
                    requiredInternalEventDataValue.Value = this.cboEvents.SelectedItemData.ToString();
                }

                // Both the Value and the FieldName nodes take the same name, set by the selection
                // handler; if no selection has fired it is still empty.
                deleteFieldNameValue.Value = deleteProcessFieldName;
                deleteFieldNameFieldName.Value = deleteProcessFieldName;

                activity.WizardEventXml = eventWizardDoc.ToString();
            }
            catch (System.Exception ex)
            {
                if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                deleteFieldNameValue = null;
                deleteFieldNameFieldName = null;
                eventWizardDoc = null;
                requiredInternalEventDataValue = null;
            }
        }

        /// <summary>
        /// Called before the wizard is about to show to the user
        /// give us access to the container
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        /// <summary>
        /// invoked when the hosting container has activated this control
        /// If no items are available to select then a suitable message is sent to the user, to enable
        /// the Plugin to be discarded.
        /// </summary>
        public void OnActivated()
        {
            // Rechecks on activation because Initialize may have found nothing to offer; the
            // wizard is cancelled instead of showing an empty list.
            if (cboEvents.ItemCount == 0)
            {
                if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.DeleteListItemNoItemsToDelete, false);
                _wizContainer.InvokeCancel();
            }
        }

        /// <summary>
        /// invoked when the hosting container moves away from this control
        /// </summary>
        public void OnDeactivated()
        {
        }

        /// <summary>
        /// The title of this screen
        /// </summary>
        public string PageTitle
        {
            get { return Events.Resources.WizardStepHeading; }
        }

        /// <summary>
        /// The main heading to show on this screen
        /// </summary>
        public string PageHeading
        {
            get { return this.activityName; }
        }

        /// <summary>
        /// The height this control would like
        /// </summary>
        public double RequiredHeight
        {
            // Height of 152 plus 32 extra pixels.
            get { return 152 + 32; }
        }

        /// <summary>
        /// the widht this control would like
        /// </summary>
        public double RequiredWidth
        {
            get { return 558; }
        }

        /// <summary>
        /// Does this control require the context browser?
        /// </summary>
        public bool RequiresContextBrowser
        {
            get { return false; }
        }


        /// <summary>
        /// Some controls will want to draw an icon in the top right
        /// </summary>
        public bool RequiresIcon
        {
            get { return true; }
        }

        /// <summary>
        /// Does this control require the search users button and textbox
        /// </summary>
        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Someone is going next, let the control decide if its is allowed
        /// </summary>
        public bool BeforeNext()
        {
            return true;
        }

        /// <summary>
        /// someone is going back, let the control decide if it is allowwed
        /// </summary>
        public bool BeforeBack()
        {
            return true;
        }

        /// <summary>
        /// The wizard has enabled/disabled the next button.  Allows us
        /// to over ride this behaviour
        /// </summary>
        public bool ForceAllowNextButton()
        {
            return false;
        }

        /// <summary>
        /// The wizard has enabled/disabled the previous button.  Allows us
        /// to over ride this behaviour
        /// </summary>
        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// The user has clicked to finish the wizard, we can cancel
        /// this if we want
        /// </summary>
        public bool TryFinish()
        {
            if (cboEvents.SelectedItemData == null)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.DeleteListItemRequireItemToDelete.ToString(), false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// current location of this step
        /// </summary>
        public System.Windows.Point Location { get { return new Point(); } set { } }

        /// <summary>
        /// Called when the host is closing us
        /// </summary>
        public void OnClose()
        {
            windowClosed = true;
        }

        /// <summary>
        /// Does this control use silverlight drag drop?
        /// </summary>
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return false; }
        }

        /// <summary>
        /// What type of elements will be dragged
        /// </summary>
        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        /// <summary>
        /// What will our container browser be named
        /// </summary>
        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        /// <summary>
        /// If we are showing the context browser, should it include data fields
        /// </summary>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// If we are showing the context browser, should it include reference fields
        /// </summary>
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// We should enable or disable the minmax button
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            // Assigning to the value parameter has no effect; the property always reads false.
            set { value = false; }
        }

        /// <summary>
        /// The window has just been maxxed, do anything here that needs to be done
        /// </summary>
        public void OnPageSizeMaximized(Size newSize)
        {
            //not implemented
        }

        /// <summary>
        /// The window has just been restored, do anything here that needs to be done
        /// </summary>
        public void OnPageSizeRestored()
        {
            //not implemented
        }

        /// <summary>
        /// Not every wizard control will be ready to go when the wizardcontainer is loaded
        /// this allows us to let the wizard know as soon as we are ready.  If the control
        /// is ready immediately this is still okay.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// This gets back the help ID so the host can show the correct one
        /// </summary>
        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Perform any page setup required
        /// </summary>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }
        #endregion

        #region IEventWizardControl Implementation

        /// <summary>
        /// Initialize this step of the wizard
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            XDocument configurationXml = null;
            Dictionary<string, string> relatedEvents = null;
            Dictionary<string, string> notAllowedAfterInternalEventData = null;
            General generalHelper = null;
            Dictionary<string, string> dupeRemover = null;

            try
            {
                this.activityName = activity.DisplayName;
                _activity = activity;

                // Set the Heading Label
                this.frameControl.Text = Events.Resources.DeleteListItemHeader;

                // Set the Labels
                this.txtEvents.Text = Events.Resources.DeleteListItemFieldDescription;

                configurationXml = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                contextType = configurationXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                string listName = string.Empty;
                // ListId is optional; without it currentListId and listName stay empty and the
                // current item label gets an empty list name.
                if (configurationXml.Root.Elements("Property").Elements().Count(tmp => tmp.Name == "Name" && tmp.Value == "ListId") > 0)
                {
                    // Braces are stripped so the ID compares equal to item data and not-allowed
                    // keys stored without them.
                    currentListId = configurationXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListId").Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    listName = configurationXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value.Replace("{", "").Replace("}","");
                }

                var notAllowed = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/NotAllowedAfterInternalEventData");

                generalHelper = new General();

                relatedEvents = generalHelper.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);
                if (contextType == "list")
                {
                    // When a created item already has the same label as the current item, a suffix
                    // is added so the duplicate check below does not cancel the wizard.
                    if (relatedEvents.ContainsValue(Events.Resources.SelectCurrentListContentField.Replace("{0}", listName)))
                    {
                        relatedEvents.Add("CurrentListItem", Events.Resources.SelectCurrentListContentField.Replace("{0}", listName) + " " + Events.Resources.GeneralDuplicateCurrent);
                    }
                    else
                    {
                        relatedEvents.Add("CurrentListItem", Events.Resources.SelectCurrentListContentField.Replace("{0}", listName));
                    }
                }

                var requiredInternalEventDataInList = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;

                notAllowedAfterInternalEventData = generalHelper.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));

                dupeRemover = new Dictionary<string, string>();
                // Items already deleted by an earlier step are skipped; a remaining label seen
                // twice cancels the wizard, since the user could not tell the entries apart.
                foreach (var s in relatedEvents)
                {
                    if (!notAllowedAfterInternalEventData.ContainsKey(s.Key))
                    {
                        if (!dupeRemover.ContainsValue(s.Value))
                        {
                            cboEvents.AddItem(s.Value, s.Key);
                        }
                        else
                        {
                            if (!windowClosed)
                                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.DuplicateStepNamesNotAllowed, false);
                            _wizContainer.InvokeCancel();
                            break;
                        }

                        // Keyed by event key but checked by value, so only labels are compared for
                        // duplicates.
                        dupeRemover.Add(s.Key, s.Value);

                    }
                }

                // Nothing left to delete: the wizard is cancelled and the rest of setup is
                // skipped.
                if (cboEvents.ItemCount == 0)
                {
                    if (!windowClosed)
                        Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.DeleteListItemNoItemsToDelete, false);
                    _wizContainer.InvokeCancel();
                    return;
                }

                // Sets the created items dropdown to the current list if it is not in the list
                if (!notAllowedAfterInternalEventData.Keys.Contains(currentListId) && contextType == "list")
                {
                    cboEvents.SelectedItemData = "CurrentListItem";
                    cboEvents.Select();
                }
                // Sets the items dropdown to the call to list
                if (!string.IsNullOrEmpty(requiredInternalEventDataInList))
                {
                    cboEvents.SelectedItemData = requiredInternalEventDataInList;
                    cboEvents.Select();
                }
                else if (this.cboEvents.ItemCount > 0)
                {
                    if (contextType == "list"
                        && !notAllowedAfterInternalEventData.ContainsKey("CurrentListItem"))
                    {
                        cboEvents.SelectedItemData = "CurrentListItem";
                        cboEvents.Select();
                    }
                    else
                    {
                        cboEvents.SelectFirst();
                        cboEvents.Select();
                    }
                } 

                // Counts related events before filtering, so a single candidate, possibly the
                // current item alone, finishes the wizard at once without user input.
                if (relatedEvents.Count == 1)
                {
                    _wizContainer.InvokeFinish();
                }
            }
            catch (System.Exception ex)
            {
                if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                relatedEvents = null;
                configurationXml = null;
                notAllowedAfterInternalEventData = null;
                generalHelper = null;
                dupeRemover = null;
            }
        }

        #endregion

        /// <summary>
        /// The user control loaded event
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoading)
            {
                this.Loader.StopAnimation();
            }
        }

        /// <summary>
        /// Event that fires after the contact type dropdown has it's selected value set
        /// </summary>
        void cboContentType_Selected(object sender, EventArgs e)
        {
            General generalHelper = null;
            XDocument requiredInternalEventDataFields = null;

            try
            {
                // The current list item has no creating step to query, so a fixed process field
                // name is used and the lookup below is skipped.
                if ((contextType == "list")
                    && cboEvents.SelectedItemData.ToString() == "CurrentListItem")
                {
                    deleteProcessFieldName = "WFIProcessField";
                    return;
                }

                generalHelper = new General();

                // Looks up the fields of the step that created the selected item; its
                // ProcessFieldName value is written into the event XML on apply.
                requiredInternalEventDataFields = generalHelper.GetRequiredInternalEventDataFields(_activity.FromLines, cboEvents.SelectedItemData.ToString(), _activity.WizardEventXml, _activity.Level);

                deleteProcessFieldName = MainApplication.SelectSingleNode(requiredInternalEventDataFields.Root, "/Properties/Property[Name='ProcessFieldName']/Value").Value;
            }
            finally
            {
                if (generalHelper != null)
                {
                    generalHelper = null;
                }

                requiredInternalEventDataFields = null;
            }
        }


        #region IDisposable Implementation

        /// <summary>
        /// Whether the wizard control has been disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Dispose of the resources of this step
        /// </summary>
        public void Dispose()
        {
            // The flag is set first so IsDisposed reports true even if disposing the combo throws.
            _isDisposed = true;

            if (cboEvents != null)
            {
                cboEvents.Dispose();
                cboEvents = null;
            }

            if (_wizContainer != null)
                _wizContainer = null;

            if (_activity != null)
                _activity = null;
        }

        #endregion

        /// <summary>
        /// The content type dropdown has had a key pressed within it
        /// </summary>
        void cboEvents_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves the wizard on; both this handler and the control-level one call
            // InvokeNext, so a bubbled key press may trigger it twice.
            if (e.Key == Key.Enter)
                this._wizContainer.InvokeNext();
        }

        /// <summary>
        /// User control has had a key pressed
        /// </summary>
        void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                this._wizContainer.InvokeNext();
        }
    }
}
