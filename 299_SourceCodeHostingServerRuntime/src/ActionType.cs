/*
 * Distinguishes object actions from system actions; SystemAction is 0, so a default-initialized
 * ActionType equals SystemAction.
 */
namespace SourceCode.Hosting.Server.Runtime
{
    internal enum ActionType
    {
        ObjectAction = 1,

        SystemAction = 0
    }
}
