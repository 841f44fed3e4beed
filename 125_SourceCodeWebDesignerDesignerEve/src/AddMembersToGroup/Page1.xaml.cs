/*
 * Edits the settings of a wizard event that adds members to a directory group, stored as XML on
 * the activity. Initialize parses the activity's WizardEventXml and the application input data. It
 * offers upstream groups that were created and not later removed, and restores the saved group and
 * member rows. TryFinish collects every validation problem into one message. ApplyToActivity
 * writes the group choice and member table back into the same XDocument and serializes it onto the
 * activity. Initialize must run first, because _propertyList, _xDocEventData and _txtGroupName
 * stay null until it does.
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
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.Events.Controls;
using System.Text;
using static Sourcecode.WebDesigner.Designer.Page;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.Events.ActiveDirectory;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service;
using System.ServiceModel;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.AddMembersToGroup
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Assigned by SetWizardContainer and cleared by Dispose; UserControl_KeyDown dereferences
        /// it without a null check.
        /// </summary>
        private WizardContainer _wizContainer;
        public bool IsBack = false;
        /// <summary>
        /// Set by OnClose; once true, TryFinish and Initialize stop showing message boxes.
        /// </summary>
        private bool windowClosed = false;
        private Panel _dragPanel;
        /// <summary>
        /// Deferred query over the children of EventItemProperties, so every Single or Count call
        /// enumerates the live document again. Each Single throws unless exactly one property
        /// carries the requested Name.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        /// <summary>
        /// Parsed event XML; properties are edited in place through _propertyList and the whole
        /// document is serialized back in ApplyToActivity.
        /// </summary>
        public XDocument _xDocEventData;
        private string activityName = string.Empty;
        private string smoConnectionString = string.Empty;
        /// <summary>
        /// Wraps cboGroups and grdFields so the group can be chosen from the list or entered as a
        /// value; created in Initialize.
        /// </summary>
        private ExpressionBuilderComboBoxHelper _txtGroupName;
        private Activity _activity;

        public Page1()
        {
            InitializeComponent();
        }


        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }


        public bool IsComplete(bool showMessages)
        {           
            return true;
        }

        public void ApplyToActivity(ObjectModel.Activity activity)
        {
            // A non-empty helper value with the combo collapsed stores a literal group name and
            // clears the reference. Otherwise the combo's selection becomes the item reference;
            // for example, selecting "Group1" gives GroupName "", UseItemReference "true" and
            // ItemReferenceName "Group1".
            if (!_txtGroupName.IsEmpty() && this.cboGroups.Visibility == System.Windows.Visibility.Collapsed)
            {
                _propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName").Element("Value").Value = _txtGroupName.GetValue();
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "false";
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = "";
            }
            else
            {
                _propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName").Element("Value").Value = string.Empty;
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "true";
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = this.cboGroups.SelectedItemText;               
            }

            // Null means the member list produced no table; the three branches below replace,
            // remove or append the Members element accordingly.
            XElement xMemberTable = this.usrList.getK2FieldResultXML();

            // Count is used instead of Single here so that a document without a Members property
            // does not throw.
            if (_propertyList.Count(tmp => tmp.Element("Name").Value == "Members") > 0)
            {
                if (xMemberTable != null)
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Members").ReplaceWith(xMemberTable);
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Members").Remove();
                }
            }
            else
            {
                if (xMemberTable != null)
                {
                    // With no existing Members element, the table is appended beside the other
                    // properties; First throws if EventItemProperties has no children.
                    _propertyList.First().Parent.Add(xMemberTable);
                }
            }
           
            // Serializing the whole document carries the in-place edits made through _propertyList
            // back to the activity.
            activity.WizardEventXml = _xDocEventData.ToString();
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
            
            // Configures the host's user search before the page is shown, since
            // RequiresUsersSearch is true.
            _wizContainer.SetUserSearchDefaults(false, false, false, false);
            _wizContainer.SetUserSearchOptions(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.DeployDestinationSearchOptions);
        }



        public void OnActivated()
        {
           
        }

       

        public void OnDeactivated()
        {

        }


        public string PageTitle
        {
            get { return SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.AddMembersToGroupHeader; }

        }


        public string PageHeading
        {
            // Empty until Initialize copies the activity's display name.
            get { return activityName; }
        }


        public double RequiredHeight
        {
            // Fixed dialog size requested from the wizard host; RequiredWidth below works the same
            // way.
            get { return 256; }
        }


        public double RequiredWidth
        {
            get { return 566; }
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
            get { return true; }            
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
        /// Gathers all failures into one buffer so the user sees every problem in a single message
        /// rather than one at a time.
        /// </summary>
        public bool TryFinish()
        {
            StringBuilder buffer = new StringBuilder();
            
            if (_txtGroupName.IsEmpty())
            {
                // Fills the {0} placeholder of the required-field template with the group label
                // after removing its colons, so a label ending in ":" reads cleanly inside the
                // sentence.
                buffer.Append(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.RequiredField.Replace("{0}", SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.AddMembersToGroupGroupName.Replace(":","")) + Environment.NewLine);
            }

            // An empty string from Validate means the member rows passed; any text is appended as
            // another line.
            string validationMessage = usrList.Validate(true);
            if (validationMessage.Length > 0)
            {
                buffer.Append(validationMessage + Environment.NewLine);
            }

            // Zero rows in the member stack fails even when the existing rows are valid.
            if (this.usrList.StackFields.Children.Count() == 0)
            {
                buffer.Append(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.AddAGroupMessage + Environment.NewLine);
            }

            if (buffer.Length > 0)
            {
                // After OnClose, validation still returns false but no message is shown.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(buffer.ToString(), false);
                }
                return false;
            }

            return true;
        }


        public Point Location
        {
            get
            {
                // The page reports a default point and ignores assigned locations.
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
            get
            {
                return true;
            }
        }

        public string ContextBrowserType
        {
            get
            {
                return "Wizards";
            }
        }


        public string ContextBrowserHeading
        {
            get
            {
                return string.Empty;
            }
        }

        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                // Always reports false; assigned values have no effect.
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

        public int HelpId
        {
            get
            {
                // -1 is returned as the help identifier for this page.
                return -1;
            }
        }
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            // Not required here
        }
        
        /// <summary>
        /// Resets labels and member list, then loads saved settings; any exception inside the try
        /// is reported as a message, and fields assigned before the failure remain set.
        /// </summary>
        public void Initialize(ObjectModel.Process process, ObjectModel.Activity activity)
        {
            
            XDocument smoConnectionDocument = null;

            _activity = activity;

            lblHeader.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.AddMembersToGroupHelperText;
            lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.AddMembersToGroupGroupName;

            // Runs outside the try block, so a failure here propagates to the caller instead of
            // being shown as a message.
            usrList.ApplyMemberList();

            try
            {
                activityName = activity.DisplayName;

                // The input data must contain exactly one Property whose Name child is
                // "SmartObjectServer"; its Value becomes smoConnectionString, and Single throws
                // otherwise.
                smoConnectionDocument = XDocument.Parse(MainApplicationControl.InputData);
                            
                _xDocEventData = XDocument.Parse(activity.WizardEventXml);
                // Root must have an EventItemProperties element; if it does not, enumerating this
                // query later throws.
                _propertyList = from _prop in _xDocEventData.Root.Element("EventItemProperties").Elements() select _prop;

                smoConnectionString = smoConnectionDocument.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                General generalHelper = new General();

                // Get our referenced groups that are created and have not been deleted.
                List<string> referencedCreatedActivities = generalHelper.GetReferrences(activity.FromLines, activity.Level, "CreateADGroup");
                // Groups named by upstream removal activities are subtracted from the created ones
                // below.
                List<string> referencedDeletedActivities = generalHelper.GetReferrences(activity.FromLines, activity.Level, "RemoveADGroup");

                string cboText = string.Empty;

                // A saved item reference takes precedence over a saved literal group name when
                // restoring the display text.
                if (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value.Length > 0)
                {
                    cboText = _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value;
                }
                else
                {
                    cboText = _propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName").Element("Value").Value;
                }

		        // A group name present in both lists is skipped, so removed groups cannot be
		        // selected.
		        foreach (string row in referencedCreatedActivities)
                {
                    if (!referencedDeletedActivities.Contains(row))
                    {
                        cboGroups.AddItem(row, row);
                    }
                }

                // Built after the items are added so the helper sees the populated combo.
                _txtGroupName = new ExpressionBuilderComboBoxHelper(this.cboGroups, this.grdFields);
                _txtGroupName.ToggleClicked += new EventHandler(checkGroupName);

                // Restores the saved text; with nothing saved, the first available group is
                // preselected, and an empty combo is left alone.
                if (!string.IsNullOrEmpty(cboText))
                {
                    _txtGroupName.SetValue(cboText);
                }
                else
                {
                    if (this.cboGroups.ItemCount != 0)
                    {
                        this.cboGroups.SelectFirst();
                    }
                }

                // The visible control decides the label: the combo means a reference to an
                // upstream group, and the text field means a literal name.
                if (this.cboGroups.Visibility == System.Windows.Visibility.Visible)
                {
                    this.lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.GroupReference;
                }
                else
                {
                    this.lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.GroupName;
                }

                // Created users are collected so the member list can offer them alongside
                // surviving groups.
                List<string> referencedCreatedUsers = generalHelper.GetReferrences(activity.FromLines, activity.Level, "CreateNewADUser");

                referencedCreatedActivities = generalHelper.GetReferrences(activity.FromLines, activity.Level, "CreateADGroup");
                referencedDeletedActivities = generalHelper.GetReferrences(activity.FromLines, activity.Level, "RemoveADGroup");

                Dictionary<string, string> ctrlList = new Dictionary<string, string>();

                foreach (string row in referencedCreatedActivities)
                {
                    if (!referencedDeletedActivities.Contains(row))
                    {
                        // Dictionary.Add throws on a duplicate key, so a name appearing twice, or
                        // as both a group and a user, raises an exception that the catch below
                        // reports.
                        ctrlList.Add(row, "ADGroup");
                    }
                }

                foreach (string row in referencedCreatedUsers)
                {
                    ctrlList.Add(row, "ADUser");
                }

                this.usrList.CreatedUsersOrGroups = ctrlList;
                // Only set when groups exist; the selected group is passed to the member list as
                // the one to exclude.
                if (this.cboGroups.ItemCount > 0)
                {
                    this.usrList.ExcludeGroup = this.cboGroups.SelectedItemText.ToString();
                }

                // Saved member rows are restored when a Members element with Property children
                // exists; otherwise one blank row is added so the list is never empty.
                if (_propertyList.Count(tmp => tmp.Element("Name").Value == "Members") > 0)
                {
                    if (_propertyList.Single(tmp => tmp.Element("Name").Value == "Members").Elements("Property").Count() > 0)
                    {
                        this.usrList.populateFields(_propertyList.Single(tmp => tmp.Element("Name").Value == "Members").Elements("Property"));
                    }
                    else
                    {
                        this.usrList.AddNew();
                    }
                }
                else
                {
                    this.usrList.AddNew();
                }
            }
            catch (Exception ex)
            {
                // Setup errors are shown to the user rather than thrown, unless the window has
                // already closed.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }

        }
        
        /// <summary>
        /// Runs when the helper toggles between list and value entry, keeping the label consistent
        /// with the mode.
        /// </summary>
        private void checkGroupName(object sender, EventArgs e)
        {
            if (this.cboGroups.Visibility == System.Windows.Visibility.Visible)
            {
                this.lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.GroupReference;
            }
            else
            {
                this.lblGroup.Text = SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.GroupName;
            }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            // False tells the host to use IsComplete synchronously, so BeginAsynchronousIsComplete
            // does nothing.
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
           // Initialization is synchronous, so the host is notified immediately with this page.
           onInitializationCompleted.Invoke(this as  IWizardControl);
        }
    
        private bool _isDisposed;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        public void Dispose()
        {
            // Disposal drops the reference to the wizard container.
            if (_wizContainer != null)
            {
               _wizContainer = null;
            }
        }


        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Returning this makes the page the drop target for anything dragged over it.
            return this;
        }
        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter advances the wizard; this requires SetWizardContainer to have been called.
            if (e.Key == Key.Enter)
            {
                this._wizContainer.InvokeNext();
            }
        }

        private void cboGroups_Selected(object sender, EventArgs e)
        {
           // Keeps the member list's group in step with the combo selection, mirroring the
           // ExcludeGroup value set in Initialize.
           this.usrList.GroupChanged(this.cboGroups.SelectedItemText.ToString());
        }
    }

    
}
