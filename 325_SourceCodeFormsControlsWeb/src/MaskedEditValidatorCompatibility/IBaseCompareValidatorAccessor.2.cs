/*
 * Extends the base validator accessor with a cutoff year and a date-element order string.
 */
namespace SourceCode.Forms.Controls.Web.MaskedEditValidatorCompatibility
{
    internal interface IBaseCompareValidatorAccessor : IBaseValidatorAccessor
    {
        int CutoffYear { get; }
        string GetDateElementOrder();
    }
}
