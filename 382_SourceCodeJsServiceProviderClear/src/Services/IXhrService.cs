/*
 * Starts an HTTP request from an untyped state object and checks URIs.
 */
using Microsoft.ClearScript;

namespace SourceCode.JsServiceProvider.Clearscript.Services;

internal interface IXhrService
{
	void StartHttpRequest(object state);
	bool ValidateUri(string uri);
}
