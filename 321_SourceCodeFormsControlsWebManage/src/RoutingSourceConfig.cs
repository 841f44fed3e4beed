/*
 * Supplies the design-time property configuration for the routing control; rendering is passed
 * entirely to PropertyConfigurationBase, with no markup of its own.
 */
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Data;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.ManagementControlPack
{
    public class RoutingSourceConfig : PropertyConfigurationBase
    {
        #region Configuration Render
        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);
        }
        #endregion
    }
}
