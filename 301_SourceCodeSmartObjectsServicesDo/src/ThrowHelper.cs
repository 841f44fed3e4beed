using System;
using SourceCode.SmartObjects.Services.DocGen.Properties;

namespace SourceCode.SmartObjects.Services.DocGen
{
    /// <summary>
    /// Central place for building the connector's exceptions with messages from the Errors
    /// resources; every method throws and never returns.
    /// </summary>
    internal static class ThrowHelper
    {
        /// <summary>
        /// Throws a <see cref="Exception"/> with a specified message.
        /// </summary>
        /// <param name="message">Inner exception message</param>
        internal static void ThrowGenericException(string message)
        {
            // The message fills the single placeholder of the generic format.
            throw new Exception(string.Format(Errors.GenericException, message));
        }

        /// <summary>
        /// Throws a <see cref="Exception"/> indicating a missing service configuration key.
        /// </summary>
        /// <param name="expectedKey">The expected key.</param>
        internal static void ThrowMissingServiceConfigurationKey(string expectedKey)
        {
            // Uses the resource whose name repeats the key name twice; renaming it in the resource
            // file must be matched here.
            throw new Exception(string.Format(Errors.MissingServiceConfigurationKeyMissingServiceConfigurationKey, expectedKey));
        }

        /// <summary>
        /// Throws a <see cref="Exception"/> indicating an invalid value for the given service configuration key was entered.
        /// </summary>
        /// <param name="invalidKey">The key with the invalid value.</param>
        /// <param name="expectedFormatOrType">The expected format or type.</param>
        internal static void ThrowInvalidServiceConfigurationKeyValue(string invalidKey, string expectedFormatOrType)
        {
            // Two placeholders: the key name first, then the expected format or type.
            throw new Exception(string.Format(Errors.InvalidServiceConfigurationKeyValue, invalidKey, expectedFormatOrType));
        }

        internal static void ThrowServiceAuthenticationModeNotSupported(string currentMode)
        {
            // The mode name is inserted into the message so the user sees which mode was rejected.
            throw new Exception(string.Format(Errors.ServiceAuthenticationModeNotSupported, currentMode));
        }

        internal static void ThrowServiceCredentialsNotSpecified()
        {
            // No placeholders; the message is used as is.
            throw new Exception(Errors.ServiceCredentialsNotSpecified);
        }

        internal static void ThrowInputPropertyNotFound(string propertyName)
        {
            // The property name fills the placeholder.
            throw new Exception(string.Format(Errors.InputPropertyNotFound, propertyName));
        }

        internal static void ThrowNullorEmptyParameterException(string operationName, string parameterName)
        {
            // The argument order matches the resource, where the operation is {0} and the
            // parameter is {1}.
            throw new Exception(string.Format(Errors.NullOrEmptyParameterException, operationName, parameterName));
        }

        internal static void ThrowPositiveValueException(string parameterName, object value)
        {
            // The value is both attached to the exception and formatted into the message as {1}.
            throw new ArgumentOutOfRangeException(parameterName, value, string.Format(Errors.PositiveIntegerException, parameterName, value));
        }

        internal static void ThrowInputNullOrEmpty(string paramName)
        {
            // The ArgumentException ParamName receives paramName while the message stays generic.
            throw new ArgumentException(Errors.NullorEmptyValue, paramName);
        }
    }
}
