/*
 * Returns the source ID as the activity value, with each doubled backslash collapsed to one.
 */
namespace SourceCode.Forms.Runtime.Server.Execution.Sources
{
    internal class WorkflowActivity : BaseSource
    {
        internal override string Evaluate()
        {
            string value = this.SourceModel.SourceID; 
            return value.Replace("\\\\", "\\");
        }

    }
}
