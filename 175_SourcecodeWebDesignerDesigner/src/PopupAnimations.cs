/*
 * Chooses a popup's animation: none, normal, diagonal, slide or slide-fade.
 */
namespace Sourcecode.WebDesigner.Designer
{
    public enum PopupAnimations
    {
        None,
        Normal,
        TopLeftToBottomRight,
        TopRightToBottomLeft,
        Slide,
        SlideFade
    }
}
