// Stand-in for SourceCode.Clay's correlation id middleware options.
using Microsoft.AspNetCore.Http;

namespace SourceCode.Clay.AspNetCore.Middleware.Correlation;

public sealed class CorrelationOptions
{
    /// <summary>
    /// Makes the correlation id of a request.
    /// </summary>
    public Func<HttpContext, string> CorrelationIdGenerator { get; set; } = _ => Guid.NewGuid().ToString();
}
