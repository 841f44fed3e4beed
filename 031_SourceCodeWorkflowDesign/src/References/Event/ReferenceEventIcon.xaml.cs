/*
 * Code-behind for the ReferenceEventIcon XAML control, used as ReferenceEvent's image; the
 * constructor only loads the markup.
 */
using System.Windows.Controls;
using System.Windows;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.References.Event
{
    /// <summary>
    /// Interaction logic for ReferenceEventIcon.xaml
    /// </summary>
    public partial class ReferenceEventIcon : UserControl
    {
        public ReferenceEventIcon()
        {
            InitializeComponent();
        }
    }
}
