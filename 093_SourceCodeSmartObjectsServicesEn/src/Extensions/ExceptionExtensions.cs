/*
 * Turns exceptions from OData client calls into one readable exception. GenerateException walks to
 * the innermost exception. When that is a DataServiceClientException, it rebuilds the exception
 * from the error messages in the body; any other innermost exception is returned as it is.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    using Microsoft.OData.Client;
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;

    internal static class ExceptionExtensions
    {
        internal static Exception GenerateException(this Exception exception)
        {
            if (exception == null)
            {
                return null;
            }

            Exception innerException = exception.GetInnerExeption();

            if (innerException is DataServiceClientException clientException)
            {
                return clientException.ParseErrorDetails();
            }

            return innerException;
        }

        /// <summary>
        /// Recurses through InnerException and returns the deepest exception, or the exception
        /// itself when it has none. This strips wrappers such as the TargetInvocationException that
        /// reflection calls add.
        /// </summary>
        internal static Exception GetInnerExeption(this Exception exception)
        {
            if (exception.InnerException == null)
            {
                return exception;
            }

            return exception.InnerException.GetInnerExeption();
        }

        private static Exception ParseErrorDetails(this DataServiceClientException dataServiceClientException)
        {
            if (dataServiceClientException == null)
            {
                return dataServiceClientException;
            }

            var errorMessageBuilder = new StringBuilder();
            try
            {
                // The exception message is parsed as XML, and each message element in the data
                // services metadata namespace is collected. Distinct then drops repeats, so two
                // identical messages give one line.
                var errorMessages = from i in XDocument.Parse(dataServiceClientException.Message).Document.Descendants("{http://schemas.microsoft.com/ado/2007/08/dataservices/metadata}message") select i.Value;

                foreach (var errorMessage in errorMessages.Distinct())
                {
                    if (errorMessageBuilder.Length != 0)
                    {
                        errorMessageBuilder.AppendLine();
                    }

                    errorMessageBuilder.Append(errorMessage);
                }

                if (errorMessageBuilder.Length == 0)
                {
                    errorMessageBuilder.Append(dataServiceClientException.Message);
                }

                return new Exception(errorMessageBuilder.ToString());
            }
            catch
            {
                // A message that is not XML makes Parse throw and lands here. The raw message is
                // used, or the resource text when there is none.
                if (!string.IsNullOrEmpty(dataServiceClientException.Message))
                {
                    return new Exception(dataServiceClientException.Message);
                }

                // There are some cases where the service does not return a valid error message with the error, in this case we default to generic - unhandled error message
                return new Exception(Properties.Resources.Service_Returned_Error_Without_Message);
            }
        }
    }
}
