/*
 * Produces a view field's value for one view instance. Values written into the server data's field
 * values for that instance, keyed by field ID, take priority. Otherwise the latest view data for
 * the instance is asked for the field, which is found on the matching controller by comparing its
 * GUID text with the source ID. An unknown instance or field yields an empty string.
 */
using System.Linq;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Sources
{
    internal class ViewField : BaseSource
    {
        internal override string Evaluate()
        {
            string sourceValue = string.Empty;

            var viewInstanceID = this.SourceModel.SourceInstanceGuid.ToString();

            // get field values collection for targeted view instanceGUID
            var fieldInstanceValues = this.ExecutionData.FieldValues.EnsureCollectionItems(viewInstanceID);

            // Values written here by the ViewField target are returned before any view data is
            // consulted.
            if (fieldInstanceValues.Count > 0 && fieldInstanceValues.ContainsKey(this.SourceModel.SourceID))
            {
                sourceValue = fieldInstanceValues[this.SourceModel.SourceID];
            }
            else
            {
                // LastOrDefault picks the most recently added view data when several entries share
                // the instance GUID.
                var model = this.ExecutionData.ViewData.LastOrDefault(v => v.InstanceGuid == this.SourceModel.SourceInstanceGuid);
                if (model != null)
                {
                    var field = this.GetCurrentField();

                    if (field != null)
                    {
                        var fieldValue = model.ReturnViewFieldData(field);
                        if (fieldValue != null)
                        {
                            sourceValue = fieldValue;
                        }
                    }
                }
            }

            return sourceValue;
        }

        private FieldModel GetCurrentField()
        {
            FieldModel field = null;
            if (this.ExecutionContext != null)
            {
                if (this.ExecutionContext.Controllers != null)
                {
                    var controller = this.ExecutionContext.Controllers.FirstOrDefault(c => c.InstanceGuid == this.SourceModel.SourceInstanceGuid);
                    // The source ID holds the field GUID as text. The comparison uses
                    // Guid.ToString's default lowercase, hyphenated form, and string equality is
                    // case-sensitive, so an uppercase ID does not match.
                    field = controller?.Fields.FirstOrDefault(f => f.Guid.ToString() == this.SourceModel.SourceID);
                }
            }

            return field;

        }
    }
}
