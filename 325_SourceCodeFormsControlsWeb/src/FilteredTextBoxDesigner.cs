/*
 * Design-time designer for FilteredTextBoxExtender; all its behaviour comes from the generic base.
 */
using SourceCode.Forms.Controls.Web.Shared.Design;
namespace SourceCode.Forms.Controls.Web
{
    internal class FilteredTextBoxDesigner : ExtenderControlBaseDesigner<FilteredTextBoxExtender>
    {

    }
}
