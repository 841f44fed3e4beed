using System;
using System.ComponentModel;

namespace SourceCode.ComponentModel.Zip
{
	/// <summary>
	/// Reads the text that a Description attribute gives an enum value.
	/// </summary>
	internal static class EnumUtil
	{
		/// <summary>
		/// The Description of the value, or its name when it has none.
		/// </summary>
		internal static string GetDescription(Enum value)
		{
			var field = value.GetType().GetField(value.ToString());
			if (field != null)
			{
				var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (attributes.Length > 0)
					return attributes[0].Description;
			}
			return value.ToString();
		}
	}
}
