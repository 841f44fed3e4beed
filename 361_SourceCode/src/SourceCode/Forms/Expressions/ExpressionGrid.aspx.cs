/*
 * Code-behind for the expressions grid page. It declares the grid and its toolbar, with add, edit
 * and remove buttons, as server controls. Its load handler is empty, so the page has no
 * server-side behaviour beyond those controls.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Expressions
{
    [ValidateAntiXSRFToken]
    public class ExpressionGrid : Page
    {
        protected SourceCode.Forms.Web.Controls.Grid ExpressionsGrid;
        protected SourceCode.Forms.Web.Controls.ToolbarGroup ExpressionsGridToolbarGroup;
        protected SourceCode.Forms.Web.Controls.Toolbar ExpressionsGridToolbar;
        protected SourceCode.Forms.Web.Controls.ToolbarButton ExpressionsGridAddButton;
        protected SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider14;
        protected SourceCode.Forms.Web.Controls.ToolbarButton ExpressionsGridEditButton;
        protected SourceCode.Forms.Web.Controls.ToolbarDivider ToolbarDivider15;
        protected SourceCode.Forms.Web.Controls.ToolbarButton ExpressionsGridRemoveButton;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
