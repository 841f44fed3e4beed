namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.WebConnectionProvider.Models
{
    using System;

    /// <summary>
    /// Model to be returned from the GET and PUT requests.
    /// </summary>
    public class WebConnectionReturn
    {
        /// <summary>
        /// Gets or sets the service type unique identifier.
        /// </summary>
        /// <value>
        /// The service type unique identifier.
        /// </value>
        public Guid ServiceTypeGuid { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }
    }
}
