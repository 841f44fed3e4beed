using System.Windows.Controls;

namespace SourceCode.Workflow.DesignerFramework
{
    public partial class WarningImage : Grid
    {
        /// <summary>
        /// Builds the 48x48 warning icon that is declared in WarningImage.xaml.
        /// </summary>
        public WarningImage()
        {
            InitializeComponent();
        }
    }
}
