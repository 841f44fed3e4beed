/*
 * Internal switch between a used-by view and a dependencies view.
 */
namespace SourceCode.Management.Controls.ComponentModel.Models.UsingView
{
    internal enum UsingViewMode
    {
        UsedBy,
        Dependencies
    }
}
