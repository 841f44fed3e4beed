/*
 * Design-time designer for AnimationExtender, limited to WebControl targets, adding no behavior of
 * its own.
 */
using SourceCode.Forms.Controls.Web.Shared.Design;

namespace SourceCode.Forms.Controls.Web
{
  [System.Web.UI.TargetControlType(typeof(System.Web.UI.WebControls.WebControl))]
  public class AnimationExtenderDesigner : ExtenderControlBaseDesigner<AnimationExtender>
	{
	}
}
