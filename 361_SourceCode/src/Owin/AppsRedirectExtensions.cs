/*
 * Adds a UseAppsRedirect extension that registers AppsRedirectMiddleware on the OWIN builder and
 * returns the builder, so calls can be chained.
 */
using SourceCode.Forms.Apps.Middleware;

namespace Owin
{
    public static class AppsRedirectExtensions
    {
        public static IAppBuilder UseAppsRedirect(this IAppBuilder builder)
        {
            return builder.Use<AppsRedirectMiddleware>();
        }
    }
}
