/*
 * Maps SmartObject types to .NET types, and normalizes and converts values passing between the
 * SmartObject layer and execution code. FormatValue rewrites inputs in place: a derived value
 * behaviour can first force a cleared or empty value, and otherwise the value is reshaped by type,
 * while the marker string, compared case-insensitively, becomes null or a clear value. TryConvert
 * turns a raw value into a target type and reports failure by returning false with that type's
 * default. Every method is virtual, so a subclass can change any mapping or rule.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Helpers.Execute
{
    public class ValueConverter
    {
        /// <summary>
        /// Marker value that FormatValue and GetFormattedValue turn into null or a clear value.
        /// </summary>
        private const string _scnull = "scnull";

        /// <summary>
        /// A parameter whose value equals the marker in any case becomes a clear value: an empty
        /// string for string types, otherwise GetDefaultValue, e.g. 0L for Number or false for
        /// YesNo. Non-string values derive as Null, which the first switch does not handle, so they
        /// go on to the type-based conversion.
        /// </summary>
        public virtual void FormatValue(MethodParameter parameter)
        {
            if (parameter == null || parameter.Value == null)
                return;
            switch (GetDerivedValueBehavior(parameter))
            {
                case ValueBehaviour.Clear:
                    parameter.Value = GetClearValue(GetDotNetType(parameter.SoType));
                    return;
                case ValueBehaviour.Empty:
                    parameter.Value = GetEmptyValue(GetDotNetType(parameter.SoType));
                    return;
            }
            if (parameter.Value == null)
                return;
            switch (parameter.SoType)
            {
                case SoType.Guid:
                case SoType.AutoGuid:
                    // new Guid throws FormatException for a string that is not a GUID. It is not
                    // caught here, so it reaches the caller, such as the InputProperty
                    // constructor.
                    parameter.Value = new Guid(parameter.Value.ToString());
                    break;
                case SoType.Time:
                    DateTime dateTimeValue;
                    // Only the time of day is kept, e.g. "14:30" becomes the TimeSpan 14:30:00;
                    // unparsable strings are left unchanged.
                    if (DateTime.TryParse(parameter.Value.ToString(), out dateTimeValue))
                        parameter.Value = dateTimeValue.TimeOfDay;
                    break;
                case SoType.Date:
                    break;
                case SoType.YesNo:
                    // Lower-cased with the current culture: "1", "yes" and "true" give true, while
                    // "0", "no", "false" and anything else give false, e.g. "Y" becomes false.
                    switch (parameter.Value.ToString().ToLower(CultureInfo.CurrentCulture))
                    {
                        case "0":
                            parameter.Value = false;
                            break;
                        case "1":
                            parameter.Value = true;
                            break;
                        case "no":
                            parameter.Value = false;
                            break;
                        case "yes":
                            parameter.Value = true;
                            break;
                        case "false":
                            parameter.Value = false;
                            break;
                        case "true":
                            parameter.Value = true;
                            break;
                        default:
                            parameter.Value = false;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Unlike the parameter overload, the behaviour comes from the property's own flags. After
        /// the SDK FormatValue call, the marker is checked against the whole value. For file, image
        /// and hyperlink properties it is then checked against each part separately, so one part
        /// can be nulled while the other is kept.
        /// </summary>
        public virtual void FormatValue(Property value)
        {
            if (value == null)
                return;
            switch (GetDerivedValueBehavior(value))
            {
                case ValueBehaviour.Clear:
                    value.Value = GetClearValue(GetDotNetType(value.SoType));
                    return;
                case ValueBehaviour.Empty:
                    value.Value = GetEmptyValue(GetDotNetType(value.SoType));
                    return;
            }
            // Reached only when no Clear or Empty behaviour applied; both Null and None get here.
            value.FormatValue();
            if (value.Value == null)
                return;
            string propertyValue = value.Value.ToString();
            if (_scnull.Equals(propertyValue, StringComparison.OrdinalIgnoreCase))
            {
                value.Value = null;
                return;
            }
            if (value is FileProperty)
            {
                var fileProperty = value as FileProperty;
                if (_scnull.Equals(fileProperty.FileName, StringComparison.OrdinalIgnoreCase))
                    fileProperty.FileName = null;
                if (_scnull.Equals(fileProperty.Content, StringComparison.OrdinalIgnoreCase))
                    fileProperty.Content = null;
            }
            else if (value is ImageProperty)
            {
                var imageProperty = value as ImageProperty;
                if (_scnull.Equals(imageProperty.FileName, StringComparison.OrdinalIgnoreCase))
                    imageProperty.FileName = null;
                if (_scnull.Equals(imageProperty.Content, StringComparison.OrdinalIgnoreCase))
                    imageProperty.Content = null;
            }
            else if (value is HyperlinkProperty)
            {
                var hyperlinkProperty = value as HyperlinkProperty;
                if (_scnull.Equals(hyperlinkProperty.Display, StringComparison.OrdinalIgnoreCase))
                    hyperlinkProperty.Display = null;
                if (_scnull.Equals(hyperlinkProperty.Link, StringComparison.OrdinalIgnoreCase))
                    hyperlinkProperty.Link = null;
            }
        }

        /// <summary>
        /// Value types other than DateTime get their zero value, e.g. 0L, false, Guid.Empty or
        /// TimeSpan.Zero; DateTime and reference types get null.
        /// </summary>
        public virtual object GetDefaultValue(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            return type.IsValueType && (type != typeof(DateTime)) ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Number and Autonumber map to long; any SoType not listed falls back to string, the same
        /// as the text-like types.
        /// </summary>
        public virtual Type GetDotNetType(SoType soType)
        {
            switch (soType)
            {
                case SoType.Guid:
                case SoType.AutoGuid:
                    return typeof(Guid);
                case SoType.Number:
                case SoType.Autonumber:
                    return typeof(long);
                case SoType.DateTime:
                    return typeof(DateTime);
                case SoType.Decimal:
                    return typeof(decimal);
                case SoType.Xml:
                case SoType.HyperLink:
                case SoType.MultiValue:
                case SoType.File:
                case SoType.Image:
                    return typeof(string);
                case SoType.Default:
                case SoType.Text:
                case SoType.Memo:
                    return typeof(string);
                case SoType.YesNo:
                    return typeof(bool);
                case SoType.Time:
                    return typeof(TimeSpan);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Converts the wrapper's current Value, already normalized when the wrapper was built, to
        /// T.
        /// </summary>
        public virtual T GetValue<T>(InputProperty inputProperty)
        {
            if (inputProperty == null)
                throw new ArgumentNullException("inputProperty");
            object value = null;
            // On failure value holds the type's default, so a failed conversion is not reported;
            // for DateTime that default is null, so default(T) is returned in its place.
            TryConvert(typeof(T), inputProperty.Value, out value);
            return value == null ? default(T) : (T)value;
        }

        public virtual bool TryConvert(ReturnProperty returnProperty, object value, out object result)
        {
            if (returnProperty == null)
                throw new ArgumentNullException("returnProperty");
            return TryConvert(returnProperty.DataType, value, out result);
        }

        /// <summary>
        /// Checks run in order: null or DBNull gives the default and false; an exact type match is
        /// returned as is; Nullable and enum targets go through their TypeDescriptor converter;
        /// decimal is parsed with the invariant culture; everything else goes through
        /// Convert.ChangeType with the current culture. Any exception yields the default and false.
        /// </summary>
        public virtual bool TryConvert(Type type, object value, out object result)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (value == null || value == DBNull.Value)
            {
                result = GetDefaultValue(type);
                return false;
            }
            if (type.Equals(value.GetType()))
            {
                result = value;
                return true;
            }
            string typeName = type.Name;
            try
            {
                // Matches by name: a Nullable<T> type is named "Nullable`1", and an enum type's
                // base type is System.Enum.
                if ((typeName.IndexOf(typeof(Nullable).Name, StringComparison.Ordinal) > -1) ||
                    (type.BaseType.Name.IndexOf(typeof(Enum).Name, StringComparison.Ordinal) > -1))
                {
                    TypeConverter typeConverter = TypeDescriptor.GetConverter(type);
                    result = typeConverter.ConvertFrom(value);
                    return true;
                }
                if (type == typeof(decimal))
                {
                    decimal decimalValue;
                    // NumberStyles.Any with the invariant format accepts e.g. "1,234.50" as
                    // 1234.50; a parse failure drops to the default result below the try block.
                    if (
                        decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any,
                            NumberFormatInfo.InvariantInfo, out decimalValue))
                    {
                        result = decimalValue;
                        return true;
                    }
                }
                else
                {
                    // Uses the current culture here, unlike the invariant culture used for
                    // decimals, so number and date strings are read with the thread culture's
                    // separators.
                    result = Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
                    return true;
                }
            }
            catch
            {
                result = GetDefaultValue(type);
                return false;
            }
            result = GetDefaultValue(type);
            return false;
        }

        protected virtual object GetClearValue(Type type)
        {
            return type == typeof(string) ? string.Empty : GetDefaultValue(type);
        }

        /// <summary>
        /// An explicit ValueBehaviour wins; otherwise IsClear gives Clear, a non-null value gives
        /// None, and a null value gives Null.
        /// </summary>
        protected virtual ValueBehaviour GetDerivedValueBehavior(Property value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            return value.ValueBehaviour != ValueBehaviour.None
                ? value.ValueBehaviour
                : (value.IsClear
                    ? ValueBehaviour.Clear
                    : (value.Value != null ? ValueBehaviour.None : ValueBehaviour.Null));
        }

        protected virtual ValueBehaviour GetDerivedValueBehavior(MethodParameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            // Non-string values, including null, yield Null; only a string equal to the marker
            // yields Clear. This comparison ignores case using the current culture, while the
            // Property overload compares ordinally.
            string valueString = parameter.Value as string;
            return string.Equals(valueString, _scnull, StringComparison.CurrentCultureIgnoreCase)
                ? ValueBehaviour.Clear
                : (valueString == null ? ValueBehaviour.Null : ValueBehaviour.None);
        }

        /// <summary>
        /// Gives the same result as GetClearValue; because it is separately virtual, a subclass can
        /// make Empty and Clear differ.
        /// </summary>
        protected virtual object GetEmptyValue(Type type)
        {
            return type == typeof(string) ? string.Empty : GetDefaultValue(type);
        }

        /// <summary>
        /// Formats the parameter in place, then returns null for a null, empty or marker value;
        /// otherwise it returns the formatted value object itself, not its string form.
        /// </summary>
        protected virtual object GetFormattedValue(MethodParameter methodParameter)
        {
            if (methodParameter == null)
                throw new ArgumentNullException("methodParameter");
            FormatValue(methodParameter);
            string value = methodParameter.Value == null ? null : methodParameter.Value.ToString();
            return (String.IsNullOrEmpty(value) || value.Equals(_scnull, StringComparison.OrdinalIgnoreCase))
                ? null
                : methodParameter.Value;
        }
    }
}
