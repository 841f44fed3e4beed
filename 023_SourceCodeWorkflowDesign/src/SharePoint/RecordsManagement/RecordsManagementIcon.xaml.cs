using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
    /// <summary>
    /// Interaction logic for RecordsManagementIcon.xaml
    /// </summary>
    public partial class RecordsManagementIcon : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecordsManagementIcon"/> class.
        /// </summary>
        public RecordsManagementIcon()
        {
            // Builds the icon's visual tree from the XAML markup.
            InitializeComponent();
        }
    }
}
