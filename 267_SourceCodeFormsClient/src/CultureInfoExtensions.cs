using System.Linq;
using System.Globalization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Provides extension methods for retrieving replacement strings from <see cref="CultureInfo"/> objects during global deployment.
    /// </summary>
    public static class CultureInfoExtensions
    {
        /// <summary>
        /// Gets the culture name to be used for replacing language strings.
        /// </summary>
        public static string GetForTranslations(this CultureInfo cultureInfo)
        {
            // Extended culture objects carry their own translation culture; any other culture
            // falls back to its standard name, so an invariant culture yields its own name.
            var cultureInfoEx = cultureInfo as CultureInfoEx;
            return cultureInfoEx != null ? cultureInfoEx.SpecificOriginalUICulture : cultureInfo.Name;
        }
    }
}
