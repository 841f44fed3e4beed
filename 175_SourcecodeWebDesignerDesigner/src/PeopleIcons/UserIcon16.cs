/*
 * User control that adds no behaviour and just builds its declared content.
 */
using System.Windows.Controls;
namespace Sourcecode.WebDesigner.Designer.PeopleIcons
{
    public partial class UserIcon16 : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first, or the control stays empty.
        /// </summary>
        public UserIcon16()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
