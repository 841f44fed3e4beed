/*
 * At run time, when configured, this control registers the script and style assets of selected
 * bundles from a named assembly. It then emits a :root style block of CSS custom properties
 * holding text values from Properties.AssetDelivery. In design mode it shows placeholder text
 * instead. IsConfigured gates the run path, ControlAssetResolver supplies the assets, and each
 * asset registers itself before the style element is added.
 */
using System;
using System.Web.UI;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Represents the asset delivery control.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.AssetDeliveryBehavior.js")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Resources.Install.AssetDelivery.xml")]
    public class AssetDelivery : BaseControl
    {
        public AssetDelivery()
            : base("div")
        { }

        #region Public Properties

        public string Id
        {
            get
            { return this.GetOption("Id", string.Empty); }
            set
            { this.SetOption("Id", value, string.Empty); }
        }

        public string Assembly
        {
            get
            { return this.GetOption("Assembly", string.Empty); }
            set
            { this.SetOption("Assembly", value, string.Empty); }
        }

        /// <summary>
        /// Stored under the option key "scriptBundleName", whose casing differs from the property
        /// name; may hold several comma-separated names, since CreateChildControls splits it.
        /// </summary>
        public string ScriptBundleName
        {
            get
            { return this.GetOption("scriptBundleName", string.Empty); }
            set
            { this.SetOption("scriptBundleName", value, string.Empty); }
        }

        public string StyleBundleName
        {
            get
            { return this.GetOption("styleBundleName", string.Empty); }
            set
            { this.SetOption("styleBundleName", value, string.Empty); }
        }

        /// <summary>
        /// True only when Assembly is non-blank and at least one bundle-name option is non-blank,
        /// so an assembly without bundles, or bundles without an assembly, adds nothing in run
        /// mode.
        /// </summary>
        private bool IsConfigured
        {
            get
            {
                return !String.IsNullOrWhiteSpace(Assembly) &&
                       (!String.IsNullOrWhiteSpace(StyleBundleName) ||
                        !String.IsNullOrWhiteSpace(ScriptBundleName));
            }
        }
        #endregion

        #region protected

        /// <summary>
        /// Renders the inner state of the control 
        /// </summary>
        protected override void CreateChildControls()
        {
            if (this.State == Shared.ControlState.Run && IsConfigured)
            {
                // An empty option splits into one empty entry, and entries keep any surrounding
                // spaces because nothing is trimmed; the resolver yields only assets with a
                // resource in one of these bundles.
                var controlAssets = ControlAssetResolver.ResolveControlAssetsForBundle(Assembly, ScriptBundleName.Split(','), StyleBundleName.Split(','));
                foreach (var asset in controlAssets)
                {
                    // The shared UseBundledFiles setting decides whether each asset registers
                    // bundle paths or per-resource web resource URLs.
                    asset.RegisterAssets(this.Page, Shared.ControlUtils.Instance.UseBundledFiles);
                }

                var cssVariables = new StringBuilder("");
                cssVariables.AppendLine(":root {");

                // Each line writes a declaration such as --add-menu-item-content: "<text>"; with
                // the value wrapped in double quotes.
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.AddMenuItemContent))}: \"{Properties.AssetDelivery.AddMenuItemContent}\";");
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.MenuContent))}: \"{Properties.AssetDelivery.MenuContent}\";");
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.NoItemsAvailableContent))}: \"{Properties.AssetDelivery.NoItemsAvailableContent}\";");
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.NoUserToShareWithContent))}: \"{Properties.AssetDelivery.NoUserToShareWithContent}\";");
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.ProcessDetailsContent))}: \"{Properties.AssetDelivery.ProcessDetailsContent}\";");
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.RecentContent))}: \"{Properties.AssetDelivery.RecentContent}\";");
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.RecentItemsContent))}: \"{Properties.AssetDelivery.RecentItemsContent}\";");
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.SearchUserContent))}: \"{Properties.AssetDelivery.SearchUserContent}\";");
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.SelectUserRedirectContent))}: \"{Properties.AssetDelivery.SelectUserRedirectContent}\";");
                cssVariables.AppendLine($"--{ToCssHyphenated(nameof(Properties.AssetDelivery.ShareContent))}: \"{Properties.AssetDelivery.ShareContent}\";");


                cssVariables.AppendLine("}");

                var cssVariableElement = new HtmlGenericControlInternal()
                {
                    TagName = "style",
                    InnerHtml = cssVariables.ToString()
                };
                this.Controls.Add(cssVariableElement);
            }
            else if (State == Shared.ControlState.Design)
            {
                // States other than Run and Design, and an unconfigured Run, add no children at
                // all.
                var designerPlaceholderElement = new HtmlGenericControlInternal()
                {
                    TagName = "div",
                    InnerText = Properties.AssetDelivery.DesignerPlaceholder,
                };
                this.Controls.Add(designerPlaceholderElement);
            }

            base.CreateChildControls();
        }

        /// <summary>
        /// Inserts a hyphen wherever a lowercase letter is followed by an uppercase one, then
        /// lowercases the result: "AddMenuItemContent" becomes "Add-Menu-Item-Content", then
        /// "add-menu-item-content". Runs of capitals are not split, so "ABCd" becomes "abcd"; null
        /// and empty input are returned unchanged.
        /// </summary>
        public static string ToCssHyphenated(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;

            return Regex.Replace(input, "([a-z])([A-Z])", "$1-$2").ToLower();
        }
        #endregion
    }
}
