/*
 * Builds the request URI for an OData function call. The function name is appended to the base
 * URI, and the filter, typed parameter values and free-form query options are then written into
 * the query string of the wrapped UriBuilder.
 */
using System;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Filters;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using SourceCode.SmartObjects.Services.Service.Filters;
using SourceCode.SmartObjects.Services.Endpoints.Common;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    internal class ODataUriBuilder
    {
        private const string FilterParameterName = "$filter";
        private readonly UriBuilder _uriBuilder;

        internal ODataUriBuilder(Uri baseUri, string functionName)
        {
            if (baseUri == null) throw new ArgumentNullException("baseUri");
            _uriBuilder = new UriBuilder(baseUri.Append(functionName));
        }

        internal Uri Uri
        {
            get { return _uriBuilder.Uri; }
        }

        internal void AddFilter(string filter)
        {
            _uriBuilder.SetQueryParameter(FilterParameterName, filter);
        }

        internal void AddParameter(string parameterName, Type parameterType, object parameterValue)
        {
            var oDataFilter = new ODataFilter(String.Empty);
            // ValueExp is created through Activator with nonPublic set to true, so a non-public
            // constructor can be used. Its value is then rendered by ODataFilter.visit in the same
            // literal form the filter uses for its SmartObject type.
            var valueExp = Activator.CreateInstance(typeof(ValueExp), true) as ValueExp;
            valueExp.SoType = parameterType.GetSoType();
            valueExp.Value = parameterValue;
            _uriBuilder.SetQueryParameter(parameterName, oDataFilter.visit(valueExp));
        }

        internal void AddQueryOptions(string queryOptions)
        {
            // A null or empty string adds no query parameters.
            if (String.IsNullOrEmpty(queryOptions))
                return;

            // The string is parsed into key/value pairs, and each pair is written as its own query
            // parameter.
            var queryOptionsCollection = QueryOptionsHelper.ParseQueryOptions(queryOptions);

            foreach (var queryOption in queryOptionsCollection)
            {
                _uriBuilder.SetQueryParameter(queryOption.Key, queryOption.Value);
            }
        }
    }
}
