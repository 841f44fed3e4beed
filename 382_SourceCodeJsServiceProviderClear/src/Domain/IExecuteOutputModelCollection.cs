namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// The result objects posted by a script, in order.
/// </summary>
public interface IExecuteOutputModelCollection : IEnumerable<IExecuteOutputModel>
{
}
