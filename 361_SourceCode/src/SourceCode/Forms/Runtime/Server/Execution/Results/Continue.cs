/*
 * Marks a step as continuing: the type is set to Continue and the result counts as valid.
 */
namespace SourceCode.Forms.Runtime.Server.Execution.Results
{
    internal class Continue : BaseResult
    {
        internal Continue()
        {
            this.ResultType = ResultType.Continue;
            this.Pass();
        }
    }
}
