/*
 * Holds a single constant: the full resource name of the base script.
 */
namespace SourceCode.Forms.Controls.Web.Shared
{
    internal static class Constants
    {
        public const string BaseScriptResourceName = "SourceCode.Forms.Controls.Web.Shared.Base.ExtenderBase.BaseScripts.js";
    }
}
