/*
 * Extends the control contract with a section layout that can be read and set.
 */
using SourceCode.Forms.Client;

namespace SourceCode.Forms.Controls.Web.Shared
{
    public interface ISectionLayoutControl : IControl
    {
        SectionLayout SectionLayout { get; set; }
    }
}
