/*
 * Two helpers for SmartObject results: one flattens process designer XML into a
 * semicolon-terminated list of ids, and the other turns a SmartObjectException's broker data into
 * readable text and always ends by throwing.
 */
using System;
using System.Text;
using System.Xml.Linq;
using SourceCode.SmartObjects.Client;

namespace SourceCode.SharePoint15.Utilities
{
    public static class Common
    {

        /// <summary>
        /// Helper method to xmlify process designers.
        /// </summary>
        /// <param name="processDesignersElement"></param>
        /// <returns></returns>
        public static string ParseProcessDesginersToGroupIds(XElement processDesignersElement)
        {
            var groupIds = string.Empty;
            // A null element gives back an empty string.
            if (processDesignersElement != null && processDesignersElement.ToString() != string.Empty)
            {
                // Reads the object/fields/field/value path under the given element. Every field
                // needs a value child, or Element returns null and the .Value call throws. For
                // example, values "12" and "34" give "12;34;", with a trailing separator.
                var fields = processDesignersElement.Elements("object").Elements("fields").Elements("field");
                foreach (var field in fields)
                {
                    var value = field.Element("value").Value.ToString();
                    groupIds = groupIds + value + ";";
                }
            }
            return groupIds;
        }

        /// <summary>
        /// Parse SmartObjectException's Data
        /// </summary>
        /// <param name="smartObjectException">SourceCode.SmartObjects.Client.SmartObjectException</param>
        public static void HandleSmartObjectException(SmartObjectException smartObjectException)
        {
            var errorMessages = new StringBuilder();
            foreach (SmartObjectExceptionData exceptionData in smartObjectException.BrokerData)
            {
                var message = exceptionData.Message;
                var serviceName = exceptionData.ServiceName;
                var serviceGuid = exceptionData.ServiceGuid;
                var severity = exceptionData.Severity.ToString();
                var innerExceptionMessage = exceptionData.InnerExceptionMessage;

                errorMessages.AppendLine("Service: " + serviceName);
                errorMessages.AppendLine("Service Guid: " + serviceGuid);
                errorMessages.AppendLine("Severity: " + severity);
                errorMessages.AppendLine("Error Message: " + message);
                errorMessages.AppendLine("InnerException Message: " + innerExceptionMessage);
            }
            // Each broker entry adds five lines. If there is at least one entry, the text is
            // thrown as a new plain Exception that does not carry the original as its inner
            // exception; with no entries, the original exception is rethrown.
            if (errorMessages.Length > 0)
            {
                throw new Exception(errorMessages.ToString());
            }
            throw smartObjectException;
        }
    }
}
