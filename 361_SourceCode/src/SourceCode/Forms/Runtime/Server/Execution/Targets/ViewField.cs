/*
 * Stores a value for a view field in the server data's field values, in the collection for its
 * view instance, adding or overwriting the entry. The ViewField source reads these stored values
 * before falling back to view data.
 */
using Newtonsoft.Json;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Targets
{
    internal class ViewField: BaseTarget
    {
        internal override void Apply(string value)
        {
            var targetInstance = this.TargetModel.TargetInstanceGuid.ToString();

            var fields = this.ExecutionData.FieldValues.EnsureCollectionItems(targetInstance);

            var targetKey = this.TargetModel.TargetID;
            if (fields.ContainsKey(targetKey))
            {
                fields[targetKey] = value;
            }
            else
            {
                fields.Add(targetKey, value);
            }

        }
    }
}
