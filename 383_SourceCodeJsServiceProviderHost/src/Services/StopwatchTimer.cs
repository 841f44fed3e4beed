/*
 * Adapts Stopwatch to the ITimer abstraction: the factory returns timers that are not yet started,
 * and StartNew returns one already running.
 */
namespace SourceCode.JsServiceProvider.Host.Services
{
  using System;
  using System.Diagnostics;
  using SourceCode.JsServiceProvider.Domain.Services.Shared;

  public class StopwatchTimer : ITimer
  {
    private readonly Stopwatch _stopwatch = new();

    public static ITimer StartNew()
    {
      var sw = new StopwatchTimer();
      sw.Start();
      return sw;
    }

    public void Start() => _stopwatch.Start();

    public void Stop() => _stopwatch.Stop();

    /// <summary>
    /// Elapsed accumulates across Stop/Start pairs, since the stopwatch is never reset.
    /// </summary>
    public TimeSpan Elapsed => _stopwatch.Elapsed;
  }

  public class StopwatchTimerFactory : ITimerFactory
  {
    public ITimer Create() => new StopwatchTimer();
  }
}
