using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.PeopleIcons
{
    /// <summary>
    /// The icon of a role in the look-in list.
    /// </summary>
    public partial class RoleIcon16 : UserControl
    {
        public RoleIcon16()
        {
            InitializeComponent();
        }
    }
}
