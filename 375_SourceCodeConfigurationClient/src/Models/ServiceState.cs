namespace SourceCode.Configuration.Client.Models
{
    /// <summary>
    /// Starts at 1, so default(ServiceState) is 0 and matches no named value.
    /// </summary>
    public enum ServiceState
    {
        /// <summary>The underlying application is running.</summary>
        Running = 1,
        /// <summary>The underlying application is stopped.</summary>
        Stopped
    }
}
