/*
 * OWIN startup that switches Web API JSON output to indented formatting and then wires core
 * authentication for the audience named in appSettings.
 */
using System;
using System.Configuration;
using System.Web.Http;
using Autofac;
using Newtonsoft.Json;
using Owin;
using SourceCode.Owin.Security;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Resources;
using SourceCode.Web.Api.Common.Security;
using SourceCode.Web.Api.Scim.DataContext;

namespace SourceCode.Web.Api.Scim
{
  public class Startup
  {
    public void ConfigureAuth(IAppBuilder app)
    {
      DevLog.Debug($"{nameof(Startup)}.{nameof(ConfigureAuth)}()");
      var audience = ConfigurationManager.AppSettings["Audience"];
      // Audience is required, and a missing key stops startup with an AppSettingsException naming
      // it. An empty value still passes this check.
      if (audience == null)
      {
        throw AppSettingsException.Create(AppDomain.CurrentDomain, ExceptionMsg.exAppSettingNotFound, "Audience");
      }
      try
      {
        DevLog.Debug($"Configuring CoreAuthentication for audience: '{audience}'.");
        var authOptions = new Authentication();
        // The options are derived from the audience and from the IDataContext that Utils.Resolve
        // returns, so that resolution must succeed at startup.
        var settings = Utils.Resolve<IDataContext>();
        CoreAuthenticationOptions openOptions = authOptions.GetCoreAuthenticationOptions(audience, settings);
        app.UseCoreAuthentication(openOptions);
        DevLog.Debug($"Authentication setup complete.");
      }
      catch (FormatException e)
      {
        // Both failure kinds are logged and then rethrown as AppSettingsException. Format errors
        // get the invalid-cast message naming the bool type, and configuration errors get their
        // own message.
        DevLog.Error(e);
        throw AppSettingsException.Create(AppDomain.CurrentDomain, e, ExceptionMsg.exAppSettingInvalidCast, typeof(bool).Name);
      }
      catch (ConfigurationErrorsException e)
      {
        DevLog.Error(e);
        throw AppSettingsException.Create(AppDomain.CurrentDomain, e, ExceptionMsg.exConfigurationErrorsException);
      }

    }

    public void Configuration(IAppBuilder app)
    {
      GlobalConfiguration.Configuration.Formatters.JsonFormatter.SerializerSettings.Formatting = Formatting.Indented;

      ConfigureAuth(app);
    }
  }
}
