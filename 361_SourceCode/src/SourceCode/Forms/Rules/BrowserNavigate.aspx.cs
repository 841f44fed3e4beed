using System;
using System.Collections.Generic;
using System.Web.UI;

using SourceCode.Forms.Management;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Web.Controls.Input;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Rules
{
    /// <summary>
    /// Page for configuring a browser navigation rule action.
    /// </summary>
    [ValidateAntiXSRFToken]
    public class BrowserNavigate : System.Web.UI.Page
    {
        #region protected fields
        /// <summary>
        /// The base pane container.
        /// </summary>
        protected PaneContainer BrowserNavigatePC;
        // url pane fields
        /// <summary>
        /// The url pane.
        /// </summary>
        protected Pane PaneURL;
        /// <summary>
        /// The Base Url FormField.
        /// </summary>
        protected FormField BrowserNavigateBaseURLFF;
        /// <summary>
        /// The Open In FormField.
        /// </summary>
        protected FormField BrowserNavigateOpenInFF;
        // modal window options fields
        /// <summary>
        /// The visible options button.
        /// </summary>
        protected Button BrowserNavigateDialogOptionsButton;
        /// <summary>
        /// The Dialog Width FormField.
        /// </summary>
        protected FormField BrowserNavigateDialogWidthFF;
        /// <summary>
        /// The Dialog Width field.
        /// </summary>
        protected Textbox BrowserNavigateDialogWidth;
        /// <summary>
        /// The Dialog Height FormField .
        /// </summary>
        protected FormField BrowserNavigateDialogHeigthFF;
        /// <summary>
        /// The Dialog Height field.
        /// </summary>
        protected Textbox BrowserNavigateDialogHeight;
        /// <summary>
        /// The Dialog Resizable FormField.
        /// </summary>
        protected FormField BrowserNavigateDialogResizableFF;
        /// <summary>
        /// The Dialog Resizable checkbox.
        /// </summary>
        protected Checkbox BrowserNavigateDialogResizable;
        /// <summary>
        /// The Dialog Center FormField.
        /// </summary>
        protected FormField BrowserNavigateDialogCenterFF;
        /// <summary>
        /// The Dialog Center checkbox.
        /// </summary>
        protected Checkbox BrowserNavigateDialogCenter;
        /// <summary>
        /// The Dialog Top FormField.
        /// </summary>
        protected FormField BrowserNavigateDialogTopFF;
        /// <summary>
        /// The Dialog Top field.
        /// </summary>
        protected Textbox BrowserNavigateDialogTop;
        /// <summary>
        /// The Dialog Left FormField.
        /// </summary>
        protected FormField BrowserNavigateDialogLeftFF;
        /// <summary>
        /// The Dialog Left field.
        /// </summary>
        protected Textbox BrowserNavigateDialogLeft;
        /// <summary>
        /// The Dialog Status FormField.
        /// </summary>
        protected FormField BrowserNavigateDialogStatusFF;
        /// <summary>
        /// The Dialog Status checkbox.
        /// </summary>
        protected Checkbox BrowserNavigateDialogStatus;
        // URL parameters grid fields
        /// <summary>
        /// The details pane.
        /// </summary>
        protected Pane PaneGrid;
        /// <summary>
        /// The URLParameters grid.
        /// </summary>
        protected Grid URLParameters;
        // The URLParameters Actions Toolbar Group.
        /// <summary>
        /// The URLParameters toolbar group.
        /// </summary>
        protected ToolbarGroup URLParametersToolbarGroup;
        /// <summary>
        /// The URLParmeters toolbar.
        /// </summary>
        protected Toolbar URLParametersToolbar;
        /// <summary>
        /// The URLParameters add property button.
        /// </summary>
        protected ToolbarButton URLParametersAddPropertyButton;
        /// <summary>
        /// The ToolbarDivider1.
        /// </summary>
        protected ToolbarDivider ToolbarDivider1;
        /// <summary>
        /// The URLParameters edit property button.
        /// </summary>
        protected ToolbarButton URLParametersEditPropertyButton;
        /// <summary>
        /// The ToolbarDivider2.
        /// </summary>
        protected ToolbarDivider ToolbarDivider2;
        /// <summary>
        /// The URLParameters remove property button.
        /// </summary>
        protected ToolbarButton URLParametersRemovePropertyButton;
        /// <summary>
        /// The ToolbarDivider3.
        /// </summary>
        protected ToolbarDivider ToolbarDivider3;
        /// <summary>
        /// The URLParameters remove all properties button.
        /// </summary>
        protected ToolbarButton URLParametersRemoveAllPropertiesButton;
        /// <summary>
        /// The ParamName textbox.
        /// </summary>
        protected Textbox ParamName;

        // preview pane fields
        /// <summary>
        /// The preview pane.
        /// </summary>
        protected Pane PanePreview;
        /// <summary>
        /// The preview panel.
        /// </summary>
        protected Panel FormNavigatePreviewPanel;
        /// <summary>
        /// The preview URL.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlAnchor FormNavigatePreviewURL;
        #endregion


        /// <summary>
        /// Event that fires on Page Load.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">EventArgs e</param>
        protected void Page_Load(object sender, EventArgs e) { }


        /// <summary>
        /// Sets the metadata for the Base Url textbox.
        /// </summary>
        /// <returns>A serialized dictionary of properties.</returns>
        public string SetBaseUrlMetadata()
        {
            // The watermark is taken from the context tree's drop-item message.
            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties["watermark"] = Resources.ContextTree.Tree_DropItemMessage;

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // The JSON is HTML-encoded so it can be embedded in a page attribute without breaking
            // the markup.
            return Context.Server.HtmlEncode(serializer.Serialize(properties));
        }

        /// <summary>
        /// Sets the metadata for the URLParameter Value textbox.
        /// </summary>
        /// <returns>A serialized dictionary of properties.</returns>
        public string SetParamMetadata()
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            // The watermark comes from this page's local resources; if the "WatermarkMessage" key
            // is missing, ToString throws.
            properties["watermark"] = GetLocalResourceObject("WatermarkMessage").ToString();

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Encoded for the same reason as the base URL metadata: the result is placed inside
            // page markup.
            return Context.Server.HtmlEncode(serializer.Serialize(properties));
        }
    }
}
