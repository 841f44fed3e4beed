namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IHostableService interface.
    /// </summary>
    public interface IHostableService : IHostableType
    {
        /// <summary>
        /// A Service Event is used for event notification from the hosting system.<br/>
        /// <see cref="ServiceEvent"/>
        /// </summary>
        event ServiceEvent serviceEvent;

        /// <summary>
        /// A SetSessionManager is used to set the session manager for a provider or object requesting service (A.K.A GetSessionManagerContext());
        /// </summary>
        /// <param name="SessionManager">The session manager.</param>
        /// <remarks>Due to the way .NET calls constructors on remoting objects in the framework when they get marshalled, we need to pass the SessionManager in from the Framework.
        /// </remarks>
        void SetSessionManager(ISessionManager SessionManager);

    }
}
