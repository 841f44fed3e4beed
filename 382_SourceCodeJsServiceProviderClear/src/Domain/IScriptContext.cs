namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// The script, its environment and the request it runs for.
/// </summary>
public interface IScriptContext
{
    Guid ScriptId { get; set; }

    Guid EnvironmentId { get; set; }

    Guid CorrelationId { get; set; }
}
