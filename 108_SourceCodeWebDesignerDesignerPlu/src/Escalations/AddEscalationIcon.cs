using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.ActivityPopupIcons;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Escalations
{
    /// <summary>
    /// The icon the escalation wizard shows in its heading: the activity's escalations icon.
    /// </summary>
    public class AddEscalationIcon : UserControl
    {
        public AddEscalationIcon()
        {
            Content = new EscalationsIcon();
        }
    }
}
