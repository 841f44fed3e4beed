/*
 * Wraps a DirectoryServicesCOMException in an exception whose message holds a generic resource
 * text. When the error code appears in a static table, the message also holds the LDAP code name
 * and its resource description. The ErrorDetail helpers build that table once, when the type is
 * initialized. GenerateMessage runs inside the constructor chain, before the base Exception
 * receives the text.
 */
using SourceCode.Security.AccountManagement.Properties;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.Serialization;
using System.Text;

namespace SourceCode.Security.AccountManagement.Exceptions
{
    [Serializable]
    public class ActiveDirectionException : Exception
    {
        #region ADSI Errors

        /// <summary>
        /// Keys are the unsigned form of the COM error code. Any exception thrown while this table
        /// is filled, such as one from a duplicate key, surfaces as a TypeInitializationException
        /// on first use of the class.
        /// </summary>
        static Dictionary<uint, Dictionary<string, string>> ADSIErrorCodes = new Dictionary<uint, Dictionary<string, string>>()
    {
      { 0x80070005,ErrorDetail("LDAP_INSUFFICIENT_RIGHTS")},
      { 0x80070008,ErrorDetail("LDAP_NO_MEMORY")},
      { 0x8007001f,ErrorDetail("LDAP_OTHER")},
      { 0x800700ea,ErrorDetail("LDAP_MORE_RESULTS_TO_RETURN")},
      { 0x800704c7,ErrorDetail("LDAP_USER_CANCELLED")},
      { 0x800704c9,ErrorDetail("LDAP_CONNECT_ERROR")},
      { 0x8007052e,ErrorDetail("LDAP_INVALID_CREDENTIALS")},
      { 0x800705b4,ErrorDetail("LDAP_TIMEOUT")},
      { 0x80071392,ErrorDetail("LDAP_ALREADY_EXISTS")},
      { 0x8007200a,ErrorDetail("LDAP_NO_SUCH_ATTRIBUTE")},
      { 0x8007200b,ErrorDetail("LDAP_INVALID_SYNTAX")},
      { 0x8007200c,ErrorDetail("LDAP_UNDEFINED_TYPE")},
      { 0x8007200d,ErrorDetail("LDAP_ATTRIBUTE_OR_VALUE_EXISTS")},
      { 0x8007200e,ErrorDetail("LDAP_BUSY")},
      { 0x8007200f,ErrorDetail("LDAP_UNAVAILABLE")},
      { 0x80072014,ErrorDetail("LDAP_OBJECT_CLASS_VIOLATION")},
      { 0x80072015,ErrorDetail("LDAP_NOT_ALLOWED_ON_NONLEAF")},
      { 0x80072016,ErrorDetail("LDAP_NOT_ALLOWED_ON_RDN")},
      { 0x80072017,ErrorDetail("LDAP_NO_OBJECT_CLASS_MODS")},
      { 0x80072020,ErrorDetail("LDAP_OPERATIONS_ERROR")},
      { 0x80072021,ErrorDetail("LDAP_PROTOCOL_ERROR")},
      { 0x80072022,ErrorDetail("LDAP_TIMELIMIT_EXCEEDED")},
      { 0x80072023,ErrorDetail("LDAP_SIZELIMIT_EXCEEDED")},
      { 0x80072024,ErrorDetail("LDAP_ADMIN_LIMIT_EXCEEDED")},
      { 0x80072025,ErrorDetail("LDAP_COMPARE_FALSE")},
      { 0x80072026,ErrorDetail("LDAP_COMPARE_TRUE")},
      { 0x80072027,ErrorDetail("LDAP_AUTH_METHOD_NOT_SUPPORTED")},
      { 0x80072028,ErrorDetail("LDAP_STRONG_AUTH_REQUIRED")},
      { 0x80072029,ErrorDetail("LDAP_INAPPROPRIATE_AUTH")},
      { 0x8007202a,ErrorDetail("LDAP_AUTH_UNKNOWN")},
      { 0x8007202b,ErrorDetail("LDAP_REFERRA")},
      { 0x8007202c,ErrorDetail("LDAP_UNAVAILABLE_CRIT_EXTENSION")},
      { 0x8007202d,ErrorDetail("LDAP_CONFIDENTIALITY_REQUIRED")},
      { 0x8007202e,ErrorDetail("LDAP_INAPPROPRIATE_MATCHING")},
      { 0x8007202f,ErrorDetail("LDAP_CONSTRAINT_VIOLATION")},
      { 0x80072030,ErrorDetail("LDAP_NO_SUCH_OBJECT")},
      { 0x80072031,ErrorDetail("LDAP_ALIAS_PROBLEM")},
      { 0x80072032,ErrorDetail("LDAP_INVALID_DN_SYNTAX")},
      { 0x80072033,ErrorDetail("LDAP_IS_LEAF")},
      { 0x80072034,ErrorDetail("LDAP_ALIAS_DEREF_PROBLEM")},
      { 0x80072035,ErrorDetail("LDAP_UNWILLING_TO_PERFORM")},
      { 0x80072036,ErrorDetail("LDAP_LOOP_DETECT")},
      { 0x80072037,ErrorDetail("LDAP_NAMING_VIOLATION")},
      { 0x80072038,ErrorDetail("LDAP_RESULTS_TOO_LARGE")},
      { 0x80072039,ErrorDetail("LDAP_AFFECTS_MULTIPLE_DSAS")},
      { 0x8007203a,ErrorDetail("LDAP_SERVER_DOWN")},
      { 0x8007203b,ErrorDetail("LDAP_LOCAL_ERROR")},
      { 0x8007203c,ErrorDetail("LDAP_ENCODING_ERROR")},
      { 0x8007203d,ErrorDetail("LDAP_DECODING_ERROR")},
      { 0x8007203e,ErrorDetail("LDAP_FILTER_ERROR")},
      { 0x8007203f,ErrorDetail("LDAP_PARAM_ERROR")},
      { 0x80072040,ErrorDetail("LDAP_NOT_SUPPORTED")},
      { 0x80072041,ErrorDetail("LDAP_NO_RESULTS_RETURNED")},
      { 0x80072042,ErrorDetail("LDAP_CONTROL_NOT_FOUND")},
      { 0x80072043,ErrorDetail("LDAP_CLIENT_LOOP")},
      { 0x80072044,ErrorDetail("LDAP_REFERRAL_LIMIT_EXCEEDED")},
    };

