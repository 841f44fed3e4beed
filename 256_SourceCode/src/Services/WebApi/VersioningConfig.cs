using System.Web.Http;
using System.Web.Http.Dispatcher;

using Autofac;

using SourceCode.Services.WebApi.Controllers.Version;

namespace SourceCode.Services.WebApi
{
	class VersioningConfig
	{
		/// <summary>
		/// Adds versioning to the supplied HttpConfiguration
		/// </summary>
		/// <param name="config">The HttpConfiguration instance to add versioning support to</param>
		/// <param name="builder">The builder to register the dispatcher to</param>
		internal static void RegisterVersions(HttpConfiguration config, ContainerBuilder builder)
		{
			// One selector instance serves both roles: it chooses controllers by request version
			// and is registered as the version store.
			var selector = new VersionHttpControllerSelector(config);
			// The global configuration is changed here, not the supplied config, so both must be
			// the same object for versioning to apply.
			GlobalConfiguration.Configuration.Services.Replace(typeof(IHttpControllerSelector), selector);

			builder.RegisterInstance<IVersionStore>(selector);
		}
	}
}
