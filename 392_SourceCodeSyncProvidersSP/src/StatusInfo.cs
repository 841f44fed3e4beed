namespace SourceCode.Sync.Providers.SP;

/// <summary>
/// Snapshot passed to the status callback and progress reporter; unset counts stay zero.
/// </summary>
public sealed class StatusInfo
{
    public Status  CurrentStatus   { get; set; }
    public int     IdentityCount   { get; set; }
    public int     PropertyCount   { get; set; }
    public int     LinkCount       { get; set; }
    /// <summary>
    /// Set only on completion, so the caller can persist the token for the next sync.
    /// </summary>
    public string? ChangeTokenValue { get; set; }
    public string? SyncEvents      { get; set; }
}
