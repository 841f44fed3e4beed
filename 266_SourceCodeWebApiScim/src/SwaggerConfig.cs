/*
 * Sets up Swashbuckle as a single V1 document with basic and implicit OAuth2 security definitions,
 * schema and document filters, and a Swagger UI that loads an embedded script. The OAuth
 * authorization URL comes from a static settings context, which is either passed in by the
 * internal overload or resolved from the global dependency resolver.
 */
using System.Linq;
using System.Reflection;
using SourceCode.Web.Api.Scim.Discovery;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Security;
using Swashbuckle.Application;
using Swashbuckle.Swagger;
using TRex.Metadata;

namespace SourceCode.Web.Api.Scim
{
  public class SwaggerConfig
  {
    private SwaggerConfig()
    {
    }

    public static void Register(System.Web.Http.HttpConfiguration config)
    {
      // An already set context is kept, so the internal overload's value wins. Settings must be
      // non-null by the time the lambda reads OAuth.
      _settings = _settings ?? System.Web.Http.GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISettingsContext)) as ISettingsContext;
      config.EnableSwagger("{apiVersion}/swagger/docs", c =>
      {
        c.BasicAuth("basic").Description("Basic HTTP Authentication");
        c.OAuth2("oauth2")
          .AuthorizationUrl(_settings.OAuth.AuthorizationUrl)
          .Flow("implicit")
          .Description("Appit AAD");

        // Actions carrying MethodGroupAttribute are grouped by its GroupName and all others by
        // controller name. For example, an unattributed action on UsersController lands in
        // 'Users'.
        c.GroupActionsBy(apiDesc => apiDesc.GetControllerAndActionAttributes<MethodGroupAttribute>().FirstOrDefault()?.GroupName ?? apiDesc.ActionDescriptor.ControllerDescriptor.ControllerName);
        c.PrettyPrint();
        c.SchemaFilter<SchemaProviderFilter>();
        c.SchemaFilter<MsFlowDynamicSchemaLookupFilter>();
        c.DocumentFilter<AssignDocumentSecurityRequirements>();
        c.SingleApiVersion("V1", "Scim 2.0 Api");
        c.ReleaseTheTRex();
      }).EnableSwaggerUi("swagger/{*assetPath}", c =>
        {
          c.DisableValidator();
          var thisAssembly = Assembly.GetExecutingAssembly();
          // The resource name is the WebApiApplication namespace plus
          // '.Resources.SwaggerOverwrite.js', so the script must stay embedded under that exact
          // path.
          c.InjectJavaScript(thisAssembly, typeof(WebApiApplication).Namespace + ".Resources.SwaggerOverwrite.js");
        }
      );
    }

    internal static void Register(System.Web.Http.HttpConfiguration config, ISettingsContext settingsContext)
    {
      _settings = settingsContext;
      Register(config);
    }

    private static ISettingsContext _settings;
  }
}
