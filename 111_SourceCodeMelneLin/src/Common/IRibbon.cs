namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// The studio's ribbon service. Registered and looked up by this type in the application manager's services.
    /// </summary>
    public interface IRibbon
    {
    }
}
