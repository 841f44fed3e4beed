// Stand-in (see the project file): the toolkit's content control that applies a layout transform
// to its content (WPF lays out transforms itself, so it hands on to LayoutTransform).
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class LayoutTransformer : ContentControl
    {
        public Transform LayoutTransform
        {
            get { return base.LayoutTransform; }
            set { base.LayoutTransform = value; }
        }
    }
}
