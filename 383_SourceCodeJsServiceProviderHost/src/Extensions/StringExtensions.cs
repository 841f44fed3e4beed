using SourceCode.JsServiceProvider.Domain.Models;
using SourceCode.JsServiceProvider.Host.V1.Models;

namespace SourceCode.JsServiceProvider.Host.Extensions;

internal static class StringExtensions
{
    /// <summary>
    /// The value type named by a property type or a configuration key type; for example "Alphanumeric" gives String.
    /// </summary>
    public static ServiceValueTypeModel ToServiceValueTypeModel(this string type, string systemName) => type switch
    {
        nameof(ServiceKeyType.Alphanumeric) => ServiceValueTypeModel.String,
        nameof(ServiceKeyType.Numeric) => ServiceValueTypeModel.Number,
        nameof(ServiceKeyType.Currency) => ServiceValueTypeModel.Decimal,
        nameof(ServiceKeyType.Date) => ServiceValueTypeModel.DateTime,
        _ when Enum.TryParse<ServiceValueTypeModel>(type, true, out var valueType) && Enum.IsDefined(valueType) => valueType,
        _ => throw new NotSupportedException($"Type '{type}' of '{systemName}' is not supported.")
    };

    /// <summary>
    /// Replaces control characters such as line breaks with spaces and cuts the text to the size given.
    /// </summary>
    public static string ReplaceSpecialChars(this string text, int maxStringSize)
    {
        var chars = (text ?? string.Empty).Select(c => char.IsControl(c) ? ' ' : c).ToArray();
        return new string(chars, 0, Math.Min(chars.Length, Math.Max(0, maxStringSize)));
    }
}
