#pragma warning disable CA1716, CS1591
namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    using System;
    using Generator;

    /// <summary>
    /// Defines a factory for endpoint related classes.
    /// </summary>
    public interface IEndpointsFactory
    {
        /// <summary>Gets the base URI.</summary>
        /// <value>The base URI.</value>
        Uri BaseUri { get; }

        /// <summary>Gets the next endpoint method.</summary>
        /// <param name="method">The next method; otherwise, <c>null</c>.</param>
        /// <returns><c>true</c> when a next endpoint is available; otherwise, <c>false</c>.</returns>
        bool TryGetNextMethod(out MethodFacade method);

        /// <summary>Gets the next endpoint.</summary>
        /// <param name="endpoint">The next endpoint; otherwise, <c>null</c>.</param>
        /// <returns><c>true</c> when a next endpoint is available; otherwise, <c>false</c>.</returns>
        bool TryGetNextEndpoint(out EndpointFacade endpoint);
    }
}
