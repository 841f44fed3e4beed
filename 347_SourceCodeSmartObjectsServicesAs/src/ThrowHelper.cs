/*
 * Central source of failures: each Throw method formats a resource message from Errors and throws
 * a plain System.Exception, so callers such as DescribeSchema surface only the formatted text
 * through their catch blocks. The two ThrowIf extension methods throw ArgumentException carrying
 * the parameter name, and they return normally when the value is present.
 */
namespace SourceCode.SmartObjects.Services.AssureSign
{
    using Properties;

    // ReSharper disable once InconsistentNaming
    public static class ThrowHelper
    {
        public static void ThrowGenericException(string message)
        {
            throw new System.Exception(string.Format(Errors.GenericException, message));
        }

        public static void ThrowDetailedException(string summary, string details)
        {
            throw new System.Exception(string.Format(Errors.DetailedException, summary, details));
        }

        public static void ThrowMissingServiceConfigurationKey(string expectedKey)
        {
            throw new System.Exception(string.Format(Errors.MissingServiceConfigurationKeyMissingServiceConfigurationKey, expectedKey));
        }

        public static void ThrowMissingCollectionKey(string expectedKey)
        {
            throw new System.Exception(string.Format(Errors.MissingCollectionKey, expectedKey));
        }

        public static void ThrowInvalidServiceConfigurationKeyValue(string invalidKey, string expectedFormatOrType)
        {
            throw new System.Exception(string.Format(Errors.InvalidServiceConfigurationKeyValue, invalidKey, expectedFormatOrType));
        }

        public static void ThrowServiceAuthenticationModeNotSupported(string currentMode)
        {
            throw new System.Exception(string.Format(Errors.ServiceAuthenticationModeNotSupported, currentMode));
        }

        public static void ThrowServiceCredentialsNotSpecified()
        {
            throw new System.Exception(Errors.ServiceCredentialsNotSpecified);
        }

        /// <summary>
        /// A null or empty message selects the undetailed unauthorized text; any other message is
        /// inserted into the detailed format.
        /// </summary>
        public static void ThrowServiceCredentialsInvalid(string message = "")
        {
            throw new System.Exception(!string.IsNullOrEmpty(message)
                                        ? string.Format(Errors.ServiceAuthenticationUnauthorizedDetailedException, message)
                                        : Errors.ServiceAuthenticationUnauthorizedException);
        }

        /// <summary>
        /// An extension on any reference type, called as value.ThrowIfNull("name"); only null
        /// fails, so an empty string passes.
        /// </summary>
        public static void ThrowIfNull<T>(this T parameter, string name) where T : class
        {
            if (parameter == null)
                throw new System.ArgumentException(Errors.ErrorRequiredEmpty, name);
        }

        /// <summary>
        /// Stricter than ThrowIfNull: null, empty and whitespace-only text such as three spaces all
        /// fail, with the same required-value message.
        /// </summary>
        public static void ThrowIfNullOrWhiteSpace(this string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new System.ArgumentException(Errors.ErrorRequiredEmpty, name);
        }
    }
}
