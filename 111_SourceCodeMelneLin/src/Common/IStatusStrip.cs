namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// The studio's status bar service. Registered and looked up by this type in the application manager's services.
    /// </summary>
    public interface IStatusStrip
    {
    }
}
