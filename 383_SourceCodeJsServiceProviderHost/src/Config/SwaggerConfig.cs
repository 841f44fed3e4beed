/*
 * Wires Swagger generation and the Swagger UI for a versioned API. AddSwagger registers the
 * operation filters, the XML comments file and the per-version documents during service setup.
 * UseSwaggerVersioning later adds the JSON and UI middleware, listing one UI entry per API
 * version.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.SwaggerUI;
using SourceCode.JsServiceProvider.Host.Config.Swagger;

namespace SourceCode.JsServiceProvider.Host.Config;

/// <summary>
/// This class determines how Swagger interprets the documentation.
/// Versioning documentation, custom documents and operation filters are determined here.
/// </summary>
internal static class SwaggerConfig
    {
    public static void Configure(SwaggerUIOptions config, IApiVersionDescriptionProvider versionProvider)
        {
        foreach (var description in versionProvider.ApiVersionDescriptions)
            {
            // Must match the document names added in ConfigureSwaggerOptions; for group name v1
            // this gives /swagger/v1/swagger.json, labelled "JavaScript Service Provider API v1".
            var endpoint = $"/swagger/{description.GroupName}/swagger.json";
            var fileName = $"JavaScript Service Provider API {description.GroupName}";

            config.SwaggerEndpoint(endpoint, fileName);
            }
        }

    public static IApplicationBuilder UseSwaggerVersioning(this IApplicationBuilder app)
        {
        var versionProvider = app.ApplicationServices.GetRequiredService<IApiVersionDescriptionProvider>();

        app.UseSwagger();
        app.UseSwaggerUI(options => Configure(options, versionProvider));

        return app;
        }

    public static IServiceCollection AddSwagger(this IServiceCollection services)
        {
        services.AddSwaggerGen(config =>
            {
            config.OperationFilter<SwaggerOperationNameFilter>();
            config.OperationFilter<SwaggerDefaultValues>();

            // Set the XML path
            var fileName = Assembly.GetExecutingAssembly().GetName().Name + ".xml";
            // The XML file is expected beside the application binaries, named after the executing
            // assembly.
            config.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, fileName));
            }
        );

        // Registers ConfigureSwaggerOptions so each API version gets its own document when
        // SwaggerGenOptions is built.
        services.ConfigureOptions<ConfigureSwaggerOptions>();

        return services;
        }
    }
