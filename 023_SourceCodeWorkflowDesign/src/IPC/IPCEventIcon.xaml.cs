/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Design.IPC
{
    public partial class IPCEventIcon : UserControl
    {
        public IPCEventIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
