/*
 * Builds the designer markup for the text box property configuration dialog and writes it straight
 * to the designer's writer. A configuration panel carries the setting keys as HTML attributes. A
 * vertical stack panel inside it holds the watermark editor and, unless the maximum length comes
 * from metadata, the max-length editors. Each added editor is given the property config's
 * app-relative path before rendering. No options are supplied to the base class.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Schema;
using SourceCode.Forms.Controls.Web.Shared.Design;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.PropertyConfigs
{    
    /// <summary>
    /// Provides designer support for the TextBoxProperyConfigDesigner
    /// </summary>
    [TargetControls(typeof(TextBox), typeof(TextArea))]
    public class TextBoxPropertyConfigDesigner : PropertyConfigDesignerBase<TextBoxPropertyConfig>
    {
        #region Methods

        /// <summary>
        /// Creates the child controls (Overriding)
        /// </summary>
        protected override void CreateChildControls()
        {          
            // The outer panel's attributes copy values taken from TextBoxPropertyConfig, so the
            // dialog markup exposes them alongside the panel ID.
            ConfigurationPanel panel = FormsContext.CreatePanel<ConfigurationPanel>();            
            panel.ID = "textBoxPropertyConfig_dialogPanel";
            panel.Attributes.Add("waterMarkText", TextBoxPropertyConfig.WaterMarkText);
            panel.Attributes.Add("max", TextBoxPropertyConfig.MaxLength);
            panel.Attributes.Add("preferredMaxLength", TextBoxPropertyConfig.PreferredMaxLength);
            panel.Attributes.Add("implicitMax", TextBoxPropertyConfig.ImplicitMaxLength);
            panel.Attributes.Add("enableHandler", TextBoxPropertyConfig.EnterHandler);
            
            // Controls initialised directly in designer
            StackPanel contentPanel = FormsContext.CreatePanel<StackPanel>();            
            contentPanel.ID = "textBoxPropertyConfig_contentPanel";
            contentPanel.Behavior = StackPanel.Behaviors.Vertical;
            // The watermark editor, the control source inside its object browser and that source's
            // expression item all get the same app-relative path, and each level is set
            // explicitly.
            contentPanel.Controls.Add(WaterMarkText);
            WaterMarkText.AppRelativePath = PropertyConfig.AppRelativePath;
            WaterMarkText.ObjectBrowser.Browser.ControlSource.AppRelativePath = PropertyConfig.AppRelativePath;
            WaterMarkText.ObjectBrowser.Browser.ControlSource.ExpressionItem.AppRelativePath = PropertyConfig.AppRelativePath;

            // When max length is taken from metadata, the max-length panel is left out and its
            // editors keep whatever path they already had.
            if (!TextBoxPropertyConfig.MaxLengthFromMetadata)
            {
                contentPanel.Controls.Add(MaxLengthPanel);
                MaxLength.AppRelativePath = PropertyConfig.AppRelativePath;
                PreferredMaxLength.AppRelativePath = PropertyConfig.AppRelativePath;
                ImplicitMaxLength.AppRelativePath = PropertyConfig.AppRelativePath;
                EnterHandler.AppRelativePath = PropertyConfig.AppRelativePath;
            }

            panel.Controls.Add(contentPanel);
               
            // Rendering happens here, inside CreateChildControls, so the whole tree must be
            // assembled before this call.
            panel.RenderControl(this.Writer);
         }

        /// <summary>
        /// Returns a new, empty dictionary on every call.
        /// </summary>
        protected override System.Collections.Specialized.StringDictionary GetOptions()
        {
            return new System.Collections.Specialized.StringDictionary();
        }
        #endregion Methods
    }
}
