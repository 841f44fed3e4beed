/*
 * Kinds of task action: transition, redirect, share, sleep and wake.
 */
namespace SourceCode.Client.Tasks
{
    public enum ActionType
    {
        Transition,
        Redirect,
        Share,
        Sleep,
        Wake
    }
}
