using System.Reflection;

namespace SourceCode.JsServiceProvider.Clearscript.Services.Bridge;

public static class ObjectExtensions
{
    /// <summary>
    /// Empty means the runtime type declares no public instance properties or fields of its own;
    /// inherited ones are ignored. Null counts as not empty.
    /// </summary>
    public static bool IsEmpty(this object? obj)
    {
        if (obj == null) return false;
        var type = obj.GetType();

        // Check for public instance properties
        var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

        // Check for public instance fields
        var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

        // If both properties and fields are empty, consider it as empty
        return !properties.Any() && !fields.Any();
    }
}
