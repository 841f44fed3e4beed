namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// One result object posted by a script.
/// </summary>
public interface IExecuteOutputModel
{
    /// <summary>
    /// Reads a member of the result, converted to the type named.
    /// </summary>
    bool TryGetMember(string name, string type, out dynamic result);
}
