using System;

namespace SourceCode.SmartObjects.Services.WorkflowImporter
{
    using Resources;
    using Errors = Resources.Errors;

    /// <summary>
    /// Each method always throws, so the compiler does not see code after a call as unreachable;
    /// callers add their own return or throw where needed.
    /// </summary>
    public static class ThrowHelper
    {
        /// <summary>
        /// Throw a generic exception
        /// </summary>
        /// <param name="message"></param>
        public static void ThrowGenericException(string message)
        {
            // Message text comes from the Errors resources; their placeholders must match the
            // arguments passed here.
            throw new Exception(string.Format(Errors.GenericException, message));
        }

        /// <summary>
        /// Throw a detailed exception
        /// </summary>
        /// <param name="summary"></param>
        /// <param name="details"></param>
        public static void ThrowDetailedException(string summary, string details)
        {
            throw new Exception(string.Format(Errors.DetailedException, summary, details));
        }

        /// <summary>
        /// Throw an exception for a missing service configuration key
        /// </summary>
        /// <param name="expectedKey"></param>
        public static void ThrowMissingServiceConfigurationKey(string expectedKey)
        {
            throw new Exception(string.Format(Errors.MissingServiceConfigurationKey, expectedKey));
        }
        /// <summary>
        /// Throw an exception for a missing collection key
        /// </summary>
        /// <param name="expectedKey"></param>
        public static void ThrowMissingCollectionKey(string expectedKey)
        {
            throw new Exception(string.Format(Errors.MissingCollectionKey, expectedKey));
        }

        /// <summary>
        /// Throw an exception for an invalid service configuration key
        /// </summary>
        /// <param name="invalidKey"></param>
        /// <param name="expectedFormatOrType"></param>
        public static void ThrowInvalidServiceConfigurationKeyValue(string invalidKey, string expectedFormatOrType)
        {
            throw new Exception(string.Format(Errors.InvalidServiceConfigurationKeyValue, invalidKey, expectedFormatOrType));
        }

        /// <summary>
        /// Throw an exception for an unsupported authentication mode
        /// </summary>
        /// <param name="currentMode"></param>
        public static void ThrowServiceAuthenticationModeNotSupported(string currentMode)
        {
            throw new Exception(string.Format(Errors.ServiceAuthenticationModeNotSupported, currentMode));
        }

        /// <summary>
        /// Throw an exception for when the service doesn't have credentials defined
        /// </summary>
        public static void ThrowServiceCredentialsNotSpecified()
        {
            throw new Exception(Errors.ServiceCredentialsNotSpecified);
        }

        /// <summary>
        /// Throw an exception for when the service is unable to authenticate with a K2 instance
        /// </summary>
        public static void ThrowServiceCredentialsInvalid(string message = "")
        {
            // The detailed message is used only when a non-empty message is given.
            throw new Exception(!string.IsNullOrEmpty(message) ? string.Format(Errors.ServiceAuthenticationUnauthorizedDetailedException, message) : Errors.ServiceAuthenticationUnauthorizedException);
        }

        /// <summary>
        /// Extension method for the ThrowIfNull check
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameter"></param>
        /// <param name="name"></param>
        public static void ThrowIfNull<T>(this T parameter, string name)
           where T : class
        {
            // Limited to reference types by the class constraint.
            if (parameter == null)
            {
                // The ArgumentException carries the parameter name for the caller.
                throw new ArgumentException(Errors.ErrorRequiredEmpty, name);
            }
        }

        /// <summary>
        /// Extension method for the ThrowIfNullorWhitespace check
        /// </summary>
        /// <param name="value"></param>
        /// <param name="name"></param>
        public static void ThrowIfNullOrWhiteSpace(this string value, string name)
        {
            // Rejects strings of only whitespace as well as null and empty.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(Errors.ErrorRequiredEmpty, name);
            }
        }
    }
}
