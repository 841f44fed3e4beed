using System.Windows.Controls;

namespace SourceCode.Workflow.DesignerFramework
{
    public partial class NextButtonContent : StackPanel
    {
        /// <summary>
        /// Builds the caption and arrow of the wizard's Next button, declared in NextButtonContent.xaml.
        /// </summary>
        public NextButtonContent()
        {
            InitializeComponent();
        }
    }
}
