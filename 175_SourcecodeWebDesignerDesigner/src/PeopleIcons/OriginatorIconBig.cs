using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.PeopleIcons
{
    /// <summary>
    /// The icon of the originator as a step's destination.
    /// </summary>
    public partial class OriginatorIconBig : UserControl
    {
        public OriginatorIconBig()
        {
            InitializeComponent();
        }
    }
}
