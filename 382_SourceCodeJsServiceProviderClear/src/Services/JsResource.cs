/*
 * Looks up a script resource by name and, when a matching "-execute" resource exists, appends it
 * after trimming trailing whitespace and semicolons, e.g. "f();" plus "g()" gives "f()g()".
 */
using System;
using SourceCode.JsServiceProvider.Clearscript.Properties;

namespace SourceCode.JsServiceProvider.Clearscript.Services;

internal class JsResource : IJsResource
{
    public string GetResources(string resourceName)
    {
        var execution = Resources.ResourceManager.GetString(resourceName + "-execute");
        // A missing base resource counts as empty text.
        var resourceValue = Resources.ResourceManager.GetString(resourceName) ?? "";

        if (!string.IsNullOrEmpty(execution))
        {
            return resourceValue.TrimEnd().TrimEnd(';') + execution;
        }

        return resourceValue;
    }
}
