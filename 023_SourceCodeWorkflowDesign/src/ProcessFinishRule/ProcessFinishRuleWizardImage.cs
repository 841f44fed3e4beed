#pragma warning disable 1591

namespace SourceCode.Workflow.Design.ProcessFinishRule {
    /// <summary>
    /// ImageControl
    /// </summary>
    public partial class ProcessFinishRuleWizardImage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessFinishRuleWizardImage"/> class.
        /// </summary>
        public ProcessFinishRuleWizardImage()
        {
            // Loads the vector layout from the XAML; without this call the control renders empty
            // in the wizard.
            this.InitializeComponent();
        }

    }
}

#pragma warning restore 1591
