/*
 * Builds the request URI for a call to a named function on an OData service. It starts from the
 * base URI plus the function name and then sets query parameters one at a time. Parameter values
 * are rendered as OData literals by running the filter visitor over a single value expression.
 * Free-form query options are parsed into key/value pairs.
 */
using System;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Filters;
using SourceCode.SmartObjects.Services.Endpoints.OData.Helpers;
using ODataService = SourceCode.SmartObjects.Services.Service.Filters;

namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
	internal class ODataUriBuilder
	{
		#region Private Constants Area

		private const string FilterParameterName = "$filter";

		#endregion Private Constants Area

		#region Private Non Static Fields Area

		private readonly UriBuilder _uriBuilder;

		#endregion Private Non Static Fields Area

		#region Internal Constructors Area

		internal ODataUriBuilder(Uri baseUri, string functionName)
		{
			if (baseUri == null)
			{
				throw new ArgumentNullException("baseUri");
			}
			// A null base URI is rejected before Append adds the function name.
			_uriBuilder = new UriBuilder(baseUri.Append(functionName));
		}

		#endregion Internal Constructors Area

		#region Internal Properties Area

		internal Uri Uri
		{
			get
			{
				return _uriBuilder.Uri;
			}
		}

		#endregion Internal Properties Area

		#region Internal Methods Area

		internal void AddFilter(string filter)
		{
			_uriBuilder.SetQueryParameter(FilterParameterName, filter);
		}

		internal void AddParameter(string parameterName, Type parameterType, object parameterValue)
		{
			var odataFilter = new ODataFilter(string.Empty);
			// ValueExp is created through Activator with non-public constructors allowed. Its
			// SoType comes from the CLR parameter type, so the visitor formats the value as the
			// matching literal kind.
			var valueExpression = Activator.CreateInstance(typeof(ODataService.ValueExp), true) as ODataService.ValueExp;
			valueExpression.SoType = parameterType.GetSoType();
			valueExpression.Value = parameterValue;
			_uriBuilder.SetQueryParameter(parameterName, odataFilter.visit(valueExpression));
		}

		internal void AddQueryOptions(string queryOptions)
		{
			// A null or empty option string adds nothing.
			if (string.IsNullOrEmpty(queryOptions))
			{
				return;
			}
			foreach (var queryOption in QueryOptionsHelper.ParseQueryOptions(queryOptions))
			{
				_uriBuilder.SetQueryParameter(queryOption.Key, queryOption.Value);
			}
		}

		#endregion Internal Methods Area
	}
}
