using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared.Design;
using System.Runtime.Versioning;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Designer for AnimationExtender Control
    /// </summary>
    [TargetControlType(typeof(WebControl))]
    public class AnimationExtenderDesigner : ExtenderControlBaseDesigner<AnimationExtender>
    { }
}
