/*
 * Turns .NET and script values into JavaScript-like text for console output. Cases are tested in a
 * fixed order: null, string, number, bool, object sequences, script objects, then member-less
 * objects, and anything else throws a JavascriptException. Script objects are rendered key by key,
 * recursing through ToJsObjectString for nested values.
 */
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Clearscript.Services.Bridge;

internal static class JsFormatter
{
    internal static string ToJsObjectString(this object? obj)
    {
        if (obj == null)
            return "null";

        // Handle primitives
        if (obj is string str)
            return str;

        // Numbers are written with invariant culture, so 1.5 stays "1.5" whatever the current
        // culture.
        if (obj.IsNumericType())
            return FormatNumber(obj);

        if (obj is bool b)
            return b.ToString().ToLower();

        // Handle enumerables (including arrays)
        if (obj is IEnumerable<object> enumerable && !enumerable.Any())
        {
            return string.Empty;
        }
        if (obj is IEnumerable<object> enumerable1 && enumerable1.Count() == 1)
        {
            return enumerable1.First().ToJsObjectString();
        }
        if (obj is IEnumerable<object> enumerable2)
        {
            return "[" + string.Join(", ", enumerable2.Select((Func<object, string>)ToJsObjectString)) + "]";
        }

        // Handle ScriptObjects (JS objects)
        if (obj is ScriptObject scriptObject)
        {
            return FormatPlainObject(scriptObject);
        }

        // IsEmpty is true only for types that declare no public instance properties or fields of
        // their own.
        if (obj.IsEmpty())
        {
            return "{  }";
        }

        throw new JavascriptException(
            "Attempted to string format unknown object type. Please use a plain object, string, boolean, or number.");
    }

    private static string FormatNumber(object number)
    {
        return FormattableString.Invariant($"{number}");
    }

    /// <summary>
    /// Renders "{ key: value, ... }" in PropertyNames order. Strings here are wrapped in single
    /// quotes though top-level strings are not, so an object with a = "x" and b = 2 prints as "{ a:
    /// 'x', b: 2 }".
    /// </summary>
    private static string FormatPlainObject(ScriptObject so)
    {
        // Dynamically fetch all keys and their values
        var keyValues = so.PropertyNames
            .Select(key =>
            {
                var value = so.GetProperty(key);
                return new KeyValuePair<string, object?>(key, value);
            })
            .ToList();

        // Format the object dynamically based on its keys and values
        var formattedProperties = new System.Text.StringBuilder();
        formattedProperties.Append("{ ");

        for (var i = 0; i < keyValues.Count; i++)
        {
            var (key, value) = keyValues[i];
            var formattedValue = value switch
            {
                null => "null",
                string str => $"'{str}'",
                bool val => val.ToString().ToLower(),
                _ => value.ToJsObjectString()
            };

            formattedProperties.Append($"{key}: {formattedValue}");

            if (i < keyValues.Count - 1)
            {
                formattedProperties.Append(", ");
            }
        }

        formattedProperties.Append(" }");
        return formattedProperties.ToString();
    }
    
    private static bool IsNumericType(this object value)
    {
        // Only these numeric type codes count; other values fall through to the later checks.
        return Type.GetTypeCode(value.GetType()) switch
        {
            TypeCode.Byte or TypeCode.SByte or TypeCode.UInt16 or TypeCode.UInt32 or TypeCode.UInt64
                or TypeCode.Int16 or TypeCode.Int32 or TypeCode.Int64 or TypeCode.Decimal or TypeCode.Double
                or TypeCode.Single => true,
            _ => false
        };
    }
}
