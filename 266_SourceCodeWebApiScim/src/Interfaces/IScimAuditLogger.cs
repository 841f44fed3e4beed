/*
 * Audit-logging contract with separate entries for a request, a response and an error. Each entry
 * takes the provider instance id, HTTP request, user, JSON payload, operation name, timestamp and
 * an optional duration.
 */
using System;
using System.Net.Http;

namespace SourceCode.Web.Api.Scim.Interfaces
{
    public interface IScimAuditLogger
    {
        void Request(string providerInstanceId, HttpRequestMessage request, string user, object jsonPayload,
            string operationName, DateTime timestamp, int? durationTime);

        void Response(string providerInstanceId, HttpRequestMessage request, string user, object jsonPayload,
            string operationName, DateTime timestamp, int? durationTime);

        void Error(string providerInstanceId, HttpRequestMessage request, string user, object jsonPayload,
            string operationName, DateTime timestamp, int? durationTime);
    }
}
