/*
 * Marks a step as failed: the type is set to Failure and the result counts as invalid.
 */
namespace SourceCode.Forms.Runtime.Server.Execution.Results
{
    internal class Failure : BaseResult
    {
        internal Failure()
        {
            this.ResultType = ResultType.Failure;
            this.Fail();
        }


    }
}
