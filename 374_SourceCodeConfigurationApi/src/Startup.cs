/*
 * Sets up the web host. It registers controllers, a Swagger document, certificate authentication
 * bound from the CertAuthOptions section, and configuration repositories built from one connection
 * string setting. Configure serves Swagger and its UI, then runs routing, authentication,
 * authorization and controller endpoints in that order.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;

using SourceCode.Configuration.Api.Constants;
using SourceCode.Configuration.Api.Extensions;
using SourceCode.Extensions.Certificate.Authentication;

namespace SourceCode.Configuration.Api
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            services.AddSwaggerGen(c => c.SwaggerDoc(ServiceConstants.Version, new OpenApiInfo
            {
                Title = ServiceConstants.Title,
                Version = ServiceConstants.Version,
                Description = ServiceConstants.DescriptionTemplate
            }));

            // Environment owners and region owners are told apart by their client certificates.
            services.AddCertificateAuthentication(options => Configuration.Bind("CertAuthOptions", options));
            // The connection string is looked up by the key in ServiceConstants; the configuration
            // indexer yields null when that setting is absent.
            services.AddConfigurationRepositories(Configuration[ServiceConstants.ConnectionstringSetting]);
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                c.SwaggerEndpoint(ServiceConstants.SwaggerEndpoint, ServiceConstants.Title);
                c.RoutePrefix = ServiceConstants.SwaggerRoutePrefix;
            });

            app.UseRouting();
            // Authentication has to run before authorization, or the owner policies would see a
            // request with no certificate roles and refuse it.
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }
    }
}
