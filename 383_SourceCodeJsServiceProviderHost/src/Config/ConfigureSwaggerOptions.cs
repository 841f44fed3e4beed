using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;

namespace SourceCode.JsServiceProvider.Host.Config
{
	/// <summary>
	/// Configures the Swagger generation options.
	/// </summary>
	/// <remarks>This allows API versioning to define a Swagger document per API version after the
	/// <see cref="Microsoft.AspNetCore.Mvc.ApiExplorer.IApiVersionDescriptionProvider"/> service has been resolved from the service container.</remarks>
	internal class ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider) : IConfigureNamedOptions<SwaggerGenOptions>
	{
		private readonly IApiVersionDescriptionProvider _provider = provider;

		/// <summary>
		/// Adds one Swagger document per discovered API version, named by its group name, e.g.
		/// "v1".
		/// </summary>
		public void Configure(SwaggerGenOptions options)
		{
			foreach (ApiVersionDescription description in this._provider.ApiVersionDescriptions)
			{
				options.SwaggerDoc(description.GroupName, new OpenApiInfo()
				{
					Title = "JavaScript Service Provider API",
					Version = description.GroupName,
					Description = "JavaScript Service Provider API"
				});
			}
		}

		/// <summary>
		/// Named configuration ignores the name, so every named SwaggerGenOptions instance receives
		/// the same documents.
		/// </summary>
		public void Configure(string name, SwaggerGenOptions options) => this.Configure(options);
	}
}
