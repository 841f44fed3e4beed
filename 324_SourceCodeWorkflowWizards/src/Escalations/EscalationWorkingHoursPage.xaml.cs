/*
 * Edits how working-hours zones apply to an escalation or event. The page chooses no zones or
 * zones. With zones it uses either a named zone field or the default zone. When the default is
 * used, it picks the server's or the destination user's default. Properties finds the zone
 * settings on the DataObject, which may be an Event, an Escalation or the zone object itself.
 * LoadData copies them into the controls on activation and SaveData copies them back on
 * deactivation. SetDestinationUser enables the user-default option only when the related activity
 * has destination users. The two Checked handlers keep the zone controls' enabled state and
 * visibility in step with the selections.
 */
namespace SourceCode.Workflow.Wizards.Escalations
{
    #region using

    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Escalations;
    using SourceCode.Workflow.Design.Interop;
    using SourceCode.Workflow.Design.SimpleRules;
    using SourceCode.Workflow.Design.WorkingHours;
    using SourceCode.Workflow.Wizards.Escalations.Resources;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Workflow.VisualDesigners.WizardHost;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring.PluginItems.ContextPlugins;
    #endregion

    /// <summary>
    /// Interaction logic for EscalationWorkingHoursPage.xaml
    /// </summary>
    public partial class EscalationWorkingHoursPage : WizardPage
    {
        public EscalationWorkingHoursPage(PersistableContainerObject containerObject)
            : base(containerObject)
        {
            // The named controls must exist before resources and the zone field's context are set.
            this.InitializeComponent();

            this.InitializeResources();
            // Reads EscItem.Parent, so at construction the page uses the escalation's parent to
            // set the zone field's context.
            this.InitializeK2TextBoxes();

            this.PageHelpIndex = "38013";
        }

        public PropertyWizard baseWizard
        {
            set { this.Wizard = value; }
        }

        /// <summary>
        /// Re-evaluated on every access. The checks run in order and a later match overrides an
        /// earlier one, so a DataObject that itself implements the interface wins. If nothing
        /// matches, it throws with the localized error message.
        /// </summary>
        IEscalationWorkingHoursZone Properties
        {
            get
            {
                IEscalationWorkingHoursZone returnVal = null;

                if (this.DataObject is Event && ((this.DataObject as Event).EventItem is IEscalationWorkingHoursZone))
                {
                    returnVal = (IEscalationWorkingHoursZone)(this.DataObject as Event).EventItem;
                }

                if (this.DataObject is SourceCode.Workflow.Authoring.Escalation && ((this.DataObject as SourceCode.Workflow.Authoring.Escalation).Rule is IEscalationWorkingHoursZone))
                {
                    returnVal = (IEscalationWorkingHoursZone)(this.DataObject as SourceCode.Workflow.Authoring.Escalation).Rule;
                }

                if (this.DataObject is IEscalationWorkingHoursZone)
                {
                    returnVal = (IEscalationWorkingHoursZone)this.DataObject;
                }

                if (returnVal == null)
                {
                    throw new Exception(Resource.errIEscalationWorkingHoursZone);
                }

                return returnVal;
            }
        }

        Authoring.Escalation EscItem
        {
            get { return this.DataObject as Authoring.Escalation; }
        }

        /// <summary>
        /// The context is reset on every activation, so the value set in the constructor holds only
        /// until the page is first shown. For an event parent, the event's activity is used.
        /// </summary>
        protected override bool OnActivate()
        {
            // Escalations get their context rebuilt from the parent. Any other DataObject becomes
            // the zone field's context directly.
            var escalation = this.DataObject as Authoring.Escalation;

            if (escalation != null)
            {
                this.InitializeK2TextBoxes();
            }
            else
            {
                this.k2txtZone.PluginContext = this.DataObject;
            }

            this.LoadData();

            return true;
        }

        protected override bool OnDeactivate()
        {
            this.SaveData();

            return true;
        }

        protected override bool OnValidate()
        {
            return this.ValidData();
        }

