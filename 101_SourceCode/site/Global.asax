<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Mvc" %>
<%@ Import Namespace="System.Web.Routing" %>
<script runat="server">
    // The token service's controllers (SourceCode.Security.Claims.Sts.Forms.Controllers) by
    // controller and action, wsFed/Index the WS-Federation endpoint; the sign-in handlers (_trust)
    // and the federation metadata are Web.config's handlers.
    void Application_Start()
    {
        RouteTable.Routes.IgnoreRoute("_trust/{*pathInfo}");
        RouteTable.Routes.IgnoreRoute("FederationMetadata/{*pathInfo}");
        RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
            new { controller = "Home", action = "Index", id = UrlParameter.Optional },
            new[] { "SourceCode.Security.Claims.Sts.Forms.Controllers" });
    }
</script>
