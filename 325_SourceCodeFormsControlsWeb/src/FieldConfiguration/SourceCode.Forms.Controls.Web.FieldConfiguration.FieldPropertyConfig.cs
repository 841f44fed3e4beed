// ReSharper disable CheckNamespace

namespace SourceCode.Forms.Controls.Web.FieldConfiguration
{
    using System.Web.UI;
    using SourceCode.Forms.Controls.Web.Shared;
    using SourceCode.Forms.Controls.Web.Utilities;

    /// <summary>
    /// Represents a PropertyConfiguration component for the Field control.
    /// </summary>
    public class FieldPropertyConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FieldPropertyConfig"/> class.
        /// </summary>
        public FieldPropertyConfig()
        {
            // Paths are given as "key:resource" pairs and split by the helper; the key
            // "FieldConfig" is shared by the script and the stylesheet.
            ControlHelper.HandleExtraPaths(
                this,
                new[]
                {
                    "FieldConfig:SourceCode.Forms.Controls.Web.FieldConfiguration.JS.FieldPropertyConfig.js"
                },
                new[]
                {
                    "FieldConfig:SourceCode.Forms.Controls.Web.FieldConfiguration.CSS.FieldPropertyConfig.css"
                });

            Name = "Field";
        }

        /// <summary>
        /// Acts as a quasi-constructor for the class.
        /// </summary>
        /// <param name="writer">Writer which the output is rendered to.</param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Only an empty wrapper is rendered on the server, and all field configuration markup
            // is built inside it on the client.
            PanelInternal wrapperPanel = new PanelInternal { ControlID = "fieldPropertyConfigWrapper" };
            wrapperPanel.RenderControl(writer);
        }
    }
}
