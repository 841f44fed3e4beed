/*
 * Reads values from script objects for the host side. It visits child objects held under a named
 * property, flattens a script list into strings, and reads single properties converted by
 * typeConverter into a CLR type or a service key type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Clearscript.Services;

internal class ScriptService
{
    internal ITypeConverter typeConverter = new TypeConverter();

    /// <summary>
    /// Only entries holding objects reach the action, together with their name; a missing
    /// collection property or scalar entries are skipped silently.
    /// </summary>
    public Action<IScriptObject, string, Action<IScriptObject, string>> IterateProperties = (IScriptObject parent, string collectionProperty, Action<IScriptObject, string> action) =>
    {
        if (parent.GetProperty(collectionProperty, Array.Empty<object>()) is IScriptObject properties)
        {
            foreach (var propertie in properties.PropertyNames)
            {
                if (properties.GetProperty(propertie, Array.Empty<object>()) is IScriptObject each)
                {
                    action(each, propertie);
                }
            }
        }
    };

    public List<string> GetArrayValues(object scriptArray)
    {
        var strs = new List<string>();

        // Anything not exposed as IList<object> yields an empty list; null elements become the
        // text "null".
        if (scriptArray is IList<object> array)
        {
            foreach (var item in array)
            {
                strs.Add(item?.ToString() ?? "null");
            }
        }

        return strs;
    }

    public T GetPropertyValue<T>(IScriptObject obj, string propertyName)
    {
        // A null or undefined property value converts to default(T), e.g. 0 for long.
        return typeConverter.ConvertFromJs<T>(obj.GetProperty(propertyName, Array.Empty<object>()));
    }

    public T GetPropertyValue<T>(IScriptObject obj, string propertyName, T defaultValue)
    {
        // Only an absent property returns defaultValue; a property that is present but undefined
        // still gives default(T).
        if (!obj.PropertyNames.Contains(propertyName))
        {
            return defaultValue;
        }

        return typeConverter.ConvertFromJs<T>(obj.GetProperty(propertyName, Array.Empty<object>()));
    }

    public dynamic GetPropertyValue(ServiceKeyType serviceKeyType, IScriptObject obj, string propertyName)
    {
        // The service key type picks the target, e.g. Currency reads as a double and Date as a UTC
        // DateTime.
        var type = typeConverter.ConvertEnum(serviceKeyType);
        return typeConverter.ConvertFromJs(type, obj.GetProperty(propertyName, Array.Empty<object>()));
    }
}