        protected override void Dispose(bool disposing)
        {
            // The zone field is disposed here and the reference cleared, so a repeated Dispose
            // call skips it.
            if (disposing && (this.k2txtZone != null))
            {
                this.k2txtZone.Dispose();
                this.k2txtZone = null;
            }

            base.Dispose(disposing);
        }

        #region Private Methods

        private void InitializeResources()
        {
            try
            {
                using (var rm = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    rm.InitializeResources(this);
                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
        }

        private void InitializeK2TextBoxes()
        {
            // Links the browse button so it opens the context browser for the zone field.
            this.k2txtZone.ContextBrowserButton = this.btnContext_k2txtZone;

            if (this.EscItem.Parent is Authoring.Event)
            {
                // Events have no zone context of their own, so the event's activity supplies it.
                this.k2txtZone.PluginContext = (this.EscItem.Parent as Authoring.Event).Activity;
            }
            else
            {
                this.k2txtZone.PluginContext = this.EscItem.Parent;
            }
        }

        private void LoadData()
        {
            this.radEscalationWorkingHoursPage_UseNoZones.IsChecked = this.Properties.UseNoZones;
            this.radEscalationWorkingHoursPage_UseZones.IsChecked = this.Properties.UseZones;

            // UseDefaultZone and Zone are read through IWorkingHoursZone rather than the
            // escalation-specific interface.
            this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked = ((IWorkingHoursZone)this.Properties).UseDefaultZone;
            this.k2txtZone.K2Field = ((IWorkingHoursZone)this.Properties).Zone;

            // Any other mode leaves both default radios as they were.
            switch (this.Properties.DefaultZoneMode)
            {
                case EscalationWorkingHoursZoneDefaultModes.UseServerDefault:
                    this.radEscalationWorkingHoursPage_UseServerDefaultZone.IsChecked = true;
                    break;
                case EscalationWorkingHoursZoneDefaultModes.UseUserDefault:
                    this.radEscalationWorkingHoursPage_UseUserDefaultZone.IsChecked = true;
                    break;
                default:
                    break;
            }

            // Called last so it can disable the user-default option and force server default after
            // the stored mode has been applied.
            this.SetDestinationUser();
        }

        private void SaveData()
        {
            // IsChecked.Value reads the nullable flag directly, so these controls are expected to
            // be two-state.
            this.Properties.UseNoZones = this.radEscalationWorkingHoursPage_UseNoZones.IsChecked.Value;
            this.Properties.UseZones = this.radEscalationWorkingHoursPage_UseZones.IsChecked.Value;

            ((IWorkingHoursZone)this.Properties).UseDefaultZone = this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value;

            // With the default zone chosen, any typed zone is dropped by storing an empty K2Field.
            if (!this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value)
            {
                ((IWorkingHoursZone)this.Properties).Zone = this.k2txtZone.K2Field;
            }
            else
            {
                //unset the zone;
                ((IWorkingHoursZone)this.Properties).Zone = new K2Field();
            }

            // If neither default radio is checked, DefaultZoneMode keeps its previous value.
            if (this.radEscalationWorkingHoursPage_UseServerDefaultZone.IsChecked.Value)
            {
                this.Properties.DefaultZoneMode = EscalationWorkingHoursZoneDefaultModes.UseServerDefault;
            }

            if (this.radEscalationWorkingHoursPage_UseUserDefaultZone.IsChecked.Value)
            {
                this.Properties.DefaultZoneMode = EscalationWorkingHoursZoneDefaultModes.UseUserDefault;
            }
        }

        /// <summary>
        /// A zone name is checked only when zones are in use and the default zone is not chosen. It
        /// must be non-empty and pass two character checks. Both checks can fire, showing the same
        /// error twice; for example "A;B" passes the file-name check but fails on ';'.
        /// </summary>
        private bool ValidData()
        {
            var validData = true;

            if (this.radEscalationWorkingHoursPage_UseZones.IsChecked.Value)
            {
                if (!this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value)
                {
                    if (this.k2txtZone.IsEmpty)
                    {
                        this.ShowK2Error(this.k2txtZone, Resource.errEscalationWorkingHoursPage_Zone);
                        validData = false;
                    }
                    else
                    {
                        // Rejects characters that Path.GetInvalidFileNameChars reports for file
                        // names.
                        if (this.k2txtZone.DesignTimeValue.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
                        {
                            this.ShowK2Error(this.k2txtZone, Resource.errEscalationWorkingHoursPage_ZoneContainsInvalidChar);
                            validData = false;
                        }
                        if (this.k2txtZone.DesignTimeValue.IndexOfAny(new[] { '\\', '|', '<', '>', '?', '/', ':', ';', '"', '\'', '|', ',', '{', '[', '}', ']' }) > -1)
                        {
                            this.ShowK2Error(this.k2txtZone, Resource.errEscalationWorkingHoursPage_ZoneContainsInvalidChar);
                            validData = false;
                        }
                    }
                }
            }

            return validData;
        }

        /// <summary>
        /// Finds the activity behind the DataObject: the activity itself, an event's activity, or
        /// an escalation's parent activity or parent event's activity. Interop activities count as
        /// having destination users when their extender content is non-empty. Other activities
        /// count when they are not Tool activities and have at least one destination set. Without
        /// destination users the user-default radio is disabled and server default is forced.
        /// </summary>
        private void SetDestinationUser()
        {
            var destinationUser = false;
            Activity activity = null;

            if (this.DataObject is Activity)
            {
                activity = this.DataObject as Activity;
            }

            if (this.DataObject is Event)
            {
                activity = (this.DataObject as Event).Activity;
            }

            if (this.DataObject is SourceCode.Workflow.Authoring.Escalation)
            {
                if ((this.DataObject as SourceCode.Workflow.Authoring.Escalation).Parent is Activity)
                {
                    activity = (this.DataObject as SourceCode.Workflow.Authoring.Escalation).Parent as Activity;
                }
                if ((this.DataObject as SourceCode.Workflow.Authoring.Escalation).Parent is Event)
                {
                    activity = ((this.DataObject as SourceCode.Workflow.Authoring.Escalation).Parent as Event).Activity;
                }
            }

            if (activity != null)
            {
                SimpleDestinationRule destinationRule = null;
                InteropDestinationRule interopDestinationRule = null;

                if (activity is InteropActivity)
                {
                    interopDestinationRule = (activity as InteropActivity).DestinationRule;
                    if (!string.IsNullOrEmpty(interopDestinationRule.Extender.ExtenderProjectContent))
                    {
                        destinationUser = true;
                    }
                }
                else
                {
                    // Tool activities are never treated as having destination users.
                    if (activity.Type != ActivityTypes.Tool)
                    {
                        // Direct cast: the destination rule of a non-interop, non-tool activity is
                        // handled as a SimpleDestinationRule.
                        destinationRule = (SimpleDestinationRule)activity.DestinationRule;
                    }

                    if (destinationRule != null)
                    {
                        if (destinationRule.DestinationSets.Count > 0)
                        {
                            destinationUser = true;
                        }
                    }
                }
            }

            // The null checks allow the call from Checked handlers, which can run before every
            // named control has been connected.
            if (this.radEscalationWorkingHoursPage_UseUserDefaultZone != null)
            {
                this.radEscalationWorkingHoursPage_UseUserDefaultZone.IsEnabled = destinationUser;
            }

            // Forcing server default prevents the disabled user-default option from staying
            // selected.
            if (!destinationUser && this.radEscalationWorkingHoursPage_UseServerDefaultZone != null)
            {
                this.radEscalationWorkingHoursPage_UseServerDefaultZone.IsChecked = true;
            }
        }

        #endregion

        /// <summary>
        /// Shared by the default-zone checkbox and the zone radios. The zone field, its browse
        /// button and its label are enabled only when zones are used and the default is not. They
        /// are hidden whenever the default is chosen. Each control is null-checked because it may
        /// not yet be connected.
        /// </summary>
        private void chkEscalationWorkingHoursPage_DefaultZone_Checked(object sender, RoutedEventArgs e)
        {
            if (this.k2txtZone != null)
            {
                this.k2txtZone.IsEnabled = !this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value && this.radEscalationWorkingHoursPage_UseZones.IsChecked.Value;
                if (!this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value)
                {
                    this.k2txtZone.Visibility = Visibility.Visible;
                }
                else
                {
                    this.k2txtZone.Visibility = Visibility.Hidden;
                }
            }

            if (this.btnContext_k2txtZone != null)
            {
                this.btnContext_k2txtZone.IsEnabled = !this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value && this.radEscalationWorkingHoursPage_UseZones.IsChecked.Value;
                if (!this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value)
                {
                    this.btnContext_k2txtZone.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnContext_k2txtZone.Visibility = Visibility.Hidden;
                }
            }

            if (this.lblEscalationWorkingHoursPage_Zone != null)
            {
                this.lblEscalationWorkingHoursPage_Zone.IsEnabled = !this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value && this.radEscalationWorkingHoursPage_UseZones.IsChecked.Value;
                if (!this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value)
                {
                    this.lblEscalationWorkingHoursPage_Zone.Visibility = Visibility.Visible;
                }
                else
                {
                    this.lblEscalationWorkingHoursPage_Zone.Visibility = Visibility.Hidden;
                }
            }

            // Check if this is controlled by an "Event" or the normal "Escalation" datamode
            if ((this.EscItem != null) && ((this.EscItem.Parent is Event)))
            {
                // For an event-owned escalation the default-mode radios follow the zones choice.
                // They are shown only while the default zone is chosen.
                if (this.radEscalationWorkingHoursPage_UseServerDefaultZone != null)
                {
                    this.radEscalationWorkingHoursPage_UseServerDefaultZone.IsEnabled = this.radEscalationWorkingHoursPage_UseZones.IsChecked.Value;
                }

                if (this.radEscalationWorkingHoursPage_UseUserDefaultZone != null)
                {
                    this.radEscalationWorkingHoursPage_UseUserDefaultZone.IsEnabled = this.radEscalationWorkingHoursPage_UseZones.IsChecked.Value;
                    if (this.radEscalationWorkingHoursPage_UseUserDefaultZone.IsEnabled)
                    {
                        // Re-run because enabling the user-default radio above could undo the
                        // restriction for activities without destination users.
                        this.SetDestinationUser();
                    }
                }

                if (!this.chkEscalationWorkingHoursPage_DefaultZone.IsChecked.Value)
                {
                    if (this.radEscalationWorkingHoursPage_UseServerDefaultZone != null)
                    {
                        this.radEscalationWorkingHoursPage_UseServerDefaultZone.Visibility = Visibility.Hidden;
                    }

                    if (this.radEscalationWorkingHoursPage_UseUserDefaultZone != null)
                    {
                        this.radEscalationWorkingHoursPage_UseUserDefaultZone.Visibility = Visibility.Hidden;
                    }

                    // Returns early so the radios stay hidden when a named zone is used.
                    return;
                }

                if (this.radEscalationWorkingHoursPage_UseServerDefaultZone != null)
                {
                    this.radEscalationWorkingHoursPage_UseServerDefaultZone.Visibility = Visibility.Visible;
                }

                if (this.radEscalationWorkingHoursPage_UseUserDefaultZone != null)
                {
                    this.radEscalationWorkingHoursPage_UseUserDefaultZone.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // For any other owner, the default-mode radios are always hidden.
                if (this.radEscalationWorkingHoursPage_UseServerDefaultZone != null)
                {
                    this.radEscalationWorkingHoursPage_UseServerDefaultZone.Visibility = Visibility.Hidden;
                }

                if (this.radEscalationWorkingHoursPage_UseUserDefaultZone != null)
                {
                    this.radEscalationWorkingHoursPage_UseUserDefaultZone.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Shared by both zone radios. The default-zone checkbox is usable only with zones, and the
        /// dependent controls are then refreshed through the checkbox handler.
        /// </summary>
        private void radEscalationWorkingHoursPage_UseZones_UseNoZones_Checked(object sender, RoutedEventArgs e)
        {
            this.chkEscalationWorkingHoursPage_DefaultZone.IsEnabled = this.radEscalationWorkingHoursPage_UseZones.IsChecked.Value;
            this.chkEscalationWorkingHoursPage_DefaultZone_Checked(sender, e);
        }
    }
}
