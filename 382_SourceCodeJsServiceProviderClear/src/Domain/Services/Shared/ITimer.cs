namespace SourceCode.JsServiceProvider.Domain.Services.Shared;

/// <summary>
/// Measures elapsed time for a script's console timers.
/// </summary>
public interface ITimer
{
    void Start();

    void Stop();

    TimeSpan Elapsed { get; }
}
