<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Mvc" %>
<%@ Import Namespace="System.Web.Routing" %>
<script runat="server">
    // The identity web services: the areas (Authorize, Token) register their routes, the consent
    // controller answers at its attribute routes, and the other controllers at {controller}/{action}.
    // The areas are the site's own: MVC would otherwise test every type of every assembly in bin,
    // some of which (the SAML token parts of the claims assembly) don't load on Mono.
    void Application_Start()
    {
        foreach (AreaRegistration area in new AreaRegistration[] {
            new SourceCode.Security.Identity.WebServices.Areas.Authorize.authorizeAreaRegistration(),
            new SourceCode.Security.Identity.WebServices.Areas.Token.TokenAreaRegistration() })
        {
            var context = new AreaRegistrationContext(area.AreaName, RouteTable.Routes);
            context.Namespaces.Add(area.GetType().Namespace + ".*");
            area.RegisterArea(context);
        }
        RouteTable.Routes.MapMvcAttributeRoutes();
        RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
            new { controller = "Home", action = "Index", id = UrlParameter.Optional },
            new[] { "SourceCode.Security.Identity.WebServices.Controllers" });
    }
</script>
