/*
 * Adds authorization-failure text, built from resource strings, to a StringBuilder and returns the
 * builder so more calls can be chained.
 */
using System.Text;
using SmartObjectService.Web.Properties;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web.Extensions
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Passes no method name, so the label is taken from the method type.
        /// </summary>
        public static StringBuilder AppendAuthorizationFailedDetail(this StringBuilder message, string smartObjectName, MethodType methodType)
        {
            return message.AppendAuthorizationFailedDetail(smartObjectName, methodType, null);
        }

        public static StringBuilder AppendAuthorizationFailedDetail(this StringBuilder message, string smartObjectName, MethodType methodType, string methodName)
        {
            // A null builder yields a new empty builder; the failure detail is not written to it.
            if (message == null)
            {
                return new StringBuilder();
            }
            if (string.IsNullOrWhiteSpace(smartObjectName))
            {
                return message.Append(Resources.exUnableToDetermineSmartObject);
            }

            // A non-blank method name is used as given; otherwise Read uses the Load label and any
            // other method type uses the List label.
            return message.AppendFormat(Resources.exSmartObjectAuthorizationFailedDetail
                , smartObjectName
                , string.IsNullOrWhiteSpace(methodName) ? methodType == MethodType.Read ? Resources.LoadMethodTypeName : Resources.ListMethodTypeName : methodName);
        }
    }
}
