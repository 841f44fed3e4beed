/*
 * Caches the names and values of enum type T once for each closed generic type, in the static
 * constructor, so that parsing and formatting become dictionary lookups. Two name maps serve exact
 * and case-insensitive parsing, and a value-to-name map serves ToString.
 */
using System.Collections.Generic;

namespace SourceCode.Framework
{
  internal static class EnumParser<T>
  {
    private static Dictionary<string, T> _caseSensitive = new Dictionary<string, T>();
    private static Dictionary<string, T> _caseInsensitive = new Dictionary<string, T>();
    private static Dictionary<T, string> _valueNames = new Dictionary<T, string>();

    static EnumParser()
    {
      var enumType = typeof(T);

      var names = System.Enum.GetNames(enumType);
      var values = System.Enum.GetValues(enumType) as T[];

      // Due to aliasing within the Enum declaration itself, several names
      // may share one value; the first name found is kept for each value.

      _caseInsensitive = new Dictionary<string, T>(names.Length, System.StringComparer.OrdinalIgnoreCase);
      _caseSensitive = new Dictionary<string, T>(names.Length, System.StringComparer.Ordinal);
      _valueNames = new Dictionary<T, string>(names.Length);

      for (int i = 0; i < names.Length; i++)
      {
        var name = names[i];
        var val = values[i];
        // If two names differ only by case, this Add throws, so the type initializer fails.
        _caseInsensitive.Add(name, val);
        _caseSensitive.Add(name, val);
        // For aliased values, the first name met is kept.
        if (!_valueNames.ContainsKey(val))
        {
          _valueNames.Add(val, name);
        }
      }
    }

    public static T Parse(string candidate, bool ignoreCase = false)
    {
      T result;

      if (!TryParse(candidate, ignoreCase, out result))
      {
        // An unknown name throws instead of returning a default value.
        throw new System.ArgumentOutOfRangeException("candidate");
      }

      return result;
    }

    public static bool TryParse(string candidate, bool ignoreCase, out T result)
    {
      // A null candidate makes TryGetValue throw ArgumentNullException.
      return ignoreCase ? _caseInsensitive.TryGetValue(candidate, out result)
        : _caseSensitive.TryGetValue(candidate, out result);
    }

    public static string ToString(T value)
    {
      string name;

      // A value with no declared name, such as a combination of flags, falls back to the value's
      // own ToString.
      return !_valueNames.TryGetValue(value, out name) ? value.ToString() : name;
    }
  }
}
