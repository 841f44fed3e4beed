/*
 * Describes one REST call: host, path, parameters sorted by ParameterType, payload, authorization,
 * method and content types. Relative and absolute Uri views and a query string are exposed for
 * building the request.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.DocuSign.Messaging;

namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    public interface IRestRequest
    {
        Uri Host { get; }
        string Path { get; }
        List<Parameter> Parameters { get; }
        /// <summary>
        /// Both overloads return the request, so calls can be chained.
        /// </summary>
        IRestRequest AddParameter(Parameter parameter);
        IRestRequest AddParameter(string name, object value, ParameterType type);
        string Payload { get; set; }
        string Authorization { get; set; }
        RequestMethod Method { get; set; }
        string ContentType { get; set; }
        string Accept { get; set; }
        List<Parameter> Headers { get; }
        List<Parameter> BodyParameters { get; }
        Uri AbsoluteUri { get; }
        Uri Uri { get; }
        string GetQueryString();
    }
}
