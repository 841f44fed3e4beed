namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.WebConnectionProvider
{
    using System;

    /// <summary>
    /// Provides client helpers and wrapper methods.
    /// </summary>
    public class WebConnectionClient : IWebConnectionClient
    {
        private readonly Guid _environmentId;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebConnectionClient"/> class.
        /// </summary>
        /// <param name="environmentId">Environment Guid.</param>
        /// <exception cref="ArgumentNullException"><paramref name="environmentId"/> is null.</exception>
        public WebConnectionClient(Guid environmentId)
        {
            // An empty Guid is rejected with ArgumentNullException, since a Guid value cannot
            // itself be null.
            if (environmentId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            _environmentId = environmentId;
        }
    }
}
