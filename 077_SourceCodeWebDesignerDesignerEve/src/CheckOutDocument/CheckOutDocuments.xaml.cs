/*
 * Provides the wizard page where the designer picks which content field a check-out document event
 * acts on. The host calls SetWizardContainer before Initialize. Initialize fills the cboEvents
 * combo from the activity's reachable content fields, leaving out those that
 * NotAllowedAfterInternalEventData reports, and cancels the wizard when nothing can be offered.
 * OnActivated and TryFinish guard the empty and unselected cases, and ApplyToActivity writes the
 * chosen key back into the activity's WizardEventXml. The windowClosed flag, set by OnClose and by
 * some cancel paths, suppresses further messages once the window is going away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.Loaders;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.Designer.Events.CheckOutDocument
{
    public partial class CheckOutDocuments : UserControl, IWizardControl, IEventWizardControl, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set by SetWizardContainer. Initialize, OnActivated and the Enter key handler call it
        /// without a null check, so it must be assigned first.
        /// </summary>
        WizardContainer _wizContainer;
        public bool contentTypeChanged;
        private string activityName = string.Empty;

        #endregion
        public bool IsBack;
        /// <summary>
        /// Checked before showing errors in ApplyToActivity, OnActivated and Initialize, so that a
        /// closing window shows no further errors.
        /// </summary>
        private bool windowClosed = false;
        private Activity _activity;
        /// <summary>
        /// True while Initialize runs, so UserControl_Loaded leaves the loading animation for
        /// Initialize to stop.
        /// </summary>
        private bool _isLoading = false;
        private bool _isDisposed;

        #region Construction

        public CheckOutDocuments()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Completion is synchronous: no async wait is requested, BeginAsynchronousIsComplete does
        /// nothing and IsComplete always reports true.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }
        #region IWizardControl Members


        /// <summary>
        /// Writes the selected combo key into the ProcessFieldName property's Value, the
        /// ProcessField property's FieldName and, when present, RequiredInternalEventDataValue,
        /// then serializes the document back. WizardEventXml is only assigned at the end. Any
        /// failure, such as a missing node or no selection making SelectedItemData.ToString throw,
        /// therefore leaves the activity unchanged and is shown as a message unless the window has
        /// closed.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            XElement wfNameXelement = null;
            XElement coNameXelement = null;
            XElement eventXelements = null;
            XDocument doc = null;

            try
            {
                doc = XDocument.Parse(activity.WizardEventXml);
                // Both paths go through a nested Property element and pick the inner Property by
                // its Name child.
                wfNameXelement = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                coNameXelement = MainApplication.SelectSingleNode(doc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");


                if (MainApplication.SelectSingleNode(doc.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                {
                    eventXelements = MainApplication.SelectSingleNode(doc.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
                    eventXelements.Value = cboEvents.SelectedItemData.ToString();
                }

                string value = string.Empty;
                value = cboEvents.SelectedItemData.ToString();
                wfNameXelement.Value = value;
                coNameXelement.Value = value;
                activity.WizardEventXml = doc.ToString();
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (wfNameXelement != null) wfNameXelement = null;
                if (coNameXelement != null) coNameXelement = null;
                if (doc != null) doc = null;
                if (eventXelements != null) eventXelements = null;
            }
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        /// <summary>
        /// Covers a page reached with an empty combo: the wizard is cancelled once, and the flag
        /// stops this repeating on later activations.
        /// </summary>
        public void OnActivated()
        {
            if (this.cboEvents.ItemCount == 0 && !windowClosed)
            {
                this._wizContainer.InvokeCancel();
                windowClosed = true;
                MainPage.ShowMessage(Events.Resources.DeleteListItemNoItemsToDelete, false);
                return;
            }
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
                return this.activityName;
            }
        }

        /// <summary>
        /// Fixed page size requested from the host.
        /// </summary>
        public double RequiredHeight
        {
            get { return 184; }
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

        /// <summary>
        /// Blocks finishing until an item is selected, which keeps ApplyToActivity from reading a
        /// null SelectedItemData.
        /// </summary>
        public bool TryFinish()
        {
            if (cboEvents.SelectedItemData == null)
            {
                MainPage.ShowMessage(Events.Resources.DeleteListItemRequireItemToDelete.ToString(), false);
                return false;
            }

            return true;
        }

        public Point Location
        {
            get { return default(Point); }
            set { }
        }

        public void OnClose()
        {
            this.windowClosed = true;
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
            return;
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
        /// Always reports false; the setter only overwrites its own argument, so assignments have
        /// no effect.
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
        /// The callback is invoked immediately and synchronously with this page.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public int HelpId
        {
            get { return -1; }
        }

        #endregion

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            
                      
        }
        #endregion
        /// <summary>
        /// Fills the combo with every reachable content field not reported by
        /// NotAllowedAfterInternalEventData. It selects the stored field, falling back to the first
        /// item. Any exception, including from Single below, is shown as a message unless the
        /// window has closed.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            _isLoading = true;
            Loader.StartAnimation();
            XDocument doc = null;
            Dictionary<string, string> dicFields = new Dictionary<string, string>();
            string listId = string.Empty;
            XDocument docInput = null;
            Dictionary<string, string> temp = null;
            Dictionary<string, string> dicNotAllowFields = null;

            try
            {
                this.frameControl.Text = Events.Resources.CheckOutHeading;
                this.txtEvents.Text = Events.Resources.CheckOutSelectDocument;
                this.activityName = activity.DisplayName;
                doc = XDocument.Parse(activity.WizardEventXml);
                string destinationWebServiceURL = MainApplication.SelectSingleNode(doc.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();

                if (!destinationWebServiceURL.ToLower().StartsWith("http"))
                {
                    destinationWebServiceURL = MainApplication.MainApplicationControl.RootURL + destinationWebServiceURL;
                }
                General ge = new General();
                docInput = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                // Finds the Property whose Name child is ContextType and takes its Value sibling.
                // Single throws when there is no such property or more than one, which ends
                // initialization in the catch.
                string selectedContextType = (from tmp in docInput.Root.Elements("Property").Elements()
                                where tmp.Name == "Name" && tmp.Value == "ContextType"
                                select tmp).
                                Single().Parent.Element("Value").Value;
                // Only a document context gets the current-document entry. Its label has {0}
                // replaced by the list id with braces stripped, so {ABC} becomes ABC.
                if (String.Equals("document", selectedContextType, StringComparison.OrdinalIgnoreCase))
                {
                    listId = (from tmp in docInput.Root.Elements("Property").Elements()
                              where tmp.Name == "Name" && tmp.Value == "ListName"
                              select tmp).
                                 Single().Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    dicFields.Add("WFIProcessField", Events.Resources.SelectCurrentDocumentContentField.Replace("{0}", listId));
                }

                dicFields = ge.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, dicFields);
                string selected = string.Empty;
                // Unlike the validators, the stored value is used as raw text without looking for
                // a ContentFieldName child.
                if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                    selected = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                else
                {
                    // Outside a document context there is no default, and the first item is chosen
                    // below.
                    if (String.Equals("document", selectedContextType, StringComparison.OrdinalIgnoreCase))
                    {
                        selected = "WFIProcessField";
                    }
                }

                dicNotAllowFields = null;

                dicNotAllowFields = ge.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                // temp records the entries already added, so that two fields sharing one display
                // label can be detected.
                temp = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> field in dicFields)
                {
                    if (!dicNotAllowFields.ContainsKey(field.Key.ToString()))
                    {
                        // A repeated display label cancels the wizard and returns before the combo
                        // is complete. If the window has already closed, the duplicate is skipped
                        // and the loop continues.
                        if (!temp.ContainsValue(field.Value))
                        {
                            this.cboEvents.AddItem(field.Value, field.Key);
                            temp.Add(field.Key, field.Value);
                        }
                        else
                        {
                            if (!windowClosed)
                            {
                                this._wizContainer.InvokeCancel();
                                windowClosed = true;
                                MainPage.ShowMessage(Events.Resources.CheckOutNoItems, false);
                                return;
                            }
                        }
                    }
                }
                // With nothing to offer, the wizard is cancelled, and the message is shown only
                // while the window is open.
                if (this.cboEvents.ItemCount == 0)
                {
                    if (!windowClosed)
                        MainPage.ShowMessage(Events.Resources.CheckOutNoItems, false);
                    this._wizContainer.InvokeCancel();
                    return;
                }
                // The stored key is selected by value. For example, a stored WFIProcessField
                // selects the current-document entry, and an empty value falls back to the first
                // item.
                if (!string.IsNullOrEmpty(selected))
                {
                    this.cboEvents.SelectedItemData = selected;
                    this.cboEvents.Select();
                }
                else
                {
                    if (this.cboEvents.ItemCount > 0)
                    {
                        this.cboEvents.SelectFirst();
                        this.cboEvents.Select();
                    }
                }
                // Once the flag is cleared, a later Loaded event also stops the animation.
                _isLoading = false;
                Loader.StopAnimation();
                            
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (doc != null) doc = null;
                if (dicFields != null) dicFields = null;
                if (docInput != null) docInput = null;
                if (temp != null) temp = null;
                if (dicNotAllowFields != null) dicNotAllowFields = null;
            }
        }

        /// <summary>
        /// Stops the loader only when Initialize is not in progress, so the animation Initialize
        /// started keeps running until Initialize finishes.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoading)
            {
                Loader.StopAnimation();
            }
        }

        private void cboContentType_Selected(object sender, EventArgs e)
        {
        }

        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        /// <summary>
        /// Marks the page disposed, disposes the combo and drops references. Any later call that
        /// touches cboEvents or _wizContainer then fails with a null reference.
        /// </summary>
        public void Dispose()
        {
            this._isDisposed = true;

            if (this.cboEvents != null)
            {
                this.cboEvents.Dispose();
                this.cboEvents = null;
            }

            if (this._wizContainer != null)
            {
                this._wizContainer = null;
            }

            if (this._activity != null)
            {
                this._activity = null;
            }
        }

        /// <summary>
        /// On pressing enter key event of combo box. Moves the wizard to the next page
        /// </summary>
        private void cboEvents_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this._wizContainer.InvokeNext();
            }
        }
    }


}
