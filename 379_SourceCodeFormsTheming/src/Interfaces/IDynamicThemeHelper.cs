/*
 * Declares a contract for recognizing a dynamic theme, by theme object or by name, and producing
 * CSS variable text from JSON or a style profile.
 */
using SourceCode.Forms.Client;

namespace SourceCode.Forms.Theming.Interfaces
{
    public interface IDynamicThemeHelper
    {
        string DYNAMIC_THEME { get; }

        bool IsDynamicTheme(Theme theme);

        bool IsDynamicTheme(string themeName);

        string GetDynamicThemeVariablesCSS(string VariablesJSON);

        string GetDynamicThemeVariablesCSS(StyleProfile styleProfile);
    }
}
