/// <summary>
/// Two named values for an idle-timeout action: Terminate is 0 and Suspend is 1.
/// </summary>
public enum AppPoolIdleTimeOutAction
{
    Terminate              = 0,
    Suspend                = 1
}
