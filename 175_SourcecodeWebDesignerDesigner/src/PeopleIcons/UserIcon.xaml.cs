/*
 * Constructing the control loads its XAML shapes once into named fields.
 */
namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    public partial class UserIcon : System.Windows.Controls.UserControl {
        
        public UserIcon() {
            InitializeComponent();
        }
    }
}
