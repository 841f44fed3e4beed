<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Http" %>
<%@ Import Namespace="System.Web.Http.Controllers" %>
<%@ Import Namespace="System.Web.Http.Dispatcher" %>
<script runat="server">
    // The SCIM API: its start (SourceCode.Web.Api.Scim.WebApiConfig) takes the site's Web API
    // configuration; the controllers answer at their attribute routes. They are the API's own:
    // Web API would otherwise test every type of every assembly in bin, some of which (the SAML
    // token parts of the claims assembly) don't load on Mono.
    void Application_Start()
    {
        var api = typeof(SourceCode.Web.Api.Scim.WebApiConfig).Assembly;
        GlobalConfiguration.Configuration.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(
            t => t.Assembly == api && t.IsClass && t.IsVisible && !t.IsAbstract && typeof(IHttpController).IsAssignableFrom(t)));
        GlobalConfiguration.Configure(SourceCode.Web.Api.Scim.WebApiConfig.Register);
    }
</script>
