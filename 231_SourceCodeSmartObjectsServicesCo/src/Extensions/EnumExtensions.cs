/*
 * Parses a value into enum T, accepting either an exact, case-sensitive member name or a boxed
 * number of the enum's underlying type; otherwise result keeps the supplied default.
 */
using System;
using System.Linq;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class EnumExtensions
    {
        public static bool TryParse<T>(this T theEnum, object value, out T result) where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("Type parameter must be an enum");

            result = theEnum;
            if (Enum.GetNames(typeof(T)).Any(s => s.Equals(value)))
            {
                result = (T)Enum.Parse(typeof(T), value.ToString());
                return true;
            }
            // A numeric string such as "1" never gets here, and only boxed numbers are converted
            // and then checked against the defined values.
            if (!(value is string) && value != null && Enum.IsDefined(typeof(T), Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T)))))
            {
                result = (T)Enum.Parse(typeof(T), value.ToString());
                return true;
            }
            return false;
        }
    }
}
