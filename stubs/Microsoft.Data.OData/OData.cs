// Stand-in for the OData v3 library (see Microsoft.Data.OData.csproj).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Edm;

namespace Microsoft.Data.OData
{
    public interface IODataRequestMessage
    {
        IEnumerable<KeyValuePair<string, string>> Headers { get; }
        Uri Url { get; set; }
        string Method { get; set; }
        string GetHeader(string headerName);
        void SetHeader(string headerName, string headerValue);
        Stream GetStream();
    }

    public interface IODataResponseMessage
    {
        IEnumerable<KeyValuePair<string, string>> Headers { get; }
        int StatusCode { get; set; }
        string GetHeader(string headerName);
        void SetHeader(string headerName, string headerValue);
        Stream GetStream();
    }

    /// <summary>
    /// The protocol's HTTP methods, headers and metadata namespace.
    /// </summary>
    public static class ODataConstants
    {
        public const string MethodGet = "GET";
        public const string MethodPost = "POST";
        public const string MethodPut = "PUT";
        public const string MethodDelete = "DELETE";
        public const string MethodPatch = "PATCH";
        public const string MethodMerge = "MERGE";
        public const string DataServiceVersionHeader = "DataServiceVersion";
        public const string MaxDataServiceVersionHeader = "MaxDataServiceVersion";
        public const string ODataMetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
    }

    public static class ODataUtils
    {
        /// <summary>
        /// The HTTP method a function import is called with, as its m:HttpMethod annotation
        /// gives it (GET or POST); null when it has none.
        /// </summary>
        public static string GetHttpMethod(IEdmModel model, IEdmElement annotatable)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (annotatable == null) throw new ArgumentNullException("annotatable");
            var method = model.GetAnnotationValue<string>(annotatable, ODataConstants.ODataMetadataNamespace, "HttpMethod");
            if (method == null)
                return null;
            method = method.ToUpperInvariant();
            if (method != ODataConstants.MethodGet && method != ODataConstants.MethodPost)
                throw new ODataException("The HTTP method '" + method + "' of a function import is neither GET nor POST.");
            return method;
        }
    }

    /// <summary>
    /// This stub offers only the message constructor. The library's ODataException also has a
    /// parameterless constructor and one that takes an inner exception.
    /// </summary>
    [Serializable]
    public class ODataException : InvalidOperationException
    {
        public ODataException(string message) : base(message)
        {
        }
    }
}
