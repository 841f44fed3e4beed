using System.Linq;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.ActivityIcons
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class DropZoneButton
    {
        internal Storyboard MouseLeaveAnim
        {
            get { return (Storyboard)Resources["MouseLeaveAnim"]; }
        }

        internal Storyboard MouseOverAnim
        {
            get { return (Storyboard)Resources["MouseOverAnim"]; }
        }
    }
}
