namespace SourceCode.Workflow.Design.Outcome {
    /// <summary>
    /// OutcomePropertyWizardDefinitionImage
    /// </summary>
    public partial class OutcomePropertyWizardDefinitionImage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OutcomePropertyWizardDefinitionImage"/> class.
        /// </summary>
        public OutcomePropertyWizardDefinitionImage()
        {
            // Builds the icon from its XAML; the control is blank if this call is removed.
            this.InitializeComponent();
        }
    }
}
