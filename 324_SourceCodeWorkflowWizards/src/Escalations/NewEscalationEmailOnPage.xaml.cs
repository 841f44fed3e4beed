/*
 * Edits the timing of an escalation rule: either a fixed date and time or a dynamic date field,
 * plus an optional "then after" interval and repeat count. The constructor fills the combo boxes
 * with their choices and defaults. After that the wizard drives the page: OnActivate copies the
 * rule into the controls, OnDeactivate writes the controls back, and OnValidate checks them. All
 * state lives in the Escalation passed in as DataObject and read through EscItem; loading and
 * saving act only when its Rule is an EscalateOnRule. LoadData calls the Checked handlers directly
 * with null arguments so that each control's enabled state matches the loaded values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations.Rule;

namespace SourceCode.Workflow.Wizards.Escalations
{
    /// <summary>
    /// Interaction logic for EscalationRuleOnPage.xaml
    /// </summary>
    public partial class EscalationRuleOnPage : WizardPage
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EscalationRuleOnPage"/> class.
        /// </summary>
        /// <param name="escalation">The escalation.</param>
        public EscalationRuleOnPage(SourceCode.Workflow.Authoring.Escalation escalation)
            : base(escalation)
        {
            // InitializeComponent must run first because it creates the XAML controls that the
            // next two calls fill in.
            InitializeComponent();

            InitializeResources();
            InitializeK2Controls();

            // The picker holds only the calendar date, defaulting to today at midnight; the time
            // of day comes from the hour, minute and second combos, which default to "00".
            datePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            this.PageHelpIndex = "38010";
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// This is the entry point from the Wizard each time this page is about to be displayed.
        /// OnActivate() should return true to display the page or false to force the Wizard to move
        /// to the next page.
        /// </summary>
        /// <returns>True if the page should be displayed.</returns>
        protected override bool OnActivate()
        {
            // LoadData runs on every activation, so the controls are refreshed from the rule each
            // time the page is shown, including when the user returns to it.
            LoadData();
            return true;
        }

        /// <summary>
        /// This is the entry point from the Wizard each time this page is about to be hidden.
        /// OnDeactivate() should return true to continue or false to force the Wizard to 
        /// remain on the current page.
        /// </summary>
        /// <returns>True if the user is allowed move to the next page.</returns>
        protected override bool OnDeactivate()
        {
            // SaveData runs every time the page is left and this method always returns true; field
            // checking is done separately by OnValidate.
            SaveData();
            return true;
        }

        /// <summary>
        /// This is the single entrypoint for the UI to tell the page to validate all of its
        /// controls and report on any failures. If OnValidate() returns false then the Wizard
        /// will remain on the current page and not allow the user to finish.
        /// </summary>
        /// <returns>The result of the validation.</returns>
        protected override bool OnValidate()
        {
            // The result is simply whatever ValidateData returns.
            bool blnResult = false;

            if (ValidateData())
                blnResult = true;
            return blnResult;

        }


        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Only k2txtDateTime is disposed here; setting the field to null makes a repeated
            // Dispose call skip it.
            if (disposing)
            {
                if (k2txtDateTime != null)
                {
                    k2txtDateTime.Dispose();
                    k2txtDateTime = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        private void InitializeResources()
        {
            try
            {
                // ResManager localizes the page's text from the named resource set and is released
                // by the using block.
                using (ResManager r = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    r.InitializeResources(this);
                }
            }
            catch (Exception ex)
            {
                // A failure while loading resources is shown to the user in a modal error box
                // holding the exception message, and the constructor then carries on.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Framework.ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message, Framework.ModalWindowButtonTypes.Close);
            }
        }

        #region Events
        /// <summary>
        /// Handles the Checked event of the chkEscalationRuleOnPage_ThenAfter control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void chkEscalationRuleOnPage_ThenAfter_Checked(object sender, RoutedEventArgs e)
        {
            // LoadData also calls this handler, with null sender and args; that is fine because it
            // only reads the check box. IsChecked.Value throws if the box is ever in its null
            // (third) state.
            cbDays.IsEnabled = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;
            cbHours.IsEnabled = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;
            cbMinutes.IsEnabled = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;
            cbSeconds.IsEnabled = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;
            btnContext_cbDays.IsEnabled = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;
            btnContext_cbHours.IsEnabled = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;
            btnContext_cbMinutes.IsEnabled = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;
            btnContext_cbSeconds.IsEnabled = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;
            chkEscalationRuleOnPage_ToBeRepeated.IsEnabled = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;

            if (chkEscalationRuleOnPage_ThenAfter.IsChecked.Value)
                chkEscalationRuleOnPage_ToBeRepeated.IsChecked = false;
            else
                chkEscalationRuleOnPage_ToBeRepeated.IsChecked = false;
        }

        /// <summary>
        /// Handles the Checked event of the chkEscalationRuleOnPage_ToBeRepeated control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void chkEscalationRuleOnPage_ToBeRepeated_Checked(object sender, RoutedEventArgs e)
        {
            // Unchecking also resets the repeat count to index 0, which InitializeK2Controls fills
            // with the value 0.
            if (chkEscalationRuleOnPage_ToBeRepeated.IsChecked.Value)
            {
                cbTimesToRepeat.IsEnabled = true;
                btnContext_cbTimesToRepeat.IsEnabled = true;
            }
            else
            {
                cbTimesToRepeat.IsEnabled = false;
                cbTimesToRepeat.SelectedIndex = 0;
                btnContext_cbTimesToRepeat.IsEnabled = false;
            }
        }

        /// <summary>
        /// Handles the Checked event of the radioboxEscalationRuleOnDateOption control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radioboxEscalationRuleOnDateOption_Checked(object sender, RoutedEventArgs e)
        {
            // One handler serves both radio buttons. "Specific" enables the date picker and the
            // three time combos, and "Dynamic" enables the field box and its context button.
            datePicker.IsEnabled = radEscalationRuleOnPage_Specific.IsChecked.Value;
            cbTimeHour.IsEnabled = radEscalationRuleOnPage_Specific.IsChecked.Value;
            cbTimeMin.IsEnabled = radEscalationRuleOnPage_Specific.IsChecked.Value;
            cbTimeSec.IsEnabled = radEscalationRuleOnPage_Specific.IsChecked.Value;

            k2txtDateTime.IsEnabled = radEscalationRuleOnPage_Dynamic.IsChecked.Value;
            btnContext_k2txtDateTime.IsEnabled = radEscalationRuleOnPage_Dynamic.IsChecked.Value;
        }

        /// <summary>
        /// Handles the PreviewDragOver event of the k2txtDateTime control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void k2txtDateTime_PreviewDragOver(object sender, DragEventArgs e)
        {
            // During drag-over, a dropped field part is deserialized from its clipboard stream,
            // and a part that ValidDatePart rejects gets DragDropEffects.None with Handled set, so
            // the no-drop cursor shows.
            if (e.Data.GetDataPresent(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat))
            {
                // The direct casts assume the payload is a MemoryStream holding a K2FieldPart; any
                // other content throws InvalidCastException.
                System.IO.MemoryStream strm = (System.IO.MemoryStream)e.Data.GetData(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat);
                Framework.SerializationInfoProvider serializationInfoProvider = new Framework.SerializationInfoProvider();
                K2FieldPart part = (K2FieldPart)serializationInfoProvider.Load(strm);
                if (!ValidDatePart(part))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Handles the AddingfieldPart event of the k2txtDateTime control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="part">The part.</param>
        private bool k2txtDateTime_AddingFieldPart(object sender, K2FieldPart part)
        {
            // Applies the same type rule to parts that are added without a drag-over, so both
            // routes accept the same parts.
            return ValidDatePart(part);
        }

        /// <summary>
        /// Validates the date part.
        /// </summary>
        /// <param name="part">The part.</param>
        private bool ValidDatePart(K2FieldPart part)
        {
            // A data field passes only if its type is Date or Integer, so a String field is
            // rejected. A SmartObject field passes only if every selected return is DateTime,
            // Number or Decimal. Any other part type is accepted.
            if (part is DataFieldPart)
            {
                if ((part as DataFieldPart).Type != DataTypes.Date && (part as DataFieldPart).Type != DataTypes.Integer)
                    return false;
            }
            if (part is SmartObjectFieldPart)
            {
                foreach (Return returnValue in (part as SmartObjectFieldPart).GetSelectedReturn)
                {
                    // Enum.Parse throws ArgumentException if the return's Type string does not
                    // name a PropertyType member.
                    SourceCode.SmartObjects.Client.PropertyType propertyType = (SourceCode.SmartObjects.Client.PropertyType)Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), returnValue.Type);
                    if (propertyType != SourceCode.SmartObjects.Client.PropertyType.DateTime
                        && propertyType != SourceCode.SmartObjects.Client.PropertyType.Number
                        && propertyType != SourceCode.SmartObjects.Client.PropertyType.Decimal)
                        return false;
                }
            }
            return true;
        }

        #endregion

        #region Data manipulation

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            // If the rule is missing or is not an EscalateOnRule, nothing is loaded and the
            // controls keep their constructor defaults.
            if (EscItem.Rule != null)
            {
                if (EscItem.Rule is EscalateOnRule)
                {
                    EscalateOnRule eRule = (EscalateOnRule)EscItem.Rule;
                    // A date built only from literal parts is split into the picker and the time
                    // combos; any other date is shown as-is in the dynamic field box.
                    if (eRule.DateTimeOnlyHasValueTypeParts)
                    {
                        DateTime dt = new DateTime();
                        // An empty or unparseable design-time value falls back to today at
                        // midnight, which gives "00" in each time combo.
                        if (!K2Field.IsNullOrEmpty(eRule.EscalateDateTime)
                            && DateTime.TryParse(eRule.EscalateDateTime.DesignTimeValue, out dt))
                            dt = Convert.ToDateTime(eRule.EscalateDateTime.DesignTimeValue);
                        else
                            dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                        this.datePicker.Value = new DateTime(dt.Year, dt.Month, dt.Day);
                        this.radEscalationRuleOnPage_Specific.IsChecked = true;

                        // Values below 10 get a separate "0" part in front, to line up with the
                        // padded "00".."09" entries; an hour of 7 becomes the parts "0" and 7,
                        // while 14 stays a single part.
                        if (dt.Hour < 10)
                        {
                            cbTimeHour.K2Field = new K2Field(new ValueTypePart("0"), new ValueTypePart(dt.Hour));
                        }
                        else
                        {
                            cbTimeHour.K2Field = new K2Field(new ValueTypePart(dt.Hour));
                        }

                        if (dt.Minute < 10)
                        {
                            cbTimeMin.K2Field = new K2Field(new ValueTypePart("0"), new ValueTypePart(dt.Minute));
                        }
                        else
                        {
                            cbTimeMin.K2Field = new K2Field(new ValueTypePart(dt.Minute));
                        }

                        if (dt.Second < 10)
                        {
                            cbTimeSec.K2Field = new K2Field(new ValueTypePart("0"), new ValueTypePart(dt.Second));
                        }
                        else
                        {
                            cbTimeSec.K2Field = new K2Field(new ValueTypePart(dt.Second));
                        }
                    }
                    else
                    {
                        this.k2txtDateTime.K2Field = eRule.EscalateDateTime;
                        this.radEscalationRuleOnPage_Dynamic.IsChecked = true;
                    }

                    // The ThenAfter handler always clears the repeat box, so the stored repeat
                    // flag is restored only afterwards.
                    this.chkEscalationRuleOnPage_ThenAfter.IsChecked = eRule.EscalateThenAfter;
                    this.chkEscalationRuleOnPage_ThenAfter_Checked(null, null);

                    // Each interval combo is replaced only when the stored field is non-empty;
                    // otherwise it keeps its default of 0.
                    if (!K2Field.IsNullOrEmpty(eRule.EscalateDays))
                        this.cbDays.K2Field = eRule.EscalateDays;

                    if (!K2Field.IsNullOrEmpty(eRule.EscalateHours))
                        this.cbHours.K2Field = eRule.EscalateHours;

                    if (!K2Field.IsNullOrEmpty(eRule.EscalateMinutes))
                        this.cbMinutes.K2Field = eRule.EscalateMinutes;

                    if (!K2Field.IsNullOrEmpty(eRule.EscalateSeconds))
                        this.cbSeconds.K2Field = eRule.EscalateSeconds;

                    // The repeat handler runs after the flag is set; when the flag is false it
                    // resets the count to index 0.
                    this.chkEscalationRuleOnPage_ToBeRepeated.IsChecked = eRule.EscalateRepeated;
                    this.chkEscalationRuleOnPage_ToBeRepeated_Checked(null, null);

                    // The stored count is applied after the handler, so the handler's reset cannot
                    // overwrite it.
                    if (!K2Field.IsNullOrEmpty(eRule.EscalateRepeatedTimes))
                        this.cbTimesToRepeat.K2Field = eRule.EscalateRepeatedTimes;
                }
            }
        }

        /// <summary>
        /// Saves the data.
        /// </summary>
        private void SaveData()
        {
            if (EscItem.Rule != null)
            {
                if (EscItem.Rule is EscalateOnRule)
                {
                    EscalateOnRule eRule = (EscalateOnRule)EscItem.Rule;

                    // Combines the picker's date with the three time combos; Convert.ToInt32 turns
                    // "07" into 7. A value outside 0–23 for hours or 0–59 for minutes and seconds
                    // makes the DateTime constructor throw.
                    if (radEscalationRuleOnPage_Specific.IsChecked.Value && datePicker.Value.HasValue)
                    {
                        // Skipped when the picker holds no date; ValidateData reports that
                        // case.
                        DateTime dt = datePicker.Value.Value;
                        eRule.EscalateDateTime = new K2Field(new ValueTypePart(new DateTime(dt.Year, dt.Month, dt.Day, Convert.ToInt32(cbTimeHour.DesignTimeValue), Convert.ToInt32(cbTimeMin.DesignTimeValue), Convert.ToInt32(cbTimeSec.DesignTimeValue))));
                    }

                    // If neither radio button is checked, EscalateDateTime keeps whatever value it
                    // had before.
                    if (radEscalationRuleOnPage_Dynamic.IsChecked.Value)
                    {
                        eRule.EscalateDateTime = k2txtDateTime.K2Field;
                    }

                    eRule.EscalateThenAfter = chkEscalationRuleOnPage_ThenAfter.IsChecked.Value;

                    // With the interval off, all four parts are reset to a literal "0" instead of
                    // keeping the combo contents.
                    if (chkEscalationRuleOnPage_ThenAfter.IsChecked.Value)
                    {
                        eRule.EscalateDays = cbDays.K2Field;
                        eRule.EscalateHours = cbHours.K2Field;
                        eRule.EscalateMinutes = cbMinutes.K2Field;
                        eRule.EscalateSeconds = cbSeconds.K2Field;
                    }
                    else
                    {
                        eRule.EscalateDays = new K2Field(new ValueTypePart("0")); 
                        eRule.EscalateHours = new K2Field(new ValueTypePart("0")); 
                        eRule.EscalateMinutes = new K2Field(new ValueTypePart("0")); 
                        eRule.EscalateSeconds = new K2Field(new ValueTypePart("0")); 
                    }

                    // The repeat count is likewise reset to "0" when repeating is off.
                    eRule.EscalateRepeated = chkEscalationRuleOnPage_ToBeRepeated.IsChecked.Value;
                    if (chkEscalationRuleOnPage_ToBeRepeated.IsChecked.Value)
                    {
                        eRule.EscalateRepeatedTimes = cbTimesToRepeat.K2Field;
                    }
                    else
                    {
                        eRule.EscalateRepeatedTimes = new K2Field(new ValueTypePart("0")); 
                    }
                }
            }
        }
        #endregion Data manipulation

        /// <summary>
        /// An empty field counts as not purely literal, so the all-zero check in ValidateData
        /// treats it as unknown and does not flag it.
        /// </summary>
        private bool IsOnlyValueTypeParts(K2Field k2field)
        {
            if (k2field.Parts.Count == 0)
                return false;

            foreach (K2FieldPart part in k2field.Parts)
            {
                if (!(part is ValueTypePart))
                    return false;
            }
            return true;
        }

        #region Validation
        /// <summary>
        /// Validates the data.
        /// </summary>
        private bool ValidateData()
        {
            // Errors on the two date controls are cleared first and shown again only if they still
            // fail, so each call rebuilds the error markers.
            bool blnResult = true;

            HideK2Error(datePicker);
            HideK2Error(k2txtDateTime);


            if (radEscalationRuleOnPage_Specific.IsChecked.Value)
            {
                // A DateTime? with no value gives an empty string from ToString, so this catches a
                // picker with no date chosen.
                if (datePicker.Value.ToString().Trim() == "")
                {
                    blnResult = false;
                    ShowK2Error(datePicker, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_Date);
                }
            }

            // In dynamic mode, an empty date field is flagged on the field box with the same date
            // error message.
            if (radEscalationRuleOnPage_Dynamic.IsChecked.Value)
            {
                if (k2txtDateTime.IsEmpty)
                {
                    blnResult = false;
                    ShowK2Error(k2txtDateTime, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_Date);
                }
            }

            // All four interval combos are checked without stopping at the first failure, so every
            // bad box is marked in one pass.
            if (chkEscalationRuleOnPage_ThenAfter.IsChecked.Value)
            {
                if (Wizards.Validation.StandardValidation.IsNumberTypeField(cbDays.K2Field))
                {
                    HideK2Error(cbDays);
                }
                else
                {
                    ShowK2Error(cbDays, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_DaysEscalateOn);
                    blnResult = false;
                }
                if (Wizards.Validation.StandardValidation.IsNumberTypeField(cbHours.K2Field))
                {
                    HideK2Error(cbHours);
                }
                else
                {
                    ShowK2Error(cbHours, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_HoursEscalateOn);
                    blnResult = false;
                }
                if (Wizards.Validation.StandardValidation.IsNumberTypeField(cbMinutes.K2Field))
                {
                    HideK2Error(cbMinutes);
                }
                else
                {
                    ShowK2Error(cbMinutes, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_MinutesEscalateOn);
                    blnResult = false;
                }
                if (Wizards.Validation.StandardValidation.IsNumberTypeField(cbSeconds.K2Field))
                {
                    HideK2Error(cbSeconds);
                }
                else
                {
                    ShowK2Error(cbSeconds, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_SecondsEscalateOn);
                    blnResult = false;
                }


                // This runs only when all four are numeric. If each holds only literal parts that
                // convert to 0, the interval would be zero, so all four are flagged: 0/0/0/0
                // fails, 0/1/0/0 passes, and any part that is not a literal skips the check.
                if (blnResult)
                {
                    if (IsOnlyValueTypeParts(cbDays.K2Field)
                        && IsOnlyValueTypeParts(cbHours.K2Field)
                        && IsOnlyValueTypeParts(cbMinutes.K2Field)
                        && IsOnlyValueTypeParts(cbSeconds.K2Field)
                        && Convert.ToInt64(cbDays.DesignTimeValue) == 0
                        && Convert.ToInt64(cbHours.DesignTimeValue) == 0
                        && Convert.ToInt64(cbMinutes.DesignTimeValue) == 0
                        && Convert.ToInt64(cbSeconds.DesignTimeValue) == 0)
                    {
                        ShowK2Error(cbDays, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_DaysEscalateOn);
                        ShowK2Error(cbHours, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_HoursEscalateOn);
                        ShowK2Error(cbMinutes, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_MinutesEscalateOn);
                        ShowK2Error(cbSeconds, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_SecondsEscalateOn);
                        blnResult = false;
                    }
                }

                // The repeat count is validated only when both "then after" and "repeat" are
                // checked; otherwise its error is cleared.
                if (chkEscalationRuleOnPage_ToBeRepeated.IsChecked.Value)
                {
                    if (Wizards.Validation.StandardValidation.IsNumberTypeField(cbTimesToRepeat.K2Field))
                    {
                        HideK2Error(cbTimesToRepeat);
                    }
                    else
                    {
                        ShowK2Error(cbTimesToRepeat, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRule_TimesToRepeat);
                        blnResult = false;
                    }
                }
                else
                {
                    HideK2Error(cbTimesToRepeat);
                }
            }
            else
            {
                // With the interval off, stale errors on every interval and repeat combo are
                // cleared.
                HideK2Error(cbDays);
                HideK2Error(cbHours);
                HideK2Error(cbMinutes);
                HideK2Error(cbSeconds);
                HideK2Error(cbTimesToRepeat);
                HideK2Error(datePicker);
            }

            return blnResult;
        }
        #endregion Validation

        #region K2 Controls
        /// <summary>
        /// Initializes the K2 controls.
        /// </summary>
        private void InitializeK2Controls()
        {
            // Links each combo and the date field box to its context browser button.
            cbDays.ContextBrowserButton = btnContext_cbDays;
            cbHours.ContextBrowserButton = btnContext_cbHours;
            cbMinutes.ContextBrowserButton = btnContext_cbMinutes;
            cbSeconds.ContextBrowserButton = btnContext_cbSeconds;
            cbTimesToRepeat.ContextBrowserButton = btnContext_cbTimesToRepeat;
            k2txtDateTime.ContextBrowserButton = btnContext_k2txtDateTime;

            // When the escalation belongs to an Event, that event's Activity is the plugin
            // context; otherwise the parent object itself is used.
            if (EscItem.Parent is SourceCode.Workflow.Authoring.Event)
            {
                cbDays.PluginContext = ((SourceCode.Workflow.Authoring.Event)EscItem.Parent).Activity;
                cbHours.PluginContext = ((SourceCode.Workflow.Authoring.Event)EscItem.Parent).Activity;
                cbMinutes.PluginContext = ((SourceCode.Workflow.Authoring.Event)EscItem.Parent).Activity;
                cbSeconds.PluginContext = ((SourceCode.Workflow.Authoring.Event)EscItem.Parent).Activity;
                cbTimesToRepeat.PluginContext = ((SourceCode.Workflow.Authoring.Event)EscItem.Parent).Activity;
                k2txtDateTime.PluginContext = ((SourceCode.Workflow.Authoring.Event)EscItem.Parent).Activity;
            }
            else
            {
                cbDays.PluginContext = EscItem.Parent;
                cbHours.PluginContext = EscItem.Parent;
                cbMinutes.PluginContext = EscItem.Parent;
                cbSeconds.PluginContext = EscItem.Parent;
                cbTimesToRepeat.PluginContext = EscItem.Parent;
                k2txtDateTime.PluginContext = EscItem.Parent;
            }

            // Days offer 0–99 as string parts, and the default is the integer value 0.
            cbDays.Items.Clear();
            for (int i = 0; i < 100; i++)
            {
                cbDays.AddField(new K2Field(new ValueTypePart(i.ToString())));
            }
            cbDays.K2Field = new K2Field(new ValueTypePart(0));

            // Hours are filled in two forms over 0–23: plain for the interval combo and two-digit
            // for the time-of-day combo, so i = 5 gives "5" and "05".
            cbTimeHour.Items.Clear();
            cbHours.Items.Clear();
            for (int i = 0; i < 24; i++)
            {
                cbHours.AddField(new K2Field(new ValueTypePart(i.ToString())));
                if (i < 10)
                {
                    cbTimeHour.AddField(new K2Field(new ValueTypePart("0" + i.ToString())));
                }
                else
                {
                    cbTimeHour.AddField(new K2Field(new ValueTypePart(i.ToString())));
                }
            }
            cbHours.K2Field = new K2Field(new ValueTypePart(0));
            cbTimeHour.K2Field = new K2Field(new ValueTypePart("00"));

            cbTimeMin.Items.Clear();
            cbMinutes.Items.Clear();
            // Minutes use the same scheme over 0–59.
            for (int i = 0; i < 60; i++)
            {
                cbMinutes.AddField(new K2Field(new ValueTypePart(i.ToString())));
                if (i < 10)
                {
                    cbTimeMin.AddField(new K2Field(new ValueTypePart("0" + i.ToString())));
                }
                else
                {
                    cbTimeMin.AddField(new K2Field(new ValueTypePart(i.ToString())));
                }
            }
            cbMinutes.K2Field = new K2Field(new ValueTypePart(0));
            cbTimeMin.K2Field = new K2Field(new ValueTypePart("00"));

            cbTimeSec.Items.Clear();
            cbSeconds.Items.Clear();
            // Seconds use the same scheme over 0–59.
            for (int i = 0; i < 60; i++)
            {
                cbSeconds.AddField(new K2Field(new ValueTypePart(i.ToString())));
                if (i < 10)
                {
                    cbTimeSec.AddField(new K2Field(new ValueTypePart("0" + i.ToString())));
                }
                else
                {
                    cbTimeSec.AddField(new K2Field(new ValueTypePart(i.ToString())));
                }
            }
            cbTimeSec.K2Field = new K2Field(new ValueTypePart("00"));
            cbSeconds.K2Field = new K2Field(new ValueTypePart(0));

            cbTimesToRepeat.Items.Clear();
            // The repeat count offers 0–99, and index 0 is the value the repeat handler resets to.
            for (int i = 0; i < 100; i++)
            {
                cbTimesToRepeat.AddField(new K2Field(new ValueTypePart(i.ToString())));
            }
            cbTimesToRepeat.K2Field = new K2Field(new ValueTypePart(0));
        }
        #endregion K2 Controls
        #endregion Private methods

        #region Public Properties
        /// <summary>
        /// Sets the base wizard.
        /// </summary>
        /// <value>The base wizard.</value>
        public PropertyWizard baseWizard
        {
            // A setter only: it sets the page's Wizard, whose Host window InitializeResources uses
            // as the owner of its error box.
            set { this.Wizard = value; }
        }
        #endregion

        #region Private Properties
        private SourceCode.Workflow.Authoring.Escalation EscItem
        {
            // The "as" cast gives null if DataObject is not an Escalation, and then every use of
            // EscItem.Rule or EscItem.Parent throws NullReferenceException.
            get { return this.DataObject as SourceCode.Workflow.Authoring.Escalation; }
        }
        #endregion
    }
}
