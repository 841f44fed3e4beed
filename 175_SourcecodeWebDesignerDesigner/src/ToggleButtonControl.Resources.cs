using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class ToggleButtonControl
    {
        internal Style comboToggleStyle
        {
            get { return (Style)Resources["comboToggleStyle"]; }
        }
    }
}
