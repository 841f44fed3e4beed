/*
 * Treats a color as dark when its brightness is below 0.5, and as mostly transparent when its
 * alpha is below 128.
 */
using System.Drawing;

namespace SourceCode.Forms.Theming
{
	public static class ColorExtensions
	{
		public static bool IsDark(this Color color)
		{
			return color.GetBrightness() < 0.5;
		}

		public static bool IsMostlyTransparent(this Color color)
		{
			return color.A < 128;
		} 
	}
}
