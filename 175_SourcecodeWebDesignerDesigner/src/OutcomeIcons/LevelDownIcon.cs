using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    /// <summary>
    /// The icon of an outcome that links to a step below, on the same level.
    /// </summary>
    public partial class LevelDownIcon : UserControl
    {
        public LevelDownIcon()
        {
            InitializeComponent();
        }
    }
}
