/*
 * Registers the attachment storage service with a file system and options that it resolves from
 * the container.
 */
using System.IO.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SourceCode.JsServiceProvider.Domain.Services;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

public static class AttachmentStorageExtensions
{
    /// <summary>
    /// Registers the attachment storage of a request, on the local file system.
    /// </summary>
    public static IServiceCollection AddAttachmentStorage(this IServiceCollection services, Func<IServiceProvider, AttachmentStorageOptions> createOptions)
    {
        // TryAdd keeps any IFileSystem already registered, such as a test double.
        services.TryAddSingleton<IFileSystem, FileSystem>();
        // The options factory runs once, on first resolve, and its result is shared.
        services.AddSingleton(createOptions);
        // Scoped: each request gets its own storage service.
        services.AddScoped<IAttachmentStorageService, AttachmentStorageService>();
        return services;
    }
}
