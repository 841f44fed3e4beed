namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// A stored script: its source and the engine's compiled form of it.
/// </summary>
public class Script
{
    public Guid Id { get; set; }

    public Guid EnvironmentId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string JScript { get; set; } = string.Empty;

    public byte[]? Serialized { get; set; }

    /// <summary>
    /// The <see cref="IJavascriptEngine.Version"/> that produced <see cref="Serialized"/>.
    /// </summary>
    public Guid SerializedVersion { get; set; }
}
