using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class TaskGroupControl
    {
        internal Storyboard Collapse
        {
            get { return (Storyboard)Resources["Collapse"]; }
        }
        internal Storyboard Expand
        {
            get { return (Storyboard)Resources["Expand"]; }
        }
        internal Storyboard Select
        {
            get { return (Storyboard)Resources["Select"]; }
        }
        internal Storyboard DeSelect
        {
            get { return (Storyboard)Resources["DeSelect"]; }
        }
    }
}
