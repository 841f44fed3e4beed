#pragma warning disable 1591

namespace SourceCode.Workflow.Design.Outcome {
    /// <summary>
    /// Defines a Succeeding Rule image
    /// </summary>
    public partial class SucceedingRuleImage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SucceedingRuleImage"/> class.
        /// </summary>
        public SucceedingRuleImage()
        {
            // Creates the rule image from its XAML; without it nothing is drawn.
            this.InitializeComponent();
        }
    }
}
#pragma warning restore 1591
