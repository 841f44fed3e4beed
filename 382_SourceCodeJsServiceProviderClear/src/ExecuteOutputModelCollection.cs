/*
 * Turns a script's return value into a list of output models: an array yields one model per object
 * element, a single object yields one model, and anything else yields an empty list.
 */
using System.Collections.Generic;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Clearscript;

public class ExecuteOutputModelCollection : IExecuteOutputModelCollection
{
    public ExecuteOutputModelCollection()
    {
        Items = new List<IExecuteOutputModel>();
    }

    public ExecuteOutputModelCollection(V8ScriptEngine engine, dynamic result)
    {
        var results = new List<IExecuteOutputModel>();

        // The engine's own Array.isArray detects script arrays; non-object elements are skipped,
        // e.g. [{a:1}, 5] gives one model.
        if (engine.Script.Array.isArray(result))
        {
            foreach (var resultItem in result)
            {
                if (resultItem is IScriptObject item)
                {
                    results.Add(new ExecuteOutputModel(item));
                }
            }
        }
        else if (result is IScriptObject eachResult)
        {
            results.Add(new ExecuteOutputModel(eachResult));
        }

        Items = results;
    }

    internal IList<IExecuteOutputModel> Items { get; set; }

    public IEnumerator<IExecuteOutputModel> GetEnumerator()
    {
        return Items.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Items.GetEnumerator();
    }

    /// <summary>
    /// Lookups go only to the first item, so with several results the rest are reachable only by
    /// enumeration.
    /// </summary>
    public bool TryGetMember(string name, string type, out dynamic result)
    {
        if (Items.Count > 0)
        {
            return Items[0].TryGetMember(name, type, out result);
        }

        result = null;
        return false;
    }
}
