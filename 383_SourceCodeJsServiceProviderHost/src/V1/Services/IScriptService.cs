/*
 * Contract that asynchronously fetches a script's text from a URI.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Services;

public interface IScriptService
{
    Task<string> GetScriptAsync(Uri uri);
}
