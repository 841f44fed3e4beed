using System.Windows.Controls;
using System.Windows;

using Sourcecode.WebDesigner.Designer;
namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// A control for moving a line in the Outcomes Wizard
    /// </summary>
    public partial class LineMoveControl : UserControl
    {       
        /// <summary>
        /// A drag label; its XAML makes it ignore hit testing so it never blocks drops beneath it.
        /// </summary>
        public LineMoveControl(string text)
        {
            InitializeComponent(); 

            // Text of line that is moving
            Text.Text = text;


        }
    }
}
