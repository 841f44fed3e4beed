using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
    /// <summary>
    /// Interaction logic for ConfigureFormParametersPage.xaml
    /// </summary>
    public partial class ConfigureFormParametersPage : ClientEventWizardPageBase
    {
        /// <summary>
        /// Tracks whether LoadData has run, so validation without a prior activation still has data
        /// to check.
        /// </summary>
        private bool _loaded;
        
        public ConfigureFormParametersPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureFormParametersPage" /> class.
        /// </summary>
        /// <param name="clientEventItem">The client event item.</param>
        /// <param name="formsWizard">The wizard.</param>
        internal ConfigureFormParametersPage(ClientEventItem clientEventItem, IFormsWizard formsWizard)
            : base(clientEventItem, formsWizard)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when [deactivate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            this.ParametersControl.SaveData();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Called when [activate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            this.ParametersControl.LoadData();
            this._loaded = true;
            return base.OnActivate();
        }

        protected override bool OnValidate()
        {
            // Validation can be requested before the page was ever shown; loading here keeps
            // Validate from checking an empty control.
            if (!this._loaded)
            {
                this.ParametersControl.LoadData();
            }

            // Base validation runs first; the control is only validated when it passes.
            return base.OnValidate() && this.ParametersControl.Validate();
        }
    }
}
