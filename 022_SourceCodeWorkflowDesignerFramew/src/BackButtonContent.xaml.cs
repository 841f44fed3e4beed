using System.Windows.Controls;

namespace SourceCode.Workflow.DesignerFramework
{
    public partial class BackButtonContent : StackPanel
    {
        /// <summary>
        /// Builds the caption and arrow of the wizard's Back button, declared in BackButtonContent.xaml.
        /// </summary>
        public BackButtonContent()
        {
            InitializeComponent();
        }
    }
}
