using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.PeopleIcons
{
    /// <summary>
    /// The icon of a user chosen at run time as a step's destination.
    /// </summary>
    public partial class RuntimeUserIconBig : UserControl
    {
        public RuntimeUserIconBig()
        {
            InitializeComponent();
        }
    }
}
