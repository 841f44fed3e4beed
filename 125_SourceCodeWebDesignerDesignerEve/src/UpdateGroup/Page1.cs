/*
 * Serves as one wizard page for an Active Directory "update group" event, where the user either
 * picks a group reference or enters a group name. Initialize parses the activity's event XML into
 * _propertyList and the host's input data, then fills cboGroups with groups that earlier
 * activities create and do not remove. It also preselects the stored value and wraps the combo in
 * _txtGroupName. BeforeNext and TryFinish require a group value. ApplyToActivity writes either
 * GroupName or the item-reference pair back through _propertyList into _xDocEventData, so
 * Initialize must run before either of them. After OnClose, windowClosed suppresses any further
 * message boxes.
 */
using System;
using Sourcecode.WebDesigner.Designer;
using System.Xml.Linq;
using System.Text;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.Page;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using SourceCode.WebDesigner.Designer.Events.Controls;
using System.ServiceModel;
using System.Linq;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox;
using SourceCode.WebDesigner.DesignerPlugin.General;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.UpdateGroup
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Received in SetWizardContainer and used by the Enter-key handler to move to the next
        /// page; Dispose drops the reference.
        /// </summary>
        private WizardContainer _wizContainer;
        public bool contentTypeChanged = false;
        public bool IsBack;
       /// <summary>
       /// Filled from activity.DisplayName in Initialize and returned as PageHeading, so the
       /// heading is empty until then.
       /// </summary>
       string activityName = string.Empty;
       /// <summary>
       /// Read in Initialize from the input-data Property whose Name is SmartObjectServer.
       /// </summary>
       string smoConnectionString = string.Empty;
        /// <summary>
        /// Set only by OnClose; BeforeNext and Initialize check it before showing messages.
        /// </summary>
        private bool windowClosed;
        /// <summary>
        /// Holds a deferred LINQ query over the EventItemProperties children, so each use re-reads
        /// _xDocEventData, and setting an element's Value changes that document directly.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        public XDocument _xDocEventData;
        /// <summary>
        /// Wraps cboGroups and grdFields and is created in Initialize, so IsEmpty, GetValue and
        /// SetValue calls depend on Initialize having run first.
        /// </summary>
        private ExpressionBuilderComboBoxHelper _txtGroupName;
        #region Constructors

        public Page1()
        {
            InitializeComponent();
        }

        #endregion

        #region IWizardControl Members

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }
        /// <summary>
        /// Always reports complete; the required-field check happens in BeforeNext instead.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Apply values to activity
        /// </summary>
        /// <param name="activity">Wizard activity</param>
        public void ApplyToActivity(Activity activity)
        {
            // Uses the typed name only when the helper has a value and the combo is hidden; every
            // other case stores the combo selection as a reference. For example, with the combo
            // visible and "Sales" selected, GroupName becomes "", UseItemReference "true" and
            // ItemReferenceName "Sales". Each Single throws if the property is missing or
            // duplicated.
            if (!_txtGroupName.IsEmpty() && this.cboGroups.Visibility != System.Windows.Visibility.Visible)
            {
                ((_propertyList as IEnumerable<XElement>).Single(tmp => tmp.Element("Name").Value == "GroupName")).Element("Value").Value = _txtGroupName.GetValue();
                ((_propertyList as IEnumerable<XElement>).Single(tmp => tmp.Element("Name").Value == "UseItemReference")).Element("Value").Value = "false";
                ((_propertyList as IEnumerable<XElement>).Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value = "";
            }
            else
            {
                ((_propertyList as IEnumerable<XElement>).Single(tmp => tmp.Element("Name").Value == "GroupName")).Element("Value").Value = "";
                ((_propertyList as IEnumerable<XElement>).Single(tmp => tmp.Element("Name").Value == "UseItemReference")).Element("Value").Value = "true";
                ((_propertyList as IEnumerable<XElement>).Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value = this.cboGroups.SelectedItemText;
            }
        }

        /// <summary>
        /// When page is entered as start page in wizard, you receive the wizard container object
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
            // Clears the four search defaults before applying the deployment search options.
            _wizContainer.SetUserSearchDefaults(false, false, false, false);
            _wizContainer.SetUserSearchOptions(MainApplicationControl.DeployDestinationSearchOptions);
        }

        /// <summary>
        /// When this page becomes visible / active. Initialize is called first
        /// </summary>
        public void OnActivated()
        {

        }

        public void OnDeactivated()
        {

        }

        /// <summary>
        /// Leave results blank to use wizard defaults
        /// </summary>
        public string PageTitle
        {
            get { return SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UpdateGroupHeader; }
        }

        /// <summary>
        /// Leave blank to keep current heading..
        /// </summary>
        public string PageHeading
        {
            get { return this.activityName; }
        }

        /// <summary>
        /// NOTE: Required height is 130px BIGGER that you require!
        /// </summary>
        public double RequiredHeight
        {
            // Per the note above, this figure includes the extra 130 px the host expects.
            get { return 165; }
        }

        /// <summary>
        /// Adjust x pixels lower then your page to where you want it.
        /// </summary>
        public double RequiredWidth
        {
            get { return 566; }
        }

        /// <summary>
        /// Do you require the context browser (ADS / Empty)
        /// </summary>
        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Do you require the icon area?
        /// </summary>
        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return true; }
        }

        public bool BeforeNext()
        {
            StringBuilder builder = new StringBuilder();
            // Empty means neither a typed name nor a selected reference, as reported by the
            // helper.
            if (_txtGroupName.IsEmpty())
            {
                // Builds the message from the RequiredField template with {0} replaced by the
                // group label stripped of colons, so a label "Group Name:" yields "Group Name".
                builder.Append(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.RequiredField.Replace("{0}", SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UpdateGroupGroupName.Replace(":", "")) + Environment.NewLine);
            }
            if (builder.Length > 0)
            {
                // Once the window has closed, validation fails silently rather than showing a
                // message.
                if (!windowClosed)
                 MainPage.ShowMessage(builder.ToString(), false);
                return false;
            }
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
            // Finishing the wizard runs the same validation as moving forward.
            return BeforeNext();
        }

        public System.Windows.Point Location
        {
            get
            {
                return new System.Windows.Point();
            }
            set
            {

            }
        }

        public void OnClose()
        {
            // Marks the page closed so later validation or initialization errors are not shown.
            windowClosed = true;
        }

        /// <summary>
        /// Silverlight 3 can handle either dragdrop type
        /// </summary>
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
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

        /// <summary>
        /// Change to false to just show user related fields in the main context browser (NOT IMPLEMENTED FOR CONTEXT BROWSER - 2008 SP1).  Put this logic in the DragDrop host
        /// </summary>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { value = false; }
        }

        /// <summary>
        /// Adjust UI for max size
        /// </summary>
        public void OnPageSizeMaximized(Size newSize)
        {

        }

        /// <summary>
        /// Restore UI back to default
        /// </summary>
        public void OnPageSizeRestored()
        {

        }

        public int HelpId
        {
            get { return -1; }
        }


        #endregion

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        #region IEventWizardControl Members

        /// <summary>
        /// Event Wizard Initialization
        /// </summary>
        /// <param name="process">The current process the Event Wizard is being used in</param>
        /// <param name="activity">The Event Wizard Activity being targeted with this wizard</param>
        public void Initialize(Process process, Activity activity)
        {
            // Kept local because only the SmartObject server entry is needed from the input data.
            XDocument _xDocInput = null;
            lblHeader.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UpdateGroupHelperText;
            lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.UpdateGroupGroupName;

          
            try
            {
                activityName = activity.DisplayName;

                // Malformed XML here or below throws and lands in the catch block, leaving the
                // page partly initialized.
                _xDocInput = XDocument.Parse(MainApplicationControl.InputData);

                #region Parse EventWizardXml for dynamic selections

                _xDocEventData = XDocument.Parse(activity.WizardEventXml);
                
                // Nothing is enumerated yet; the Single calls below run the query against the
                // parsed document.
                _propertyList = from _prop in _xDocEventData.Root.Element("EventItemProperties").Elements()
                                select _prop;

                // get the smartobject server name
                smoConnectionString = _xDocInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

                #endregion

                General gen = new General();
                // Both lists come from the activity's incoming lines at its level, keyed by event
                // type.
                List<string> createADGroups = gen.GetReferrences(activity.FromLines, activity.Level, "CreateADGroup");
                List<string> removeADGroups = gen.GetReferrences(activity.FromLines, activity.Level, "RemoveADGroup");
                string selectedGroup = string.Empty;

                // Prefers a stored item reference over a stored group name. For example,
                // ItemReferenceName "" and GroupName "Finance" select "Finance".
                if (_propertyList.Single(tmp => tmp.Element ("Name").Value == "ItemReferenceName").Element ("Value").Value.Length >0)
                    selectedGroup = _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value;
                else
                    selectedGroup = _propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName").Element("Value").Value;

                //combo items
                foreach (string aCGroup in createADGroups)
                {
                    // Groups created upstream but also removed are left out. For example, created
                    // {A, B} and removed {B} leaves only A in the combo.
                    if (!removeADGroups.Contains(aCGroup))
                        cboGroups.AddItem(aCGroup, aCGroup);
                }

                // The helper is built after the combo is filled, so SetValue below can match
                // existing items.
                _txtGroupName = new ExpressionBuilderComboBoxHelper(cboGroups, grdFields);
                _txtGroupName.ToggleClicked += new System.EventHandler(checkGroupName);
                // With nothing stored, the first combo item is chosen; an empty combo leaves no
                // selection, which BeforeNext then rejects.
                if (!string.IsNullOrEmpty(selectedGroup))
                {
                    _txtGroupName.SetValue(selectedGroup);
                }
                else
                {
                    if (cboGroups.ItemCount > 0)
                    {
                        cboGroups.SelectFirst();
                    }
                }

                // The label follows whichever input the helper left visible after setting the
                // value.
                if (this.cboGroups.Visibility == Visibility.Visible)
                    lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.GroupReference;
                else
                    lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.GroupName;

            }
            catch (Exception err)
            {
                // Any parse or lookup failure is reported as a message instead of propagating to
                // the wizard host.
                if (!windowClosed)
                    MainPage.ShowMessage(err.Message, false);
            }
        }

        /// <summary>
        /// Runs when the helper's toggle is clicked and reapplies the same label rule as
        /// Initialize.
        /// </summary>
        void checkGroupName(object sender, EventArgs e)
        {
            if (this.cboGroups.Visibility == Visibility.Visible)
                lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.GroupReference;
            else
                lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.GroupName;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            // The page never needs an asynchronous completeness check, so the begin method below
            // does nothing.
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Reports initialization as finished immediately, because Initialize does all its work
            // synchronously.
            onInitializationCompleted(this);
        }

        private bool _isDisposed = false;

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Only releases the container reference; _isDisposed keeps its initial false value.
        /// </summary>
        public void Dispose()
        {
            if (_wizContainer != null)
                _wizContainer = null;
        }

        #endregion

        #region IDragDrop Members

        // The page takes the drag itself, as the other Active Directory pages do.
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            return this;
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {

        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {


        }

        #endregion

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts like the Next button and relies on SetWizardContainer having supplied the
            // container.
            if (e.Key == Key.Enter) _wizContainer.InvokeNext();
        }
    }
}
