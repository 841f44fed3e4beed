using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class LookInDropDownButton
    {
        internal Storyboard MouseOverAnimation
        {
            get { return (Storyboard)Resources["MouseOverAnimation"]; }
        }
        internal Storyboard MouseLeaveAnimation
        {
            get { return (Storyboard)Resources["MouseLeaveAnimation"]; }
        }
        internal Storyboard OnClickAnimation
        {
            get { return (Storyboard)Resources["OnClickAnimation"]; }
        }
        internal Storyboard ClickElseAnimation
        {
            get { return (Storyboard)Resources["ClickElseAnimation"]; }
        }
    }
}
