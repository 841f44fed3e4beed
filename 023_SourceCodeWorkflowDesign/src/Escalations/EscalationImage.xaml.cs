/*
 * WPF user control code-behind whose constructor only calls InitializeComponent to build the
 * control from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.Escalations
{
    /// <summary>
    /// Interaction logic for EscalationImage.xaml
    /// </summary>
    public partial class  EscalationImage : UserControl
    {
        public EscalationImage()
        {
            this.InitializeComponent();
        }
    }
}
