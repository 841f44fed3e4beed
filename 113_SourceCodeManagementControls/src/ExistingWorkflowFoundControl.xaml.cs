/*
 * WPF user control whose constructor only loads its XAML content; it holds no state or logic of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Interaction logic for ExistingWorkflowFoundControl.xaml
    /// </summary>
    public partial class ExistingWorkflowFoundControl : UserControl
    {
        public ExistingWorkflowFoundControl()
        {
            InitializeComponent();
        }
    }
}
