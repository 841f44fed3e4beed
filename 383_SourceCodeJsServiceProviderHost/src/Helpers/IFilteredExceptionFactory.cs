using SourceCode.JsServiceProvider.Host.V1.Models;

namespace SourceCode.JsServiceProvider.Host.Helpers;

/// <summary>
/// Provides access to the <see cref="FilteredException" />.
/// </summary>
public interface IFilteredExceptionFactory
{
    /// <summary>
    /// Creates the <see cref="FilteredException" />.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <returns>FilteredException.</returns>
    FilteredException Create(Exception ex);
}
