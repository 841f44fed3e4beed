/*
 * Extends the web control accessor with an up-level rendering flag, EnsureID, and a render-ID
 * lookup by name.
 */
using System.Web;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.MaskedEditValidatorCompatibility
{
    internal interface IBaseValidatorAccessor : IWebControlAccessor
    {
        bool RenderUpLevel { get; }
        void EnsureID();
        string GetControlRenderID(string name);
    }
}
