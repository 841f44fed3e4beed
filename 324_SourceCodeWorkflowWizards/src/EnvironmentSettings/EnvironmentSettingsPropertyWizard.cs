using SourceCode.Framework;
using SourceCode.Configuration;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Authoring;
using System.Windows.Markup;

namespace SourceCode.Workflow.Wizards.EnvironmentSettings
{
    /// <summary>
    /// The host finds this wizard by this configuration name, so changing the value detaches
    /// existing configurations.
    /// </summary>
    [ConfigurationName("F5FC2685-250D-4092-B81B-43A34A795C11")]
    public class EnvironmentSettingsPropertyWizard : PropertyWizard
    {
        #region Fields

        private EnvironmentSettingsPropertyWizardDefinition _EnvironmentSettingsPropertyWizardDefinition;
        private SourceCode.Workflow.Authoring.Process _Process;
        
        #endregion
        #region Constructors

        /// <summary>
        /// Creates a new instance of the EnvironmentSettingsPropertyWizard type in its default configuration.
        /// </summary>
        public EnvironmentSettingsPropertyWizard()
            : base()
        {
            // The typed field and the base Definition must point to the same object; every
            // assignment sets both.
            _EnvironmentSettingsPropertyWizardDefinition = new EnvironmentSettingsPropertyWizardDefinition();
            this.Definition = _EnvironmentSettingsPropertyWizardDefinition;
        }

        #endregion

        #region EnvironmentSettingsPropertyDefinition

        /// <summary>
        /// Gets or sets the definition of the PropertyWizard.
        /// </summary>
        public EnvironmentSettingsPropertyWizardDefinition _EnvironmentSettingsPropertyDefinition
        {
            get 
            {
                return _EnvironmentSettingsPropertyWizardDefinition; 
            }

            // Setting this keeps the base Definition in step with the typed field.
            set 
            {
                _EnvironmentSettingsPropertyWizardDefinition = value;
                this.Definition = _EnvironmentSettingsPropertyWizardDefinition;
            }
        }

        #endregion

        #region PropertyWizard Implementation

        /// <summary>
        /// Called by the designer host to initialize the PropertyWizard for general use.
        /// </summary>
        /// <param name="e"></param>
        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);

            // Only when the field is null and the parent is a process is the typed definition
            // recovered from the base Definition, keeping values set before.
            if (e != null
                && e.Parent is SourceCode.Workflow.Authoring.Process
                && _EnvironmentSettingsPropertyWizardDefinition == null)
            {
                //Set the Definition so that the values previously set can be used thereafter.
                _EnvironmentSettingsPropertyWizardDefinition = this.Definition as EnvironmentSettingsPropertyWizardDefinition;
            }
        }

        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        #endregion

    }
}
