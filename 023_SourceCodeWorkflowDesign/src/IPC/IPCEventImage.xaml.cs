/*
 * Code-behind for a user control whose constructor only builds its XAML-declared visual tree
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Design.IPC
{
    public partial class IPCEventImage : UserControl
    {
        public IPCEventImage()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
