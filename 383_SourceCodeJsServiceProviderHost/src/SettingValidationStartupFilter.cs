/*
 * Startup filter that runs when the request pipeline is built. It removes every non-HTTPS entry
 * from the script settings' AllowedAuthorities list in place and logs one warning if any were
 * removed. It returns the next configuration step unchanged, so the pipeline itself is not
 * altered.
 */
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SourceCode.JsServiceProvider.Domain.Configuration;
using SourceCode.JsServiceProvider.Host.Properties;

namespace SourceCode.JsServiceProvider.Host;

internal class SettingValidationStartupFilter : IStartupFilter
{
    private readonly ILogger<SettingValidationStartupFilter> _logger;
    private readonly IOptions<ScriptSettings> _scriptSettings;

    public SettingValidationStartupFilter(IOptions<ScriptSettings> scriptSettings, ILogger<SettingValidationStartupFilter> logger)
    {
        _scriptSettings = scriptSettings;
        _logger = logger;
    }

    public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
    {
        // Check for non-HTTPS URIs and remove them from the list
        var allowedAuthorities = _scriptSettings?.Value?.AllowedAuthorities;
        if (allowedAuthorities != null)
        {
            // Example: given one https authority and one http authority, only the http one is
            // removed, removedCount is 1, and a single warning names the setting.
            var removedCount = allowedAuthorities.RemoveAll(uri => !uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase));
            if (removedCount > 0)
            {
                _logger.LogWarning(string.Format(CultureInfo.InvariantCulture, Resources.WarningAllowedAuthoritiesMustBeHttps, nameof(ScriptSettings.AllowedAuthorities)));
            }
        }

        return next;
    }
}
