namespace SourceCode.SmartObjects.Runtime.Extensions
{
	using System;

	/// <summary>
	/// Extension methods for Enum types
	/// </summary>
	public static class EnumExtensions
	{
		/// <summary>
		/// Attempts to parse an input value a value of an enum type.
		/// If method fails, the output parameter will remain the same value as theEnum.
		/// </summary>
		public static bool TryParse<T>(this T theEnum, object value, out T result) where T : struct
		{
			// The constraint allows any struct, so the enum check happens at run time.
			if (!typeof(T).IsEnum)
				throw new ArgumentException("Type parameter must be an enum");

			// The result keeps theEnum when the parse fails.
			result = theEnum;
			if (value is string)
			{
				foreach (var item in Enum.GetNames(typeof(T)))
				{
					// Matches names without regard to case; numeric strings such as "1" do not
					// match and return false.
					if (item.Equals(value.ToString(), StringComparison.InvariantCultureIgnoreCase))
					{
						result = (T)Enum.Parse(typeof(T), item);
						return true;
					}
				}
			}
			else if (value != null)
			{
				// Non-string values are converted to the underlying type, so 1L matches the enum
				// value 1; ChangeType throws for inconvertible values.
				if (Enum.IsDefined(typeof(T), Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T)))))
				{
					result = (T)Enum.Parse(typeof(T), value.ToString());
					return true;
				}
			}
			return false;
		}
	}
}
