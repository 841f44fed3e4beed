using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class TextBoxControl
    {
        internal Storyboard MouseOverAnim
        {
            get { return (Storyboard)Resources["MouseOverAnim"]; }
        }
        internal Storyboard MouseLeaveAnim
        {
            get { return (Storyboard)Resources["MouseLeaveAnim"]; }
        }
    }
}
