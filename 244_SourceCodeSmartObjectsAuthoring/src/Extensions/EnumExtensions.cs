/*
 * Adds a TryParse extension that maps a string by case-insensitive member name, or any other
 * non-null value by its numeric underlying value, onto a member of enum T. The receiver is the
 * fallback result returned with false. Conversion failures are caught and give false, but a
 * non-enum T throws ArgumentException.
 */
namespace SourceCode.SmartObjects.Authoring.Extensions
{
    using System;

    public static class EnumExtensions
    {
        public static bool TryParse<T>(this T theEnum, object value, out T result) where T : struct
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("Type parameter must be an enum");

            result = theEnum;

            // A numeric string such as "1" matches no name and yields false.
            if (value is string)
            {
                foreach (var name in Enum.GetNames(typeof(T)))
                {
                    if (name.Equals(value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = (T)Enum.Parse(typeof(T), name);
                        return true;
                    }
                }
            }
            else if (value != null)
            {
                try
                {
                    // Example: 2L for an int-based enum converts to 2 and passes only if some
                    // member has value 2.
                    if (Enum.IsDefined(typeof(T), Convert.ChangeType(value,Enum.GetUnderlyingType(typeof(T)))))
                    {
                        result = (T)Enum.Parse(typeof(T), value.ToString());
                        return true;
                    }
                }
                catch (InvalidCastException) { }
                catch (FormatException) { }
                catch (OverflowException) { }
                catch (ArgumentException) { }
            }

            return false;
        }
    }
}
