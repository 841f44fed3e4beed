/*
 * Code-behind for a WPF user control whose content comes from its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process
{
    public partial class ProcessClientEventImage : UserControl
    {
        public ProcessClientEventImage()
        {
            InitializeComponent();
        }
    }
}
