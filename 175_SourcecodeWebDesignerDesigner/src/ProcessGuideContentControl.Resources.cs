using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view, and each named part of them, a field;
    /// WPF keeps them in Resources only, so these stand for those fields.
    /// </summary>
    public partial class ProcessGuideContentControl
    {
        internal Storyboard NewCollapse
        {
            get { return (Storyboard)Resources["NewCollapse"]; }
        }

        internal Storyboard NewExpand
        {
            get { return (Storyboard)Resources["NewExpand"]; }
        }

        internal SplineDoubleKeyFrame TargetExpandWidth
        {
            get { return (SplineDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)NewExpand.Children[0]).KeyFrames[0]; }
        }
    }
}
