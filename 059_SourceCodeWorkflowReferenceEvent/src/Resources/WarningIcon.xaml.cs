using System.Windows.Controls;

namespace SourceCode.Workflow.ReferenceEvent.Resources
{
    /// <summary>
    /// Interaction logic for WarningIcon.xaml
    /// </summary>
    public partial class WarningIcon
    {
        public WarningIcon()
        {
            InitializeComponent();
        }
    }
}
