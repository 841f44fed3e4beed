/*
 * Turns a RestSharp response into an exception describing the failure, or null when there is
 * nothing to report. It returns the exception instead of throwing it. A status of 300 or above
 * always yields an InvalidOperationException. Its message comes from the first entry of a JSON
 * error array when one can be read, and otherwise from the raw body or the status description.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using RestSharp;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Extensions
{
    internal static class IResponseRequestExtensions
    {
        internal static Exception CreateException(this IRestResponse response)
        {
            response.ThrowIfNull(nameof(response));
            if ((int)response.StatusCode >= 300)
            {
                Exception ex = null;

                if (string.IsNullOrEmpty(response.Content))
                {
                    ex = new InvalidOperationException(response.StatusDescription);
                }
                else
                {
                    try
                    {
                        var settings = new JsonSerializerSettings();
                        settings.Error += delegate (object serializer, Newtonsoft.Json.Serialization.ErrorEventArgs err) { err.ErrorContext.Handled = true; };
                        // The body is read as an array and only its first error is used; a body
                        // that is not such an array throws, and the catch below takes over.
                        var error = JsonConvert.DeserializeObject<ApiError[]>(response.Content).FirstOrDefault();
                        if (error != null)
                        {
                            ex = new InvalidOperationException(error.GetErrorMessage());
                        }
                    }
                    catch
                    {
                        ex = new InvalidOperationException(response.Content);
                    }

                    // An empty array, or an error with no message text, falls back to the raw body
                    // as the message.
                    if (ex == null || string.IsNullOrEmpty(ex.Message))
                    {
                        ex = new InvalidOperationException(response.Content);
                    }
                }

                return ex;
            }
            else
            {
                // Below 300, including a status of 0 when no response arrived, only a transport
                // error message produces an exception.
                if (string.IsNullOrEmpty(response.ErrorMessage) == false)
                {
                    return new InvalidOperationException(response.ErrorMessage);
                }
            }

            return null;
        }
    }
}
