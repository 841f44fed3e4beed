using SourceCode.JsServiceProvider.Domain.Configuration;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// A JavaScript engine that loads one script and runs its metadata, describe and execute entry points.
/// </summary>
public interface IJavascriptEngine
{
    /// <summary>
    /// The version of the engine's compiled form: a script serialized by another version is compiled again.
    /// </summary>
    Guid Version { get; }

    void Initialize(IScriptContext context, ScriptSettings settings, CancellationToken token);

    /// <summary>
    /// Returns the compiled form of a script, which <see cref="Load(string, byte[])"/> takes back.
    /// </summary>
    byte[] Serialize(string scriptText);

    Task Load(string script);

    Task Load(string script, byte[] cache);

    IMetadataModel MetaData();

    IDescribeInputModel CreateDescribeInputModel();

    Task<IServiceModel> Describe(IDescribeInputModel model);

    IExecuteInputModel CreateExecuteInputModel();

    Task<IExecuteOutputModelCollection> Execute(IExecuteInputModel model, CancellationToken ct);
}
