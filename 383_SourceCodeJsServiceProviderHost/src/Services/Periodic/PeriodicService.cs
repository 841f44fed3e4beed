/*
 * Runs the abstract Action repeatedly on a background loop, pausing a fixed interval after each
 * run. Subclasses call Start to launch the loop. DisposeAsync cancels the shared token source,
 * waits for the loop to end, runs Action once more without a token and then disposes the source.
 */
namespace SourceCode.JsServiceProvider.Host.Services.Periodic
{
  using System;
  using System.Diagnostics;
  using System.Threading;
  using System.Threading.Tasks;

  public abstract class PeriodicService : IAsyncDisposable
  {
    private readonly CancellationTokenSource _cts = new();
    private Task _loopTask;
    private readonly TimeSpan _interval;

    public PeriodicService(TimeSpan interval)
    {
      _interval = interval;
    }

    protected abstract Task Action(CancellationToken ct = default);

    protected void Start()
    {
      _loopTask = RunLoopAsync(_cts.Token);
    }

    private async Task RunLoopAsync(CancellationToken ct)
    {
      try
      {
        while (!ct.IsCancellationRequested)
        {
          // A failed run is traced and swallowed so the loop continues, while cancellation passes
          // through and ends the loop.
          try
          {
            await Action(ct);
          }
          catch (Exception ex) when (ex is not OperationCanceledException)
          {
            Trace.TraceError($"Periodic action failed: {ex}");
          }
          // The delay follows each run, so a 5 s interval with a 2 s action starts runs about 7 s
          // apart.
          await Task.Delay(_interval, ct);
        }
      }
      catch (OperationCanceledException)
      {
        // expected on shutdown
      }
      catch (Exception)
      {
      }
    }

    public async ValueTask DisposeAsync()
    {
      await _cts.CancelAsync();
      try
      {
        await _loopTask; // wait for loop to stop
      }
      catch (OperationCanceledException) { }

      try
      {
        await Action(CancellationToken.None); // one final run
      }
      catch (Exception)
      {
      }
      finally
      {
        _cts.Dispose();
      }
    }
  }
}
