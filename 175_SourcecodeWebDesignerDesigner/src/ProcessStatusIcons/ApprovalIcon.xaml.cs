/*
 * Code-behind for a WPF user control whose content comes from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.ProcessStatusIcons
{
    public partial class ApprovalIcon : UserControl
    {
        /// <summary>
        /// InitializeComponent loads that markup, so the control is empty until it runs.
        /// </summary>
        public ApprovalIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
