#region Imports

using RestSharp;
using System;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    /// <summary>
    /// RestSharp factory.
    /// </summary>
    public interface IRestSharpFactory
    {
        #region Interfaces

        /// <summary>
        /// Create IRestClient.
        /// </summary>
        /// <returns>The <see cref="IRestClient"/></returns>
        IRestClient CreateRestClient();

        /// <summary>
        /// Create IRestClient and set base URL.
        /// </summary>
        /// <param name="baseUrl">The service base URL.</param>
        /// <returns>The <see cref="IRestClient"/></returns>
        IRestClient CreateRestClient(string baseUrl);

        /// <summary>
        /// Create IRestRequest.
        /// </summary>
        /// <returns>The <see cref="IRestRequest"/></returns>
        IRestRequest CreateRestRequest();

        /// <summary>
        /// Create IRestRequest and set method.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>The <see cref="IRestRequest"/></returns>
        IRestRequest CreateRestRequest(Method method);

        /// <summary>
        /// Create IRestRequest an set relative path.
        /// </summary>
        /// <param name="resource">The relative path.</param>
        /// <returns>The <see cref="IRestRequest"/></returns>
        IRestRequest CreateRestRequest(string resource);

        /// <summary>
        /// Create IRestRequest and set relative path and method.
        /// </summary>
        /// <param name="resource">The relative path.</param>
        /// <param name="method">The method.</param>
        /// <returns>The <see cref="IRestRequest"/></returns>
        IRestRequest CreateRestRequest(string resource, Method method);

        /// <summary>
        /// Create IRestRequest and set resource URI.
        /// </summary>
        /// <param name="resource">The resource URI.</param>
        /// <returns>The <see cref="IRestRequest"/></returns>
        IRestRequest CreateRestRequest(Uri resource);

        /// <summary>
        /// Create IRestRequest and set resource URI and method.
        /// </summary>
        /// <param name="resource">The resource URI.</param>
        /// <param name="method">The method.</param>
        /// <returns>The <see cref="IRestRequest"/></returns>
        IRestRequest CreateRestRequest(Uri resource, Method method);

        #endregion
    }
}
