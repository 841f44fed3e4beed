/*
 * Registers the host's services and builds its middleware pipeline; Program calls
 * ConfigureServices before the application is built and Configure afterwards. The constructor also
 * sets the process-wide TLS protocol choice from configuration. Serializers, the outbound URI rule
 * and the timer factory are singletons. The script context, repositories, loggers, and XHR and
 * queue services are scoped to one request. The settings filter and hosted service registered last
 * act once at startup, pruning and logging configuration.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using SourceCode.Clay.AspNetCore.Middleware.Correlation;
using SourceCode.JsServiceProvider.Host.Middleware;
using SourceCode.JsServiceProvider.Host.Config;
using System.Net;
using SourceCode.Extensions.Certificate.Authentication;
using Microsoft.Extensions.Hosting;
using SourceCode.JsServiceProvider.Domain;
using System.IO.Compression;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using SourceCode.Configuration.Client.Interfaces;
using SourceCode.JsServiceProvider.Host.Helpers;
using SourceCode.JsServiceProvider.Host.V1.Services;
using SourceCode.JsServiceProvider.Repository.SqlDapper;
using Microsoft.Extensions.Options;
using SourceCode.JsServiceProvider.Clearscript;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain.Configuration;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.JsServiceProvider.Domain.Services.Shared;
using SourceCode.JsServiceProvider.Host.Services;
using SourceCode.JsServiceProvider.Host.V1.Models;
using SourceCode.JsServiceProvider.Host.V1.Services.Logging;
using SourceCode.JsServiceProvider.Host.Wrappers;
using SourceCode.JsServiceProvider.Storage.AzureQueue;
using SourceCode.NetworkSecurity;


namespace SourceCode.JsServiceProvider.Host;

public class Startup
{
    public Startup(IConfiguration configuration)
    {
        Configuration = configuration;

        //Added to limit availability of weak protocols
        var securityProtocolTypeLocal = 0;
        // Only a positive integer in SecurityProtocolType is cast to the enum; a missing,
        // non-numeric, zero or negative value leaves the choice to the operating system through
        // SystemDefault.
        if (configuration != null &&
        int.TryParse(configuration["SecurityProtocolType"], out securityProtocolTypeLocal) && securityProtocolTypeLocal > 0)
        {
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)securityProtocolTypeLocal;
        }
        else
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
        }
    }

    public IConfiguration Configuration { get; }

    public void ConfigureServices(IServiceCollection services)
    {
        // Controllers use the serializer settings from JsonConfiguration, which
        // BasicJsonSerializer later reuses as its default.
        services.AddControllers().AddJsonOptions(JsonConfiguration.SetSerializerOptions);

        //Add services
        services.AddSingleton<ICorrelationIdHandler, CorrelationIdHandler>();
        services.AddSingleton<IBasicJsonSerializer, BasicJsonSerializer>();
        services.AddSingleton<IFilteredExceptionFactory, FilteredExceptionFactory>();

        services.AddHttpContextAccessor();

        services.Configure<KestrelServerOptions>(ConfigureKestrel);

        services.AddAttachmentStorage(CreateAttachmentStorageOptions);

        services.AddHttpClient();

        //Add versioning to APIs
        services.AddApiVersioning(setup =>
        {
            setup.DefaultApiVersion = new ApiVersion(1, 0);
            setup.AssumeDefaultVersionWhenUnspecified = true;
            setup.ReportApiVersions = true;
            setup.ApiVersionReader = new UrlSegmentApiVersionReader();
        });

        var apiExplorerOptions = new Action<ApiExplorerOptions>(options =>
        {
            options.GroupNameFormat = "'v'VVV";

            // The API explorer replaces the version route parameter with the concrete version, so
            // documented routes show it literally.
            options.SubstituteApiVersionInUrl = true;
        });

        services.AddVersionedApiExplorer(apiExplorerOptions);

        services.AddResponseCompression(options =>
        {
            // Compression is turned on for HTTPS responses too, and gzip is set to favour speed
            // over ratio.
            options.EnableForHttps = true;
        });

        services.Configure<GzipCompressionProviderOptions>(options =>
        {
            options.Level = CompressionLevel.Fastest;
        });

        // The configuration client is built on first use rather than at registration, and that one
        // instance is shared for the application's lifetime.
        services.AddSingleton(provider => new AsyncLazy<IConfigurationClient>(() => ConfigurationClientFactory.Create(provider)));

        //Configure swagger
        services.AddSwagger();

        services.AddCertificateAuthentication(cert => this.ConfigureCertificateAuthentication(cert));

        // The script runtime: its settings, the engine with its request context, the repositories and the logging.
        services.Configure<ScriptSettings>(Configuration.GetSection(ScriptSettings.Section));
        services.Configure<ConfigurationServiceSettings>(Configuration.GetSection(ConfigurationServiceSettings.Section));
        services.AddMemoryCache();
        services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
        services.AddSingleton<IJsonSerializerWrapper, JsonSerializerWrapper>();
        // The outbound rule receives the AllowedAuthorities list from the bound ScriptSettings;
        // the startup filter registered below removes non-HTTPS entries from that same options
        // value.
        services.AddSingleton<IRule<Uri>>(provider => new OutboundInternetRule(provider.GetRequiredService<IOptions<ScriptSettings>>().Value.AllowedAuthorities));
        services.AddSingleton<ITimerFactory, StopwatchTimerFactory>();
        services.AddScoped<IScriptContext, ScriptContext>();
        services.AddScoped<IXhrService, XhrService>();
        services.AddScoped<IQueueStorageService, QueueStorageService>();
        services.AddScoped<IJsServiceProviderRepository, JsServiceProviderRepository>();
        services.AddScoped<IDatabaseLoggerRepository, DatabaseLoggerRepository>();
        services.AddScoped<IJavascriptLogger, CombinedJavascriptLogger>();
        // The engine and the script service are typed HTTP clients, so each gets an HttpClient
        // from the client factory when resolved.
        services.AddHttpClient<IJavascriptEngine, JavascriptEngine>();
        services.AddHttpClient<IScriptService, ScriptService>();
        services.AddScoped<IMultipartService, MultipartService>();
        services.AddScoped<IExecutionStrategyFactory, ExecutionStrategyFactory>();
        services.AddTransient<IStartupFilter, SettingValidationStartupFilter>();
        services.AddHostedService<StartupHostedService>();
    }

    public void Configure(IApplicationBuilder app, IWebHostEnvironment environment)
    {
        var logger = app.ApplicationServices.GetService<ILogger<JsonExceptionHandler>>();
        var serializer = app.ApplicationServices.GetService<IBasicJsonSerializer>();
        var filteredExceptionFactory = app.ApplicationServices.GetService<IFilteredExceptionFactory>();
        // The handler is built from the root provider and added first, so it catches exceptions
        // thrown by every middleware added after it.
        var exceptionHandler = new JsonExceptionHandler(serializer, logger, filteredExceptionFactory, true, false);

        app.UseExceptionHandler(new ExceptionHandlerOptions()
        {
            ExceptionHandler = exceptionHandler.Invoke
        })
            .UseCorrelationId(option =>
            {
                // The correlation Id should be a unique value, and not match any existing correlation Ids in use or previous logs.
                option.CorrelationIdGenerator = context => RequestIdGenerator.GetRequestId(context);
            });

        if (environment.IsDevelopment())
        {
            // The registered delegate is bound to this same instance, so turning on stack traces
            // here after registration changes the instance the pipeline calls.
            exceptionHandler.IncludeExceptionStackTrace = true;
        }

        //Configure swagger
        SwaggerConfig.UseSwaggerVersioning(app);

        app.UseHsts();
        app.UseHttpsRedirection();
        app.UseStaticFiles();
        // Authentication must come before authorization so the certificate identity is set before
        // policies are checked; controllers are mapped later in Program.
        app.UseAuthentication();

        app.UseAuthorization();
    }

    private void ConfigureKestrel(KestrelServerOptions options)
    {
        //Set minimum dateRate value for connections to avoid blocked connections
        double minDataRateInBytesPerSecond;
        double dateRateGracePeriodInSeconds;
        // Both values must parse, or Kestrel keeps its own minimums; the same rate and grace
        // period then apply to request bodies and to responses. Example: 240 and 5 require at
        // least 240 bytes per second once the first 5 seconds have passed.
        if (double.TryParse(Configuration["MinDataRateInBytesPerSecond"], out minDataRateInBytesPerSecond) && double.TryParse(Configuration["DateRateGracePeriodInSeconds"], out dateRateGracePeriodInSeconds))
        {
            options.Limits.MinRequestBodyDataRate = new MinDataRate(minDataRateInBytesPerSecond, System.TimeSpan.FromSeconds(dateRateGracePeriodInSeconds));
            options.Limits.MinResponseDataRate = new MinDataRate(minDataRateInBytesPerSecond, System.TimeSpan.FromSeconds(dateRateGracePeriodInSeconds));
        }
    }

    private AttachmentStorageOptions CreateAttachmentStorageOptions(IServiceProvider provider)
    {
        var options = new AttachmentStorageOptions();
        Configuration.GetSection("AttachmentStorage").Bind(options);

        // A relative LocalPath such as jssp lands under the system temp folder, while Path.Combine
        // returns an absolute LocalPath unchanged.
        options.LocalPath = Path.Combine(Path.GetTempPath(), options.LocalPath);

        return options;
    }

    private void ConfigureCertificateAuthentication(CertificateAuthenticationSchemeOptions certOptions)
    {
        // Certificate authentication options are bound directly from the CertificateAuthentication
        // section.
        Configuration.Bind("CertificateAuthentication", certOptions);
    }
}
