/*
 * Contract that finds a web control from a control ID string.
 */
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.Shared
{
    public interface IControlResolver
    {
        Control ResolveControl(string controlId);
    }
}
