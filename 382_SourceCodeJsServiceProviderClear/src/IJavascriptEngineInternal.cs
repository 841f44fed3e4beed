/*
 * Adds an interrupt call and access to the current event loop to the engine contract.
 */
using SourceCode.JsServiceProvider.Clearscript.Services.Events;
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Clearscript;

internal interface IJavascriptEngineInternal : IJavascriptEngine
{
	void Interrupt();

	EventLoop CurrentEventLoop { get; }
}
