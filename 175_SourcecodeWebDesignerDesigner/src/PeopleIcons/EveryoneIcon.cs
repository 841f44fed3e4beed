using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.PeopleIcons
{
    /// <summary>
    /// The icon of the everyone entry of the people search.
    /// </summary>
    public partial class EveryoneIcon : UserControl
    {
        public EveryoneIcon()
        {
            InitializeComponent();
        }
    }
}
