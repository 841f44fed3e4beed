using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath
{
    /// <summary>
    /// Represents a header separator control.
    /// </summary>
    public class HeaderSeperatorControl : Control
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public HeaderSeperatorControl()
        {
            // Points the control at the default style keyed to this type, which supplies its
            // template.
            DefaultStyleKey = typeof(HeaderSeperatorControl);           
        }
    }
}
