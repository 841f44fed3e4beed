/*
 * Sets up the web application. The constructor runs before any request and builds the locale
 * service, CEF settings service and CEF provider, using any injected instances. It then
 * initializes Chromium once. When IgnoreCertificateErrors is exactly "True", it also installs a
 * process-wide certificate callback. ConfigureServices registers the shared services, controllers,
 * API versioning, Swagger and certificate authentication. Configure orders the request pipeline:
 * exception handling, HTTPS redirection, Swagger, routing, authentication, authorization and then
 * controller endpoints.
 */
using CefSharp;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;
using SourceCode.Extensions.Certificate.Authentication;
using Serilog;
using Serilog.Settings.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Security;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authorization;
using SourceCode.PdfConverter.Api.Data;
using SourceCode.PdfConverter.Api.Middleware;
using SourceCode.PdfConverter.Api.NetworkSecurity;
using SourceCode.PdfConverter.Api.Services;

namespace SourceCode.PdfConverter.Api
{
    [ExcludeFromCodeCoverage]
    public class Startup
    {
        public Startup(IConfiguration configuration, ILocaleService localeService = null, ICefSettingsService cefSettingsService = null, ICefProvider cefProvider = null)
        {
            Configuration = configuration;
            // Dependencies are built in order: the settings service needs the locale service and
            // the provider needs the settings service. Each null argument is replaced by a default
            // instance.
            LocaleService = localeService ?? new LocaleService(Configuration);
            CefSettingsService = cefSettingsService ?? new CefSettingsService(Configuration, LocaleService);
            CefProvider = cefProvider ?? new CefProvider(CefSettingsService);
            // Chromium is initialized here, once per process and before the host serves requests.
            // Program.Main calls Cef.Shutdown when the host stops.
            CefProvider.Initialize();
            if (Configuration["Configuration:IgnoreCertificateErrors"] == "True")
            {
                // This callback applies to every ServicePointManager-based request in the process,
                // including the URL probes in Converter, and mirrors the Chromium certificate
                // switch.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(PingUrlHtmlHelper.AcceptAllCertifications);
            }

        }

        public ICefProvider CefProvider { get; set; }
        public IConfiguration Configuration { get; }
        public ILocaleService LocaleService { get; }
        public ICefSettingsService CefSettingsService { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // The same instance the constructor gave to the CEF settings is registered as
            // ILocaleService, so controllers see the same locale and its cached list.
            services.AddSingleton(LocaleService);
            // The factory is a singleton, but it returns a new Converter for each request.
            services.AddSingleton<IConverterFactory, ConverterFactory>();
            services.AddSingleton<INetworkSecurityFilterProvider, NetworkSecurityFilterProvider>();

            services.AddControllers()
                .AddJsonOptions(options => options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter()));
            services.AddApiVersioning(options =>
            {
                options.DefaultApiVersion = new ApiVersion(1, 0);
                // Requests without an API version are treated as 1.0, and responses report the
                // supported versions.
                options.AssumeDefaultVersionWhenUnspecified = true;
                options.ReportApiVersions = true;
            });
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "PdfConverterApi", Version = "v1" });
                c.EnableAnnotations();
            });

            // The EnvironmentOwner policy comes with the certificate authentication.
            services.AddCertificateAuthentication(BindCertificateAuthenticationOptions);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {

            // The handler is created by hand with a logger from the container so that the same
            // instance can be changed below.
            var exceptionLogger = app.ApplicationServices.GetService<ILogger<ExceptionHandler>>();
            var exceptionHandler = new ExceptionHandler(exceptionLogger);

            app.UseExceptionHandler(new ExceptionHandlerOptions
            {
                ExceptionHandler = exceptionHandler.Invoke
            });

            if (env.IsDevelopment())
            {
                // Setting this after registration still takes effect because the pipeline keeps
                // this handler instance; in Development, error responses include the stack trace.
                exceptionHandler.IncludeExceptionStackTrace = true;
            }

            app.UseHttpsRedirection();
            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                c.SwaggerEndpoint("/swagger/v1/swagger.json", "PdfConverterApi V1");
            });

            // Routing must come before authentication and authorization, and these before
            // UseEndpoints, so endpoint authorization metadata is known when the policies are
            // checked.
            app.UseRouting();

            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }

        private void BindCertificateAuthenticationOptions(
            CertificateAuthenticationSchemeOptions certOptions)
        {
            // Copies the CertAuthOptions configuration section onto the certificate authentication
            // options.
            Configuration.Bind("CertAuthOptions", certOptions);
        }
    }

}
