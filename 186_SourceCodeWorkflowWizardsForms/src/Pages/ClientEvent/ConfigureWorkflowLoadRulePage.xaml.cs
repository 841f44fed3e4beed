using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
    /// <summary>
    /// Interaction logic for ConfigureWorkflowLoadRulePage.xaml
    /// </summary>
    public partial class ConfigureWorkflowLoadRulePage : ClientEventWizardPageBase
    {
        public ConfigureWorkflowLoadRulePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureWorkflowLoadRulePage" /> class.
        /// </summary>
        /// <param name="clientEventItem">The client event item.</param>
        /// <param name="formsWizard">The wizard.</param>
        internal ConfigureWorkflowLoadRulePage(ClientEventItem clientEventItem, IFormsWizard formsWizard)
            : base(clientEventItem, formsWizard)
        {
            InitializeComponent();
        }

        #region Internal
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigureWorkflowLoadRulePage"/> is activated.
        /// </summary>
        /// <value><c>true</c> if activated; otherwise, <c>false</c>.</value>
        internal bool Activated { get; set; }

       /// <summary>
       /// Activates this instance.
       /// </summary>
        internal void Activate()
        {
            // Unlike the actions page, this does not set Activated.
            this.RuleActionsControl.LoadData();
        }

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        internal void Deactivate()
        {
            this.RuleActionsControl.SaveData();
        }

        /// <summary>
        /// Called when [activate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            this.Activate();
            return base.OnActivate();
        }

        /// <summary>
        /// Called when [deactivate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            this.Deactivate();
            return base.OnDeactivate();
        }
        #endregion

        protected override bool OnValidate()
        {
            // Control validation short-circuits, so base validation runs only when the rules are
            // valid.
            return this.RuleActionsControl.Validate() && base.OnValidate();
        }
    }
}
