namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// Named input values, each converted for the script by its type name.
/// </summary>
public interface IExecuteInputModelCollection
{
    void Add(string name, string type, object value);
}
