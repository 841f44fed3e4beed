using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class MinMaxButtonControl
    {
        internal Storyboard Max
        {
            get { return (Storyboard)Resources["Max"]; }
        }
        internal Storyboard Min
        {
            get { return (Storyboard)Resources["Min"]; }
        }
    }
}
