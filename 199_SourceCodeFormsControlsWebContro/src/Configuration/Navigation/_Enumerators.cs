/*
 * Enumerations for the navigation settings: how menus expand, how items are aligned, what type an
 * item is, what a click does, whether an item is shown, and the render mode.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation
{
    public enum ExpandMode
    {
        Default,
        Push,
        Behind
    }
    public enum HorizontalAlignment
    {
        Left,
        Right
    }
    public enum VerticalAlignment
    {
        Top,
        Bottom
    }
    public enum MenuItemType
    {
        TopLink,
        Clickable
    }
    /// <summary>
    /// With EventAndNewWindow, a click both raises the event and opens a new window.
    /// </summary>
    public enum MenuClickMode
    {
        Event,
        NavigateTo,
        NewWindow,
        EventAndNewWindow
    }
    public enum Visibility
    {
        Show,
        Hide,
        Auto
    }

    public enum RenderMode
    {
        Default,
        Top
    }
    
}
