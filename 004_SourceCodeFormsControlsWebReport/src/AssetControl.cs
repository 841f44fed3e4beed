/*
 * Declares a reports web control whose client script, stylesheet and type definition are
 * registered through attributes, and which, outside design time, renders one monospaced paragraph
 * showing a fixed placeholder tag.
 */
using SourceCode.Forms.Controls.Web.ControlPack;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using ControlState = SourceCode.Forms.Controls.Web.Shared.ControlState;

namespace SourceCode.Forms.Controls.Web.ReportsControlPack
{
    [ClientScript("SourceCode.Forms.Controls.Web.ReportsControlPack.AssetControl.Resources.Script.Reports.js", Scope = ClientScriptAttribute.Scopes.Control, BundleName = "SourceCode.Sites.Reports.Scripts", Order = 1)]
    [ClientCss("SourceCode.Forms.Controls.Web.ReportsControlPack.AssetControl.Resources.Styles.Reports.css", Scope = ClientCssAttribute.Scopes.Control, BundleName = "SourceCode.Sites.Reports.Styles", Order = 1)]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ReportsControlPack.AssetControl.Resources.Install.xml")]
    public class AssetControl : ControlPackBase
    {
        public AssetControl() : base("K2SitesReportsAssetControl", false)
        {
        }

        /// <summary>
        /// Id is kept in the base option store under the key "Id", with an empty string given as
        /// the default on both read and write.
        /// </summary>
        public string Id { get => GetOption("Id", string.Empty); set => SetOption("Id", value, string.Empty); }

        protected override void CreateChildControls()
        {
            // The paragraph is added only when the control is not in design state.
            if (State != ControlState.Design)
            {
                HtmlGenericControlInternal control = new HtmlGenericControlInternal();
                control.TagName = "p";
                control.Attributes.Add("style", "font-family: courier;");
                control.InnerText = "<Reports Site Assets/>";
                Controls.Add(control);
            }

            // The base call runs in both states, after the optional paragraph is added.
            base.CreateChildControls();
        }
    }
}
