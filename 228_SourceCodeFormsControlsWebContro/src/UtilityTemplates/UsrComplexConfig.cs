/*
 * Registers the "WorkList" client script for this configuration and gives it a fixed control ID
 * when constructed. The private getButton helper builds button markup: an anchor that carries the
 * button CSS classes, a no-op javascript href, the text as its tooltip and the given control ID,
 * with the text shown in a nested span.
 */
using System.Web.UI;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack.UtilityTemplates
{
    internal class UsrComplexConfig : ControlPackBasePropertyConfig
    {
        public UsrComplexConfig()
        {
            ((IPropertyConfiguration)this).CodePaths.Add("WorkList", "SourceCode.Forms.Controls.Web.ControlPack.Worklist.UtilityTemplates.JS.UsrComplexConfig.js");
            this.ID = "UsrsComplexConfig";
        }

        /// <summary>
        /// Returns the anchor rather than the span, so callers place the whole anchor-plus-span
        /// pair; the span's InnerHtml takes the text as given.
        /// </summary>
        private Control getButton(string text, string id)
        {
            HtmlGenericControlInternal button = new HtmlGenericControlInternal() { TagName = "a" };
            button.Attributes.Add("class", "button processchart-add SourceCode-Forms-Controls-Web-Button");
            button.Attributes.Add("href", "javascript:void(0);");
            button.Attributes.Add("title", text);
            button.ControlID = id;

            HtmlGenericControlInternal buttonWrapper = new HtmlGenericControlInternal() { TagName = "span", InnerHtml = text };
            buttonWrapper.Attributes.Add("class", "button-wrapper button-text");
            button.Controls.Add(buttonWrapper);

            return button;
        }

    }
}
