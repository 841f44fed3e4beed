/*
 * Edits the general properties of a workflow process, activity, event or line held in the page's
 * DataObject. These are name, display name, description, metadata, priority, expected duration,
 * slots, transaction, line label and, for message events, a run-as account. The constructor builds
 * and localizes the controls, then LoadData copies the object's values into them. OnActivate
 * reloads, OnDeactivate writes back through SaveData, and OnValidate checks the names; each load
 * and save step branches on the object's runtime type. The run-as flow shares
 * _runAsConnectionString and _credentialGuid between RunAsButton_Click and GetCredentialGuid, and
 * the description editor shares _descriptionEditorPage with its OK handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.GeneralProperties.Resources;
using SourceCode.Workflow.Management;
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Wizards.GeneralProperties
{
    using Activity = SourceCode.Workflow.Authoring.Activity;
    using Event = SourceCode.Workflow.Authoring.Event;
    using EventTypes = SourceCode.Workflow.Authoring.EventTypes;
    using Process = SourceCode.Workflow.Authoring.Process;
    using Resource = SourceCode.Workflow.Wizards.GeneralProperties.Resources.Resource;
    /// <summary>
    /// Interaction logic for GeneralPropertyPage.xaml
    /// </summary>
    public partial class GeneralPropertyPage : WizardPage
    {
        #region Private Fields
        /// <summary>
        /// Set in imgFullScreen_MouseUp and cleared in that method's finally block;
        /// modalPage_OKClicked reads it to copy the edited description back.
        /// </summary>
        private DescriptionEditorPage _descriptionEditorPage = null;
        /// <summary>
        /// Built from the environment connection string in RunAsButton_Click, replaced by the
        /// credential dialog's output, then changed and used to connect by GetCredentialGuid.
        /// </summary>
        private SCConnectionStringBuilder _runAsConnectionString;
        /// <summary>
        /// Written by GetCredentialGuid while the async window runs, then copied onto the event
        /// extender's CredentialGuid by RunAsButton_Click.
        /// </summary>
        private Guid _credentialGuid;
        #endregion

        #region Constructors

        /// <summary>
        /// The order matters: the combo boxes must be filled before LoadData selects items by
        /// index, and InitializeView runs before InitializeResources, so resources are applied to
        /// the renamed label.
        /// </summary>
        public GeneralPropertyPage(SourceCode.Framework.PersistableContainerObject dataobject)
            : base(dataobject)
        {
            InitializeComponent();
            InitializeK2TextBox();
            InitializeComboBoxes();
            InitializeView();
            InitializeResources();

            // LoadData selects combo items by index, so it relies on InitializeComboBoxes having
            // created them; for example, a duration with 5 hours selects index 5 of cbHours.
            this.LoadData();

            #region Set Help Index
            // The help index is picked with independent type checks, so if an object matched more
            // than one type, the last matching check would win.
            if (this.DataObject is Process)
            {
                this.PageHelpIndex = "40001";
            }

            if (this.DataObject is Activity)
            {
                this.PageHelpIndex = "40002";
            }

            if (this.DataObject is Event)
            {
                this.PageHelpIndex = "40003";
            }

            if (this.DataObject is Line)
            {
                this.PageHelpIndex = "40004";
            }
            #endregion

        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Reloads every time the page becomes active, so changes made to DataObject while the page
        /// was inactive show up in the controls.
        /// </summary>
        protected override bool OnActivate()
        {
            this.LoadData();

            return true;
        }

        /// <summary>
        /// Writes back on every deactivation without validating first; validation runs only through
        /// OnValidate.
        /// </summary>
        protected override bool OnDeactivate()
        {
            this.SaveData();

            return true;
        }

        /// <summary>
        /// Returns false when either name check fails, and the failing text boxes show their
        /// errors.
        /// </summary>
        protected override bool OnValidate()
        {
            return this.ValidData();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any failure while loading resources or the full-screen image is shown in an error
        /// message box instead of being thrown, so page construction still continues to LoadData.
        /// </summary>
        private void InitializeResources()
        {
            try
            {
                using (ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.GeneralProperties.Resources.Resource"))
                {
                    resManager.InitializeResources(this);
                    //resource initialization for combobox items
                    cbiHigh.Content = Resource.cbiHigh;
                    // The combo items get localized display text here, while GetPriority reads
                    // their Tag, so the saved value does not depend on the language.
                    cbiMedium.Content = Resource.cbiMedium;
                    cbiLow.Content = Resource.cbiLow;

                    //for the fullscreen image
                    BitmapSource bitmapSource = CommonMethods.CreateBitmapFromSource(Resource.FullScreenImage, ImageFormat.Png);
                    this.imgFullScreen.Source = bitmapSource;
                }
            }

            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }

        //set k2 limit for their content
        private void InitializeK2TextBox()
        {
            // Limits each text box to ValueTypePart parts. This matches SetK2TextBoxValue, which
            // writes a single ValueTypePart, and GetK2TextBoxValue, which reads back a plain
            // design-time string.
            this.k2txtName.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
            this.k2txtDisplayName.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
            this.k2txtDescription.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
            this.k2txtMetaData.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
            this.k2txtLabel.FieldPartFilter = new Type[] { typeof(ValueTypePart) };
        }


        /// <summary>
        /// Each combo is filled with items 0 to N-1 whose text and Tag are the number itself, so an
        /// item's index equals its value. LoadExpectedDuration and LoadSlots rely on this. Days and
        /// slots run 0 to 99, hours 0 to 23 and minutes 0 to 59.
        /// </summary>
        private void InitializeComboBoxes()
        {
            // Days
            this.cbDays.Items.Clear();
            for (int i = 0; i < 100; i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = i.ToString();
                cbi.Tag = i.ToString();
                this.cbDays.Items.Add(cbi);
            }
            this.cbDays.SelectedIndex = 0;

            // Hours
            this.cbHours.Items.Clear();
            for (int i = 0; i < 24; i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = i.ToString();
                cbi.Tag = i.ToString();
                this.cbHours.Items.Add(cbi);
            }
            this.cbHours.SelectedIndex = 0;

            // Minutes
            this.cbMinutes.Items.Clear();
            for (int i = 0; i < 60; i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = i.ToString();
                cbi.Tag = i.ToString();
                this.cbMinutes.Items.Add(cbi);
            }
            this.cbMinutes.SelectedIndex = 0;

            // Slots
            this.cbLimitSlots.Items.Clear();
            for (int i = 0; i < 100; i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = i.ToString();
                cbi.Tag = i.ToString();
                this.cbLimitSlots.Items.Add(cbi);
            }
            this.cbLimitSlots.SelectedIndex = 0;
        }

        /// <summary>
        /// Chooses which name controls are visible; LoadData later fills them, and
        /// lblNameEdit_MouseUp and k2txtDisplayName_KeyUp change them while the page is open.
        /// </summary>
        private void InitializeView()
        {
            if (this.DataObject is Activity)
            {
                //Set the template to fit the Page and modify the panels
                Activity activity = this.DataObject as Activity;
                // Only activities get this negative top margin on the main grid.
                gridMain.Margin = new Thickness(0, -8, 0, 0);

                // With name sync on, the system name is edited directly, and
                // k2txtDisplayName_KeyUp keeps it equal to the display name. With sync off, the
                // name shows as a read-only label plus an edit link that lblNameEdit_MouseUp
                // replaces with the text box.
                if (activity.EnableSystemNameSync)
                {
                    // Show the K2TextBox for editing
                    k2txtName.Visibility = Visibility.Visible;

                    // hide lable displaying name
                    lblName.Visibility = Visibility.Hidden;

                    // hide edit link
                    lblGeneralPropertyPage_NameEdit.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Show the K2TextBox for editing
                    k2txtName.Visibility = Visibility.Hidden;

                    // hide lable displaying name
                    lblName.Visibility = Visibility.Visible;

                    // hide edit link
                    lblGeneralPropertyPage_NameEdit.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Show the K2TextBox for editing
                k2txtName.Visibility = Visibility.Visible;
                // Non-activity objects show a single name field: the separate display-name row is
                // hidden and the name label takes over the display-name element name.
                lblGeneralPropertyPage_Name.Visibility = Visibility.Visible;
                lblGeneralPropertyPage_Name.Name = "lblGeneralPropertyPage_DisplayName";
                lblGeneralPropertyPage_DisplayName.Visibility = Visibility.Hidden;
                k2txtDisplayName.Visibility = Visibility.Hidden;

                // hide lable displaying name
                lblName.Visibility = Visibility.Hidden;

                // hide edit link
                lblGeneralPropertyPage_NameEdit.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Replaces the whole field with one plain value part, discarding anything the box held
        /// before.
        /// </summary>
        private void SetK2TextBoxValue(K2TextBox k2txt, string value)
        {
            k2txt.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(value) });
        }

        /// <summary>
        /// Trims the design-time value, so leading and trailing spaces are neither saved nor seen
        /// by the name validators.
        /// </summary>
        private string GetK2TextBoxValue(K2TextBox k2txt)
        {
            return k2txt.K2Field.DesignTimeValue.Trim();
        }

        /// <summary>
        /// The run-as controls are hidden on every load and shown again below only for message
        /// events, so they never stay visible for other objects.
        /// </summary>
        private void LoadData()
        {
            // Hide this till used
            this.RunAsGrid.Visibility = Visibility.Hidden;
            this.RunAsLabel.Visibility = Visibility.Hidden;

            // Process, event and line have no display name here, so their display-name box is
            // filled with Name; SaveData writes that box back only for activities.
            if (this.DataObject is Process)
            {
                //Set the values of the User control
                SetK2TextBoxValue(k2txtName, (this.DataObject as Process).Name);
                SetK2TextBoxValue(k2txtDisplayName, (this.DataObject as Process).Name);
                SetK2TextBoxValue(k2txtDescription, (this.DataObject as Process).Description);
                SetK2TextBoxValue(k2txtMetaData, (this.DataObject as Process).MetaData);
                LoadPriority((this.DataObject as Process).Priority);
                LoadExpectedDuration((this.DataObject as Process).ExpectedDuration);

                //you cannot edit this for the process so disable it
                chkGeneralPropertyPage_ExecuteInTransaction.IsEnabled = false;
                this.radGeneralPropertyPage_LimitSlots.IsEnabled = false;
                this.cbLimitSlots.IsEnabled = false;
                this.radGeneralPropertyPage_CreateSlot.IsEnabled = false;

                //hide it since it is process
                this.chkGeneralPropertyPage_ExecuteInTransaction.Visibility = Visibility.Hidden;
                this.radGeneralPropertyPage_LimitSlots.Visibility = Visibility.Hidden;
                this.cbLimitSlots.Visibility = Visibility.Hidden;
                this.radGeneralPropertyPage_CreateSlot.Visibility = Visibility.Hidden;


            }

            if (this.DataObject is Activity)
            {
                // This label is what the user sees for the name when activity name sync is off.
                this.lblName.Content = (this.DataObject as Activity).Name;
                SetK2TextBoxValue(k2txtName, (this.DataObject as Activity).Name);
                SetK2TextBoxValue(k2txtDisplayName, (this.DataObject as Activity).DisplayName);
                SetK2TextBoxValue(k2txtDescription, (this.DataObject as Activity).Description);
                SetK2TextBoxValue(k2txtMetaData, (this.DataObject as Activity).MetaData);
                this.chkGeneralPropertyPage_ExecuteInTransaction.IsChecked = (this.DataObject as Activity).Transaction;
                LoadPriority((this.DataObject as Activity).Priority);
                LoadExpectedDuration((this.DataObject as Activity).ExpectedDuration);
                // Only activities have slots; events, processes and lines leave the slot controls
                // hidden and never save them.
                LoadSlots((this.DataObject as Activity).Slots);

            }

            if (this.DataObject is Event)
            {
                SetK2TextBoxValue(k2txtName, (this.DataObject as Event).Name);
                SetK2TextBoxValue(k2txtDisplayName, (this.DataObject as Event).Name);
                SetK2TextBoxValue(k2txtDescription, (this.DataObject as Event).Description);
                SetK2TextBoxValue(k2txtMetaData, (this.DataObject as Event).MetaData);
                this.chkGeneralPropertyPage_ExecuteInTransaction.IsChecked = (this.DataObject as Event).Transaction;
                LoadPriority((this.DataObject as Event).Priority);
                LoadExpectedDuration((this.DataObject as Event).ExpectedDuration);

                // Events have no slot setting, so the slot controls are hidden; SaveData does not
                // write slots for an event.
                this.radGeneralPropertyPage_LimitSlots.IsEnabled = false;
                this.cbLimitSlots.IsEnabled = false;
                this.radGeneralPropertyPage_CreateSlot.IsEnabled = false;

                this.radGeneralPropertyPage_LimitSlots.Visibility = Visibility.Hidden;
                this.cbLimitSlots.Visibility = Visibility.Hidden;
                this.radGeneralPropertyPage_CreateSlot.Visibility = Visibility.Hidden;

                // Show RunAs controls
                Event e = (Event)this.DataObject;

                // The run-as account applies only to message events, where it is stored on the
                // event item's extender.
                if (e.Type == (EventTypes)SCWorkflowEventTypes.SCMessageEvent)
                {
                    this.RunAsGrid.Visibility = Visibility.Visible;
                    this.RunAsLabel.Visibility = Visibility.Visible;

                    // An empty username on the extender means no specific account, so the label
                    // shows the service-account text instead.
                    Extender extender = e.EventItem.Extender;

                    // Check if a run-as user is set
                    if (string.IsNullOrEmpty(extender.Username))
                    {
                        this.RunAsAccountLabel.Content = Resource.K2ServiceAccount;
                    }
                    else
                    {
                        this.RunAsAccountLabel.Content = extender.Username;
                    }

                }

                // For these three event types the transaction checkbox is hidden. It still holds
                // the value loaded above, so SaveData writes the same Transaction value back
                // unchanged.
                if ((this.DataObject as Event).Type == (EventTypes)SCWorkflowEventTypes.SCFineGranularEvent
                    || (this.DataObject as Event).Type == (EventTypes)SCWorkflowEventTypes.SCMessageEvent
                    || (this.DataObject as Event).Type == (EventTypes)SCWorkflowEventTypes.SCSMOServiceObjectEvent
                    )
                {
                    this.chkGeneralPropertyPage_ExecuteInTransaction.IsEnabled = false;
                    this.chkGeneralPropertyPage_ExecuteInTransaction.Visibility = Visibility.Hidden;
                }
            }

            if (this.DataObject is Line)
            {
                SetK2TextBoxValue(k2txtName, (this.DataObject as Line).Name);
                SetK2TextBoxValue(k2txtDisplayName, (this.DataObject as Line).Name);
                SetK2TextBoxValue(k2txtDescription, (this.DataObject as Line).Description);
                SetK2TextBoxValue(k2txtMetaData, (this.DataObject as Line).MetaData);

                this.lblGeneralPropertyPage_Label.Visibility = Visibility.Visible;
                this.k2txtLabel.Visibility = Visibility.Visible;
                this.k2txtLabel.IsEnabled = true;
                // The label lives in each ProcessView's layout data for this line. If several
                // process views exist, the last one read sets the text box, while SaveData writes
                // the same label to all of them.
                foreach (SourceCode.Framework.View view in (this.DataObject as Line).Process.Views)
                {
                    if (view is ProcessView)
                    {
                        SetK2TextBoxValue(k2txtLabel, (view as ProcessView).LineLayoutData((Line)this.DataObject).Label);
                    }
                }

                // Lines have no priority, transaction, slot or duration settings; these controls
                // are disabled and hidden, and SaveData writes only name, description, metadata
                // and label for a line.
                this.cbPriority.IsEnabled = false;
                this.chkGeneralPropertyPage_ExecuteInTransaction.IsEnabled = false;
                this.radGeneralPropertyPage_LimitSlots.IsEnabled = false;
                this.cbLimitSlots.IsEnabled = false;
                this.radGeneralPropertyPage_CreateSlot.IsEnabled = false;
                this.cbDays.IsEnabled = false;
                this.cbHours.IsEnabled = false;
                this.cbMinutes.IsEnabled = false;

                this.lblGeneralPropertyPage_Priority.Visibility = Visibility.Hidden;
                this.cbPriority.Visibility = Visibility.Hidden;
                this.chkGeneralPropertyPage_ExecuteInTransaction.Visibility = Visibility.Hidden;
                this.radGeneralPropertyPage_LimitSlots.Visibility = Visibility.Hidden;
                this.cbLimitSlots.Visibility = Visibility.Hidden;
                this.radGeneralPropertyPage_CreateSlot.Visibility = Visibility.Hidden;
                this.lblGeneralPropertyPage_ExpectedDuration.Visibility = Visibility.Hidden;
                this.lblGeneralPropertyPage_Days.Visibility = Visibility.Hidden;
                this.cbDays.Visibility = Visibility.Hidden;
                this.lblGeneralPropertyPage_Hours.Visibility = Visibility.Hidden;
                this.cbHours.Visibility = Visibility.Hidden;
                this.lblGeneralPropertyPage_Minutes.Visibility = Visibility.Hidden;
                this.cbMinutes.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Maps 0 to High, 1 to Medium and 2 to Low; any other value, such as 7 or -1, falls back
        /// to High, so an item is always selected.
        /// </summary>
        private void LoadPriority(int priority)
        {
            switch (priority)
            {
                case 0:
                    this.cbPriority.SelectedItem = this.cbiHigh;
                    break;
                case 1:
                    this.cbPriority.SelectedItem = this.cbiMedium;
                    break;
                case 2:
                    this.cbPriority.SelectedItem = this.cbiLow;
                    break;
                default:
                    this.cbPriority.SelectedItem = this.cbiHigh;
                    break;
            }

        }

        /// <summary>
        /// Converts the selected item's Tag, not its position; this expects an item to be selected,
        /// which LoadPriority always ensures.
        /// </summary>
        private int GetPriority()
        {

            return System.Convert.ToInt32((cbPriority.SelectedItem as ComboBoxItem).Tag);

        }

        /// <summary>
        /// Splits a minute count into days, hours and minutes. For example, 1590 minutes gives a
        /// TimeSpan of 1 day, 2 hours and 30 minutes, selecting indices 1, 2 and 30, which hold
        /// those same values.
        /// </summary>
        private void LoadExpectedDuration(int iExpectedDuration)
        {
            TimeSpan t = new TimeSpan(0, iExpectedDuration, 0);
            this.cbDays.SelectedIndex = t.Days;
            this.cbHours.SelectedIndex = t.Hours;
            this.cbMinutes.SelectedIndex = t.Minutes;
        }

        /// <summary>
        /// Reverses LoadExpectedDuration: day 1, hour 2 and minute 30 give TotalMinutes 1590. The
        /// greatest selectable duration is 99 days, 23 hours and 59 minutes.
        /// </summary>
        private int GetExpectedDuration()
        {
            TimeSpan t = new TimeSpan(
                System.Convert.ToInt32((cbDays.SelectedItem as ComboBoxItem).Tag),
                System.Convert.ToInt32((cbHours.SelectedItem as ComboBoxItem).Tag),
                System.Convert.ToInt32((cbMinutes.SelectedItem as ComboBoxItem).Tag),
                0);

            return (int)t.TotalMinutes;
        }

        /// <summary>
        /// A positive count selects that index and the limit option. Zero or a negative count
        /// selects the create-slot option and disables the combo, so 0 means no limit.
        /// </summary>
        private void LoadSlots(int iSlots)
        {
            if (iSlots > 0)
            {
                this.cbLimitSlots.SelectedIndex = iSlots;
                this.radGeneralPropertyPage_LimitSlots.IsChecked = true;
                this.radGeneralPropertyPage_CreateSlot.IsChecked = false;
            }
            else
            {
                //disacle cbLimitSlots since createslot is selected
                this.cbLimitSlots.IsEnabled = false;
                this.radGeneralPropertyPage_LimitSlots.IsChecked = false;
                this.radGeneralPropertyPage_CreateSlot.IsChecked = true;
            }

        }

        /// <summary>
        /// Returns 0 when the create-slot option is chosen, matching the meaning LoadSlots gives to
        /// 0.
        /// </summary>
        private int GetSlots()
        {
            if (Convert.ToBoolean(this.radGeneralPropertyPage_LimitSlots.IsChecked))
            {
                return System.Convert.ToInt32((cbLimitSlots.SelectedItem as ComboBoxItem).Tag);
            }
            else
                return 0;
        }

        /// <summary>
        /// Both names are always checked, without stopping at the first failure, so every error is
        /// shown at once. Each passing box has its earlier error cleared.
        /// </summary>
        private bool ValidData()
        {
            bool retcode = true;
            string strError = string.Empty;

            //check for both name and display name for process/activity/event
            if (k2txtName.IsEmpty == true)
            {
                this.ShowK2Error(k2txtName, Resource.errGeneralPropertyPage_Name);
                retcode = false;
            }
            else
            {
                // The trimmed text is checked by StandardValidation against the object being
                // edited; its error message is shown on the text box.
                if (!StandardValidation.IsValidK2ObjectName(this.DataObject as K2Object, GetK2TextBoxValue(k2txtName), out strError))
                {
                    this.ShowK2Error(k2txtName, strError);
                    retcode = false;
                }
                else
                {
                    this.HideK2Error(k2txtName);
                }
            }

            if (k2txtDisplayName.IsEmpty == true)
            {
                this.ShowK2Error(k2txtDisplayName, Resource.errGeneralPropertyPage_DisplayName);
                retcode = false;
            }
            else
            {
                // For non-activity objects this box holds the Name value copied in by LoadData, so
                // the display-name rules are applied to that value.
                if (!StandardValidation.IsValidK2ObjectDisplayName(this.DataObject as K2Object, GetK2TextBoxValue(k2txtDisplayName), out strError))
                {
                    this.ShowK2Error(k2txtDisplayName, strError);
                    retcode = false;
                }
                else
                {
                    this.HideK2Error(k2txtDisplayName);
                }
            }

            return retcode;
        }

        /// <summary>
        /// Copies control values back to DataObject by type. Only activities save DisplayName and
        /// Slots; processes skip Transaction; lines save only name, description, metadata and
        /// label.
        /// </summary>
        private void SaveData()
        {
            if (this.DataObject is Process)
            {
                (this.DataObject as Process).Name = GetK2TextBoxValue(k2txtName);
                (this.DataObject as Process).Description = GetK2TextBoxValue(k2txtDescription);
                (this.DataObject as Process).MetaData = GetK2TextBoxValue(k2txtMetaData);
                (this.DataObject as Process).Priority = GetPriority();
                (this.DataObject as Process).ExpectedDuration = GetExpectedDuration();
            }

            if (this.DataObject is Activity)
            {
                (this.DataObject as Activity).DisplayName = GetK2TextBoxValue(k2txtDisplayName);
                (this.DataObject as Activity).Name = GetK2TextBoxValue(k2txtName);
                (this.DataObject as Activity).Description = GetK2TextBoxValue(k2txtDescription);
                (this.DataObject as Activity).MetaData = GetK2TextBoxValue(k2txtMetaData);
                (this.DataObject as Activity).Priority = GetPriority();
                (this.DataObject as Activity).ExpectedDuration = GetExpectedDuration();
                (this.DataObject as Activity).Slots = GetSlots();
                (this.DataObject as Activity).Transaction = this.chkGeneralPropertyPage_ExecuteInTransaction.IsChecked.Value;
            }

            if (this.DataObject is Event)
            {
                (this.DataObject as Event).Name = GetK2TextBoxValue(k2txtName);
                (this.DataObject as Event).Description = GetK2TextBoxValue(k2txtDescription);
                (this.DataObject as Event).MetaData = GetK2TextBoxValue(k2txtMetaData);
                (this.DataObject as Event).Priority = GetPriority();
                (this.DataObject as Event).ExpectedDuration = GetExpectedDuration();
                (this.DataObject as Event).Transaction = this.chkGeneralPropertyPage_ExecuteInTransaction.IsChecked.Value;
            }

            if (this.DataObject is Line)
            {
                (this.DataObject as Line).Name = GetK2TextBoxValue(k2txtName);
                (this.DataObject as Line).Description = GetK2TextBoxValue(k2txtDescription);
                (this.DataObject as Line).MetaData = GetK2TextBoxValue(k2txtMetaData);
                // The same label is written into the layout data of every ProcessView of the
                // line's process.
                foreach (SourceCode.Framework.View view in (this.DataObject as Line).Process.Views)
                {
                    if (view is ProcessView)
                    {
                        (view as ProcessView).LineLayoutData((Line)this.DataObject).Label = GetK2TextBoxValue(k2txtLabel);
                    }
                }
            }
        }      

        /// <summary>
        /// Enables the slot combo only while the limit option is checked. Choosing a limit while 0
        /// is selected moves the selection to 1, because a saved 0 would be read back by LoadSlots
        /// as the create-slot option.
        /// </summary>
        private void radSlots_Checked(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(this.radGeneralPropertyPage_LimitSlots.IsChecked))
            {
                this.cbLimitSlots.IsEnabled = true;

                //default to 1 not value zero
                if (System.Convert.ToInt32((cbLimitSlots.SelectedItem as ComboBoxItem).Tag) == 0)
                {
                    this.cbLimitSlots.SelectedIndex = 1;
                }
            }
            else
            {
                this.cbLimitSlots.IsEnabled = false;
            }
        }
        #endregion

        #region Callback

        /// <summary>
        /// Focus starts on the display name box when the page is loaded.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.k2txtDisplayName.Focus();
        }      

        private void imgFullScreen_MouseEnter(object sender, MouseEventArgs e)
        {
            this.imgFullScreen.Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Opens the description in a modal editor sized to the editor page and seeded with the
        /// current text; OK copies the result back through modalPage_OKClicked. Errors are shown in
        /// a message box.
        /// </summary>
        private void imgFullScreen_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IModalWindow modalWindow = null;

            try
            {
                // Stored in the field, not a local, so modalPage_OKClicked can read the edited
                // description.
                _descriptionEditorPage = new DescriptionEditorPage();
                _descriptionEditorPage.Description = GetK2TextBoxValue(k2txtDescription);
                modalWindow = this.Wizard.Host.ShowModalWindow(new IWizardPage[] { _descriptionEditorPage }, new System.Drawing.Size(Convert.ToInt32(this._descriptionEditorPage.Width), Convert.ToInt32(this._descriptionEditorPage.Height)), false);
                modalWindow.SetTitle(Resource.DescriptionEditorPage_ModalTitle);

                //set event handler
                modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modalPage_OKClicked);

                //show buttons
                modalWindow.ShowButton(ModalWindowButtonTypes.OK);
                modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);

                modalWindow.Show();
            }

            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }

            finally
            {
                // Cleanup runs after Show returns, whether or not an error occurred, disposing
                // both the editor page and the window.
                if (_descriptionEditorPage != null)
                {
                    _descriptionEditorPage.Dispose();
                    _descriptionEditorPage = null;
                }

                if (modalWindow != null)
                {
                    modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(modalPage_OKClicked);
                    modalWindow.Dispose();
                    modalWindow = null;
                }
            }
        }

        /// <summary>
        /// Reads _descriptionEditorPage, so it must be raised while imgFullScreen_MouseUp still
        /// holds the editor, before its finally block clears the field.
        /// </summary>
        private void modalPage_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            this.SetK2TextBoxValue(k2txtDescription, _descriptionEditorPage.Description);
        }

        /// <summary>
        /// Lets the user pick the message event's run-as account. Nothing happens if the
        /// environment service is unavailable. The chosen account is stored on the event item's
        /// extender as a username plus a credential GUID.
        /// </summary>
        private void RunAsButton_Click(object sender, RoutedEventArgs e)
        {            
            IEnvironmentLibraryService environment = (IEnvironmentLibraryService)this.Wizard.Host.ServiceProvider.GetService(typeof(IEnvironmentLibraryService));
            if (environment != null)
            {
                Event sourceEvent = (Event)this.DataObject;

                string host = environment.EnvironmentSettingsManager.ConnectionString;
                // Starts from the environment's connection string, switched to explicit
                // non-integrated credentials with password caching.
                this._runAsConnectionString = new SCConnectionStringBuilder(host);
                this._runAsConnectionString.Integrated = false;
                this._runAsConnectionString.IsPrimaryLogin = true;
                this._runAsConnectionString.CachePassword = true;

                //Determine if we are currently pointing to another
                Extender extender = sourceEvent.EventItem.Extender;
                // The stored username is parsed to pre-fill the dialog: first split once on ':'
                // for a security label, then once on '/' for a domain. For example, "L:D/u" gives
                // label "L", domain "D" and user "u", while a plain "u" sets only the user ID.
                if (string.IsNullOrEmpty(extender.Username))
                    this._runAsConnectionString.UserID = string.Empty;
                else
                {
                    string[] labelParts = extender.Username.Split(new char[] { ':' }, 2);
                    if (labelParts.Length == 2)
                    {
                        this._runAsConnectionString.SecurityLabelName = labelParts[0];
                        labelParts[0] = labelParts[1];
                    }
                    string[] parts = labelParts[0].Split(new char[] { '/' }, 2);
                    if (parts.Length == 2)
                    {
                        this._runAsConnectionString.WindowsDomain = parts[0];
                        parts[0] = parts[1];
                    }
                    this._runAsConnectionString.UserID = parts[0];
                }

                // Shows the credential dialog repeatedly until a valid account is stored, the
                // service account is chosen, the dialog is dismissed, or Cancel is chosen on an
                // error message. Each pass rebuilds the parameters from _runAsConnectionString, so
                // earlier input is shown again.
                bool selectionDone = false;
                while (!selectionDone)
                {
                    CredentialWindowSetup parameters = new CredentialWindowSetup()
                    {
                        AnonymousName = Resource.K2ServiceAccount,
                        AuthenticateName = Resource.SpecificCredentials,
                        Context = ((Event)this.DataObject).Name,
                        ContextName = Resource.EventName,
                        Title = Resource.TitleRunAs,
                        Description = Resource.DescriptionRunAs,
                        IsAnonymous = string.IsNullOrEmpty(this._runAsConnectionString.UserID),
                        ConnectionString = this._runAsConnectionString,
                        FunctionalConnectionString = new SCConnectionStringBuilder(environment.EnvironmentSettingsManager.ConnectionString),
                        ConnectionRequired = true,
                        ServiceProvider = Wizard.Host.ServiceProvider,
                        HelpId = "64001",
                        FixedLabel = "K2",
                        SubTitle = Resource.SubTitleRunAs,
                    };

                    try
                    {
                        // The dialog replaces _runAsConnectionString with the user's entries;
                        // false means the user backed out, and the loop exits with the extender
                        // unchanged.
                        bool userOK = CredentialWindow.ShowDialog(Wizard.Host.WindowHandle, parameters, out this._runAsConnectionString);
                        if (userOK)
                        {
                            // An empty user ID means the service account was chosen, so the stored
                            // username and credential GUID are cleared.
                            if (string.IsNullOrEmpty(this._runAsConnectionString.UserID))
                            {
                                this.RunAsAccountLabel.Content = Resource.K2ServiceAccount;

                                extender.CredentialGuid = Guid.Empty;
                                extender.Username = null;
                                break;
                            }

                            // GetCredentialGuid runs inside this async window and sets
                            // _credentialGuid. If it throws, selectionDone stays false and the
                            // catch below decides whether to retry.
                            SourceCode.Workflow.WizardFramework.Controls.AsyncWindow.ShowDialog(this.Wizard.Host.WindowHandle, new SourceCode.Workflow.WizardFramework.Controls.AsyncWindowSetup()
                            {
                                Title = Resource.ConnectingTitle,
                                Description = Resource.ConnectingDescription,
                                StartWork = new Action<SourceCode.Workflow.WizardFramework.Controls.AsyncWindow>(GetCredentialGuid)
                            });

                            selectionDone = true;

                            StringBuilder userName = new StringBuilder();
                            if (!string.IsNullOrEmpty(this._runAsConnectionString.SecurityLabelName))
                                userName.AppendFormat("{0}:", this._runAsConnectionString.SecurityLabelName);
                            if (!string.IsNullOrEmpty(this._runAsConnectionString.WindowsDomain))
                                userName.AppendFormat("{0}\\", this._runAsConnectionString.WindowsDomain);
                            if (!string.IsNullOrEmpty(this._runAsConnectionString.UserID))
                                userName.Append(this._runAsConnectionString.UserID);

                            extender.Username = userName.ToString();
                            extender.CredentialGuid = this._credentialGuid;

                            if (string.IsNullOrEmpty(extender.Username))
                            {
                                this.RunAsAccountLabel.Content = Resource.K2ServiceAccount;
                            }
                            else
                            {
                                this.RunAsAccountLabel.Content = extender.Username;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unwraps nested TargetInvocationException wrappers down to the innermost
                        // error. If that chain ends in null, the message falls back to the
                        // original exception.
                        Exception capturedException = ex;
                        while (capturedException is TargetInvocationException && capturedException != null)
                            capturedException = (capturedException as TargetInvocationException).InnerException;
                        // An authentication failure asks the user to retry: OK shows the dialog
                        // again, while Cancel restores the label from the unchanged extender and
                        // stops.
                        if (capturedException is AuthenticationException)
                        {
                            ModalWindowButtonTypes result = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                                ModalWindowIconTypes.Error,
                                Wizards.Resources.errorWindowTitle,
                                (capturedException ?? ex).Message,
                                ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel
                                );
                            if (result != ModalWindowButtonTypes.Cancel)
                                continue;

                            if (string.IsNullOrEmpty(extender.Username))
                            {
                                this.RunAsAccountLabel.Content = Resource.K2ServiceAccount;
                            }
                            else
                            {
                                this.RunAsAccountLabel.Content = extender.Username;
                            }
                            break;
                        }
                        else
                        {
                            // Other errors are shown with full details. Cancel restores the label
                            // and stops; any other answer falls through, and the loop shows the
                            // dialog again.
                            ModalWindowButtonTypes result = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                                ModalWindowIconTypes.Error,
                                Wizards.Resources.errorWindowTitle,
                                (capturedException ?? ex).Message,
                                ex.ToString(),
                                ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel
                                );

                            if (result == ModalWindowButtonTypes.Cancel)
                            {

                                if (string.IsNullOrEmpty(extender.Username))
                                {
                                    this.RunAsAccountLabel.Content = Resource.K2ServiceAccount;
                                }
                                else
                                {
                                    this.RunAsAccountLabel.Content = extender.Username;
                                }

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs as the async window's work. It connects with the chosen credentials and asks the
        /// workflow management server for the run-as identifier matching the user, password and
        /// security label.
        /// </summary>
        private void GetCredentialGuid(SourceCode.Workflow.WizardFramework.Controls.AsyncWindow window)
        {
            IEnvironmentLibraryService environment = (IEnvironmentLibraryService)this.Wizard.Host.ServiceProvider.GetService(typeof(IEnvironmentLibraryService));

            this._runAsConnectionString.Integrated = false;
            if (!string.IsNullOrEmpty(this._runAsConnectionString.WindowsDomain))
            {
                this._runAsConnectionString.UserID = string.Format("{0}\\{1}", this._runAsConnectionString.WindowsDomain, this._runAsConnectionString.UserID);
                this._runAsConnectionString.WindowsDomain = string.Empty;
            }

            WorkflowManagementServer workflow = new WorkflowManagementServer();
            try
            {
                workflow.Open(this._runAsConnectionString.ConnectionString);

                // Because the domain was folded in above, this passes the combined user ID.
                string username = string.IsNullOrEmpty(this._runAsConnectionString.WindowsDomain) ? this._runAsConnectionString.UserID
                                    : string.Format("{0}\\{1}", this._runAsConnectionString.WindowsDomain, this._runAsConnectionString.UserID);

                this._credentialGuid = workflow.GetWorkflowRunAsIdentifier(username, this._runAsConnectionString.Password, this._runAsConnectionString.SecurityLabelName);
                // An empty GUID means no matching run-as credentials, so an exception with the
                // resource message is thrown and reaches the error handling in RunAsButton_Click.
                if (this._credentialGuid == Guid.Empty)
                {
                    throw new Exception(Wizards.Resources.CredentialsNotFound);
                }
            }
            finally
            {
                // The connection is closed if open, disposed and deleted whether or not the lookup
                // succeeded.
                if (workflow.Connection != null)
                {
                    if (workflow.Connection.IsConnected)
                    {
                        workflow.Connection.Close();
                    }

                    workflow.Connection.Dispose();

                    workflow.DeleteConnection();
                }
            }
        }

        /// <summary>
        /// Swaps the read-only name label and its edit link for the editable name box and focuses
        /// it.
        /// </summary>
        private void lblNameEdit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Show the K2TextBox for editing
            k2txtName.Visibility = Visibility.Visible;
            k2txtName.Focus();

            // hide lable displaying name
            lblName.Visibility = Visibility.Hidden;

            // hide edit link
            lblGeneralPropertyPage_NameEdit.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// On each key release, copies the display name into the system name whenever the object
        /// supports name sync and has it enabled.
        /// </summary>
        private void k2txtDisplayName_KeyUp(object sender, KeyEventArgs e)
        {
            ISystemNameSyncable activity = this.DataObject as ISystemNameSyncable;
            if (activity != null && activity.EnableSystemNameSync)
            {
                SetK2TextBoxValue(k2txtName, GetK2TextBoxValue(k2txtDisplayName));
            }
        }

        #endregion
    }
}
