namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// The context of the host server running in this process, set by the host when it starts.
    /// Null in any other process, where clients reach the server over a socket.
    /// </summary>
    public static class HostServerContext
    {
        public static IServerContext Current { get; set; }
    }
}
