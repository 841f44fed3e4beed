/*
 * Marks a request that carries an Azure Storage connection string.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public interface ILoggingRequest
{
    string AzureStorageConnectionString { get; set; }
}
