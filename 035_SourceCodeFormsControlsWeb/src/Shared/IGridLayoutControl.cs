/*
 * Extends the control contract with a grid layout that can be read and set.
 */
using SourceCode.Forms.Client;

namespace SourceCode.Forms.Controls.Web.Shared
{
    public interface IGridLayoutControl : IControl
    {
        GridLayout GridLayout { get; set; }
    }
}
