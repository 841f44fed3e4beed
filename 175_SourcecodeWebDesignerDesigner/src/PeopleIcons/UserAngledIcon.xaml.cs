/*
 * Constructing the control loads its XAML drawing and binds each named shape field.
 */
namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    public partial class UserAngledIcon : System.Windows.Controls.UserControl {
        
        public UserAngledIcon() {
            InitializeComponent();
        }
    }
}
