/*
 * Converts values between host form and script form for the declared Types. ConvertFromJs(Types,
 * object) does the work: null and undefined become null, empty strings stay empty, and each type
 * has its own rule. The generic overload maps a CLR type to a Types value, calls that method, then
 * casts, adding decimal and Guid fixups. ConvertToJs changes only DateTime inputs. Attachments
 * become models carrying a file name and the Blob's Uri.
 */
using System;
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.Model;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Clearscript;

internal class TypeConverter : ITypeConverter
{
    internal TypeConverter()
    { }

    /// <summary>
    /// Convert the input value to the specified type.
    /// </summary>
    public T ConvertFromJs<T>(object value)
    {
        // Only long, bool, DateTime, decimal and Guid have their own Types; every other T is read
        // as a string.
        var result = ConvertFromJs(ConvertType(typeof(T)), value);
        // Null or undefined input, and a NaN number, give default(T), so a missing long comes back
        // as 0, not null.
        if (result == null)
        {
            return default;
        }

        // The unboxing cast must match exactly: decimal asks for Types.Decimal, which returns a
        // double, so it is converted to decimal here; a Guid held as a string is parsed here.
        if (typeof(T) == typeof(decimal))
        {
            return (T)(object)Convert.ToDecimal(result);
        }

        if (typeof(T) == typeof(Guid) && result is string guidText)
        {
            return (T)(object)Guid.Parse(guidText);
        }

        return (T)result;
    }

    public Types ConvertEnum(ServiceKeyType serviceKeyType)
    {
        return serviceKeyType switch
        {
            ServiceKeyType.Alphanumeric => Types.String,
            ServiceKeyType.Numeric => Types.Number,
            ServiceKeyType.Boolean => Types.Boolean,
            ServiceKeyType.Date => Types.DateTime,
            ServiceKeyType.Currency => Types.Decimal,
            _ => Types.String
        };
    }

    private Types ConvertType(Type type)
    {
        if (type == typeof(long))
        {
            return Types.Number;
        }

        if (type == typeof(bool))
        {
            return Types.Boolean;
        }

        if (type == typeof(DateTime))
        {
            return Types.DateTime;
        }

        if (type == typeof(decimal))
        {
            return Types.Decimal;
        }

        if (type == typeof(Guid))
        {
            return Types.Guid;
        }

        return Types.String;
    }

    public object ConvertFromJs(Types type, object value)
    {
        // This check comes before the type switch, so every type maps null and Undefined to null.
        if (value == null || value is Undefined)
        {
            return null;
        }

        // An empty string is returned unchanged for every type, e.g. "" asked as Number stays ""
        // instead of being parsed.
        if (value is string text && text == string.Empty)
        {
            return string.Empty;
        }

        switch (type)
        {
            case Types.String:
                return value.ToString();
            case Types.Number:
                return ConvertToLong(value);
            case Types.Boolean:
                return Convert.ToBoolean(value);
            case Types.DateTime:
                return ConvertToDateTime(value);
            case Types.Decimal:
                // Decimal values come back as double here; only the generic overload turns them
                // into decimal.
                return Convert.ToDouble(value);
            case Types.Xml:
                return value;
            case Types.Guid:
                return value;
            case Types.Attachment:
                var resultValue = ConvertToAttachment(value);
                return resultValue;
            case Types.Extended:
                return value;
            default:
                return value;
        }
    }

    /// <summary>
    /// Only DateTime inputs are converted, e.g. a date string becomes a DateTime; other values go
    /// to script as given.
    /// </summary>
    public object ConvertToJs(Types type, object value)
    {
        if (value == null)
        {
            return null;
        }

        if (value is string text && text == string.Empty)
        {
            return string.Empty;
        }

        switch (type)
        {
            case Types.DateTime:
                return Convert.ToDateTime(value);
            default:
                return value;
        }
    }

    private DateTime? ConvertToDateTime(object value)
    {
        // A NaN double becomes null instead of reaching Convert.ToDateTime.
        if (value is double dNum && double.IsNaN(dNum))
        {
            return null;
        }

        // ToUniversalTime treats an Unspecified kind as local time before shifting it.
        return Convert.ToDateTime(value).ToUniversalTime();
    }

    private long? ConvertToLong(object value)
    {
        if (value is double dNum)
        {
            // Casting a double below the range of long (e.g. -Infinity) would overflow,
            // so such values are clamped to long.MinValue.

            if (dNum < long.MinValue)
            {
                return long.MinValue;
            }

            // Likewise values at or above the range of long (e.g. Infinity) are clamped to long.MaxValue.

            if (dNum >= long.MaxValue)
            {
                return long.MaxValue;
            }

            // NaN fails both range comparisons above, so it reaches this check and becomes null.
            if (double.IsNaN(dNum))
            {
                return null;
            }

            // The cast truncates toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
            return (long)dNum;
        }

        // Non-double values such as int or numeric strings go through Convert.ToInt64, which
        // throws on text that is not a number.
        return Convert.ToInt64(value);
    }

    private IAttachmentModel ConvertToAttachment(object value)
    {
        // A Blob passed directly is used as is; otherwise the value must be a script object with
        // filename and content properties.
        HostObjects.Blob content = value as HostObjects.Blob;

        // "attachment.bin" stays the name unless a non-blank filename is found.
        var attachmentModel = new AttachmentModel
        {
            FileName = "attachment.bin"
        };

        if (content == null)
        {
            // js land model
            var model = value as dynamic;

            if (model is not IScriptObject)
            {
                throw new ArgumentException("Value must be an IScriptObject for Attachment conversion.");
            }

            var filename = ConvertFromJs<string>((value as IScriptObject).GetProperty("filename", Array.Empty<object>()));

            if (filename is not null && !string.IsNullOrWhiteSpace(filename))
            {
                attachmentModel.FileName = filename;
            }

            content = (value as IScriptObject).GetProperty("content", Array.Empty<object>()) as HostObjects.Blob;
        }

        if (content != null)
        {
            attachmentModel.Uri = new Uri(content.Uri);
        }
        else
        {
            // Reached when the script object's content property is not a Blob, e.g. when it is
            // missing or is plain text.
            throw new ArgumentException("Invalid attachment object");
        }

        return attachmentModel;
    }
}
