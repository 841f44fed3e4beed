/*
 * A wizard page for the copy-list-item event that lets the user choose which earlier step supplies
 * the list item to copy. Initialize fills the cboEvents dropdown from the activity's related
 * events, minus those on the not-allowed list. In a list context it adds the current list item.
 * Initialize cancels the wizard when two candidates share a display name. It then preselects the
 * saved choice, else the current list item, else the first entry. OnActivated cancels the wizard
 * when the dropdown is empty. BeforeNext requires a selection, and pressing Enter in the dropdown
 * moves the wizard forward. The windowClosed flag, set by OnClose, suppresses user messages once
 * the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.Loaders;
using System.Linq;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.Util;
namespace SourceCode.WebDesigner.Designer.Events.CopyListItem
{

    public partial class SelectCreatedListItems : UserControl, IWizardControl, IEventWizardControl, IDisposable
    {
        WizardContainer _wizContainer;
        string activityName = string.Empty;
        public bool contentTypeChanged;
        public bool IsBack;
        /// <summary>
        /// Set only by OnClose. While it is true, Initialize and OnActivated skip their messages
        /// but still cancel the wizard.
        /// </summary>
        bool windowClosed;
        string contextType = string.Empty;
        public Activity _activity = null;
        bool _isLoading;
        public bool selectionChanged;

        public SelectCreatedListItems()
        {
            InitializeComponent();

        }
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        #region IWizardControl Members

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }
        public void ApplyToActivity(Activity activity)
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        /// <summary>
        /// Runs when the page is shown. With no candidate steps there is nothing to copy, so the
        /// user is told (unless the window is closed) and the wizard is cancelled.
        /// </summary>
        public void OnActivated()
        {
            if (cboEvents.ItemCount == 0)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(SourceCode.WebDesigner.Designer.Events.Resources.CopyListItemNoItemsToCopy,false);
                }
                _wizContainer.InvokeCancel();
            }
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return SourceCode.WebDesigner.Designer.Events.Resources.WizardStepHeading; }
        }

        public string PageHeading
        {
            get { return activityName; }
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
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get 
            { return false;
            }
        }

        /// <summary>
        /// Blocks moving to the next page until a dropdown entry is selected. Any exception is
        /// shown to the user and also blocks navigation.
        /// </summary>
        public bool BeforeNext()
        {
            try
            {

                if (cboEvents.SelectedItemData == null)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(SourceCode.WebDesigner.Designer.Events.Resources.CreateListItemContentFieldRequired.ToString(), false);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message,false);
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

        public bool TryFinish()
        {
            return true;
        }

        public Point Location
        {
            get { return new Point(); }
            set { }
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
            get
            {
                return "";
            }
        }

        public void SetDragPanel(Panel panel)
        {

        }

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
        /// Reports initialization as complete at once, because Initialize does all of its work
        /// synchronously.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted.Invoke(this);
        }

        public int HelpId
        {
            get { return -1; }
        }

        #endregion

        #region IEventWizardControl Members

        public void SetPages(List<IWizardControl> eventWizardPages)
        {

        }

        /// <summary>
        /// Fills and preselects the source-step dropdown. It uses _wizContainer to cancel on
        /// duplicates, so SetWizardContainer must already have been called. Otherwise that cancel
        /// throws, and the catch shows the exception message instead.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {

            Dictionary<string, string> relatedEvents = null;
            XDocument dc = null;
            XElement notAllowList=null;
            General general = new General();

            Dictionary<string, string> disAndNotAllowedList=null;
            Dictionary<string, string> dupLicateStepCheck=null;
            try
            {
                _activity = activity;
                txtPage1Field.Text = SourceCode.WebDesigner.Designer.Events.Resources.CopyListItemFieldName;
                txtPage1Value.Text = SourceCode.WebDesigner.Designer.Events.Resources.CopyListItemFieldValue;
                txtPage1Header.Text = SourceCode.WebDesigner.Designer.Events.Resources.CopyListItemFieldHeading;
                txtEvents.Text = SourceCode.WebDesigner.Designer.Events.Resources.CopyListItemFieldDescription;
                dc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                // The context type is kept in a field, but only Initialize reads it. Single throws
                // unless the ContextType property appears exactly once.
                contextType = dc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;
                // The ListName value has its braces removed before it fills the {0} placeholder of
                // the current-list-item label.
                string siblingListName = dc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value.Replace("{","").Replace("}","");
                
                notAllowList = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/NotAllowedAfterInternalEventData");
                activityName = activity.DisplayName;
                relatedEvents = general.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);
                if (contextType == "list")
                {
                    relatedEvents.Add("CurrentListItem", SourceCode.WebDesigner.Designer.Events.Resources.SelectCurrentListContentField.Replace("{0}",siblingListName));
                }
                // The selection saved for this activity, if any, takes priority over the defaults
                // chosen further down.
                var defaultSelection = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                disAndNotAllowedList = general.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                dupLicateStepCheck = new Dictionary<string,string>();
                // Items are added in the dictionary's enumeration order. Keys on the not-allowed
                // list are skipped entirely, so they take part in neither the dropdown nor the
                // duplicate check.
                foreach (KeyValuePair<string, string> pair in relatedEvents)
                {
                    if (!disAndNotAllowedList.ContainsKey(pair.Key))
                    {
                        // Duplicates are detected by display text, not by key. For example, if
                        // keys k1 and k2 both map to the label Step1, k1 is added, and on reaching
                        // k2 the wizard is cancelled and the loop stops. Items added before that
                        // point stay in the dropdown.
                        if (!dupLicateStepCheck.ContainsValue(pair.Value))
                        {
                            cboEvents.AddItem(pair.Value, pair.Key);
                        }
                        else
                        {
                            if (!windowClosed)
                            {
                                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(SourceCode.WebDesigner.Designer.Events.Resources.DuplicateStepNamesNotAllowed, false);
                            }
                            _wizContainer.InvokeCancel();
                            break;
                        }
                        // Keys come from a dictionary and are unique, so this Add cannot collide.
                        dupLicateStepCheck.Add(pair.Key, pair.Value);
                    }
                }
                // Selection order: first the saved value, then CurrentListItem for a list context
                // when it is not disallowed, and otherwise the first item. A saved value is
                // applied even when the dropdown is empty.
                if (!string.IsNullOrEmpty(defaultSelection))
                {
                    cboEvents.SelectedItemData = defaultSelection;
                    cboEvents.Select();
                }
                else
                    if (cboEvents.ItemCount > 0)
                    {
                        if (contextType == "list"&& !disAndNotAllowedList.ContainsKey("CurrentListItem"))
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
               
            }
            catch (Exception ex)
            {
                // Errors during setup are only displayed. The page stays open, possibly with an
                // empty dropdown that OnActivated will then cancel.
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (relatedEvents != null)
                {
                    relatedEvents = null;
                }
                if (dc != null)
                {
                    dc = null;
                }
                if (notAllowList != null)
                {
                    notAllowList = null;
                }
                if (general != null)
                {
                    general = null;
                }
                if (disAndNotAllowedList != null)
                {
                    disAndNotAllowedList = null;
                }
                if (dupLicateStepCheck != null)
                {
                    dupLicateStepCheck = null;
                }
            }

        }
        #endregion
        /// <summary>
        /// Stops the loading animation once the control loads, unless the _isLoading flag is set.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoading)
                (this.Loader as Loader24).StopAnimation();
        }

        private void cboContentType_Selected(object sender, System.EventArgs e)
        {
            selectionChanged = true;
        }

        bool _isDisposed = false;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Marks the page disposed, disposes the dropdown and drops references. Handlers that use
        /// cboEvents or _wizContainer must not run after this.
        /// </summary>
        public void Dispose()
        {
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

        /// <summary>
        /// Pressing Enter in the dropdown advances the wizard. BeforeNext still decides whether the
        /// move is allowed.
        /// </summary>
        private void cboEvents_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }
    }
}
