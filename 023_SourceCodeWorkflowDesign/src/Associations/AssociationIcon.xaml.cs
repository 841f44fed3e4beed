using System.Windows.Controls;

namespace SourceCode.Workflow.Design.Associations
{
    /// <summary>
    /// Interaction logic for AssociationIcon.xaml
    /// </summary>
    public partial class AssociationIcon : UserControl
    {
        /// <summary>
        /// Loads the icon's XAML; the control has no logic of its own.
        /// </summary>
        public AssociationIcon()
        {
            InitializeComponent();
        }
    }
}
