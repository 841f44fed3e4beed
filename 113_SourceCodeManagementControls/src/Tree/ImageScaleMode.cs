/*
 * Ways to fit an image to its area: clip, fit, or one of three scaling rules.
 */
using System.Drawing.Design;

namespace SourceCode.Management.Controls.Tree
{
    public enum ImageScaleMode
    {
        Clip,
        Fit,
        ScaleDown,
        ScaleUp,
        AlwaysScale,
    }
}
