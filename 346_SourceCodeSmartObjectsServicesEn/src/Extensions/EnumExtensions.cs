/*
 * Parses an enum leniently: it accepts either a member name or a value of the enum's underlying
 * numeric type. When neither matches, it returns false and leaves the caller's current value in
 * place.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    using System;
    using System.Linq;

    public static class EnumExtensions
    {
        public static bool TryParse<T>(
            this T theEnum,
            object value,
            out T result) where T : struct
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("Type parameter must be an enum");
            }

            // result starts as the receiver, so a failed parse hands back the caller's value
            // unchanged.
            result = theEnum;

            // String.Equals(object) matches only a string with exactly the same characters, so
            // names are case-sensitive.
            if (Enum.GetNames(typeof(T)).Any(i => i.Equals(value)))
            {
                result = (T)Enum.Parse(typeof(T), value.ToString());
                return true;
            }

            // Strings are excluded here, so "1" fails while a boxed 1 succeeds when 1 is a defined
            // value.
            if (!(value is string) && value != null &&
                Enum.IsDefined(typeof(T), Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T)))))
            {
                result = (T)Enum.Parse(typeof(T), value.ToString());
                return true;
            }

            return false;
        }
    }
}
