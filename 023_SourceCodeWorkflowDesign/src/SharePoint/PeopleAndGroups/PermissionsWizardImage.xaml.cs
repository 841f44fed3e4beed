/*
 * Code-behind for a WPF user control whose constructor only builds its XAML-declared content with
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
    public partial class PermissionsWizardImage : UserControl
    {
        public PermissionsWizardImage()
        {
            InitializeComponent();
        }
    }
}
