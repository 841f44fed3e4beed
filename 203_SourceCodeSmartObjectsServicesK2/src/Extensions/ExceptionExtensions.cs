/*
 * Turns exceptions from SmartObject and hosting calls into readable messages. GetExceptionMessage
 * tests its cases in a fixed order: SmartObject broker details, then an authentication failure
 * that carries custom data, then a chain of SCException messages under an inner
 * AggregateException, and finally the plain Message. GetExceptionFromSmartObjectException instead
 * returns a simpler Exception built from the first broker entry.
 */
using System;
using System.Linq;
using System.Text;
using SourceCode.Hosting.Exceptions;
using SourceCode.SmartObjects.Client;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class ExceptionExtensions
    {
        public static string GetExceptionMessage(this Exception exception)
        {
            if (exception is SmartObjectException smartObjectException)
            {
                var sb = new StringBuilder();
                // Each broker data entry adds a five-line block. With no entries the result is an
                // empty string, not the exception's own Message.
                foreach (SmartObjectExceptionData metadataValue in smartObjectException.BrokerData)
                {
                    string message = metadataValue.Message;
                    string serviceName = metadataValue.ServiceName;
                    string serviceGuid = metadataValue.ServiceGuid;
                    string severity = metadataValue.Severity.ToString();
                    string innerExceptionMessage = metadataValue.InnerExceptionMessage;
                    sb.AppendLine("Service: " + serviceName);
                    sb.AppendLine("Service Guid: " + serviceGuid);
                    sb.AppendLine("Severity: " + severity);
                    sb.AppendLine("Error Message: " + message);
                    sb.AppendLine("InnerException Message: " + innerExceptionMessage);
                }
                return sb.ToString();
            }
            if (exception is AuthenticationException authenticationException && !string.IsNullOrEmpty(authenticationException.CustomData))
            {
                // CustomData is appended as the callback URL only when it is not empty; otherwise
                // the checks continue.
                return $"{authenticationException.Message}\r\nCallback URL: {authenticationException.CustomData}";
            }
            if (exception.InnerException != null && exception.InnerException is AggregateException)
            {
                var aggrEx = exception.InnerException as AggregateException;
                if (aggrEx != null && aggrEx.InnerException != null)
                {
                    var sb = new StringBuilder("SmartObject Server Exception:\r\n");
                    // Follows InnerException links while each one is an SCException and stops at
                    // the first that is not. If the first one already is not, only the header line
                    // is returned.
                    for (var innerEx = aggrEx.InnerException; innerEx != null && innerEx is SCException; innerEx = innerEx.InnerException)
                    {
                        sb.AppendLine(innerEx.Message);
                    }

                    return sb.ToString();
                }
            }

            return exception.Message;
        }

        internal static Exception GetExceptionFromSmartObjectException(this Exception exception)
        {
            // Unwraps one TargetInvocationException layer, so an exception thrown inside a
            // reflective call is inspected directly.
            if (exception is System.Reflection.TargetInvocationException)
                exception = exception.InnerException;

            if (exception is SmartObjectException sEx)
            {
                // Only the first broker entry is used; when there are none, the
                // SmartObjectException itself is returned.
                var brokerData = sEx.BrokerData.OfType<SmartObjectExceptionData>().FirstOrDefault();

                if (brokerData != null)
                {
                    return new Exception($"{brokerData.Message} ({brokerData.ServiceName})");
                }
            }
            return exception;
        }
    }
}
