using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Sync.Properties;
using SourceCode.Sync.Interfaces;

namespace SourceCode.SmartObjects.Services.Sync.ServiceObjects
{
    /// <summary>
    /// Base for each data object: checks required inputs, reads and converts typed property values,
    /// and returns one DataTable per method call.
    /// </summary>
    internal abstract class BaseServiceObject
    {
        internal readonly Service _service;

        public BaseServiceObject(Service service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));

            _service = service;
        }

        internal abstract SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject InstanceServiceObject { get; }
      
        /// <summary>
        /// Every required property must be non-blank as text before Execute runs. Throws if the
        /// object or method is not in the current instance.
        /// </summary>
        public void ValidateAndExecute(string method)
        {
            var svcObjMethod = InstanceServiceObject?.Methods[method];
            if (svcObjMethod == null)
            {
                throw new InvalidOperationException(nameof(svcObjMethod));
            }

            // Validation or RequiredProperties being null means no property is required.
            if (svcObjMethod.Validation?.RequiredProperties != null)
            foreach (var propName in svcObjMethod.Validation?.RequiredProperties)
            {
                Validate(propName, GetPropertyValue<string>(propName));
            }

            Execute(method);
        }

        public abstract void Execute(string method);

        /// <summary>
        /// Builds text-typed columns from names; the column order must match the order of values
        /// each action adds to a row.
        /// </summary>
        internal void ExecuteMethod(Action<DataTable> methodAction, params string[] columnNames)
        {
            var columns = new DataColumn[columnNames.Length];
            for (int i = 0; i < columnNames.Length; i++)
            {
                columns[i] = new DataColumn(columnNames[i]);
            }

            ExecuteMethod(methodAction, columns);
        }

        /// <summary>
        /// The table is assigned to the package only after the action returns, so an exception
        /// leaves the previous ResultTable unchanged.
        /// </summary>
        internal void ExecuteMethod(Action<DataTable> methodAction, params DataColumn[] columns)
        {
            var dt = new DataTable();
            dt.Columns.AddRange(columns);

            methodAction(dt);

            _service.ServicePackage.ResultTable = dt;
        }

        /// <summary>
        /// Returns default(T) when the property is missing or has no value, so for value types an
        /// absent input reads as 0, false or TimeSpan.Zero.
        /// </summary>
        internal T GetPropertyValue<T>(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            // FormatValue runs before Value is read, so the value being converted is the formatted
            // one.
            InstanceServiceObject.Properties[propertyName]?.FormatValue();

            var propVal = InstanceServiceObject.Properties[propertyName]?.Value;
            if (propVal == null)
                return default(T);

            if (propVal is T)
                return (T)propVal;

            // Handle conversion from boolean "yes/no" or "1/0" to actual boolean type.
            // Some events pass in values yes/no or "1"/"0". We need these strings to be converted to booleans explicitly.
            // If we don't handle this case we will get conversion error because ChangeType() perform ToString() call to convert
            // the string to a boolean.
            if (typeof(T) == typeof(bool))
            {
                // "yes"/"no" are matched ignoring case; "1"/"0" only match when the value is that
                // exact string. Other values go on to ChangeType unchanged.
                if (propVal.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) || propVal.Equals("1"))
                    propVal = true;
                else if (propVal.ToString().Equals("no", StringComparison.OrdinalIgnoreCase) || propVal.Equals("0"))
                    propVal = false;
            }

            try
            {
                // Conversion always uses the current culture, and any failure is reported as an
                // invalid-property error naming the property and target type.
                return ChangeType<T>(propVal, null);
            }
            catch
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidProperty, propertyName, typeof(T).Name));
            }
        }

        /// <summary>
        /// Converts value to T by trying special string parses, then Convert.ChangeType, then a
        /// TypeConverter, and finally a direct cast, which throws InvalidCastException if nothing
        /// fits.
        /// </summary>
        internal static T ChangeType<T>(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Return default because null equals default(T) for value types
            if (value == null)
                return default(T);

            if (value is T)
                return (T)value;

            if (cultureInfo == null) cultureInfo = System.Globalization.CultureInfo.CurrentCulture;

            Type conversionType = typeof(T);

            #region Additional Check For Types That Might Failed When Using Type.GetTypeCode

            //Handle string conversion cases to numeric type
            if (value is string)
            {
                //Define inline function to remove decimal portion of the value
                Func<string, string> NormalizeNumericString = (inputValue) =>
                {
                    //Check decimal separator index value
                    int index = inputValue.IndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator);

                    //When the index of decimal readed as 0
                    //example : ".75" or ",75"
                    //this value should return 0
                    if (index == 0)
                        return cultureInfo.NumberFormat.NativeDigits[0];

                    //When the index of "." decimal separator not found
                    //example : "75"
                    //return original inputValue
                    if (index < 0)
                        return inputValue;

                    //When decimal separator found and do not returned as index 0
                    //example "75.345" or "75,345"
                    //it should be cut into "75" only
                    return inputValue.Substring(0, index);
                };

                //Get current value as string
                string strValue = (string)value;

                //following section is only applied when value is string
                switch (Type.GetTypeCode(conversionType))
                {
                    //Handling Int16 non-zero decimal exception
                    case TypeCode.Int16:
                        Int16 int16Val;
                        // The fraction is cut off, not rounded: "75.9" becomes 75. A string that
                        // still fails to parse drops through to the general conversion below.
                        if (Int16.TryParse(NormalizeNumericString(strValue), out int16Val))
                            return ChangeType<T>(int16Val, cultureInfo);
                        break;

                    //Handling Int32 non-zero decimal exception
                    case TypeCode.Int32:
                        Int32 int32Val;
                        if (Int32.TryParse(NormalizeNumericString(strValue), out int32Val))
                            return ChangeType<T>(int32Val, cultureInfo);
                        break;

                    //Handling Int64 non-zero decimal exception
                    case TypeCode.Int64:
                        Int64 int64Val;
                        if (Int64.TryParse(NormalizeNumericString(strValue), out int64Val))
                            return ChangeType<T>(int64Val, cultureInfo);
                        break;

                    //Handling DataTime format exception
                    case TypeCode.DateTime:
                        // A culture-aware parse is tried first; the exact parse covers every
                        // pattern the culture defines.
                        DateTime dtVal;
                        //1st attempt. Try default parse
                        if (DateTime.TryParse(strValue, out dtVal))
                            return ChangeType<T>(dtVal, cultureInfo);

                        //There might some failure when using default parse
                        //2nd attempt. Try exact parse
                        if (DateTime.TryParseExact(strValue, cultureInfo.DateTimeFormat.GetAllDateTimePatterns(), cultureInfo, System.Globalization.DateTimeStyles.None, out dtVal))
                            return ChangeType<T>(dtVal, cultureInfo);
                        break;

                    //Handling Empty string need to be null exception
                    case TypeCode.String:
                        // An empty string stays empty for string targets instead of going on to
                        // the empty-to-null rule in the default case.
                        if (value.Equals(string.Empty))
                            return (T)value;

                        break;

                    //Additional check cases on cast with input string for
                    //some special cases that might failed when switching using TypeCode
                    default:
                        //Handling empty GUID string value exception
                        //using additional null and empty string validation
                        if (conversionType == typeof(Guid) && !string.IsNullOrEmpty(strValue))
                            return ChangeType<T>(new Guid(strValue), cultureInfo);

                        //Handling empty TimeOut string value exception
                        if (conversionType == typeof(TimeSpan) && !string.IsNullOrEmpty(strValue))
                            return ChangeType<T>(TimeSpan.Parse(strValue), cultureInfo);

                        // Handle converting from empty strings to non-string nullable type; convert to null instead
                        if (strValue == string.Empty && conversionType != typeof(string))
                            return ChangeType<T>(null, cultureInfo);

                        break;
                }
            }

            #endregion Additional Check For Types That Might Failed When Using Type.GetTypeCode

            //Convert any value to string explicitly
            if (typeof(T) == typeof(string))
                return ChangeType<T>(Convert.ToString(value, cultureInfo), cultureInfo);

            // Step 4 - Handle nullable types
            if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // From here on, Nullable<int> is converted as int, and null was already handled at
                // the top.
                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            // Step 5 - First see if the value to be converted can be cast or converted without much effort (IConvertible, non-enum value types)
            try
            {
                // conversionType is a Type object, so the IConvertible test is never true; only
                // non-enum value types take this branch.
                if (conversionType is IConvertible || (conversionType.IsValueType && !conversionType.IsEnum))
                {
                    return (T)Convert.ChangeType(value, conversionType, cultureInfo);
                }
            }
            catch (InvalidCastException)
            {
                // Conversion was not supported - ignore, we have a few more tricks up our sleeves...
            }
            catch (FormatException)
            {
                // Conversion was not supported - ignore, we have a few more tricks up our sleeves...
            }

            // Step 6 - If the value to be converted has a TypeConverter, then try that
            TypeConverter converter = TypeDescriptor.GetConverter(conversionType);
            // Enums and reference types end up here; an enum converter accepts names from strings,
            // such as "Monday" for DayOfWeek.
            if (converter != null && converter.CanConvertFrom(value.GetType()))
            {
                return (T)converter.ConvertFrom(null, cultureInfo, value);
            }

            // Step 7 - Fall back to a direct cast

            return (T)value;
        }

        /// <summary>
        /// Blank means null, empty or whitespace only; the message names the property that was
        /// blank.
        /// </summary>
        internal static void Validate(string propertyName, string propertyValue)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            if (string.IsNullOrWhiteSpace(propertyValue))
                throw new ArgumentNullException(nameof(propertyValue), string.Format(Resources.error_PropertyRequired, propertyName));
        }
    }
}
