/*
 * Creating the control loads its XAML canvas and paths into named fields.
 */
namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    public partial class RuntimeUserIcon : System.Windows.Controls.UserControl {
        
        public RuntimeUserIcon() {
            InitializeComponent();
        }
    }
}
