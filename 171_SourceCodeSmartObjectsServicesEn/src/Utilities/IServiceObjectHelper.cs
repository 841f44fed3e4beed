using RestSharp;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects;
using System.Data;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    /// <summary>
    /// Utilities methods for getting service objects.
    /// </summary>
    public interface IServiceObjectHelper
    {
        #region Interfaces

        /// <summary>
        /// Convert service object to data table.
        /// </summary>
        /// <param name="objects">The service objects.</param>
        /// <param name="overrideObjectToString">if set to <c>true</c> [override object to string]. TypeMappings must be string.</param>
        /// <returns>The <see cref="DataTable"/>.</returns>
        DataTable ConvertServiceObjectToDataTable(IDescribableServiceObject[] objects, bool overrideObjectToString = false);

        /// <summary>
        /// Convert service object to data table.
        /// </summary>
        /// <param name="obj">The service object.</param>
        /// <returns>The <see cref="DataTable"/>.</returns>
        DataTable ConvertServiceObjectToDataTable(IDescribableServiceObject obj);

        /// <summary>
        /// Extract file content from data URI and decode into byte array.
        /// </summary>
        /// <param name="fileData">The file data in data URI format.</param>
        /// <returns>The decoded file content.</returns>
        byte[] ExtractFileContentToByteArray(string fileData);

        /// <summary>
        /// Updates the properties from another service object.
        /// </summary>
        /// <param name="outputValues">The object.</param>
        /// <param name="inputValues">The other object.</param>
        void UpdateProps(IDescribableServiceObject outputValues, IDescribableServiceObject inputValues);

        /// <summary>
        /// Deserialize response.
        /// </summary>
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="obj">The object.</param>
        /// <param name="response">The response.</param>
        /// <returns>The object.</returns>
        T DeserializeResponse<T>(T obj, IRestResponse response) where T : IDescribableServiceObject;

        /// <summary>
        /// Deserialize response to list.
        /// </summary>
        /// <typeparam name="T">The type of list.</typeparam>
        /// <param name="response">The response.</param>
        /// <returns>The array of deserialized objects.</returns>
        T[] DeserializeResponseForList<T>(IRestResponse response) where T : IDescribableServiceObject;

        #endregion
    }
}
