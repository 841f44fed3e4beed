using System.Drawing;

namespace SourceCode.SmartObjects.Services.Exchange.Extensions
{
    /// <summary>
    /// Alpha is ignored: Color.FromArgb(228, 99, 106) gives "#E4636A".
    /// </summary>
    internal static class ColorExtensions
    {
        /// <summary>
        /// Gets the Html hex string from a .Net <see cref="Color"/>.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        internal static string GetHex(this Color color) => '#' + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
    }
}
