/*
 * Constructing the control loads its XAML groups and paths into named fields.
 */
namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    public partial class UserGroupAngledIcon : System.Windows.Controls.UserControl {
        
        public UserGroupAngledIcon() {
            InitializeComponent();
        }
    }
}
