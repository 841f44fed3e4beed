/*
 * Code-behind for the SmartObjectEventIcon user control; the constructor only calls
 * InitializeComponent to build the control from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.SmartObjects
{
    /// <summary>
    /// Interaction logic for SmartObjectEventIcon.xaml
    /// </summary>
    public partial class SmartObjectEventIcon : UserControl
    {
        public SmartObjectEventIcon()
        {
            this.InitializeComponent();
        }
    }
}
