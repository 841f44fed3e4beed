namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IHostableType interface.
    /// </summary>
    public interface IHostableType
    {
        /// <summary>
        /// An init is used to initialize the server or object.
        /// </summary>
        /// <param name="serviceMarshalling">The service marshalling.</param>
        /// <param name="serverMarshaling">The server marshaling.</param>
        /// <remarks>This method is called only Once during the servers application lifecycle. </remarks>
        void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling);

        /// <summary>
        /// Unloads this instance.
        /// </summary>
        void Unload();
    }
}
