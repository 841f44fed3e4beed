using Microsoft.Extensions.Configuration;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.JsServiceProvider.Host.Config
{
	/// <summary>
	/// Represents the Swagger/Swashbuckle operation filter used to document the implicit API version parameter.
	/// </summary>
	/// <remarks>This <see cref="IOperationFilter"/> is only required due to bugs in the <see
	/// cref="SwaggerGenerator"/>. Once they are fixed and published, this class can be removed.</remarks>
	[ExcludeFromCodeCoverage]
	internal sealed class SwaggerDefaultValues(IConfiguration configuration) : IOperationFilter
	{
		/// <summary>
		/// Caches the configured default per parameter name so configuration is read at most once
		/// per name for this filter's lifetime.
		/// </summary>
		private readonly IDictionary<string, string> _checked = new Dictionary<string, string>();
		public IConfiguration Configuration { get; } = configuration;

		/// <summary>
		/// Applies the filter to the specified operation using the given context.
		/// </summary>
		/// <param name="operation">The operation to apply the filter to.</param>
		/// <param name="context">The current operation filter context.</param>
		public void Apply(OpenApiOperation operation, OperationFilterContext context)
		{
			// Swashbuckle may hand over operations with no parameters, in which case there is
			// nothing to look up.
			if (operation is null)
            {
                return;
            }

            if (operation.Parameters == null)
            {
                return;
            }

            // REF: https://github.com/domaindrivendev/Swashbuckle.AspNetCore/issues/1752#issue-663991077
            foreach (OpenApiParameter parameter in operation.Parameters)
			{
                // A name whose configured value is null is still cached, so a missing key is not
                // looked up again.
                if (!_checked.TryGetValue(parameter.Name, out string? description))
                {
                    // Reads the key "SwaggerDefaults:" followed by the parameter name, e.g.
                    // "SwaggerDefaults:api-version".
                    description = Configuration["SwaggerDefaults:" + parameter.Name];
					_checked[parameter.Name] = description;
                }

                parameter.Description ??= description;
            }
		}
	}
}
