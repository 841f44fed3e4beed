using System;
using System.Globalization;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the static culture provider (StaticCultureProvider implements it).
    /// </summary>
    public interface ICultureProvider
    {
        CultureInfo CurrentCulture { get; set; }
        CultureInfo CurrentUICulture { get; set; }
    }
}
