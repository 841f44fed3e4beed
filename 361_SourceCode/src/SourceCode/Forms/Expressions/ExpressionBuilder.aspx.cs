/*
 * Code-behind for the expression builder page, declaring its panes, toolbar buttons and context
 * tabs as server controls. Page_Load marks every response as already expired, non-cacheable and
 * not storable, so browsers and proxies fetch it fresh each time. SetMetadata returns a JSON
 * object holding the localized watermark text for the drop text box. That JSON is HTML-encoded
 * before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Script.Serialization;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Expressions
{
    [ValidateAntiXSRFToken]
    public class ExpressionBuilder : Page
    {
        protected SourceCode.Forms.Web.Controls.PaneContainer ExpressionBuilderPaneContainer;
        protected SourceCode.Forms.Web.Controls.Pane Pane1;
        protected SourceCode.Forms.Web.Controls.PaneContainer PaneContainer2;
        protected SourceCode.Forms.Web.Controls.Pane Pane2;
        protected SourceCode.Forms.Web.Controls.Panel EBExpressionHeaderPanel;
        protected SourceCode.Forms.Web.Controls.FormField ffHeader;
        protected SourceCode.Forms.Web.Controls.Input.Textbox EBtxtExpressionHeader;
        protected SourceCode.Forms.Web.Controls.Input.HiddenField EBExpressionID;
        protected SourceCode.Forms.Web.Controls.Pane Pane3;
        protected SourceCode.Forms.Web.Controls.Panel EBExpressionsPanel;
        protected SourceCode.Forms.Web.Controls.ToolbarGroup ToolbarGroup1;
        protected SourceCode.Forms.Web.Controls.Toolbar Toolbar1;
        protected SourceCode.Forms.Web.Controls.ToolbarButton DeleteExpressionTerm;
        protected SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider10;
        protected SourceCode.Forms.Web.Controls.ToolbarButton ClearAllExpressionTerms;
        protected SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider11;
        protected SourceCode.Forms.Web.Controls.ToolbarButton ExpressionValidateButton;
        protected SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider1;
        protected SourceCode.Forms.Web.Controls.Pane Pane4;
        protected SourceCode.Forms.Web.Controls.Panel EBExpressionPreviewPanel;
        protected SourceCode.Forms.Web.Controls.Pane Pane5;
        protected SourceCode.Forms.Web.Controls.Panel EBContextPanel;
        protected SourceCode.Forms.Web.Controls.TabBox EBContextTabBox;
        protected SourceCode.Forms.Web.Controls.Tabs EBContextTabs;
        protected SourceCode.Forms.Web.Controls.Tab ContextTab;
        protected SourceCode.Forms.Web.Controls.Tab OperatorsTab;
        protected SourceCode.Forms.Web.Controls.TabBody TabBody1;
        protected SourceCode.Forms.Web.Controls.TabContent EBContextTabsContent;

        protected void Page_Load(object sender, EventArgs e)
        {
            //Sets page not to cache
            Response.Cache.SetExpires(DateTime.UtcNow.AddDays(-1));
            // Expiry one day in the past makes any cache that still keeps a copy treat it as stale
            // straight away.
            Response.Cache.SetValidUntilExpires(false);
            // AllCaches requires every cache, shared proxies included, to revalidate before reuse.
            Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // no-store asks caches not to write the response to storage at all.
            Response.Cache.SetNoStore();
        }
        
        /// <summary>
        /// Returns e.g. {"watermark":"..."} with its quotes encoded as &amp;quot;. The local
        /// resource DropTextBoxDefaultWatermarkMessage has to exist, because its value is converted
        /// with ToString.
        /// </summary>
        public string SetMetadata()
        {
            var dictionary = new Dictionary<string, object>();
            // DefaultMessage for the droptextbox
            dictionary["watermark"] = GetLocalResourceObject("DropTextBoxDefaultWatermarkMessage").ToString();
            var json = new JavaScriptSerializer();
            return Context.Server.HtmlEncode(json.Serialize(dictionary));
        }
    }
}
