/*
 * Extends the control contract with a flow layout that can be read and set.
 */
using SourceCode.Forms.Client;

namespace SourceCode.Forms.Controls.Web.Shared
{
    public interface IFlowLayoutControl : IControl
    {
        FlowLayout FlowLayout { get; set; }
    }
}
