/*
 * Loads the icon's XAML shapes, then starts the control collapsed.
 */
namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    public partial class UserErrorIconBig : System.Windows.Controls.UserControl {
        
        public UserErrorIconBig() {
            InitializeComponent();
            // A collapsed control takes no layout space until set Visible again.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
