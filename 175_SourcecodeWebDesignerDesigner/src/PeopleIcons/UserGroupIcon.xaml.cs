/*
 * Creating the control loads its XAML drawing once and binds its named canvases.
 */
namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    public partial class UserGroupIcon : System.Windows.Controls.UserControl {
        
        public UserGroupIcon() {
            InitializeComponent();
        }
    }
}
