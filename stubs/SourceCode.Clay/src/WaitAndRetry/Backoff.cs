// Stand-in for SourceCode.Clay's retry back-off: hands on to Polly.Contrib.WaitAndRetry.
namespace SourceCode.Clay.WaitAndRetry;

public static class Backoff
{
    /// <summary>
    /// The waits between retries, each drawn at random between the bounds and growing from the one before.
    /// </summary>
    public static IEnumerable<TimeSpan> DecorrelatedJitter(TimeSpan minDelay, TimeSpan maxDelay, int retryCount)
        => Polly.Contrib.WaitAndRetry.Backoff.AwsDecorrelatedJitterBackoff(minDelay, maxDelay, retryCount);
}
