namespace SourceCode.JsServiceProvider.Domain.Services.Shared;

/// <summary>
/// Creates stopped timers.
/// </summary>
public interface ITimerFactory
{
    ITimer Create();
}
