/*
 * Configures the OWIN pipeline. Configuration first turns on indented JSON output, then calls
 * ConfigureAuth. ConfigureAuth reads the Audience app setting, resolves IDataContext, and
 * registers core authentication middleware built from those two. A missing Audience throws
 * AppSettingsException. FormatException and ConfigurationErrorsException are logged and rethrown
 * wrapped in AppSettingsException.
 */
using Owin;

using SmartObjectService.Web.DataContexts;

using SourceCode.Owin.Security;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Resources;
using SourceCode.Web.Api.Common.Security;

using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Web.Http;

namespace SmartObjectService.Web
{
  [ExcludeFromCodeCoverage]
  public class Startup
  {
    public void ConfigureAuth(IAppBuilder app)
    {
      DevLog.Debug($"{nameof(Startup)}.{nameof(ConfigureAuth)}()");

      var audience = ConfigurationManager.AppSettings[@"Audience"];
      // The indexer returns null only when the key is absent from appSettings.
      if (audience == null)
      {
        throw AppSettingsException.Create(AppDomain.CurrentDomain, ExceptionMsg.exAppSettingNotFound, @"Audience");
      }

      try
      {
        DevLog.Debug($"Configuring CoreAuthentication for audience: '{audience}'.");
        var auth = new Authentication();
        var oApiContext = Utils.Resolve<IDataContext>();
        var options = auth.GetCoreAuthenticationOptions(audience, oApiContext);
        app.UseCoreAuthentication(options);
        DevLog.Debug("Authentication setup complete.");
      }
      catch (FormatException formatEx)
      {
        DevLog.Error(formatEx);
        // A FormatException is reported with the invalid-cast message, naming the bool type.
        throw AppSettingsException.Create(AppDomain.CurrentDomain, formatEx, ExceptionMsg.exAppSettingInvalidCast, typeof(bool).Name);
      }
      catch (ConfigurationErrorsException configEx)
      {
        DevLog.Error(configEx);
        throw AppSettingsException.Create(AppDomain.CurrentDomain, configEx, ExceptionMsg.exConfigurationErrorsException);
      }
    }

    public void Configuration(IAppBuilder app)
    {
      // Formatting.Indented actually means pretty-print. Fun, huh?
      GlobalConfiguration.Configuration.Formatters.JsonFormatter.SerializerSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
      // Runs after the formatter setting, so the JSON setting is in place before the
      // authentication middleware is added.
      ConfigureAuth(app);
    }
  }
}
