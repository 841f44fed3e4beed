/*
 * Converts strings to enum values through cached per-type lookup tables, and maps strings to two
 * Filters enums, falling back to fixed aliases when no member name matches.
 */
#region Namespaces.

using System;
using System.Collections.Generic;

#endregion

namespace SourceCode.Forms.Authoring
{
	#region Helper Class.

	/// <summary>
	/// Each closed type such as EnumParser&lt;Filters.ExpressionType&gt; has its own static tables,
	/// built once by the static constructor on first use.
	/// </summary>
	internal static class EnumParser<T>
	{
		#region Fields.

		private static Dictionary<string, T> _caseSensitive;
		private static Dictionary<string, T> _caseInsensitive;
		private static Dictionary<T, string> _valueNames;

		#endregion
	
		#region Constructors.

		static EnumParser()
		{
			_caseSensitive = new Dictionary<string, T>();
			_caseInsensitive = new Dictionary<string, T>();
			_valueNames = new Dictionary<T, string>();

			Type type = typeof(T);
			string[] names = Enum.GetNames(type);
			T[] values = Enum.GetValues(type) as T[];

			_caseInsensitive = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
			_caseSensitive = new Dictionary<string, T>(StringComparer.Ordinal);
			_valueNames = new Dictionary<T, string>();
			// Enum.GetNames and Enum.GetValues list members in the same order, so index i pairs a
			// name with its value.
			for (int i = 0; i < names.Length; i++)
			{
				string name = names[i];
				T value = values[i];

				_caseInsensitive.Add(name, value);
				_caseSensitive.Add(name, value);
				// Where members share one value, the first name is kept for that value.
				if (!_valueNames.ContainsKey(value))
					_valueNames.Add(value, name);
			}
		}

		#endregion

		#region Methods.

		public static T Parse(string candidate, bool ignoreCase = false)
		{
			var result = default(T);

			if (!TryParse(candidate, ignoreCase, out result))
				throw new ArgumentOutOfRangeException("candidate");

			return result;
		}

		public static bool TryParse(string candidate, bool ignoreCase, out T result)
		{
			bool found;
			// A null candidate makes TryGetValue throw ArgumentNullException instead of returning
			// false.
			if (ignoreCase)
				found = _caseInsensitive.TryGetValue(candidate, out result);
			else
				found = _caseSensitive.TryGetValue(candidate, out result);

			return found;
		}

		public static string ToString(T value)
		{
			string result;
			// A value that is no declared member, such as a cast number, falls back to the enum's
			// own ToString.
			if (!_valueNames.TryGetValue(value, out result))
				return value.ToString();

			return result;
		}

		#endregion
	}

	internal sealed class EnumHelper
	{
    #region Methods.

    internal static Filters.ExpressionType TryParseExpressionType(string candidate)
		{
		  Filters.ExpressionType result;
		  
      // Member names are tried first, ignoring case, and only a failed lookup reaches the alias
      // switch. A string that is neither a name nor an alias maps to Text instead of failing; if
      // "AutoGuid" is no member name, it lowercases to "autoguid" and yields Guid.
      if (!EnumParser<Filters.ExpressionType>.TryParse(candidate, true, out result))
				switch (candidate.ToLower())
				{
					case "autonumber":
				  case "decimal":
            result = Filters.ExpressionType.Number;
						break;
					case "autoguid":
            result = Filters.ExpressionType.Guid;
						break;
					case "yesno":
            result = Filters.ExpressionType.Boolean;
            break;
          case "file":
             result = Filters.ExpressionType.File;
             break;
					default:
            result = Filters.ExpressionType.Text;
						break;
				}

		  return result;
		}

    internal static Filters.PropertyExpressionSourceType TryParsePropertyExpressionSourceType(string candidate)
    {
      Filters.PropertyExpressionSourceType result;

      if (!EnumParser<Filters.PropertyExpressionSourceType>.TryParse(candidate, true, out result))
        switch (candidate.ToLower())
        {
          case "methodreturnedproperty":
            result = Filters.PropertyExpressionSourceType.ObjectProperty;
            break;
          default:
            // Here an unknown string gets no default: Parse repeats the failed lookup and throws
            // ArgumentOutOfRangeException.
            result = EnumParser<Filters.PropertyExpressionSourceType>.Parse(candidate, true);
            break;
        }

      return result;
    }


		#endregion
	}

	#endregion
}
