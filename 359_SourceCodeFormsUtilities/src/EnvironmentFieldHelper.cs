/*
 * Decides whether an environment field may be synced: an app setting, read once and cached, can
 * allow every field; otherwise fields whose type id is one of six listed ids are refused.
 */
using SourceCode.EnvironmentSettings.Client;
using System;
using System.Xml;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Helper class to check environment fields
    /// </summary>
    public class EnvironmentFieldHelper
    {
        /// <summary>
        /// Null means the setting has not been read yet; the setter replaces the cached value.
        /// </summary>
        private static bool? _allowSensitiveEnvironmentFields;
        internal static bool AllowSensitiveEnvironmentFields
        {
            get
            {
                if (!_allowSensitiveEnvironmentFields.HasValue)
                {
                    // A missing setting counts as "false"; lower-casing lets "True" parse, since
                    // XmlConvert.ToBoolean accepts only lower-case words, and any other text
                    // throws FormatException.
                    _allowSensitiveEnvironmentFields = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.AllowSensitiveEnvironmentFields"] ?? "false").ToLowerInvariant());
                }
                return _allowSensitiveEnvironmentFields.Value;
            }
            set
            {
                _allowSensitiveEnvironmentFields = value;
            }
        }

        /// <summary>
        /// Validate the supplied field can be synced
        /// </summary>
        /// <param name="field">Field to check</param>
        /// <returns>True if allowed to be sycned</returns>
        public static bool EnvironmentFieldTypeAllowed(EnvironmentField field)
        {
            if (AllowSensitiveEnvironmentFields)
            {
                return true;
            }

            // Upper-casing makes the match against the upper-case ids below case-insensitive; a
            // null id matches no case and is allowed.
            string adjustedFieldTypeId = field.FieldTypeId?.ToUpperInvariant();

            switch (adjustedFieldTypeId)
            {
                case "19DD6103-95A9-4F3A-88CF-7895642FE10B":
                case "92DA5683-F208-4731-99ED-CF90F6FFC9C8":
                case "6ACEC7B7-C52D-43BA-B08E-C886B8828AFB":
                case "96D7DCE5-C397-4E81-8B6E-8607AD12E13D":
                case "6B03DB1F-F477-41A7-A101-942DD81E2326":
                case "6D20200E-547D-491F-8122-7E4D34274421":
                    return false;
            }
            return true;
        }
    }
}
