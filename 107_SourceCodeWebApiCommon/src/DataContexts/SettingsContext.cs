/*
 * Abstract base for settings holders that subclasses fill through Reload from an IDataContext; it
 * exposes the application name, OAuth and CORS settings and an IApplicationCache that is looked up
 * on demand.
 */
using SourceCode.Web.Api.Common.Extensions;
using System.Configuration;
using System.Web.Http;
using System.Web.Mvc;
using SourceCode.Web.Api.Common.Caching;

namespace SourceCode.Web.Api.Common.DataContexts
{
    public abstract class SettingsContext : ISettingsContext
    {
        public abstract bool IsEnabled { get; set; }

        public string ApplicationName { get; protected set; }
        public OAuthSettings OAuth { get; set; }
        public ApiCorsSettings CorsSettings { get; protected set; }

        /// <summary>
        /// Resolved on each read from the Web API resolver first, then from the MVC resolver when
        /// the first gives no IApplicationCache.
        /// </summary>
        protected IApplicationCache Cache => GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IApplicationCache)) as IApplicationCache ?? DependencyResolver.Current.GetService<IApplicationCache>();

        public abstract void Reload(IDataContext dataContext);

        protected SettingsContext(IApplicationCache cache) { }
        protected SettingsContext() { }
    }
}
