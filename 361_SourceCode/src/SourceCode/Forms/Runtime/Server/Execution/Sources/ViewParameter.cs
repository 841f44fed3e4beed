/*
 * Reads a view parameter for one view instance. The instance GUID selects the parameter collection
 * in the server data, and the source ID selects the value. A model not of view parameter type, or
 * a missing instance or key, gives an empty string.
 */
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Sources
{
    internal class ViewParameter: BaseSource
    {
        internal override string Evaluate()
        {
            string value = string.Empty;

            if (this.SourceModel.SourceType == MappingSourceType.ViewParameter)
            {
                var viewInstanceID = this.SourceModel.SourceInstanceGuid.ToString();
                var viewParams = this.ExecutionData.ViewParameters.EnsureCollectionItems(viewInstanceID);

                if (viewParams.Count > 0)
                {
                    var key = this.SourceModel.SourceID;
                    if (viewParams.ContainsKey(key) == true)
                    {
                        value = viewParams[key];
                    }
                }
            }

            return value;
        }

    }
}
