/*
 * Writes a value to an existing form parameter. A target ID that is not already a parameter is
 * ignored rather than added.
 */
using SourceCode.Forms.Client.Eventing;

namespace SourceCode.Forms.Runtime.Server.Execution.Targets
{
    internal class FormParameter: BaseTarget
    {
        internal override void Apply(string value)
        {
            if (this.ExecutionData.FormParameters.ContainsKey(this.TargetModel.TargetID))
            {
                this.ExecutionData.FormParameters[this.TargetModel.TargetID] = value;
            }
        }
    }
}
