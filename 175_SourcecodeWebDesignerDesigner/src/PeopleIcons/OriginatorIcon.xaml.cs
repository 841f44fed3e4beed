/*
 * Constructing the control loads its XAML drawing once and binds its named shapes.
 */
namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    public partial class OriginatorIcon : System.Windows.Controls.UserControl {
        
        public OriginatorIcon() {
            InitializeComponent();
        }
    }
}
