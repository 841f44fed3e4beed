namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// A script failed to load or run, or did not keep to the provider's contract.
/// </summary>
public class JavascriptException : Exception
{
    public JavascriptException(string message) : base(message)
    { }
}
