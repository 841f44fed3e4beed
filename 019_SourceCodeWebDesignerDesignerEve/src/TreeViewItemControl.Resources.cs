using System.Windows;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class TreeViewItemControl
    {
        internal Storyboard Collapse
        {
            get { return (Storyboard)Resources["Collapse"]; }
        }
        internal Storyboard Expand
        {
            get { return (Storyboard)Resources["Expand"]; }
        }
    }
}
