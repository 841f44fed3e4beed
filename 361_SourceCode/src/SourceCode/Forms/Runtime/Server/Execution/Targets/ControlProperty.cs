/*
 * Records a control property value in the server data's pre-render properties. The target path
 * selects the property collection, and the target ID names the property, which is added or
 * overwritten. An empty or null path writes nothing.
 */
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Targets
{
    internal class ControlProperty : BaseTarget
    {
        internal override void Apply(string value)
        {
            var targetInstance = this.TargetModel.TargetPath;

            if (string.IsNullOrEmpty(targetInstance) == false)
            {
                var properties = this.ExecutionData.PreRenderProperties.EnsureCollectionItems(targetInstance);

                var targetKey = this.TargetModel.TargetID;
                if (properties.ContainsKey(targetKey))
                {
                    properties[targetKey] = value;
                }
                else
                {
                    properties.Add(targetKey, value);
                }
            }
        }
    }
}
