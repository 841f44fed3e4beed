/*
 * Turns exceptions thrown by the OData client into plain exceptions with readable messages.
 * GenerateException walks to the innermost exception and, when it is a DataServiceClientException,
 * rebuilds the message from the error XML the service sent; any other innermost exception is
 * returned as is.
 */
using System;
using System.Data.Services.Client;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    internal static class ExceptionExtensions
    {
        internal static Exception GenerateException(this Exception exception)
        {
            if (exception is null)
            {
                return null;
            }

            // For example, an exception wrapping a TargetInvocationException that wraps a
            // DataServiceClientException yields the client exception.
            var exceptionInner = exception.GetInnerExeption();

            if (exceptionInner is DataServiceClientException clientException)
            {
                return ParseErrorDetails(clientException);
            }

            return exceptionInner;
        }

        internal static Exception GetInnerExeption(this Exception exception)
        {
            // Recursion ends at the first exception with no inner exception; a null argument
            // throws here, which GenerateException guards against.
            if (exception.InnerException is null)
            {
                return exception;
            }

            return GetInnerExeption(exception.InnerException);
        }

        private static Exception ParseErrorDetails(DataServiceClientException dataServiceClientException)
        {
            if (!(dataServiceClientException is null))
            {
                try
                {
                    var errorMessageBuilder = new StringBuilder();

                    XNamespace ns = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
                    // The client exception message holds the service's error document; each
                    // distinct message element in the data services metadata namespace becomes one
                    // line.
                    foreach (var errorMessage in XDocument.Parse(dataServiceClientException.Message).Document.Descendants(ns + "message").Select(i => i.Value).Distinct())
                    {
                        if (errorMessageBuilder.Length != 0)
                        {
                            errorMessageBuilder.AppendLine();
                        }

                        errorMessageBuilder.Append(errorMessage);
                    }

                    // XML without any such element falls back to the raw message.
                    if (errorMessageBuilder.Length == 0)
                    {
                        errorMessageBuilder.Append(dataServiceClientException.Message);
                    }

                    return new Exception(errorMessageBuilder.ToString());
                }
                catch
                {
                    // Reached when the message cannot be parsed as XML; the raw message is used,
                    // or a resource text when it is empty.
                    if (!string.IsNullOrEmpty(dataServiceClientException.Message))
                    {
                        return new Exception(
                            dataServiceClientException.Message);
                    }

                    return new Exception(Resources.Service_Returned_Error_Without_Message);
                }
            }

            return dataServiceClientException;
        }
    }
}
