/*
 * Sets up the ASP.NET application once at startup by registering MVC areas, Web API routes, global
 * MVC filters and MVC routes. The other lifecycle handlers are empty and change nothing.
 */
using System;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace SourceCode.SharePoint15.Event.WebService
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            // Code that runs on application startup
            AreaRegistration.RegisterAllAreas();

            // Web API routes are registered before the MVC routes so that api/{controller}/{id}
            // sits ahead of the broader {controller}/{action}/{id} route, because the first
            // matching route wins.
            GlobalConfiguration.Configure(WebApiConfig.Register);
            /// Register filters
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            /// Register routes
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        protected void Session_Start(object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {
        }

        protected void Session_End(object sender, EventArgs e)
        {
        }

        protected void Application_End(object sender, EventArgs e)
        {
        }
    }
}
