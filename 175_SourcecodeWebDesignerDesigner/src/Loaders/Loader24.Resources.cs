using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Loaders
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class Loader24
    {
        internal Storyboard Spin
        {
            get { return (Storyboard)Resources["Spin"]; }
        }
    }
}
