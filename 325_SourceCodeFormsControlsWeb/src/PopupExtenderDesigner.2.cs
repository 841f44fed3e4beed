/*
 * Attaches the generic extender designer to the popup extender and targets web controls, adding no
 * members of its own.
 */
using SourceCode.Forms.Controls.Web.Shared.Design;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
    [TargetControlType(typeof(System.Web.UI.WebControls.WebControl))]
    internal class PopupExtenderDesigner : ExtenderControlBaseDesigner<PopupExtender>
    {
    }

}
