/*
 * Converts values between their typed form and the string form used in the persisted XML, and back
 * again. ChangeType first unwraps any PoValue layers and returns a value unchanged when it is
 * already of the target type. Otherwise it picks a branch by target type: strings become Guid,
 * DateTime, bool or byte[] by fixed text rules, and those types become strings by the reverse
 * rules, so a value that is written out parses back. Anything else falls to Convert.ChangeType.
 * The generic overload maps a null result to default(T).
 */
using System;

namespace SourceCode.PersistableObjects.Dom
{
	public static class PoConvert
	{
		/// <summary>
		/// Seven fractional-second digits hold the full tick precision of DateTime, so writing a
		/// value and reading it back gives the same ticks.
		/// </summary>
		private const string ISO8601DateFormat = "yyyy-MM-ddTHH:mm:ss.fffffff";

		public static object ChangeType(object value, Type targetType)
		{
			// Loops because a PoValue may wrap another PoValue; only the innermost raw value is
			// converted.
			while(value != null && value is PoValue)
			{
				value = ((PoValue)value).Value;
			}

			if(value == null )
			{
				return null;
			}


			if(targetType.IsAssignableFrom(value.GetType()))
			{
				return value;
			}
			else if(targetType == typeof(Guid))
			{
				return new Guid(ToString(value));
			}
			else if(targetType == typeof(Guid?))
			{
				return new Guid(ToString(value));
			}
			else if(targetType == typeof(DateTime) && value is string)
			{
				string val = (string)value;
				// "min" and "max" stand for DateTime.MinValue and MaxValue, matching what the
				// string branch below writes for them.
				if(val=="min")
				{
					return DateTime.MinValue;
				}
				else if(val=="max")
				{
					return DateTime.MaxValue;
				}
				else
				{
					return DateTime.ParseExact(val, ISO8601DateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal);
				}
			}
			else if(targetType == typeof(DateTime?) && value is string)
			{
				string val = (string)value;
				if(val=="min")
				{
					return DateTime.MinValue;
				}
				else if(val=="max")
				{
					return DateTime.MaxValue;
				}
				else
				{
					return DateTime.ParseExact((string)value, ISO8601DateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal);
				}
			}
			else if(targetType == typeof(bool) && value is string)
			{
				// Only the exact text "1" is true; "0", "true" and "" all give false.
				var str = ((string)value) == "1";
				return str;
			}
			else if(targetType == typeof(bool?) && value is string)
			{
				string val = (string)value;
				if(String.IsNullOrEmpty(val))
				{
					return null;
				}
				else
				{
					return val == "1";
				}
			}
			else if(targetType == typeof(byte[]) && value is string)
			{
				return Convert.FromBase64String((string)value);
			}
			else if(targetType == typeof(string))
			{
				if(value is DateTime)
				{
					DateTime date = (DateTime)value;
					if(date == DateTime.MinValue)
					{
						return "min";
					}
					else if(date == DateTime.MaxValue)
					{
						return "max";
					}
					else
					{
						return date.ToString(ISO8601DateFormat, System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				else if(value is DateTime?)
				{
					DateTime? date = (DateTime?)value;
					if(date == null )
					{
						return null;
					}
					else if(date == DateTime.MinValue)
					{
						return "min";
					}
					else if(date == DateTime.MaxValue)
					{
						return "max";
					}
					else
					{
						return date.Value.ToString(ISO8601DateFormat, System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				else if(value is bool)
				{
					return (bool)value ? "1" : "0";
				}
				else if(value is bool?)
				{
					bool? val = (bool?)value;
					if(val == null)
					{
						return null;
					}
					else
					{
						return val.Value ? "1" : "0";
					}
				}
				else if(value is byte[])
				{
					return Convert.ToBase64String((byte[])value);
				}
				else
				{
					return value.ToString();
				}
			}

			else
			{
				// Falls back on Convert.ChangeType with the current culture; a value that isn't
				// IConvertible throws InvalidCastException, and unparsable text throws
				// FormatException.
				return Convert.ChangeType(value, targetType);
			}
		}

		public static T ChangeType<T>(object value)
		{

			var result = ChangeType(value, typeof(T));
			if(result == null)
			{
				// A null result becomes default(T), so ChangeType<int>(null) returns 0 instead of
				// failing on the cast.
				return default(T);
			}
			return (T)result;
		}

		private static string ToString(object value)
		{
			return ChangeType<string>(value);
		}

	}
}
