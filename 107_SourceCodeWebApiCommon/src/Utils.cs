using System;
using System.ComponentModel;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.WebPages;
using NJsonSchema;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Resources;

namespace SourceCode.Web.Api.Common
{
    /// <summary>
    /// Generic Utility Functions
    /// </summary>
    public static class Utils
    {
        #region Conversions
        /// <summary>
        /// Convert a string to its target value type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s"></param>
        /// <returns></returns>
        public static T? ToNullable<T>(this string s) where T : struct
        {
            // Starts as default(T), so null, empty or whitespace input returns the type's default
            // value, for example 0 for int, never null.
            var result = new T();
            try
            {
                // Whitespace is treated like empty and skips conversion instead of failing.
                if (!string.IsNullOrWhiteSpace(s))
                {
                    var converter = TypeDescriptor.GetConverter(typeof(T));
                    var convertedValue = converter.ConvertFrom(s);
                    if (convertedValue != null)
                        result = (T) convertedValue;
                }
            }
            catch (Exception ex)
            {
                // Any converter failure, for example "abc" to int, surfaces as an ApiException
                // with status 500, the original kept as inner exception.
                throw new ApiException(ExceptionMsg.ConversionToNullableException, ex);
            }


            return result;
        }
        #endregion

        /// <summary>
        /// Get the JSON type of the specified value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static JsonObjectType GetJsonType(string value)
        {
            // Numeric checks come first, so a string like "1" is Number, not Boolean.
            if (value.IsInt() || value.IsDecimal() || value.IsFloat())
                return JsonObjectType.Number;
            if (value.IsBool())
                return JsonObjectType.Boolean;
            // Only the literal word "List", in any case, maps to Array; a null value falls through
            // to String.
            if (value != null && value.Equals("List", StringComparison.InvariantCultureIgnoreCase))
                return JsonObjectType.Array;

            return JsonObjectType.String;
        }

        /// <summary>
        /// Get the "type" value for a given SmartObject property type.
        /// </summary>
        /// <param name="propType"></param>
        /// <returns></returns>
        public static string ToJsonValue(this PropertyType propType)
        {
            // Table and Hyperlink keep this empty string; they are accepted but get no sample
            // value.
            string propJsonValue = string.Empty;

            switch (propType)
            {
                case PropertyType.Char:
                case PropertyType.DateTime:
                case PropertyType.MultiValue:
                case PropertyType.GrandNumber:
                case PropertyType.Bigint:
                case PropertyType.Binary:
                case PropertyType.Memo:
                case PropertyType.Text:
                case PropertyType.Guid:
                    propJsonValue = "string";
                    break;
                case PropertyType.Number:
                case PropertyType.Double:
                case PropertyType.Decimal:
                    propJsonValue = "0";
                    break;
                case PropertyType.YesNo:
                    propJsonValue = "true";
                    break;
                case PropertyType.File:
                    // File properties get a two-element sample array as their JSON value.
                    propJsonValue = "[\"0\",\"1\"]";
                    break;
                case PropertyType.Contentlist:
                    // Yields the type name of object, "System.Object", as the placeholder value.
                    propJsonValue = new object().ToString();
                    break;
                case PropertyType.Table:
                case PropertyType.Hyperlink:
                    break;
                default:
                    // Any PropertyType not listed above throws, so new enum members must be added
                    // to this switch.
                    throw new ArgumentOutOfRangeException(nameof(propType), propType, null);
            }

            return propJsonValue;
        }

        /// <summary>
        /// Try to instantiate an object of type <typeparamref name="T"/>.<para />
        /// Checks <em><c>HttpConfiguration.Current#DependencyResolver</c></em>, and if that fails, falls back to <em><c>DependencyResolver.Current</c></em>.<para />
        /// If both fail, <em><c>default(T)</c></em> is returned.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T Resolve<T>() where T : class
        {
            // Web API's resolver is tried first; a null there, or a result not of type T, falls
            // back to the MVC resolver, and null if both give nothing.
            return GlobalConfiguration.Configuration?.DependencyResolver?.GetService(typeof(T)) as T ?? DependencyResolver.Current?.GetService<T>();
        }
    }
}
