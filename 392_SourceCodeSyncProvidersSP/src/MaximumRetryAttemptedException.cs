namespace SourceCode.Sync.Providers.SP;

using System;

/// <summary>
/// Carries only a message; raised when a bounded retry loop gives up.
/// </summary>
[Serializable]
public class MaximumRetryAttemptedException : Exception
{
    public MaximumRetryAttemptedException(string message) : base(message)
    {
    }
}
