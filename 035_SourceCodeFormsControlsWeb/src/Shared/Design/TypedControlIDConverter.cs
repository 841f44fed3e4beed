/*
 * Limits the designer's control-ID choices to controls of type T, because FilterControl keeps only
 * the controls it returns true for.
 */
using System.Web.UI;
using System.Web.UI.Design.WebControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.Shared.Design
{
    public class TypedControlIDConverter<T> : ControlIDConverter 
    {
        protected override bool FilterControl(Control control)
        {
            return control is T;
        }
    }
}
