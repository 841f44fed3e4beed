using System.Windows.Controls;

namespace SourceCode.MigrationTool.UserControls
{
    /// <summary>
    /// The home page: one action section for scanning and one for migrating.
    /// </summary>
    public partial class Home : UserControl
    {
        public Home()
        {
            InitializeComponent();
        }
    }
}
