/*
 * Looks up a resource by name and returns its content as a string.
 */
namespace SourceCode.JsServiceProvider.Clearscript.Services;

internal interface IJsResource
{
	string GetResources(string resourceName);
}
