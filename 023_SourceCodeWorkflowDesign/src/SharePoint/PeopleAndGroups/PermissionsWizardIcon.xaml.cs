/*
 * Code-behind for a WPF user control; the constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
    public partial class PermissionsWizardIcon : UserControl
    {
        public PermissionsWizardIcon()
        {
            InitializeComponent();
        }
    }
}
