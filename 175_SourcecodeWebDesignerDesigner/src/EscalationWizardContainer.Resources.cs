using System.Windows;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class EscalationWizardContainer
    {
        internal Storyboard ShowEscalateAfter
        {
            get { return (Storyboard)Resources["ShowEscalateAfter"]; }
        }
        internal Storyboard HideEscalateAfter
        {
            get { return (Storyboard)Resources["HideEscalateAfter"]; }
        }
        internal Storyboard ShowEscalateOn
        {
            get { return (Storyboard)Resources["ShowEscalateOn"]; }
        }
        internal Storyboard HideEscalateOn
        {
            get { return (Storyboard)Resources["HideEscalateOn"]; }
        }
    }
}
