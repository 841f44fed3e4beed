/*
 * Renders the server markup for a background image property dialog. The markup is a dialog panel
 * that carries two text attributes for client script and wraps an empty content panel with
 * properties-dialog behavior. The constructor registers the embedded client script path under the
 * config name.
 */
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Properties;
using SourceCode.Forms.Web.Controls;

namespace SourceCode.Forms.Controls.Web.PropertyConfigs
{
    public sealed class BackgroundImagePropertyConfig : PropertyConfigurationBase
    {
        public BackgroundImagePropertyConfig()
        {
            CodePaths.Add("BackgroundImagePropertyConfig", "SourceCode.Forms.Controls.Web.PropertyConfigs.JS.BackgroundImagePropertyConfig.js");
            Name = "BackgroundImagePropertyConfig";
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            PanelInternal dialogPanel = new PanelInternal();
            dialogPanel.ControlID = "imagePropertyConfig_dialogPanel";
            // Both strings come from ImagePropertyConfig rather than from a member of this class.
            dialogPanel.Attributes.Add("selectImageTitle", ImagePropertyConfig.SelectImageTitle);
            dialogPanel.Attributes.Add("itemSelectedValidation", ImagePropertyConfig.ItemSelectedValidation);

            SourceCode.Forms.Web.Controls.Panel contentPanel = new Panel();
            contentPanel.ID = "imagePropertyConfig_contentPanel";
			contentPanel.Behavior = Panel.Behaviors.PropertiesDialog;

            dialogPanel.Controls.Add(contentPanel);
            // Only the dialog panel is rendered directly; the content panel reaches the output as
            // its child.
            dialogPanel.RenderControl(writer);
        }
    }
}
