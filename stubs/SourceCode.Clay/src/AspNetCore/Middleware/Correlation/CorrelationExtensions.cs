// Stand-in for SourceCode.Clay's correlation id middleware: each request's trace identifier becomes its correlation id.
using Microsoft.AspNetCore.Builder;

namespace SourceCode.Clay.AspNetCore.Middleware.Correlation;

public static class CorrelationExtensions
{
    public static IApplicationBuilder UseCorrelationId(this IApplicationBuilder app, Action<CorrelationOptions> configure)
    {
        var options = new CorrelationOptions();
        configure(options);

        return app.Use(async (context, next) =>
        {
            context.TraceIdentifier = options.CorrelationIdGenerator(context);
            await next(context).ConfigureAwait(false);
        });
    }
}
