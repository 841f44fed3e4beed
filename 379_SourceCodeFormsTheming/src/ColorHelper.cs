/*
 * Converts a CSS color string to a Color. Hex strings go to ColorTranslator, rgb/rgba strings are
 * split from their parenthesized list, and any other text must be a known color name; anything
 * else throws FormatException.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace SourceCode.Forms.Theming
{
	public static class ColorHelper
	{
		public static Color ParseColor(string cssColor)
		{
			cssColor = cssColor.Trim();

			// Handle HTML hex color format: #RRGGBB or #RGB
			if (cssColor.StartsWith("#"))
			{
				return ColorTranslator.FromHtml(cssColor);
			}
			else if (cssColor.StartsWith("rgb"))
			{
				int indexOpenParenthesis = cssColor.IndexOf('(');
				int indexCloseParenthesis = cssColor.IndexOf(')');

				if (indexOpenParenthesis < 0 || indexCloseParenthesis < 0) { throw new FormatException("rgba format error"); }

				// Splits the text between the first '(' and the first ')' on commas. Fewer than
				// three parts fail at the indexing below, and more than four reach the final
				// throw.
				string[] arrColor = cssColor.Substring(indexOpenParenthesis + 1, indexCloseParenthesis - indexOpenParenthesis - 1).Split(',');

				int r = int.Parse(arrColor[0], CultureInfo.InvariantCulture);
				int g = int.Parse(arrColor[1], CultureInfo.InvariantCulture);
				int b = int.Parse(arrColor[2], CultureInfo.InvariantCulture);

				// 3 "value" rgb 	- rgb(136, 193, 26) 
				if (arrColor.Length == 3)
				{
					return Color.FromArgb(r, g, b);
				}
				// 4 "value" rgba 	- rgba("@r", "@g", "@b", "@a") or rgba(136, 193, 26, 1)
				else if (arrColor.Length == 4)
				{
					// Alpha is a 0–1 fraction scaled to 0–255 and truncated, so 0.5 gives 127.
					return Color.FromArgb((int) (float.Parse(arrColor[3], CultureInfo.InvariantCulture) * 255), r, g, b);
				}
			}
			else
			{
				Color color = Color.FromName(cssColor);
				if(color.IsKnownColor)
					return color;
			}

			throw new FormatException("Not rgb, rgba or hexa color string");
		}
	}
}
