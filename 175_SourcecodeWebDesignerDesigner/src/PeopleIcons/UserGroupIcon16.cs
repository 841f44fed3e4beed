/*
 * User control that adds no behaviour and just builds its declared content.
 */
using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.PeopleIcons
{
    public partial class UserGroupIcon16 : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first, or the control stays empty.
        /// </summary>
        public UserGroupIcon16()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
