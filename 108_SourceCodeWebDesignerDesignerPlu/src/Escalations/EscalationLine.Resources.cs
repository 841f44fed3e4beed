using System.Windows;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Escalations
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class EscalationLine
    {
        internal Storyboard ShowHover
        {
            get { return (Storyboard)Resources["ShowHover"]; }
        }
        internal Storyboard HideHover
        {
            get { return (Storyboard)Resources["HideHover"]; }
        }
    }
}
