<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Http" %>
<script runat="server">
    // The workflow Web API: its start (SourceCode.Web.Api.Workflow.WebApiConfig) takes the site's
    // Web API configuration; the controllers answer at their attribute routes.
    void Application_Start()
    {
        GlobalConfiguration.Configure(SourceCode.Web.Api.Workflow.WebApiConfig.Register);
    }
</script>
