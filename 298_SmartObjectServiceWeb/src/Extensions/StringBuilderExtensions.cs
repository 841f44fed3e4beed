/*
 * Appends a localized authorization-failure message that names the SmartObject and the method
 * involved.
 */
using SmartObjectService.Web.Properties;
using SourceCode.SmartObjects.Client;
using System.Text;

namespace SmartObjectService.Web.Extensions
{
    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendAuthorizationFailedDetail(this StringBuilder message, string smartObjectName, MethodType methodType) =>
            AppendAuthorizationFailedDetail(message, smartObjectName, methodType, null);
        /// <summary>
        /// A null builder yields a new empty builder and nothing is appended. A blank SmartObject
        /// name appends the generic unable-to-determine message. Otherwise an explicit method name
        /// is used, or else the Load label for read and the List label for every other method type.
        /// </summary>
        public static StringBuilder AppendAuthorizationFailedDetail(this StringBuilder message, string smartObjectName, MethodType methodType, string methodName)
        {
            if (message == null)
            {
                return new StringBuilder();
            }

            if (string.IsNullOrWhiteSpace(smartObjectName))
                return message.Append(Resources.exUnableToDetermineSmartObject);

            return message.AppendFormat(Resources.exSmartObjectAuthorizationFailedDetail,
                smartObjectName, string.IsNullOrWhiteSpace(methodName) ? methodType == MethodType.read ? Resources.LoadMethodTypeName : Resources.ListMethodTypeName : methodName);
        }
    }
}
