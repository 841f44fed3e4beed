/*
 * Code-behind for the WPF user control shown as the start-rule wizard's image; the constructor
 * loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.ProcessStartRule
{
    /// <summary>
    /// Interaction logic 
    /// </summary>

    public partial class ProcessStartRuleWizardImage : UserControl
    {
        public ProcessStartRuleWizardImage()
        {
            this.InitializeComponent();
        }
    }
}
