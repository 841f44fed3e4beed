/*
 * Typed accessors into the control's Resources. Each accessor looks its storyboard up by key on
 * every read, then casts down to a child animation and a key frame chosen by fixed position. The
 * accessors therefore depend on the XAML keeping each key, its child order and its frame order. A
 * renamed key or a reordered child either fails the cast at run time or points the accessor at the
 * wrong part.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view, and each named part of them, a field;
    /// WPF keeps them in Resources only, so these stand for those fields.
    /// </summary>
    public partial class LineControl
    {
        /// <summary>
        /// The storyboard is fetched from Resources on each read rather than stored, so it is
        /// always the instance the dictionary currently holds.
        /// </summary>
        internal Storyboard Fade
        {
            get { return (Storyboard)Resources["Fade"]; }
        }

        internal DoubleAnimationUsingKeyFrames FadeOpacity
        {
            // Only child 0 is reached. Fade must keep a DoubleAnimationUsingKeyFrames as its first
            // child, or this cast throws.
            get { return ((DoubleAnimationUsingKeyFrames)Fade.Children[0]); }
        }

        internal Storyboard HighlightAnim
        {
            get { return (Storyboard)Resources["HighlightAnim"]; }
        }

        internal EasingColorKeyFrame HighlightInnerStroke
        {
            // The six Highlight accessors each take key frame 0 of one
            // ColorAnimationUsingKeyFrames child, using children 0 to 5 in that order.
            // HighlightAnim must hold at least six color animations, each with one or more frames.
            get { return (EasingColorKeyFrame)((ColorAnimationUsingKeyFrames)HighlightAnim.Children[0]).KeyFrames[0]; }
        }

        internal EasingColorKeyFrame HighlightOuterStroke
        {
            get { return (EasingColorKeyFrame)((ColorAnimationUsingKeyFrames)HighlightAnim.Children[1]).KeyFrames[0]; }
        }

        internal EasingColorKeyFrame HighlightText
        {
            get { return (EasingColorKeyFrame)((ColorAnimationUsingKeyFrames)HighlightAnim.Children[2]).KeyFrames[0]; }
        }

        internal EasingColorKeyFrame HighlightArrow1
        {
            get { return (EasingColorKeyFrame)((ColorAnimationUsingKeyFrames)HighlightAnim.Children[3]).KeyFrames[0]; }
        }

        internal EasingColorKeyFrame HighlightArrow2
        {
            get { return (EasingColorKeyFrame)((ColorAnimationUsingKeyFrames)HighlightAnim.Children[4]).KeyFrames[0]; }
        }

        internal EasingColorKeyFrame HighlightArrow3
        {
            get { return (EasingColorKeyFrame)((ColorAnimationUsingKeyFrames)HighlightAnim.Children[5]).KeyFrames[0]; }
        }

        internal Storyboard OpacityFadeAnim
        {
            get { return (Storyboard)Resources["OpacityFadeAnim"]; }
        }

        internal EasingDoubleKeyFrame OpacityFadeTarget
        {
            // The Value of this frame is the value that OpacityFadeAnim's first animation reaches
            // at that frame.
            get { return (EasingDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)OpacityFadeAnim.Children[0]).KeyFrames[0]; }
        }
    }
}
