/*
 * A button whose hover animations can be started from code. While FixHighlight is true, Highlight
 * and UnHighlight start neither storyboard, which freezes its current look.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace Sourcecode.WebDesigner.Designer
{
    public partial class ActivityWhatButton : UserControl
    {
        public bool _fixHighlight = false;
        public bool FixHighlight
        {
            get { return _fixHighlight; }
            set { _fixHighlight = value; }
        }

        public ActivityWhatButton()
        {
            InitializeComponent();
        }

        internal void Highlight()
        {
            if (!_fixHighlight)
                MouseOverAnim.Begin();
        }

        internal void UnHighlight()
        {
            if (!_fixHighlight)
                MouseLeaveAnim.Begin();
        }
    }
}
