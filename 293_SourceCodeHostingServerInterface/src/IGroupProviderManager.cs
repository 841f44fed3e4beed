namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IGroupProvider interface.
    /// </summary>
    public interface IGroupProviderManager : IGroupProvider, IHostableType
    {
        /// <summary>
        /// A GetGroupProviderContext is used to get a GroupProvider handler.
        /// </summary>
        /// <param name="name">name of a handler instance</param>
        IGroupProvider GetGroupProviderContext(string name);
    }
}
