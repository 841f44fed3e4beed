/*
 * Wizard page that edits the working-hours zone of the object being edited, whether that object
 * holds the zone itself, is an event whose item holds it, or is an escalation whose rule holds it.
 * Activation points the zone text box's plugin context at the object, or at an escalation's
 * parent, and loads the checkbox and zone field. Deactivation writes them back, and validation
 * requires a zone free of forbidden characters whenever the default zone is not used. Every read
 * and write goes through the Properties getter, which resolves the target afresh each time.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design.WorkingHours;
using SourceCode.Workflow.Wizards.WorkingHours.Resources;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Wizards.WorkingHours
{
	/// <summary>
	/// A WorkingHours wizard page that provides access to the workingHours for the 
    /// object being edited.  
	/// </summary>
	public partial class WorkingHoursPage : WizardPage
	{
		#region Fields
        #endregion

        #region Constructors

        /// <summary>
        /// Initialize Component and Resoures
        /// </summary>
        /// <param name="containerObject">Object</param>
        public WorkingHoursPage(PersistableContainerObject containerObject)
            : base(containerObject)
        {
            // InitializeComponent must run first, because InitializeK2TextBoxes uses controls it
            // creates.
            this.InitializeComponent();
            this.InitializeResources();
            this.InitializeK2TextBoxes();
            this.PageHelpIndex = "38013";
        }

        /// <summary>
        /// Set Property Wizard
        /// </summary>
        public PropertyWizard baseWizard
        {
            // Write-only; it just assigns the inherited Wizard property.
            set { this.Wizard = value; }
        }

        private IWorkingHoursZone Properties
        {
            get 
            {
                // The three checks run in order, and a later match overwrites an earlier one, so
                // an object that itself implements IWorkingHoursZone wins over its EventItem or
                // Rule; when none apply, the getter throws with the localized errIWorkingHoursZone
                // message.
                IWorkingHoursZone properties = null;
                if (this.DataObject is Event && (DataObject as Event).EventItem is IWorkingHoursZone)
                {
                    properties = (DataObject as Event).EventItem as IWorkingHoursZone;
                }
                if (this.DataObject is Escalation && (DataObject as Escalation).Rule is IWorkingHoursZone)
                {
                    properties = (DataObject as Escalation).Rule as IWorkingHoursZone;
                }
                if ( this.DataObject is IWorkingHoursZone )
                {
                    properties = this.DataObject as IWorkingHoursZone;
                }
                if (properties == null)
                    throw new Exception(Resource.errIWorkingHoursZone);

                return properties; 
            }
        }

        protected override bool OnActivate()
        {
            // For an escalation the zone field works in the context of the escalation's Parent;
            // every other data object serves as its own context.
            if (this.DataObject is Escalation)
            {
                this.k2txtZone.PluginContext = (this.DataObject as Escalation).Parent;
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
        #endregion

        #region Private Methods
        // Retrieve localized resources from resource file and assign them to their respective controls.
        private void InitializeResources()
        {
            try
            {
                // A failure to load resources is shown in a modal message and does not stop page
                // construction.
                using (SourceCode.Workflow.WizardFramework.Localization.ResManager resManager = new SourceCode.Workflow.WizardFramework.Localization.ResManager(("SourceCode.Workflow.Wizards.WorkingHours.Resources.Resource")))
                {
                    resManager.InitializeResources(this);
                }
            }
            catch (System.Exception ex)
            {
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error,
                    SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General,
                    ex.Message.ToString(), ModalWindowButtonTypes.Ok);
            }
        }

        // Retrieve additional internal naming container and assign them to their respective controls.
        private void InitializeK2TextBoxes()
        {
            this.k2txtZone.ContextBrowserButton = this.btnContext_k2txtZone;
        }

        // Load the data object.
        private void LoadData()
        {
            // Each access to Properties resolves the target again, so a DataObject with no zone
            // holder throws here on activation.
            this.chkWorkingHoursPage_DefaultZone.IsChecked = this.Properties.UseDefaultZone;
            this.k2txtZone.K2Field = this.Properties.Zone;
        }

        // Save the data object.
        private void SaveData()
        {
            // With the default zone chosen, the stored zone is replaced by an empty K2Field, so a
            // zone typed earlier is discarded; otherwise the text box's field is stored.
            this.Properties.UseDefaultZone = this.chkWorkingHoursPage_DefaultZone.IsChecked.Value;
            if (this.chkWorkingHoursPage_DefaultZone.IsChecked == false)
            {
                this.Properties.Zone = this.k2txtZone.K2Field;
            }
            else
            {
                this.Properties.Zone = new K2Field();
            } 
        }

        //Data Validation
        private bool ValidData()
        {
            bool retVal = true;

            // The zone checks apply only when IsChecked is exactly false; a null IsChecked skips
            // them, just as a checked box does.
            if (this.chkWorkingHoursPage_DefaultZone.IsChecked == false)
            {
                if (this.k2txtZone.IsEmpty)
                {
                    ShowK2Error(k2txtZone, Resource.errWorkingHoursPage_Zone);
                    retVal = false;
                }
                else
                {
                    // The two character checks run independently and do not stop at the first
                    // failure, so ShowK2Error may be called for both while retVal stays false; the
                    // fixed list also bans characters such as ';', ',', brackets, braces and the
                    // apostrophe.
                    if (this.k2txtZone.DesignTimeValue.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
                    {
                        ShowK2Error(k2txtZone, Resource.errWorkingHoursPage_ZoneContainsInvalidChar);
                        retVal = false;
                    }

                    if (this.k2txtZone.DesignTimeValue.IndexOfAny(new char[] { '\\', '|', '<', '>', '?', '/', ':', ';', '\"', '\'', '|', ',', '{', '[', '}', ']' }) > -1)
                    {
                        ShowK2Error(k2txtZone, Resource.errWorkingHoursPage_ZoneContainsInvalidChar);
                        retVal = false;
                    }
                }
            }
            return retVal;
        }

        //Enable/Disable - Zone
        private void chkWorkingHoursPage_DefaultZone_Checked(object sender, RoutedEventArgs e)
        {
            // Either control may still be null when the handler runs during InitializeComponent,
            // before every named field is connected; both take the inverse of the checkbox, so
            // choosing the default zone disables zone entry.
            if ((this.k2txtZone != null))
                this.k2txtZone.IsEnabled = (!this.chkWorkingHoursPage_DefaultZone.IsChecked.Value);

            if ((this.btnContext_k2txtZone != null))
                this.btnContext_k2txtZone.IsEnabled = (!this.chkWorkingHoursPage_DefaultZone.IsChecked.Value);
        }
        #endregion
    }
}
