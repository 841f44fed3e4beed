using SourceCode.JsServiceProvider.Clearscript.HostObjects;
using SourceCode.JsServiceProvider.Clearscript.Services.Events;

namespace SourceCode.JsServiceProvider.Clearscript.Services;

/// <summary>
/// Interface for a blob service that allows for passing around binary data between the host and the REST service code.
/// </summary>
public interface IBlobService
{
	/// <summary>
	/// Gets or sets an event loop for task scheduling in the current execution context.
	/// </summary>
	EventLoop? CurrentEventLoop { get; set; }

	/// <summary>
	/// Creates a blob wrapper around the resource pointed to by the <paramref name="uri"/> parameter.
	/// Reading its contents is delegated to the loader callback, <see cref="GetFileText"/>, which returns the
	/// text contents of the resource.
	/// </summary>
	/// <param name="uri">The location of the blob contents.</param>
	/// <returns>A <see cref="Blob"/> instance.</returns>
	Blob CreateBlob(string uri);

	/// <summary>
	/// When set, is called to load the contents of a blob, and returns
	/// those contents as a string.
	/// </summary>
	Func<string, Task<string>> GetFileText { get; set; }
}
