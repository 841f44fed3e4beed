/*
 * Gives each service object wrapper common plumbing: a non-null Service, the service object
 * definition, and the path from validation to execution. ValidateAndExecute looks up the called
 * method, checks that every required property has non-blank text, and then runs the subclass
 * Execute. ExecuteMethod builds a DataTable from column names, lets a handler add rows, and stores
 * the table as the package result. GetPropertyValue formats and reads a property value and passes
 * it through ChangeType. ChangeType parses strings into integers, dates, Guids and TimeSpans, then
 * falls back to Convert.ChangeType and TypeDescriptor converters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using System.ComponentModel;
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Sync.Properties;

namespace SourceCode.SmartObjects.Services.Sync.ServiceObjects
{
    internal abstract class BaseServiceObject
    {
        /// <summary>
        /// The constructor rejects null, so subclasses can use this without checks.
        /// </summary>
        internal readonly Service _service;

        public abstract void Execute(string method);

        /// <summary>
        /// Subclasses return their definition from the current service by their Name constant;
        /// ValidateAndExecute and GetPropertyValue read properties and methods through it.
        /// </summary>
        internal abstract ServiceObject InstanceServiceObject { get; }

        public BaseServiceObject(Service service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            _service = service;
        }

        #region Validation

        /// <summary>
        /// The subclass Execute runs only after every required property passes Validate. A lookup
        /// that gives null, including a null InstanceServiceObject, throws
        /// InvalidOperationException with the message "svcObjMethod".
        /// </summary>
        public void ValidateAndExecute(string method)
        {
            var m = InstanceServiceObject?.Methods[method];
            if(m == null)
            {
                throw new InvalidOperationException("svcObjMethod");
            }

            // Check for absence of required properties
            if (m.Validation?.RequiredProperties != null)
            foreach (var requiredProperty in m.Validation?.RequiredProperties)
            {
                // Required values are read as string, so a number is turned into text before the
                // blank check. A value of "   " fails and throws ArgumentNullException with the
                // property name.
                Validate(requiredProperty, this.GetPropertyValue<string>(requiredProperty));
            }

            // Execute the method
            this.Execute(method);
        }

        /// <summary>
        /// DataColumn(name) creates string columns in the given order, so handlers must add row
        /// values in that same order.
        /// </summary>
        internal void ExecuteMethod(Action<DataTable> methodAction, params string[] columnNames)
        {
            var columns = new DataColumn[columnNames.Length];
            for (var i = 0; columnNames.Length > i; i++)
            {
                columns[i] = new DataColumn(columnNames[i]);
            }
            this.ExecuteMethod(methodAction, columns);
        }

        internal void ExecuteMethod(Action<DataTable> methodAction, params DataColumn[] columns)
        {
            // If the handler throws, the method never reaches the assignment, and the package
            // keeps no result table from this call.
            var returnValues = new DataTable();
            returnValues.Columns.AddRange(columns);

            // Directly modifying the result table
            methodAction(returnValues);

            // Set return values
            _service.ServicePackage.ResultTable = returnValues;
        }

        /// <summary>
        /// An empty or whitespace name throws. FormatValue runs before Value is read. A missing
        /// property or null value returns default(T): 0 for int, false for bool, TimeSpan.Zero for
        /// TimeSpan. A conversion failure becomes ArgumentException naming the property and the
        /// target type.
        /// </summary>
        internal T GetPropertyValue<T>(string propertyName)
        {
            if (String.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            // Apply 'Format' modifier that takes into account aliases and default values
            this.InstanceServiceObject.Properties[propertyName]?.FormatValue();

            var value = this.InstanceServiceObject.Properties[propertyName]?.Value;

            if (value == null)
            {
                return default(T);
            }

            if (value is T)
            {
                return (T)value;
            }

            if (typeof(T) == typeof(bool))
            {
                // "YES" becomes true and "No" becomes false, but "1" and "0" match only when the
                // value is that exact string. Other text such as "true" stays a string and is
                // handled by Convert.ChangeType inside ChangeType.
                if (value.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("1")) value = true;
                else if (value.ToString().Equals("no", StringComparison.OrdinalIgnoreCase) || value.Equals("0")) value = false;
            }

            // For "maybe" as bool, ChangeType's Convert.ChangeType FormatException is swallowed
            // and BooleanConverter then throws; that exception is caught here and reported as
            // ArgumentException.
            try
            {
                return (T)ChangeType<T>(value, null);
            }
            catch
            {
                throw new ArgumentException(String.Format(Resources.error_InvalidProperty, propertyName, typeof(T).Name));
            }
        }

        /// <summary>
        /// The order is: null gives default(T), a value already of type T is returned as is, then
        /// string parsing, then Convert.ChangeType, then a TypeDescriptor converter, and last a
        /// plain cast. A null culture means the current culture.
        /// </summary>
        internal static T ChangeType<T>(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return default(T);
            }

            if (value is T)
            {
                return (T)value;
            }

            if (cultureInfo == null) cultureInfo = CultureInfo.CurrentCulture;

            var conversionType = typeof(T);
            {
                if (value is string)
                {
                    // Cuts text at the culture's decimal separator, so integer targets truncate
                    // instead of rounding. With "." as separator, "12.7" gives "12", ".5" gives
                    // the culture's first native digit, and "42" is unchanged.
                    Func<string, string> parseStringToDigits = (string inputValue) =>
                    {
                        var iStartIndex = inputValue.IndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator);
                        if (iStartIndex == 0)
                        {
                            return cultureInfo.NumberFormat.NativeDigits[0];
                        }
                        else
                        if (iStartIndex < 0)
                        {
                            return inputValue;
                        }
                        else
                        {
                            return inputValue.Substring(0, iStartIndex);
                        }
                    };
                    var str = (string)value;

                    // Nullable targets such as int? have TypeCode.Object, so they skip the integer
                    // and date cases and take the default branch before being unwrapped below.
                    switch (Type.GetTypeCode(conversionType))
                    {
                        case TypeCode.Int16:
                            {
                                short val = 0;
                                // When TryParse fails, as on "999999" for short, the value falls
                                // through to Convert.ChangeType. That call throws
                                // OverflowException, which is not caught here.
                                if (short.TryParse(parseStringToDigits(str), out val))
                                {
                                    // The recursive call returns at once, because val already has
                                    // type T.
                                    return (T)ChangeType<T>(val, cultureInfo);
                                }
                                break;
                            }
                        case TypeCode.Int32:
                            {
                                int val = 0;
                                if (int.TryParse(parseStringToDigits(str), out val))
                                {
                                    return (T)ChangeType<T>(val, cultureInfo);
                                }
                                break;
                            }
                        case TypeCode.Int64:
                            {
                                long val = 0;
                                if (long.TryParse(parseStringToDigits(str), out val))
                                {
                                    return (T)ChangeType<T>(val, cultureInfo);
                                }
                                break;
                            }
                        case TypeCode.DateTime:
                            {
                                DateTime val = DateTime.MinValue;
                                // Tries the current culture's general parse first, then an exact
                                // match against every date and time pattern of the given culture.
                                if (DateTime.TryParse(str, out val))
                                {
                                    return (T)ChangeType<T>(val, cultureInfo);
                                }
                                else
                                if (DateTime.TryParseExact(str, cultureInfo.DateTimeFormat.GetAllDateTimePatterns(), cultureInfo, DateTimeStyles.None, out val))
                                {
                                    return (T)ChangeType<T>(val, cultureInfo);
                                }
                                break;
                            }
                        case TypeCode.String:
                            {
                                if (value.Equals(String.Empty))
                                {
                                    return (T)value;
                                }
                                break;
                            }
                        default:
                            {
                                // The Guid constructor and TimeSpan.Parse throw on malformed text;
                                // GetPropertyValue turns these into ArgumentException. Empty text
                                // falls through to default(T).
                                if (conversionType == typeof(Guid) && !String.IsNullOrEmpty(str))
                                {
                                    return (T)ChangeType<T>(new Guid(str), cultureInfo);
                                }
                                else
                                if (conversionType == typeof(TimeSpan) && !String.IsNullOrEmpty(str))
                                {
                                    return (T)ChangeType<T>(TimeSpan.Parse(str), cultureInfo);
                                }

                                // Empty text for other targets in this branch, such as bool or
                                // decimal, and empty Guid or TimeSpan text give default(T).
                                if (str == String.Empty && conversionType != typeof(string))
                                {
                                    return (T)ChangeType<T>(null, cultureInfo);
                                }
                                break;
                            }
                    }
                }
                else
                if (typeof(T) == typeof(string))
                {
                    // A non-string value going to a string target, such as the number 42, becomes
                    // "42" in the given culture; the recursive call then returns it directly.
                    return (T)ChangeType<T>(Convert.ToString(value, cultureInfo), cultureInfo);
                }
            }

            // Unwraps int? to int so the conversions below target the underlying type.
            if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            try
            {
                // InvalidCastException and FormatException are swallowed so the TypeDescriptor
                // converter gets a turn; other exceptions such as OverflowException propagate.
                if (conversionType is IConvertible
                    || (conversionType.IsValueType && !conversionType.IsEnum))
                {
                    return (T)Convert.ChangeType(value, conversionType, cultureInfo);
                }
            }
            catch (InvalidCastException)
            {
            }
            catch (FormatException)
            {
            }

            // Types such as enums, which skip the block above, are converted here when their
            // converter accepts the value's type.
            var converter = TypeDescriptor.GetConverter(conversionType);
            if (converter != null
                && converter.CanConvertFrom(value.GetType()))
            {
                return (T)converter.ConvertFrom(null, cultureInfo, value);
            }

            // The last resort is a plain cast, which throws InvalidCastException when the value is
            // not a T.
            return (T)value;
        }

        /// <summary>
        /// Only checks that text is present: a null, empty or whitespace value throws
        /// ArgumentNullException whose message names the property.
        /// </summary>
        internal static void Validate(string propertyName, string propertyValue)
        {
            if (String.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            if (String.IsNullOrWhiteSpace(propertyValue))
            {
                throw new ArgumentNullException("propertyValue", String.Format(Resources.error_PropertyRequired, propertyName));
            }
        }

        #endregion
    }
}
