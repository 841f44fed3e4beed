/// <summary>
/// Two named values for a start mode: OnDemand is 0 and AlwaysRunning is 1.
/// </summary>
public enum AppPoolStartMode
{
    OnDemand                = 0,
    AlwaysRunning           = 1
}
