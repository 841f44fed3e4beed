/*
 * Action whose execution does nothing but return a Failure result.
 */
namespace SourceCode.Forms.Runtime.Server.Execution.Actions
{
    internal class Exit : BaseAction
    {
        internal override Results.BaseResult Execute()
        {
            return new Results.Failure();
        }
    }
}
