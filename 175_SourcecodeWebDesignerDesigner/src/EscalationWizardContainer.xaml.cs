/*
 * Edits an activity's escalation setting as one wizard page, offering three modes: no escalation,
 * escalate after a delay, or escalate on a date and time with an optional follow-up delay and
 * repeat count. The constructor loads the Activity into two panels, ApplyToActivity writes back
 * only the chosen mode's fields, and IsComplete checks the delays. A mode switch runs as a chain:
 * the radio handler sets a must-show flag, a hide storyboard's Completed handler collapses the old
 * panel, UpdateSize records the new height and asks the WizardContainer to resize, and
 * OnWizardResized reshapes the borders, starts the show storyboard and sets Next and Finish. The
 * two flags link these steps and are cleared when a resize finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class EscalationWizardContainer : UserControl, IWizardControl, IDisposable
    {
        #region Fields

        /// <summary>
        /// Heights the page asks the wizard for: 43 with both panels collapsed, 214 with the
        /// "escalate on" panel open and 146 with the "escalate after" panel open.
        /// </summary>
        const double DEFAULTHEIGHT = 43;
        const double ONHEIGHT = 214;
        const double AFTERHEIGHT = 146;

        private bool _mustShowEscalateAfter; // So We Now That After Hide Escalate On, We Must Show Escalate After
        private bool _mustShowEscalateOn; // So We Now That After Hide Escalate After, We Must Show Escalate On
        private WizardContainer _wizardContainer;

        /// <summary>
        /// Starts at the collapsed height and changes only in UpdateSize; RequiredHeight returns
        /// it.
        /// </summary>
        private double _requiredHeight = DEFAULTHEIGHT;

        #endregion

        #region ClassConstructors

        /// <summary>
        /// Both panels start collapsed with "No escalation" ticked. The Completed handlers of the
        /// two hide storyboards are hooked here so that a later mode switch can carry on once a
        /// panel has finished hiding.
        /// </summary>
        public EscalationWizardContainer(Activity activity)
        {
            #region InitializeComponent

            InitializeComponent();

            this.EscalateAfterGrid.Visibility = Visibility.Collapsed;
            this.EscalateOnGrid.Visibility = Visibility.Collapsed;
            this.NoEscalationRadio.IsChecked = true;
            this.HideEscalateAfter.Completed += new EventHandler(HideEscalateAfter_Completed);
            this.HideEscalateOn.Completed += new EventHandler(HideEscalateOn_Completed);

            #endregion

            if (activity.NoEscalate)
            {
                // NoEscalate gives the header its closed look, 24 high with an even 1-pixel inner
                // border. OnWizardResized applies the same look when no panel is to open.
                this.OuterBorder.Height = 24;
                this.InnerBorder.BorderThickness = new Thickness(1, 1, 1, 1);
                this.NoEscalationRadio.IsChecked = true;
            }
            if (activity.EscalateAfter)
            {
                this.EscalateAfterRadio.IsChecked = true;
            }
            if (activity.EscalateOn)
            {
                this.EscalateOnRadio.IsChecked = true;
            }

            string value;

            // Both panels are filled from the same stored delay, so a delay saved in one mode also
            // shows in the other after a switch. The bounds are 0 to 100 for days, 0 to 23 for
            // hours, and 0 to 59 for minutes and seconds.
            this.EscalateOnAfterDays.Value = this.EscalateAfterDays.Value = value = activity.EscalateAfterDays.ToString();            
            this.EscalateOnAfterDays.SetMinMax(0, 100);
            this.EscalateAfterDays.SetMinMax(0, 100);

            this.EscalateOnAfterHours.Value = this.EscalateAfterHours.Value = value = activity.EscalateAfterHours.ToString();
            this.EscalateOnAfterHours.SetMinMax(0, 23);
            this.EscalateAfterHours.SetMinMax(0, 23);

            this.EscalateOnAfterMinutes.Value = this.EscalateAfterMinutes.Value = value = activity.EscalateAfterMinutes.ToString();
            this.EscalateOnAfterMinutes.SetMinMax(0, 59);
            this.EscalateAfterMinutes.SetMinMax(0, 59);

            this.EscalateOnAfterSeconds.Value = this.EscalateAfterSeconds.Value = value = activity.EscalateAfterSeconds.ToString();
            this.EscalateOnAfterSeconds.SetMinMax(0, 59);
            this.EscalateAfterSeconds.SetMinMax(0, 59);

            // The repeat box on each panel is ticked only for a stored count above zero. A stored
            // count of 3 ticks both boxes and shows 3, and a count of 0 leaves them unticked and
            // shows 0; the count is bounded 0 to 20.
            this.RepeatEscalateOnAfter.IsChecked = this.RepeatEscalateAfter.IsChecked = (activity.EscalateRepeat > 0);
            this.RepeatEscalateOnAfterCount.Value = this.RepeatEscalateAfterCount.Value = value = activity.EscalateRepeat.ToString();
            this.RepeatEscalateOnAfterCount.SetMinMax(0, 20);
            this.RepeatEscalateAfterCount.SetMinMax(0, 20);

            // The fixed date and time of day exist only on the "on" panel, with the hour bounded 0
            // to 23 and the minute and second 0 to 59.
            this.EscalateOnDate.SelectedDate = activity.EscalateDate;
            this.EscalateOnHour.Value = activity.EscalateTimeHour.ToString();
            this.EscalateOnHour.SetMinMax(0, 23);
            this.EscalateOnMinute.Value = activity.EscalateTimeMinute.ToString();
            this.EscalateOnMinute.SetMinMax(0, 59);
            this.EscalateOnSecond.Value = activity.EscalateTimeSecond.ToString();
            this.EscalateOnSecond.SetMinMax(0, 59);
            // This comes after the delay values on purpose. Each EscalateOnAfter* ValueChanged
            // handler also sets this box, checking it for a positive value and clearing it when
            // no delay is positive, so assigning it last makes the stored flag win.
            this.EscalateOnAfter.IsChecked = activity.EscalateOnDateAfter;

            this.EscalateOnDate.SetParent(this);
        }
        #endregion

        #region Events

        #region HideEscalateOn_Completed

        /// <summary>
        /// Runs when the "on" panel has finished hiding. If a switch to "after" set
        /// _mustShowEscalateAfter beforehand, the page goes on to open that panel. Otherwise, as
        /// after ticking "No escalation", it shrinks back to 43.
        /// </summary>
        void HideEscalateOn_Completed(object sender, EventArgs e)
        {
            this.EscalateOnGrid.Visibility = Visibility.Collapsed;
            if (this._mustShowEscalateAfter)
            {
                FinishShowEscalateAfter();
            }
            else
            {
                UpdateSize(DEFAULTHEIGHT);
            }
        }

        #endregion

        #region HideEscalateAfter_Completed

        /// <summary>
        /// Mirrors HideEscalateOn_Completed. It collapses the "after" panel, then either goes on to
        /// open the "on" panel or shrinks the page to 43.
        /// </summary>
        void HideEscalateAfter_Completed(object sender, EventArgs e)
        {
            this.EscalateAfterGrid.Visibility = Visibility.Collapsed;
            if (this._mustShowEscalateOn)
            {
                FinishShowEscalateOn();
            }
            else
            {
                UpdateSize(DEFAULTHEIGHT);
            }
        }

        #endregion

        #region UpdateHeight

        /// <summary>
        /// Records the height, then asks the container to resize, passing OnWizardResized as the
        /// callback that finishes the change. With no container, as during construction or after
        /// Dispose, nothing is resized. Instead the panels are shown or hidden at once to match the
        /// radios, with no animation, and both pending flags are dropped.
        /// </summary>
        private void UpdateSize(double newHeight)
        {
            _requiredHeight = newHeight;
            if (this._wizardContainer != null)
            {
                _wizardContainer.DoResize((IWizardControl)this, OnWizardResized);
            }
            else
            {
                this.EscalateAfterGrid.Visibility = (this.EscalateAfterRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed);
                this.EscalateOnGrid.Visibility = (this.EscalateOnRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed);
                this._mustShowEscalateAfter = this._mustShowEscalateOn = false;
            }
        }

        /// <summary>
        /// First gives the borders the closed look: height 24 with all corners rounded. When a
        /// panel is pending, the header grows to 26 with only its top corners rounded and a 2-pixel
        /// bottom edge, so it joins the panel below, and that panel's show storyboard starts.
        /// Example: after a switch to "after", _mustShowEscalateAfter is true, so the "after" panel
        /// opens in a page 146 high.
        /// </summary>
        private void OnWizardResized()
        {
            OuterBorder.CornerRadius = new CornerRadius(2);
            OuterBorder.Height = 24;
            InnerBorder.CornerRadius = new CornerRadius(1);
            InnerBorder.BorderThickness = new Thickness(1);

            if (_mustShowEscalateAfter)
            {
                OuterBorder.Height = 26;
                OuterBorder.CornerRadius = new CornerRadius(2, 2, 0, 0);
                InnerBorder.CornerRadius = new CornerRadius(1, 1, 0, 0);
                InnerBorder.BorderThickness = new Thickness(1, 1, 1, 2);
                this.EscalateAfterGrid.Visibility = Visibility.Visible;
                this.ShowEscalateAfter.Begin();
            }
            if (_mustShowEscalateOn)
            {
                OuterBorder.Height = 26;
                OuterBorder.CornerRadius = new CornerRadius(2, 2, 0, 0);
                InnerBorder.CornerRadius = new CornerRadius(1, 1, 0, 0);
                InnerBorder.BorderThickness = new Thickness(1, 1, 1, 2);
                this.EscalateOnGrid.Visibility = Visibility.Visible;
                this.ShowEscalateOn.Begin();
            }

            // Clearing both flags here stops a later resize, or a plain shrink after "No
            // escalation", from opening a panel again.
            this._mustShowEscalateOn = this._mustShowEscalateAfter = false;

            #region Check Buttons
            // With no escalation, Finish is enabled and Next disabled. With either escalation
            // mode, Next is enabled and Finish disabled. OnActivated sets the same pair.
            if (this.NoEscalationRadio.IsChecked == true)
            {
                this._wizardContainer.DisableNext();
                this._wizardContainer.EnabledFinish();
            }
            else if (this.EscalateOnRadio.IsChecked == true || this.EscalateAfterRadio.IsChecked == true)
            {
                this._wizardContainer.EnableNext();
                this._wizardContainer.DisableFinish();
            }
            #endregion
        }

        #endregion

        #region NoEscalationRadio Checked, Unchecked

        /// <summary>
        /// Hides whichever panel is open without setting a must-show flag, so the hide's Completed
        /// handler shrinks the page to 43.
        /// </summary>
        private void NoEscalationRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (this.EscalateOnGrid.Visibility == System.Windows.Visibility.Visible)
            {
                this.DoHideEscalateOn();
            }
            if (this.EscalateAfterGrid.Visibility == System.Windows.Visibility.Visible)
            {
                this.DoHideEscalateAfter();
            }
        }

        private void DoHideEscalateAfter()
        {
            this.HideEscalateAfter.Begin();
        }

        private void DoHideEscalateOn()
        {
            this.HideEscalateOn.Begin();
        }
        #endregion

        #region EscalateAfterRadio Checked, Unchecked

        /// <summary>
        /// Only a collapsed panel is opened, so if the panel is already visible nothing happens
        /// beyond the button reset.
        /// </summary>
        private void EscalateAfterRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (this._wizardContainer != null)
            {
                this._wizardContainer.ResetManualButtonsManagement();
            }
            if (this.EscalateAfterGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.DoShowEscalateAfter();
            }
        }

        /// <summary>
        /// Opening "after" while "on" is visible takes two steps. First "on" is hidden, then
        /// HideEscalateOn_Completed sees the flag and calls FinishShowEscalateAfter. If "on" is
        /// already collapsed, the page goes straight to the resize.
        /// </summary>
        private void DoShowEscalateAfter()
        {
            _mustShowEscalateAfter = true; //IS IMPORTANT TO ACTIVATE THIS FLAG BEFORE HIDE ESCALATE ON PANEL
            if (this.EscalateOnGrid.Visibility == System.Windows.Visibility.Visible) 
            {
                this.DoHideEscalateOn();
            }
            else
            {
                this.FinishShowEscalateAfter();
            }
        }

        private void FinishShowEscalateAfter()
        {
            UpdateSize(AFTERHEIGHT);
        }

        #endregion

        #region EscalateOnRadio Checked, Unchecked

        /// <summary>
        /// Works like EscalateAfterRadio_Checked, but for the "on" panel, which opens in a page 214
        /// high.
        /// </summary>
        private void EscalateOnRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (this._wizardContainer != null)
            {
                this._wizardContainer.ResetManualButtonsManagement();
            }
            if (this.EscalateOnGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.DoShowEscalateOn();
            }
        }

        /// <summary>
        /// Mirrors DoShowEscalateAfter. Here HideEscalateAfter_Completed reads _mustShowEscalateOn
        /// and calls FinishShowEscalateOn.
        /// </summary>
        private void DoShowEscalateOn()
        {
            _mustShowEscalateOn = true; //IS IMPORTANT TO ACTIVATE THIS FLAG BEFORE HIDE ESCALATE AFTER PANEL
            if (this.EscalateAfterGrid.Visibility == System.Windows.Visibility.Visible)
            {
                this.DoHideEscalateAfter();
            }
            else
            {
                this.FinishShowEscalateOn();
            }
        }

        private void FinishShowEscalateOn()
        {
            UpdateSize(ONHEIGHT);
        }

        #endregion

        #endregion

        #region Interface

        #region IWizardControl members

        #region ShowDataFieldsInContextBrowser

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }
        #endregion
        #region ShowReferenceFieldsInContextBrowser

        public bool ShowReferenceFieldsInContextBrowser { get { return true; } }
        #endregion

        #region IsComplete

        /// <summary>
        /// The "after" mode needs a total delay above zero, for example 0 days, 0 hours, 5 minutes,
        /// 0 seconds passes and all zeros fails. The else branch covers both "No escalation" and
        /// "Escalate on". There, a delay is checked only in "on" mode when "Then escalate after" is
        /// ticked, so "No escalation" is always complete. Convert.ToInt64 treats a null string as 0
        /// and throws FormatException on non-numeric text.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            bool valid = true;

            if (this.EscalateAfterRadio.IsChecked == true)
            {
                valid = ((Convert.ToInt64(this.EscalateAfterDays.Value) > 0 ||
                    Convert.ToInt64(this.EscalateAfterHours.Value) > 0 ||
                    Convert.ToInt64(this.EscalateAfterMinutes.Value) > 0 ||
                    Convert.ToInt64(this.EscalateAfterSeconds.Value) > 0));

                if (!valid && showMessages)
                {
                    Page.MainPage.ShowMessage(global::Sourcecode.WebDesigner.Designer.Resources.Message_EscalateAfterError, false);
                }
            }
            else
            {
                // Example: "on" is ticked, "Then escalate after" is ticked, and all four "on"
                // delay fields are 0. All three tests fail, valid is false, and the "on" message
                // shows. If the box is unticked, the second test passes at once and no field is
                // read.
                valid = this.EscalateOnRadio.IsChecked != true || this.EscalateOnAfter.IsChecked != true || this.HasEscalateOnAfterDelay();

                if (!valid && showMessages)
                {
                    Page.MainPage.ShowMessage(global::Sourcecode.WebDesigner.Designer.Resources.Message_EscalateOnAfterError, false);
                }
            }
            return valid;
        }

        /// <summary>
        /// Reads only the "on" panel's four delay fields and returns true if any is above zero.
        /// IsComplete uses it. Each EscalateOnAfter* handler also uses it to decide whether a zero
        /// in one field leaves "Then escalate after" ticked.
        /// </summary>
        private bool HasEscalateOnAfterDelay()
        {
            return Convert.ToInt64(this.EscalateOnAfterDays.Value) > 0 ||
                Convert.ToInt64(this.EscalateOnAfterHours.Value) > 0 ||
                Convert.ToInt64(this.EscalateOnAfterMinutes.Value) > 0 ||
                Convert.ToInt64(this.EscalateOnAfterSeconds.Value) > 0;
        }

        #endregion

        #region ApplyToActivity

        /// <summary>
        /// Writes the three mode flags, then only the chosen mode's fields. Both modes write the
        /// same EscalateAfter* and EscalateRepeat properties, each from its own panel. With "No
        /// escalation", the delay, date and time already on the activity are left as they were. In
        /// "after" mode, the date, time and EscalateOnDateAfter are left untouched. Non-numeric
        /// text makes Convert.ToInt64 throw FormatException.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            activity.NoEscalate = this.NoEscalationRadio.IsChecked == true;
            activity.EscalateAfter = this.EscalateAfterRadio.IsChecked == true;
            activity.EscalateOn = this.EscalateOnRadio.IsChecked == true;

            if (activity.EscalateOn)
            {
                activity.EscalateDate = this.EscalateOnDate.SelectedDate;
                activity.EscalateTimeHour = Convert.ToInt64(this.EscalateOnHour.Value);
                activity.EscalateTimeMinute = Convert.ToInt64(this.EscalateOnMinute.Value);
                activity.EscalateTimeSecond = Convert.ToInt64(this.EscalateOnSecond.Value);
                activity.EscalateOnDateAfter = this.EscalateOnAfter.IsChecked == true;
                activity.EscalateAfterDays = Convert.ToInt64(this.EscalateOnAfterDays.Value);
                activity.EscalateAfterHours = Convert.ToInt64(this.EscalateOnAfterHours.Value);
                activity.EscalateAfterMinutes = Convert.ToInt64(this.EscalateOnAfterMinutes.Value);
                activity.EscalateAfterSeconds = Convert.ToInt64(this.EscalateOnAfterSeconds.Value);
                activity.EscalateRepeat = Convert.ToInt64(this.RepeatEscalateOnAfterCount.Value);
            }
            else if (activity.EscalateAfter)
            {
                activity.EscalateAfterDays = Convert.ToInt64(this.EscalateAfterDays.Value);
                activity.EscalateAfterHours = Convert.ToInt64(this.EscalateAfterHours.Value);
                activity.EscalateAfterMinutes = Convert.ToInt64(this.EscalateAfterMinutes.Value);
                activity.EscalateAfterSeconds = Convert.ToInt64(this.EscalateAfterSeconds.Value);
                activity.EscalateRepeat = Convert.ToInt64(this.RepeatEscalateAfterCount.Value);
            }
        }

        #endregion

        #region SetWizardContainer

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        #endregion

        #region OnActivated

        /// <summary>
        /// Sets Next and Finish for the current mode, as OnWizardResized does, and then has the
        /// container run CheckButtons.
        /// </summary>
        public void OnActivated()
        {
            #region Check Buttons
            if (this._wizardContainer != null)
            {
                this._wizardContainer.ResetManualButtonsManagement();
            }

            if (this.NoEscalationRadio.IsChecked == true)
            {
                this._wizardContainer.DisableNext();
                this._wizardContainer.EnabledFinish();
            }
            else if (this.EscalateOnRadio.IsChecked == true || this.EscalateAfterRadio.IsChecked == true)
            {
                this._wizardContainer.EnableNext();
                this._wizardContainer.DisableFinish();
            }
            
            this._wizardContainer.CheckButtons();
            #endregion
        }

        #endregion

        #region OnDeactivated

        public void OnDeactivated()
        {
        }

        #endregion

        #region PageTitle

        public string PageTitle { get { return "title"; } }

        #endregion

        #region PageHeading

        public string PageHeading { get { return "heading"; } }

        #endregion

        #region RequiredHeight

        /// <summary>
        /// UpdateSize changes the backing field before it calls DoResize, so the new height is
        /// already in place when the resize is requested.
        /// </summary>
        public double RequiredHeight { get { return this._requiredHeight; } }

        #endregion

        #region RequiredWidth

        /// <summary>
        /// The width stays fixed at 610 whichever panel is open.
        /// </summary>
        public double RequiredWidth { get { return 610; } }

        #endregion

        #region RequiresContextBrowser

        public bool RequiresContextBrowser { get { return false; } }

        #endregion

        #region RequiresIcon

        public bool RequiresIcon { get { return false; } }

        #endregion

        #region RequiresUsersSearch

        public bool RequiresUsersSearch { get { return false; } }

        #endregion

        #region BeforeNext

        /// <summary>
        /// The page never blocks moving forward or back, and never blocks finishing, by itself.
        /// </summary>
        public bool BeforeNext() { return true; }

        #endregion

        #region BeforeBack

        public bool BeforeBack() { return true; }

        #endregion

        #region ForceAllowNextButton

        /// <summary>
        /// Neither button is forced on; their state comes from the Next and Finish calls in
        /// OnWizardResized and OnActivated.
        /// </summary>
        public bool ForceAllowNextButton() { return false; }

        #endregion

        #region ForceAllowBackButton

        public bool ForceAllowBackButton() { return false; }

        #endregion

        #region TryFinish

        public bool TryFinish() { return true; }

        #endregion

        #region Location

        /// <summary>
        /// Always reports the origin, and assigned values are ignored.
        /// </summary>
        public Point Location
        {
            get { return new Point(0,0); }
            set { /* Not Required */ }
        }

        #endregion

        #region OnClose

        public void OnClose()
        {
        }

        #endregion

        #region ContextBrowserUsesSilverlightDragDrop

        public bool ContextBrowserUsesSilverlightDragDrop { get { return true; } }

        #endregion

        #region ContextBrowserType

        public string ContextBrowserType { get { return ""; } }

        #endregion

        #region ContextBrowserHeading

        public string ContextBrowserHeading { get { return "heading"; } }
        #endregion

        #region SetDragPanel

        /// <summary>
        /// Keeps the panel until Dispose clears it.
        /// </summary>
        public void SetDragPanel(Panel panel)
        {
            this._dragDropPanel = panel;
        }
        #endregion

        private Panel _dragDropPanel;

        #region IDisposable

        /// <summary>
        /// Drops the panel and container references. After this, UpdateSize takes its no-container
        /// branch.
        /// </summary>
        public void Dispose()
        {
            this._dragDropPanel = null;
            this._wizardContainer = null;
        }
        #endregion

        #region EscalateOnAfter Checked , Unchecked

        /// <summary>
        /// Ticking needs no work; the delay fields keep their values.
        /// </summary>
        private void EscalateOnAfter_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Unticking zeroes all four delays and the repeat count, and unticks repeat. This way the
        /// page keeps no leftover delay for ApplyToActivity to save along with EscalateOnDateAfter
        /// set to false.
        /// </summary>
        private void EscalateOnAfter_Unchecked(object sender, RoutedEventArgs e)
        {
            this.EscalateOnAfterDays.Value = this.EscalateOnAfterHours.Value = this.EscalateOnAfterMinutes.Value = this.EscalateOnAfterSeconds.Value = "0";
            this.RepeatEscalateOnAfterCount.Value = "0";
            this.RepeatEscalateOnAfter.IsChecked = false;
        }

        #endregion

        #region RepeatEscalateOnAfter Checked, Unchecked

        /// <summary>
        /// Unticking repeat sets the count to 0, and ticking it sets 1, a starting count inside the
        /// 0 to 20 range.
        /// </summary>
        private void RepeatEscalateOnAfter_Unchecked(object sender, RoutedEventArgs e)
        {
            this.RepeatEscalateOnAfterCount.Value = "0";
        }

        private void RepeatEscalateOnAfter_Checked(object sender, RoutedEventArgs e)
        {
            this.RepeatEscalateOnAfterCount.Value = "1";
        }
        #endregion

        #region RepeatEscalateOnAfterCount TextChanged

        /// <summary>
        /// A positive count ticks the repeat box and also "Then escalate after", because in "on"
        /// mode the count is saved together with that delay; typing 3 ticks both. Zero unticks only
        /// the repeat box. Text that does not parse as an int, such as letters, is reset to "0".
        /// Empty text is left alone, so clearing the field to retype changes nothing.
        /// </summary>
        private void RepeatEscalateOnAfterCount_ValueChanged(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.RepeatEscalateOnAfterCount.Value))
            {
                int number = 0;
                if (int.TryParse(this.RepeatEscalateOnAfterCount.Value, out number))
                {
                    if (number > 0)
                    {
                        this.RepeatEscalateOnAfter.IsChecked = true; this.EscalateOnAfter.IsChecked = true;
                    }
                    else
                    {
                        this.RepeatEscalateOnAfter.IsChecked = false;
                    }
                }
                else
                {
                    this.RepeatEscalateOnAfterCount.Value = "0";
                    this.RepeatEscalateOnAfter.IsChecked = false;
                }
            }
        }
        
        #endregion

        #region EscalateOnAfterDays TextChanged

        /// <summary>
        /// Keeps "Then escalate after" in step with this field. A positive value ticks it, zero
        /// unticks it only when no other delay field is positive, and text that does not parse
        /// (then reset to "0") unticks it. Unticking runs
        /// EscalateOnAfter_Unchecked, which zeroes all four delay fields and the repeat count.
        /// Empty text is left alone.
        /// </summary>
        private void EscalateOnAfterDays_ValueChanged(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.EscalateOnAfterDays.Value))
            {
                int number = 0;
                if (int.TryParse(this.EscalateOnAfterDays.Value, out number))
                {
                    if (number > 0)
                    {
                        this.EscalateOnAfter.IsChecked = true;
                    }
                    else
                    {
                        this.EscalateOnAfter.IsChecked = this.HasEscalateOnAfterDelay();

                    }
                }
                else
                {
                    this.EscalateOnAfterDays.Value = "0";
                    this.EscalateOnAfter.IsChecked = false;
                }
            }

        }

        #endregion

        #region EscalateOnAfterHours TextChanged

        /// <summary>
        /// Follows the same rules as the days handler. Example: setting hours to 0 while days holds
        /// 2 keeps the box ticked, because HasEscalateOnAfterDelay still sees the 2.
        /// </summary>
        private void EscalateOnAfterHours_ValueChanged(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.EscalateOnAfterHours.Value))
            {
                int number = 0;
                if (int.TryParse(this.EscalateOnAfterHours.Value, out number))
                {
                    if (number > 0)
                    {
                        this.EscalateOnAfter.IsChecked = true;
                    }
                    else
                    {
                        this.EscalateOnAfter.IsChecked = this.HasEscalateOnAfterDelay();
                    }
                }
                else
                {
                    this.EscalateOnAfterHours.Value = "0";
                    this.EscalateOnAfter.IsChecked = false;
                }
            }

        }

        #endregion

        #region EscalateOnAfterMinutes TextChanged

        /// <summary>
        /// Follows the same rules for minutes. A value beyond the int range, such as 9999999999,
        /// fails int.TryParse, is reset to "0", and unticks the box.
        /// </summary>
        private void EscalateOnAfterMinutes_ValueChanged(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.EscalateOnAfterMinutes.Value))
            {
                int number = 0;
                if (int.TryParse(this.EscalateOnAfterMinutes.Value, out number))
                {
                    if (number > 0)
                    {
                        this.EscalateOnAfter.IsChecked = true;
                    }
                    else
                    {
                        this.EscalateOnAfter.IsChecked = this.HasEscalateOnAfterDelay();
                    }
                }
                else
                {
                    this.EscalateOnAfterMinutes.Value = "0";
                    this.EscalateOnAfter.IsChecked = false;
                }
            }

        }

        #endregion

        #region EscalateOnAfterSeconds TextChanged

        /// <summary>
        /// Follows the same rules for seconds. When the other three fields are already 0, setting
        /// this one to 0 unticks the box, and EscalateOnAfter_Unchecked then zeroes the fields and
        /// the repeat count.
        /// </summary>
        private void EscalateOnAfterSeconds_ValueChanged(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.EscalateOnAfterSeconds.Value))
            {
                int number = 0;
                if (int.TryParse(this.EscalateOnAfterSeconds.Value, out number))
                {
                    if (number > 0)
                    {
                        this.EscalateOnAfter.IsChecked = true;
                    }
                    else
                    {
                        this.EscalateOnAfter.IsChecked = this.HasEscalateOnAfterDelay();
                    }
                }
                else
                {
                    this.EscalateOnAfterSeconds.Value = "0";
                    this.EscalateOnAfter.IsChecked = false;
                }
            }
        }

        #endregion

        #region RepeatEscalateAfter Checked, Unchecked

        /// <summary>
        /// The "after" panel's repeat box works like the "on" one: unticking gives a count of 0 and
        /// ticking gives 1.
        /// </summary>
        private void RepeatEscalateAfter_Unchecked(object sender, RoutedEventArgs e)
        {
            this.RepeatEscalateAfterCount.Value = "0";
        }

        private void RepeatEscalateAfter_Checked(object sender, RoutedEventArgs e)
        {
            this.RepeatEscalateAfterCount.Value = "1";
        }

        #endregion

        #region RepeatEscalateAfterCount TextChanged

        /// <summary>
        /// Keeps the "after" panel's repeat box in step with its count. A positive count ticks it,
        /// and zero or unparsable text unticks it; unparsable text is also reset to "0". Unlike the
        /// "on" version, there is no enabling box to tick here.
        /// </summary>
        private void RepeatEscalateAfterCount_ValueChanged(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.RepeatEscalateAfterCount.Value))
            {
                int number = 0;
                if (int.TryParse(this.RepeatEscalateAfterCount.Value, out number))
                {
                    if (number > 0)
                    {
                        this.RepeatEscalateAfter.IsChecked = true;
                    }
                    else
                    {
                        this.RepeatEscalateAfter.IsChecked = false;
                    }
                }
                else
                {
                    this.RepeatEscalateAfterCount.Value = "0";
                    this.RepeatEscalateAfter.IsChecked = false;
                }
            }
        }

        #endregion

        #region IsMinMaxButtonEnabled
        private bool _isMinMaxButtonEnabled;

        public bool IsMinMaxButtonEnabled { get { return this._isMinMaxButtonEnabled; } set { this._isMinMaxButtonEnabled = value; } }
        #endregion
        #region OnPageSizeMaximized

        public void OnPageSizeMaximized(Size newSize)
        {
        }
        #endregion

        #region OnPageSizeRestored
        public void OnPageSizeRestored()
        {
        }
        #endregion

        #region HelpId

        public int HelpId { get { return -1; } }

        #endregion

        #region NotifyWizardWhenInitialized

        /// <summary>
        /// WaitForAsynchronousIsComplete returns false and BeginAsynchronousIsComplete does
        /// nothing, so in this class completeness is checked only by IsComplete.
        /// </summary>
        public bool WaitForAsynchronousIsComplete() { return false; } 
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }

        /// <summary>
        /// The page is fully built in its constructor, so it reports itself as initialized at once,
        /// inside this call.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }
        #endregion

        #endregion

        #endregion
    }
}
