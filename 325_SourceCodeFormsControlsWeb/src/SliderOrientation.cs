/*
 * Two layout directions for a slider control.
 */
namespace SourceCode.Forms.Controls.Web
{
    public enum SliderOrientation
    {
        Horizontal,
        Vertical
    }
}
