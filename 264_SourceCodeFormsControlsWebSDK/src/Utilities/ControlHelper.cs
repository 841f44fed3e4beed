using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Xml;
using SourceCode.Forms.Controls.Web.Shared;
using System.Web;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
    /// <summary>
    /// Class containing helper methods for a server side control.
    /// </summary>
    public sealed class ControlHelper
    {
        /// <summary>
        /// The purpose with which SmartObject methods are encrypted / decrypted.
        /// </summary>
        internal const string CUSTOM_CONTROL_SMO_METHOD_AUTH_PURPOSE = "CustomCtrlSMOMethodExecAuth";

        /// <summary>
        /// Gets a value indicating whether method names should be obfuscated in client side functions (will make method calls unreadable).
        /// </summary>
        /// <value><c>True</c> if method names are obfuscated; as opposed to <c>False</c>.</value>
        public static bool ObfuscateMethodNames { get; private set; }
        static ControlHelper()
        {
            // The setting defaults to true. Any value other than true/false or 1/0 makes
            // XmlConvert throw in the static constructor, so the type cannot be used.
            ObfuscateMethodNames = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Runtime.ObfuscateMethodNames"] ?? "true").ToLowerInvariant());
        }

        /// <summary>
        /// Attempts to convert the specified a string into a given type.
        /// </summary>
        /// <param name="type">The type that contains the property to convert.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="value">The value to convert.</param>
        /// <returns></returns>
        internal static object CoherceStringToPropertyType(Type type, string propertyName, object value)
        {
            //This methods is implemented to overcome the problem caused by WebConvert which implements the functionality of
            //converting values using a TypeConverter internally in System.Web.dll. WebConvert is used by
            //Page.ParseStringValue() in order to convert values based on the TypeConverter of the a property's type.
            //The reason for WebConvert being internal to System.Web.dll is that its intent is to be used by the
            //framework alone. The problem with using Page.ParseStringValue() is that it will not produce the
            //same results as calling a TypeConverter's ConvertFromString(). An example of this is when converting
            //"1, 2" into a System.Drawing.Size value, which would result in Size(1,2) using SizeConverter, while
            //Page.ParseStringValue() result in an exception.

            if (value != null && value.ToString() == "auto")
            {
                // "auto" converts to null for every property type.
                return null;
            }

            //Check for a type converter for the property type.
            TypeConverter converter = TypeDescriptor.GetConverter(type.GetProperty(propertyName).PropertyType);

            object convertedValue = null;

            // The converter is chosen by its exact type name, so a subclass of one of these
            // converters is treated as the default case.
            switch (converter.GetType().FullName)
            {
                case "System.ComponentModel.ByteConverter":
                case "System.ComponentModel.Int16Converter":
                case "System.ComponentModel.Int32Converter":
                case "System.ComponentModel.Int64Converter":
                case "System.ComponentModel.UInt16Converter":
                case "System.ComponentModel.UInt32Converter":
                case "System.ComponentModel.UInt64Converter":
                case "System.ComponentModel.DoubleConverter":
                case "System.ComponentModel.DecimalConverter":
                case "System.ComponentModel.BooleanConverter":
                case "System.ComponentModel.DateTimeConverter":
                case "System.Web.UI.WebControls.UnitConverter":

                    //To ensure conversion reliability, set the culture to a well known culture, as some cultures may have uncommon string-based representations. (this is slower though)
                    CultureInfo previousCulture = CultureInfo.CurrentCulture;
                    try
                    {
                        // The thread culture is switched because some converters read the current
                        // culture. It is put back in finally, even when the conversion throws.
                        Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                        convertedValue = converter.ConvertFrom(value);
                    }
                    finally
                    {
                        Thread.CurrentThread.CurrentCulture = previousCulture;
                    }
                    break;

                default:
                    convertedValue = converter.ConvertFrom(value);
                    break;
            }

            return convertedValue;
        }

        /// <summary>
        /// Registers a javascript resource client file.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="path">The path.</param>
        /// <param name="addFileVersion">A value indicating whether to add a file version query string to the path.</param>
        /// <param name="validateExists">A value indicating whether the specified javascript file should be validated to exist.</param>
        /// <param name="assemblyType">Type of assembly to use fully resolve a project assembly project physical path.</param>
        /// <returns>
        ///   <c>True</c> if specified javascript file could validated to exist or validation is not supported; otherwise, <c>False</c>
        /// </returns>
        public static bool RegisterJavaScript(Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null)
        {
            return ControlUtils.Instance.RegisterJavaScript(page, path, addFileVersion, validateExists, true, assemblyType);
        }

        /// <summary>
        /// Determines whether the specified page has javascript include for the specified file.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="path">The path which may or may not include a leading '/'. only filename without query string is used for comparison.</param>
        /// <returns>
        ///   <c>True</c> if page has javascript include for the file; otherwise, <c>False</c>.
        /// </returns>
        public static bool HasJavaScript(Page page, string path)
        {
            return ControlUtils.Instance.HasJavaScript(page, path);
        }

        /// <summary>
        /// Registers a stylesheet resource client file.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="path">The path.</param>
        /// <param name="addFileVersion">A value indicating whether to add a file version query string to the path.</param>
        /// <param name="validateExists">A value indicating whether the specified stylesheet file should be validated to exist.</param>
        /// <param name="assemblyType">Type of assembly to use fully resolve a project assembly project physical path.</param>
        /// <returns>
        ///   <c>True</c> if specified stylesheet file could validated to exist or validation is not supported; otherwise, <c>False</c>
        /// </returns>
        public static bool RegisterStyleSheet(Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null)
        {
            return ControlUtils.Instance.RegisterStyleSheet(page, path, addFileVersion, validateExists,assemblyType);
        }

        /// <summary>
        /// Determines whether the specified page has stylesheet include for the specified file.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="path">The path which may or may not include a leading '/'. only filename without query string is used for comparison.</param>
        /// <returns>
        ///   <c>True</c> if page has stylesheet include for the file; otherwise, <c>False</c>.
        /// </returns>
        public static bool HasStyleSheet(Page page, string path)
        {
            return ControlUtils.Instance.HasStyleSheet(page, path);
        }

        /// <summary>
        /// Escapes the source code string containing simple characters and line breaks so it can be used as the value of a javascript string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The escaped string ready to be set as the value of a javascript variable.</returns>
        public static string EscapeStringForJsVariable(string value)
        {
            // Backslashes are escaped first, so that the escapes added after them are not doubled.
            // Only Environment.NewLine is converted; a lone \n or \r stays unchanged.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace(Environment.NewLine, "\\n");
        }

        /// <summary>
        /// Decrypts a SmartObject method name.
        /// </summary>
        /// <param name="encryptedMethod">The encrypted method.</param>
        /// <param name="smartObjectKey">The SmartObject key against which to validate the SmartObject decrypted version.</param>
        /// <returns>Decrypted method value</returns>
        /// <exception cref="ArgumentNullException">encryptedMethod</exception>
        public static string DecryptSmartObjectMethodName(string encryptedMethod, string smartObjectKey)
        {
            ThrowHelper.CheckNullOrEmpty("encryptedMethod", encryptedMethod);
            try
            {
                // The purpose string must be the same one used in EncryptSmartObjectMethodName, or
                // decryption fails.
                string decryptedText = MachineKeyUtility.Decrypt(encryptedMethod, true, CUSTOM_CONTROL_SMO_METHOD_AUTH_PURPOSE);

                if (string.IsNullOrEmpty(decryptedText))
                {
                    ThrowHelper.CheckNullOrEmpty("decryptedText", decryptedText);
                }
                
                // The text before the first comma is the key, so a key containing a comma cannot
                // be checked correctly. The method name may contain commas.
                int splitLocation = decryptedText.IndexOf(',');

                if (splitLocation >= 0)
                {
                    string smartObjectKeyFromDecryptedValue = decryptedText.Substring(0, splitLocation);
                    // An empty smartObjectKey is always rejected, even when the encrypted key was
                    // also empty.
                    if (!string.IsNullOrEmpty(smartObjectKey)
                        && smartObjectKeyFromDecryptedValue.Equals(smartObjectKey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return decryptedText.Substring(splitLocation + 1);
                    }
                    else
                    {
                        throw new ArgumentException($"Invalid SmartObject key. SmartObject decryption text '{decryptedText}' does not contain decryption key '{smartObjectKey}'");
                    }
                }
                else
                {
                    throw new ArgumentException($"Decrypted SmartObject method text '{decryptedText}' is not in the correct format");
                }
            }
            catch (Exception ex)
            {
                Log.Message(Log.Level.Error, "ControlHelper.DecryptSmartObjectMethodName", "Error decrypting smartObject method name. Error: {0}", ex.Message.ToString(CultureInfo.InvariantCulture));
                throw new SmartFormUnauthorizedAccessException(Properties.Resources.UnauthorisedSMOAccess);
            }
        }

        /// <summary>
        /// Encrypts a SmartObject method name.
        /// </summary>
        /// <param name="method">The SmartObject method.</param>
        /// <param name="smartObjectKey">The SmartObject key which is encrypted as part of the SmartObject encrypted method value.</param>
        /// <returns>SmartObject Encrypted method value</returns>
        public static string EncryptSmartObjectMethodName(string method, string smartObjectKey)
        {
            // The value is "key,method", which DecryptSmartObjectMethodName splits at the first
            // comma.
            return MachineKeyUtility.Encrypt(smartObjectKey + "," + method, true, CUSTOM_CONTROL_SMO_METHOD_AUTH_PURPOSE);
        }
    }

    /// <summary>
    /// SmartFormUnauthorizedAccessException exception class to map the SmartObject Unauthorised Access
    /// to a forms style exception.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class SmartFormUnauthorizedAccessException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmartFormUnauthorizedAccessException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public SmartFormUnauthorizedAccessException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartFormUnauthorizedAccessException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public SmartFormUnauthorizedAccessException(string message, Exception innerException) : base(message, innerException) { }
    }
}
