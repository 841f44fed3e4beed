/*
 * Base for the outcome of an execution step. Each result carries a ResultType and a Valid flag,
 * and only Pass and Fail can set that flag.
 */
namespace SourceCode.Forms.Runtime.Server.Execution.Results
{
    internal abstract class BaseResult
    {
        internal bool Valid { get; private set; }

        internal ResultType ResultType { get; set; }

        internal void Pass()
        {
            this.Valid = true;
        }

        internal void Fail()
        {
            this.Valid = false;
        }

    }
}
