#region Usings

using SourceCode.SmartObjects.Services.DocuSign.Interfaces;
using System;

#endregion

namespace SourceCode.SmartObjects.Services.DocuSign
{
    //Custom Exception to throw an friendly message using the ServiceMessages
    internal static class ThrowHelper
    {

        /// <summary>
        /// Throws the generic exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="Exception"></exception>
        internal static void ThrowGenericException(string message)
        {
            // Every helper throws unconditionally; callers still need their own return or throw
            // for flow analysis.
            throw new Exception(String.Format(Properties.Errors.GenericException, message));
        }


        /// <summary>
        /// Throws the detail exception.
        /// </summary>
        /// <param name="errorDetail">The error detail.</param>
        /// <exception cref="Exception"></exception>
        internal static void ThrowDetailException(IErrorDetail errorDetail)
        {
            // Only Message is used; ErrorCode is not included in the text.
            throw new Exception(String.Format(Properties.Errors.DocuSignException, errorDetail.Message));
        }

        /// <summary>
        /// Throws the missing service configuration key.
        /// </summary>
        /// <param name="expectedKey">The expected key.</param>
        /// <exception cref="Exception"></exception>
        internal static void ThrowMissingServiceConfigurationKey(string expectedKey)
        {
            // Message text comes from the Errors resources, so changing placeholders there must
            // match the argument count here.
            throw new Exception(String.Format(Properties.Errors.MissingServiceConfigurationKeyMissingServiceConfigurationKey, expectedKey));
        }

        /// <summary>
        /// Throws the invalid service configuration key value.
        /// </summary>
        /// <param name="invalidKey">The invalid key.</param>
        /// <param name="expectedFormatOrType">Type of the expected format or.</param>
        /// <exception cref="Exception"></exception>
        internal static void ThrowInvalidServiceConfigurationKeyValue(string invalidKey, string expectedFormatOrType)
        {
            // Resource format takes two arguments, the key then the expected format or type.
            throw new Exception(String.Format(Properties.Errors.InvalidServiceConfigurationKeyValue, invalidKey, expectedFormatOrType));
        }

        /// <summary>
        /// Throws the service authentication mode not supported.
        /// </summary>
        /// <param name="currentMode">The current mode.</param>
        /// <exception cref="Exception"></exception>
        internal static void ThrowServiceAuthenticationModeNotSupported(string currentMode)
        {
            // currentMode is the enum name, shown to the user in the service message.
            throw new Exception(String.Format(Properties.Errors.ServiceAuthenticationModeNotSupported, currentMode));
        }

        /// <summary>
        /// Used when Static mode lacks a user name or password.
        /// </summary>
        internal static void ThrowServiceCredentialsNotSpecified()
        {
            throw new Exception(Properties.Errors.ServiceCredentialsNotSpecified);
        }

        /// <summary>
        /// Throws the input property not found.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <exception cref="Exception"></exception>
        internal static void ThrowInputPropertyNotFound(string propertyName)
        {
            throw new Exception(String.Format(Properties.Errors.InputPropertyNotFound, propertyName));
        }

        /// <summary>
        /// Throws the type of the recipient not found.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <exception cref="Exception"></exception>
        internal static void ThrowRecipientTypeNotFound(string type)
        {
            // The type name is placed into the resource message unchanged.
            throw new Exception(String.Format(Properties.Errors.RecipientTypeNotFound,type));
        }

        /// <summary>
        /// Throws the recipient not found.
        /// </summary>
        /// <param name="recipientId">The recipient identifier.</param>
        /// <exception cref="Exception"></exception>
        internal static void ThrowRecipientNotFound(string recipientId)
        {
            throw new Exception(String.Format(Properties.Errors.RecipientNotFound, recipientId));
        }

        /// <summary>
        /// Throws the null orEmptyParameter exceptioneption.
        /// </summary>
        /// <param name="operationName">Name of the operation.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <exception cref="Exception"></exception>
        internal static void ThrowNullorEmptyParameterException(string operationName, string parameterName)
        {
            // Resource format takes operation name first, then parameter name.
            throw new Exception(String.Format(Properties.Errors.NullOrEmptyParameterException, operationName, parameterName));
        }

        /// <summary>
        /// No arguments; the resource message alone describes the fault.
        /// </summary>
        internal static void ThrowInvalidEmbeddedRecipientException()
        {
            throw new Exception(Properties.Errors.InvalidEmbeddedRecipient);
        }

        /// <summary>
        /// Throws the positive value exception.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        internal static void ThrowPositiveValueException(string parameterName, object value)
        {
            // Unlike most helpers this throws ArgumentOutOfRangeException and carries the bad
            // value.
            throw new ArgumentOutOfRangeException(parameterName, value, String.Format(Properties.Errors.PositiveIntegerException, parameterName, value));
        }

        internal static void ThrowInputNullOrEmpty(string paramName)
        {
            // Throws ArgumentException with the resource text and the parameter name.
            throw new ArgumentException(Properties.Errors.NullorEmptyValue, paramName);
        }

        /// <summary>
        /// Throws InvalidOperationException, not a plain Exception, unlike most helpers here.
        /// </summary>
        internal static void ThowDraftInboxFolderMoveException()
        {
            throw new InvalidOperationException(Properties.Errors.DraftInboxFolderMoveException);
        }

        internal static void ThrowFolderNotFoundException(string folderName)
        {
            throw new Exception(String.Format(Properties.Errors.FolderNotFoundException, folderName));
        }

        
        /// <summary>
        /// fileName goes into the message, so users can see which file was empty.
        /// </summary>
        internal static void ThrowEmptyFileException(string fileName)
        {
            throw new Exception(string.Format(Properties.Errors.EmptyFileException, fileName));
        }

        internal static void ThrowRecipientRoleNotFoundException(string roleName)
        {
            throw new Exception(string.Format(Properties.Errors.RecipientRoleNotFoundException, roleName));
        }
    }
}
