using SourceCode.JsServiceProvider.Host.V1.Models;

namespace SourceCode.JsServiceProvider.Host.Helpers;

/// <inheritdoc />
public sealed class FilteredExceptionFactory : IFilteredExceptionFactory
{
    /// <summary>
    /// The longest exception message passed on.
    /// </summary>
    private const int MaxMessageSize = 2048;

    /// <inheritdoc />
    public FilteredException Create(Exception ex) => new(ex, MaxMessageSize);
}
