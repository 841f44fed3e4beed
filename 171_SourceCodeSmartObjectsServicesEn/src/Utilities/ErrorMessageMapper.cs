namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Extensions;
    using Properties;
    using RestSharp;
    using Wrappers.Interfaces;

    /// <summary>
    /// Maps API error messages to CALRELIO error messages
    /// </summary>
    /// <seealso cref="System.Collections.Generic.Dictionary{Tuple{System.Net.HttpStatusCode, string, string}, string}" />
    public class ErrorMessageMapper : Dictionary<Tuple<HttpStatusCode, string, string>, ValueTuple>
    {
        /// <summary>
        /// Adds the specified code.
        /// </summary>
        /// <param name="code">The http status code.</param>
        /// <param name="endpoint">The endpoint that is expected to generate the code.</param>
        /// <param name="message">The message that is expected to be generated.</param>
        /// <param name="newMessage">The message to use instead.</param>
        /// <param name="callback">The callback to be executed if the condition is present.</param>
        /// <exception cref="System.ArgumentNullException">
        /// code
        /// or
        /// endpoint
        /// or
        /// message
        /// or
        /// One of newMessage or callback must be defined.
        /// </exception>
        public void Add(HttpStatusCode code, string endpoint, string message, string newMessage, Func<IServicePackage, IRestResponse, IServicePackage> callback)
        {
            // Endpoint and message are part of the lookup key, so both must be non empty.
            code.CheckNull(nameof(code));
            endpoint.CheckString(nameof(endpoint));
            message.CheckString(nameof(message));
            // Exactly one of a replacement message or a callback is required; supplying both or
            // neither throws.
            if (string.IsNullOrWhiteSpace(newMessage) == (callback == null))
            {
                throw new ArgumentNullException(Resources.ErrorMessageMapperActionRequired);
            }

            // Dictionary.Add throws on a duplicate key, so each status, endpoint and message
            // combination can be mapped only once.
            this.Add(new Tuple<HttpStatusCode, string, string>(code, endpoint, message), new ValueTuple(newMessage, callback));
        }

        /// <summary>
        /// Adds the specified code.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="endpoint">The endpoint that is expected to generate the code.</param>
        /// <param name="message">The message that is expected to be generated.</param>
        /// <param name="newMessage">The message to use instead.</param>
        public void Add(HttpStatusCode code, string endpoint, string message, string newMessage = null) => this.Add(code, endpoint, message, newMessage, null);

        /// <summary>
        /// Adds the specified code.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="endpoint">The endpoint that is expected to generate the code.</param>
        /// <param name="message">The message that is expected to be generated.</param>
        /// <param name="callback">The callback.</param>
        public void Add(HttpStatusCode code, string endpoint, string message, Func<IServicePackage, IRestResponse, IServicePackage> callback = null) => this.Add(code, endpoint, message, null, callback);
    }
}
