/*
 * Keeps each script id paired with its script and its schema, which stays null until SetSchema is
 * called. UpsertScript matches an existing entry by environment and name. A repeated upload
 * therefore keeps its id and any schema already stored, while a new pair gets a fresh Guid.
 * GetScript and GetSchema give null for an unknown id, and AddScript and DeleteScriptByName throw
 * NotSupportedException.
 */
using System.Collections.Concurrent;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Repository.SqlDapper;

namespace SourceCode.JsServiceProvider.Tests;

/// <summary>
/// Test double of the SQL Server repository, keeping scripts and schemas in memory as its procedures do.
/// </summary>
public sealed class InMemoryScripts : IJsServiceProviderRepository
{
    /// <summary>
    /// Keyed by script id; the schema is null from upload until describe stores one.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, (Script Script, string? Schema)> _scripts = new();

    public Task<Script> GetScript(Guid id, CancellationToken cancellationToken)
        => Task.FromResult(_scripts.TryGetValue(id, out var entry) ? entry.Script : null!);

    public Task<IEnumerable<Script>> GetScripts(CancellationToken cancellationToken)
        => Task.FromResult(_scripts.Values.Select(e => e.Script));

    public Task<Guid> AddScript(Script script, CancellationToken cancellationToken) => throw new NotSupportedException();

    public Task<(Guid Id, Guid? version)> UpsertScript(Script script, CancellationToken cancellationToken)
    {
        // When nothing matches, FirstOrDefault gives a default tuple whose Script is null, so a
        // new Guid is made and the returned version is null; a match reuses its id and returns
        // that id as the version.
        var existing = _scripts.Values.FirstOrDefault(e => e.Script.EnvironmentId == script.EnvironmentId && e.Script.Name == script.Name);
        var id = existing.Script?.Id ?? Guid.NewGuid();
        script.Id = id;
        _scripts[id] = (script, existing.Schema);
        return Task.FromResult<(Guid, Guid?)>((id, existing.Script?.Id));
    }

    public Task SetSchema(Guid id, string schema, CancellationToken cancellationToken)
    {
        // The id must already be stored by UpsertScript; the dictionary indexer throws
        // KeyNotFoundException otherwise.
        _scripts[id] = (_scripts[id].Script, schema);
        return Task.CompletedTask;
    }

    public Task<string> GetSchema(Guid id, CancellationToken cancellationToken)
        => Task.FromResult(_scripts.TryGetValue(id, out var entry) ? entry.Schema! : null!);

    public Task<Guid> DeleteScriptByName(Guid environmentId, string name, CancellationToken cancellationToken) => throw new NotSupportedException();
}
