/*
 * Overwrites an existing view parameter for one view instance. Unknown instances or parameter IDs
 * are ignored, so this target never creates parameters.
 */
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Targets
{
    internal class ViewParameter: BaseTarget
    {
        internal override void Apply(string value)
        {
            var targetInstance = this.TargetModel.TargetInstanceGuid.ToString();

            if (this.ExecutionData.ViewParameters.ContainsKey(targetInstance))
            {
                var viewParams = this.ExecutionData.ViewParameters[targetInstance];
                if (viewParams.ContainsKey(this.TargetModel.TargetID) == true)
                {
                    viewParams[this.TargetModel.TargetID] = value;
                }
            }
        }
    }
}