        /// <summary>
        /// nameof yields the literal keys "Code" and "Description" that GenerateMessage reads back,
        /// so renaming these parameters breaks those lookups.
        /// </summary>
        static Dictionary<string, string> ErrorDetail(string Code, string Description)
        {
            return new Dictionary<string, string>() { { nameof(Code), Code }, { nameof(Description), Description } };
        }

        /// <summary>
        /// Looks up the description in the resources under the code name itself, so a table entry
        /// shows a description only if a resource of the same name exists.
        /// </summary>
        static Dictionary<string, string> ErrorDetail(string Code)
        {
            return ErrorDetail(Code, Resources.ResourceManager.GetString(Code));
        }
        #endregion ADSI Errors

        /// <summary>
        /// The message is composed before the base constructor runs. inner must not be null,
        /// because GenerateMessage reads its ErrorCode.
        /// </summary>
        public ActiveDirectionException(string message, DirectoryServicesCOMException inner) : base(GenerateMessage(message, inner), inner) { }

        /// <summary>
        /// An empty custom message is skipped, so the text starts with the generic resource line.
        /// </summary>
        public ActiveDirectionException(DirectoryServicesCOMException inner) : this(string.Empty, inner) { }

        /// <summary>
        /// Every AppendLine adds a newline, so the result always ends with one. The lines run: the
        /// custom message if given, the generic text, then the details header, the code and the
        /// description when the code is in the table.
        /// </summary>
        static string GenerateMessage(string CustomMessage, DirectoryServicesCOMException ex)
        {
            StringBuilder message = new StringBuilder();
            if (!string.IsNullOrEmpty(CustomMessage)) message.AppendLine(CustomMessage);
            message.AppendLine(Resources.ErrorActiveDirectoryErrorHasOccured);
            // ErrorCode is a signed int, and the default unchecked cast keeps its bits. For
            // example, -2147024891 becomes 0x80070005, which matches the table's first key.
            if (ADSIErrorCodes.ContainsKey((uint)ex.ErrorCode))
            {
                message.AppendLine(Resources.ErrorDetails);
                var details = ADSIErrorCodes[(uint)ex.ErrorCode];
                message.AppendLine($"LDAP Message {details["Code"]}");
                message.AppendLine($"Description {details["Description"]}");
            }
            return message.ToString();
        }

        /// <summary>
        /// Required so this [Serializable] exception can be rebuilt during deserialization. It
        /// restores the stored message instead of calling GenerateMessage again.
        /// </summary>
        protected ActiveDirectionException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
