/*
 * Reports which layout kind, flow, grid or section, an object uses.
 */
namespace SourceCode.Forms.Runtime
{
    internal interface ILayout
    {
        LayoutType LayoutType { get; }
    }
}
