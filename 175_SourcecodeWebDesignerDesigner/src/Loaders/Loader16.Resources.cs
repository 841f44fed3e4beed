using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Loaders
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class Loader16
    {
        internal Storyboard loader_16
        {
            get { return (Storyboard)Resources["loader_16"]; }
        }
    }
}
