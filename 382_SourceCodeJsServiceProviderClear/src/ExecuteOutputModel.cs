/*
 * Wraps one script result object and reads named members from it, converting each from its script
 * form to the requested type through TypeConverter.
 */
using System;
using System.Linq;
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Clearscript;

internal class ExecuteOutputModel : IExecuteOutputModel
{
    private IScriptObject _results;
    private TypeConverter _converter = new TypeConverter();

    public ExecuteOutputModel(dynamic v8ScriptObject)
    {
        // A value that is not an IScriptObject leaves _results null, so every lookup then reports
        // not found.
        _results = v8ScriptObject as IScriptObject;
    }

    public bool TryGetMember(string name, string type, out dynamic result)
    {
        var found = true;

        if (_results != null && _results.PropertyNames.Contains(name))
        {
            // Enum.Parse throws on a type name that is not a Types member, but only once the
            // member exists.
            var outputType = (Types)Enum.Parse(typeof(Types), type);
            result = _converter.ConvertFromJs(outputType, _results[name]);
        }
        else
        {
            result = null;
            found = false;
        }

        return found;
    }
}
