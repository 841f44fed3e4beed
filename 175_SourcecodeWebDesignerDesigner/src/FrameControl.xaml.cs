using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class FrameControl : UserControl
    {
        public FrameControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Caption shown over the top border of the frame.
        /// </summary>
        public string Text
        {
            get { return Caption.Text; }
            set { Caption.Text = value; }
        }
    }
}
