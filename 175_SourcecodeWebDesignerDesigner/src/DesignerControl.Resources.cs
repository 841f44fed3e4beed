using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view, and each named part of them, a field;
    /// WPF keeps them in Resources only, so these stand for those fields.
    /// </summary>
    public partial class DesignerControl
    {
        internal Storyboard ZoomTo
        {
            get { return (Storyboard)Resources["ZoomTo"]; }
        }

        internal DoubleAnimationUsingKeyFrames ZoomToX
        {
            get { return ((DoubleAnimationUsingKeyFrames)ZoomTo.Children[0]); }
        }

        internal DoubleAnimationUsingKeyFrames ZoomToY
        {
            get { return ((DoubleAnimationUsingKeyFrames)ZoomTo.Children[1]); }
        }
    }
}
