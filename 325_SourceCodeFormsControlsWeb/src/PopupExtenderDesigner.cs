/*
 * Declares a designer for PopupExtender that adds no members to its ExtenderControlBaseDesigner
 * base, and whose attribute limits its targets to WebControl.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using SourceCode.Forms.Controls.Web.Shared.Design;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
    [TargetControlType(typeof(WebControl))]
    internal class PopupExtenderDesigner : ExtenderControlBaseDesigner<PopupExtender>
    {
    }
}
