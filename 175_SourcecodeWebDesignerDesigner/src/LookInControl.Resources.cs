using System.Linq;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class LookInControl
    {
        internal Storyboard OnRollBack
        {
            get { return (Storyboard)Resources["OnRollBack"]; }
        }

        internal Storyboard OnRollOut
        {
            get { return (Storyboard)Resources["OnRollOut"]; }
        }
    }
}
