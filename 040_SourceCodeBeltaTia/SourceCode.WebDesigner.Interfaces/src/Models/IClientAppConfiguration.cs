namespace SourceCode.WebDesigner.Interfaces.Models
{
    /// <summary>
    /// The configuration handed to the designer's client application (the site's
    /// ClientAppConfiguration); it is serialized as it stands.
    /// </summary>
    public interface IClientAppConfiguration
    {
    }
}
