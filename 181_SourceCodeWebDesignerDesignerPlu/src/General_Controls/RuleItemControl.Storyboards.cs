using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    /// <summary>
    /// Silverlight gives each named resource of this view a field; WPF keeps them in Resources only,
    /// so these stand for those fields.
    /// </summary>
    public partial class RuleItemControl
    {
        internal Storyboard MouseEnterAnimation
        {
            get { return (Storyboard)Resources["MouseEnterAnimation"]; }
        }

        internal Storyboard MouseLeaveAnimation
        {
            get { return (Storyboard)Resources["MouseLeaveAnimation"]; }
        }
    }
}
