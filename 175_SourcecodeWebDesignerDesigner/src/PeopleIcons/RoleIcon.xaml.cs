/*
 * Constructing the control loads its XAML shapes through the once-only InitializeComponent.
 */
namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    public partial class RoleIcon : System.Windows.Controls.UserControl {
        
        public RoleIcon() {
            InitializeComponent();
        }
    }
}
