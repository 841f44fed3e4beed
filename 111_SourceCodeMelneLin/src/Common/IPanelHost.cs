namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// The studio's main window layout service: the panels the ribbon, menus and designers are placed in. Registered and looked up by this type in the application manager's services.
    /// </summary>
    public interface IPanelHost
    {
    }
}
