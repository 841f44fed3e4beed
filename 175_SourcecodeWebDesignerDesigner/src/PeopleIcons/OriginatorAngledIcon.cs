/*
 * User control with no behaviour of its own beyond building its declared content.
 */
using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.PeopleIcons
{
    public partial class OriginatorAngledIcon : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first, or the control has no visual children.
        /// </summary>
        public OriginatorAngledIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
