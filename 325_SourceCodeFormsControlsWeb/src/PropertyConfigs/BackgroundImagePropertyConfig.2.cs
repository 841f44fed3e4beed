using System.Web.UI;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Controls.Web.Properties;
namespace SourceCode.Forms.Controls.Web.PropertyConfigs
{
    /// <summary>
    /// This class is a 'Property Configuration Control', used to display the picker dialog for user to select the image for background-image styling property
    /// </summary>
    public sealed class BackgroundImagePropertyConfig : PropertyConfigurationBase
    {

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public BackgroundImagePropertyConfig()
        {
            // Key and embedded path of the picker's client script.
            CodePaths.Add("BackgroundImagePropertyConfig", "SourceCode.Forms.Controls.Web.PropertyConfigs.JS.BackgroundImagePropertyConfig.js");
            Name = "BackgroundImagePropertyConfig";
        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// This is a basic HTML for the propertyConfig with the script that will get attached to the control declaration in HTML
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Dialog
            PanelInternal configPanel = new PanelInternal
            {
                ControlID = "imagePropertyConfig_dialogPanel" // Panel needs to be first to provide caller with IDs.
            };
            // Dialog title and validation message are emitted as attributes on the dialog panel.
            configPanel.Attributes.Add("selectImageTitle", ImagePropertyConfig.SelectImageTitle);
            configPanel.Attributes.Add("itemSelectedValidation", ImagePropertyConfig.ItemSelectedValidation);

            // Its ID follows the dialog panel's pattern: "imagePropertyConfig_" plus a role.
            SourceCode.Forms.Web.Controls.Panel objectBrowserPanel =
               new SourceCode.Forms.Web.Controls.Panel
               {
                   ID = "imagePropertyConfig_contentPanel",
                   Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Vertical
               };
            configPanel.Controls.Add(objectBrowserPanel);

            // base.RenderControl is not called, so only this dialog markup is written.
            configPanel.RenderControl(writer);
        }
        #endregion Methods
    }

}
