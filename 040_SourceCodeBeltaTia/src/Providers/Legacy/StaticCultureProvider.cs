/*
 * Exposes the culture and UI culture of the current thread through the provider interface; setting
 * either one changes that thread's culture directly.
 */
using System.Globalization;

using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class StaticCultureProvider : ICultureProvider
    {
        public CultureInfo CurrentCulture { get => CultureInfo.CurrentCulture; set => CultureInfo.CurrentCulture = value; }
        public CultureInfo CurrentUICulture { get => CultureInfo.CurrentUICulture; set => CultureInfo.CurrentUICulture = value; }
    }
}
