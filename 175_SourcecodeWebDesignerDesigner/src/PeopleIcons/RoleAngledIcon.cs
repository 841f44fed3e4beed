/*
 * User control that adds no behaviour and just builds its declared content.
 */
using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.PeopleIcons
{
    public partial class RoleAngledIcon : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first, or the control stays empty.
        /// </summary>
        public RoleAngledIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
