/*
 * Marks a step as succeeded: the type is set to Success and the result counts as valid.
 */
namespace SourceCode.Forms.Runtime.Server.Execution.Results
{
    internal class Success : BaseResult
    {
        internal Success()
        {
            this.ResultType = ResultType.Success;
            this.Pass();
        }
    }
}
