/*
 * Renders the picture control's property configuration dialog as one dialog panel that contains a
 * drawer-style content panel. The constructor registers a script and a stylesheet under the key
 * "PictureConfig" and sets the configuration name. RenderControl attaches two localized strings as
 * attributes and writes the whole panel tree to the writer in one call.
 */
namespace SourceCode.Forms.Controls.Web.PropertyConfiguration
{
    using System.Web.UI;

    using SourceCode.Forms.Controls.Web.Shared;
    using SourceCode.Forms.Web.Controls;

    /// <summary>
    /// The Picture Property Configuration.
    /// </summary>
    public sealed class PicturePropertyConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PicturePropertyConfig"/> class.
        /// </summary>
        public PicturePropertyConfig()
        {
            this.CodePaths.Add("PictureConfig", "SourceCode.Forms.Controls.Web.Picture.PropertyConfiguration.JS.PicturePropertyConfig.js");
            this.FormattingPaths.Add("PictureConfig", "SourceCode.Forms.Controls.Web.Picture.PropertyConfiguration.CSS.PicturePropertyConfig.css");
            this.Name = "Picture";
        }

        /// <summary>
        /// Renders the control.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // The title and validation texts come from the ImagePropertyConfig resource table and
            // sit as attributes on the outer panel. The inner drawer panel gets no content here.
            PanelInternal dialogPanel = new PanelInternal() { ControlID = "imagePropertyConfig_dialogPanel" };
            dialogPanel.Attributes.Add("selectImageTitle", Properties.ImagePropertyConfig.SelectImageTitle);
            dialogPanel.Attributes.Add("itemSelectedValidation", Properties.ImagePropertyConfig.ItemSelectedValidation);

            Panel contentPanel = new Panel() { ID = "imagePropertyConfig_contentPanel", Behavior = Panel.Behaviors.DrawerWizard };

            dialogPanel.Controls.Add(contentPanel);
            dialogPanel.RenderControl(writer);
        }
    }
}
