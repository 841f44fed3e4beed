/*
 * A wizard page whose title bar shows the name passed to the constructor; its layout comes from
 * the XAML that InitializeComponent loads.
 */
using System.Windows.Controls;
using System.Windows;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// Interaction logic for WizardHeading.xaml
    /// </summary>
    public partial class WizardHeading : WizardPage
    {
        public WizardHeading(string name)
        {
            InitializeComponent();

            TitleBarContent = name;
        }
    }
}
