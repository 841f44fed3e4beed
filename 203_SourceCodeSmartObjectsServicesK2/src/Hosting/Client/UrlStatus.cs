namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    /// <summary>
    /// Represents the result of an attempt to test the working of the URL
    /// </summary>
    public enum UrlStatus
    {
        /// <summary>
        /// Successful connection to the URL.
        /// </summary>
        Success,
                /// <summary>
        /// Failed connection to the URL.
        /// </summary>
        Fail,
                /// <summary>
        /// Trying to connect to an invalid URL.
        /// </summary>
        InvalidUrl,
                /// <summary>
        /// Unable to connect to the server.
        /// </summary>
        UnableToConnectToServer,
    }
}
