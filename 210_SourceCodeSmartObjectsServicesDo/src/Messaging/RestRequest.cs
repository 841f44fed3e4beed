/*
 * Describes one HTTP call: host, path, method, content types and a single list of parameters.
 * Query, header and body parameters are kept together and split by type only when read, through
 * AbsoluteUri, Headers and BodyParameters. HttpRequestHandler uses these to build the web request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.DocuSign.Interfaces;

namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	public class RestRequest : IRestRequest
	{
		public RestRequest(Uri hostUri) : this(hostUri, string.Empty)
		{
		}

		/// <summary>
		/// Defaults to JSON for both the sent and the accepted content type.
		/// </summary>
		public RestRequest(Uri hostUri, string path) : this(hostUri, path, "application/json", "application/json")
		{
		}

		public RestRequest(Uri hostUri, string path, string contentType, string accept)
		{
			Parameters = new List<Parameter>();
			Host = hostUri;
			Path = path;
			ContentType = contentType;
			Accept = accept;
		}

		public Uri Host { get; private set; }

		public string Path { get; private set; }

		public RequestMethod Method { get; set; }

		public Uri Uri
		{
			get { return new Uri(Host, Path); }
		}

		public string Payload { get; set; }

		public string Authorization { get; set; }

		public string ContentType { get; set; }

		public string Accept { get; set; }

		public Uri AbsoluteUri
		{
			get
			{
				// Uses the same filter as GetQueryString, so "?" is added only when some query
				// parameter has a non-empty value. Every parameter's Value is dereferenced, so it
				// must not be null.
				var queryStringParameters = Parameters.Where(p => p.Type.Equals(ParameterType.QueryString) && !string.IsNullOrEmpty( p.Value.ToString() )).ToList();
				return new Uri(Uri, queryStringParameters.Count == 0 ? string.Empty : string.Format("?{0}", GetQueryString()));
			}
		}

		private string CombineUriWithPath()
		{
			var combined = Uri.AbsoluteUri;
			if(!Path.StartsWith("/"))
			{
				combined += "/";
			}
			combined += Path;
			return combined;
		}

		public string GetQueryString()
		{
			if (Parameters.Count == 0)
				return string.Empty;
			// Names go in unencoded, values are escaped, and both keep the order they were added, e.g.
			// "from_date=x&status=sent".
			var queryStrings = from p in Parameters
				where !string.IsNullOrEmpty(p.Value.ToString()) && p.Type == ParameterType.QueryString
				select string.Format("{0}={1}", p.Name, Uri.EscapeDataString(p.Value.ToString()));
			return string.Join("&", queryStrings);
		}

		public List<Parameter> Parameters { get; private set; }

		/// <summary>
		/// Returns this, so calls can be chained.
		/// </summary>
		public IRestRequest AddParameter(Parameter parameter)
		{
			Parameters.Add(parameter);
			return this;
		}

		public IRestRequest AddParameter(string name, object value, ParameterType type)
		{
			var parameter = new Parameter { Name = name, Value = value, Type = type };
			Parameters.Add(parameter);
			return this;
		}

		public List<Parameter> Headers
		{
			// Parameters with empty values are dropped, the same rule the query string and body
			// use.
			get { return Parameters.Where(p => p.Type.Equals(ParameterType.HttpHeader) && !string.IsNullOrEmpty(p.Value.ToString())).ToList(); }
		}

		public List<Parameter> BodyParameters
		{
			get { return Parameters.Where(p => p.Type.Equals(ParameterType.RequestBody) && !string.IsNullOrEmpty(p.Value.ToString())).ToList();  }
		}
	}
}
