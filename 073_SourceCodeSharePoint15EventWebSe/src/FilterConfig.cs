/*
 * Registers HandleErrorAttribute as a global MVC filter, so an unhandled exception in any MVC
 * controller action goes through it rather than straight to ASP.NET.
 */
using System.Web.Mvc;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder;

namespace SourceCode.SharePoint15.Event.WebService
{
    public class FilterConfig
    {
        /// <summary>
        /// The register global filters.
        /// </summary>
        /// <param name="filters">
        /// The filters.
        /// </param>
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
