/*
 * Reads a form parameter by source ID from the server data. It returns an empty string when the
 * parameter does not exist.
 */
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Sources
{
    internal class FormParameter: BaseSource
    {
        internal override string Evaluate()
        {
            string value = string.Empty;
            // A model of any other source type gives an empty string, even if its ID names an
            // existing parameter.
            if (this.SourceModel.SourceType == MappingSourceType.FormParameter)
            {
                if (this.ExecutionData.FormParameters.ContainsKey(this.SourceModel.SourceID))
                {
                    value = this.ExecutionData.FormParameters[this.SourceModel.SourceID];
                }
            }

            return value;
        }

    }
}
