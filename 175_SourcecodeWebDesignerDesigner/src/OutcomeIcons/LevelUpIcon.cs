using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    /// <summary>
    /// The icon of an outcome that links to a step above, on the same level.
    /// </summary>
    public partial class LevelUpIcon : UserControl
    {
        public LevelUpIcon()
        {
            InitializeComponent();
        }
    }
}
