namespace SourceCode.Configuration.Interfaces.Dto
{
    /// <summary>
    /// A representation of a service type
    /// </summary>
    public class ServiceTypeDto
    {
        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="id">The id of the service type</param>
        /// <param name="displayName">The name of the service type</param>
        /// <param name="endPoint">The endpoint for the service type</param>
        /// <param name="enabled">Whether or not the service type is enabled</param>
        /// <param name="timeoutInMinutes">The timeout in minutes for the service type</param>
        public ServiceTypeDto(Guid id, string displayName, string endPoint, bool enabled, int timeoutInMinutes)
        {
            // The parameter endPoint is stored in Endpoint, so the two names differ only in case.
            ID = id;
            DisplayName = displayName;
            Endpoint = endPoint;
            Enabled = enabled;
            // Stored as given, so zero or a negative number is not rejected here.
            TimeoutInMinutes = timeoutInMinutes;
        }

        /// <summary>
        /// The id of the service type
        /// </summary>
        public Guid ID { get; }

        /// <summary>
        /// The name of the service type
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// The endpoint for the service type
        /// </summary>
        public string Endpoint { get; }

        /// <summary>
        /// Whether or not the service type is enabled
        /// </summary>
        public bool Enabled { get; }

        /// <summary>
        /// The timeout in minutes for the service type
        /// </summary>
        public int TimeoutInMinutes { get; }
    }
}
