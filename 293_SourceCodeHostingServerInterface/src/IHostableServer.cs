namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IHostableServer interface, implemented by the hosted servers the framework loads.
    /// </summary>
    public interface IHostableServer : IHostableServerBase
    {
    }
}
