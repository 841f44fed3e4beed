/*
 * Exposes the HTML tag key; both validator accessor interfaces build on it.
 */
using System.Web;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.MaskedEditValidatorCompatibility
{
    internal interface IWebControlAccessor
    {
        HtmlTextWriterTag TagKey { get; }
    }
}
