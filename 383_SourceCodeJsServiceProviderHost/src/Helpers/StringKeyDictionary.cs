namespace SourceCode.JsServiceProvider.Host.Helpers;

/// <summary>
/// A dictionary whose string keys, such as header and parameter names, compare without regard to case.
/// </summary>
public class StringKeyDictionary<TValue> : Dictionary<string, TValue>
{
    public StringKeyDictionary() : base(StringComparer.OrdinalIgnoreCase)
    { }
}
