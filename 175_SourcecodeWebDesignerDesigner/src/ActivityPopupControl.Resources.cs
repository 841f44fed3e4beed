using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class ActivityPopupControl
    {
        internal Storyboard RollOut
        {
            get { return (Storyboard)Resources["RollOut"]; }
        }
        internal Storyboard RollBack
        {
            get { return (Storyboard)Resources["RollBack"]; }
        }
        internal Storyboard HideEscalations
        {
            get { return (Storyboard)Resources["HideEscalations"]; }
        }
    }
}
