using System;
using System.IO;
using SourceCode.Forms.Client;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Utilities
{
    public class ThemeHelper
    {
        /// <summary>
        /// Determines whether or not the theme is a valid theme on the server.
        /// </summary>
        /// <param name="theme">The theme string. e.g. "SourceCode Claro";</param>
        /// <param name="appDomainAppPath">The application path folder. e.g. "C:\Program Files\Host Server\bin\Web Components\Source.FormsServer"</param>
        /// <param name="formsClient">A <see cref="FormsClient"/> isntance used to get the available list of themes</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static bool IsValidTheme(string theme, string appDomainAppPath, FormsClient formsClient)
        {
            if (formsClient == null) {
                throw new ArgumentNullException("formsClient");
            }

            if (String.IsNullOrWhiteSpace(theme)) {
                return false;
            }

            //Check for illegal characters in the theme name
            if (theme.IndexOfAny(Path.GetInvalidFileNameChars()) != -1) {
                return false;
            }

            // The server list is matched ignoring case, but the folder check below uses the name
            // exactly as passed in.
            ThemeCollection themes = formsClient.GetThemes();

            bool isValidTheme = false;

            foreach (Theme currentKnownTheme in themes) {
                if (string.Equals(currentKnownTheme.Name, theme, StringComparison.OrdinalIgnoreCase)) {
                    isValidTheme = true;
                    break;
                }
            }

            if (!isValidTheme) {
                return false;
            }

            // A theme counts as valid only when the server knows it and its folder exists under
            // Styles\Themes in the application path.
            if (!Directory.Exists(Path.Combine(appDomainAppPath, "Styles", "Themes", theme))) {
                return false;
            }

            return true;
        }
    }
}
