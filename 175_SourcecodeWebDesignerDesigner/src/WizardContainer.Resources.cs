/*
 * Typed accessors for the four storyboards in this view's Resources and the key frames inside
 * them, reached by fixed child and frame index. Each read repeats the dictionary lookup and the
 * casts. Where a storyboard's animation has start and stop frames, the start frame sits at index 0
 * and the stop frame at index 1. A change to the order of children or frames in the XAML must be
 * matched here.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view, and each named part of them, a field;
    /// WPF keeps them in Resources only, so these stand for those fields.
    /// </summary>
    public partial class WizardContainer
    {
        internal Storyboard OnRollOut
        {
            get { return (Storyboard)Resources["OnRollOut"]; }
        }

        /// <summary>
        /// RollOutStart and RollOutStop share child 0 of OnRollOut, so that animation needs two
        /// spline frames, at indices 0 and 1.
        /// </summary>
        internal SplineDoubleKeyFrame RollOutStart
        {
            get { return (SplineDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)OnRollOut.Children[0]).KeyFrames[0]; }
        }

        internal SplineDoubleKeyFrame RollOutStop
        {
            get { return (SplineDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)OnRollOut.Children[0]).KeyFrames[1]; }
        }

        internal Storyboard OnRollBack
        {
            get { return (Storyboard)Resources["OnRollBack"]; }
        }

        /// <summary>
        /// RollBackStart and RollBackStop mirror the roll-out pair: frames 0 and 1 of OnRollBack's
        /// first child.
        /// </summary>
        internal SplineDoubleKeyFrame RollBackStart
        {
            get { return (SplineDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)OnRollBack.Children[0]).KeyFrames[0]; }
        }

        internal SplineDoubleKeyFrame RollBackStop
        {
            get { return (SplineDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)OnRollBack.Children[0]).KeyFrames[1]; }
        }

        internal Storyboard SizeTo
        {
            get { return (Storyboard)Resources["SizeTo"]; }
        }

        internal SplineDoubleKeyFrame ResizeToHeight
        {
            // Height and width live in separate animations, children 0 and 1 of SizeTo, and each
            // takes only its first frame.
            get { return (SplineDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)SizeTo.Children[0]).KeyFrames[0]; }
        }

        internal SplineDoubleKeyFrame ResizeToWidth
        {
            get { return (SplineDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)SizeTo.Children[1]).KeyFrames[0]; }
        }

        internal Storyboard PositionTo
        {
            get { return (Storyboard)Resources["PositionTo"]; }
        }

        /// <summary>
        /// PositionTo has two animations with two easing frames each. Child 0 holds the X-named
        /// pair and child 1 the Y-named pair, with the "From" frame at index 0 and the "To" frame
        /// at index 1.
        /// </summary>
        internal EasingDoubleKeyFrame PositionFromX
        {
            get { return (EasingDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)PositionTo.Children[0]).KeyFrames[0]; }
        }

        internal EasingDoubleKeyFrame PositionToX
        {
            get { return (EasingDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)PositionTo.Children[0]).KeyFrames[1]; }
        }

        internal EasingDoubleKeyFrame PositionFromY
        {
            get { return (EasingDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)PositionTo.Children[1]).KeyFrames[0]; }
        }

        internal EasingDoubleKeyFrame PositionToY
        {
            get { return (EasingDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)PositionTo.Children[1]).KeyFrames[1]; }
        }
    }
}
