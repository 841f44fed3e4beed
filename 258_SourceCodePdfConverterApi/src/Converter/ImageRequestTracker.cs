using System.Collections.Concurrent;

namespace SourceCode.PdfConverter.Api.Converter;

/// <summary>
/// Tracks outstanding image sub-resource requests for a single Chromium frame load.
/// Supports concurrent request threads (CefRequestHandler callbacks run on Chromium's
/// IO/UI message-loop threads; multiple images can be in flight simultaneously).
/// </summary>
internal sealed class ImageRequestTracker
{
    /// <summary>
    /// Keyed by a per-tracker ID rather than by request object, so each registration is distinct
    /// and removing one never affects another.
    /// </summary>
    private readonly ConcurrentDictionary<long, TaskCompletionSource<bool>> _requests = new();
    private long _nextId;

    /// <summary>Number of currently in-flight image requests.</summary>
    public int Pending => _requests.Count;

    /// <summary>
    /// Registers a new image request and returns its ID. Pass the ID to
    /// <see cref="Completed"/> when the request settles (success or error).
    /// </summary>
    public long Started()
    {
        // Interlocked keeps IDs unique when several Chromium threads register requests at once;
        // the first ID is 1.
        var id = Interlocked.Increment(ref _nextId);
        // Continuations run asynchronously so a completing callback thread never runs the waiter's
        // code inline.
        _requests.TryAdd(id, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously));
        return id;
    }

    /// <summary>
    /// Signals that the request with the given ID is done (any outcome).
    /// Safe to call multiple times — only the first call has any effect.
    /// </summary>
    public void Completed(long id)
    {
        if (_requests.TryRemove(id, out var tcs))
            tcs.TrySetResult(true);
    }

    /// <summary>
    /// Waits until every currently in-flight image request has completed,
    /// or until <paramref name="timeout"/> elapses.
    /// Returns false when the timeout was reached with requests still pending.
    /// </summary>
    public async Task<bool> WaitForCompletionAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Snapshot only: requests started after this line are not awaited.
        var tasks = _requests.Values.Select(tcs => tcs.Task).ToArray();
        if (tasks.Length == 0)
            return true;

        try
        {
            // Cancellation propagates as OperationCanceledException; only the timeout is turned
            // into false.
            await Task.WhenAll(tasks).WaitAsync(timeout, cancellationToken);
            return true;
        }
        catch (TimeoutException)
        {
            return false;
        }
    }
}
