using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class ActivityWhoControl
    {
        internal Storyboard OnSearchDown
        {
            get { return (Storyboard)Resources["OnSearchDown"]; }
        }
        internal Storyboard OnSearchBack
        {
            get { return (Storyboard)Resources["OnSearchBack"]; }
        }
        internal Storyboard OnRollOut
        {
            get { return (Storyboard)Resources["OnRollOut"]; }
        }
        internal Storyboard OnRollBack
        {
            get { return (Storyboard)Resources["OnRollBack"]; }
        }
    }
}
