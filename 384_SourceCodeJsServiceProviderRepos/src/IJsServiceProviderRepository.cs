/*
 * Asynchronous contract for storing Script records and their schema strings: fetch one or all,
 * add, upsert, set or read a schema, and delete.
 */
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Repository.SqlDapper;

public interface IJsServiceProviderRepository
{
    Task<Script> GetScript(Guid id, CancellationToken cancellationToken);    
    
    Task<IEnumerable<Script>> GetScripts(CancellationToken cancellationToken);
    
    Task<Guid> AddScript(Script script, CancellationToken cancellationToken);
    
    Task<(Guid Id, Guid? version)> UpsertScript(Script script, CancellationToken cancellationToken);

    Task SetSchema(Guid id, string schema, CancellationToken cancellationToken);

    Task<string> GetSchema(Guid id, CancellationToken cancellationToken);
    
    /// <summary>
    /// Deletion is keyed by environment Id plus script name rather than by script Id, and returns a
    /// Guid.
    /// </summary>
    Task<Guid> DeleteScriptByName(Guid environmentId, string name, CancellationToken cancellationToken);
}
