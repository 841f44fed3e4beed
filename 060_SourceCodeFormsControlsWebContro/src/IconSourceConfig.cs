/*
 * Renders the tree icon configuration area. It builds a panel with a fixed control id and CSS
 * classes, attaches three localized strings from the Tree resources as attributes, and adds it as
 * a child control before the base render runs.
 */
using System.Web;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public class IconSourceConfig : SourceCode.Forms.Controls.Web.Shared.PropertyConfigurationBase
    {
        public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
        {
            var panel = new SourceCode.Forms.Controls.Web.PanelInternal();
            panel.ControlID = "SFTreeIconConfig";
            panel.Attributes.Add("class", "wrapper sfc-treview-icon-config");
            panel.Attributes.Add("locSelectSmartObjectHeader", Tree.HeaderSelectSmartObject);
            panel.Attributes.Add("locWarningSOHasNoImageProperties", Tree.WarningSOHasNoImageProperties);
            panel.Attributes.Add("locErrorNoListMethod", Tree.ErrorNoListMethod);

            // The panel has to be among the child controls before base.RenderControl is called.
            this.Controls.Add(panel);
            base.RenderControl(writer);
        }
    }
}
