/*
 * Produces a control's current value. A value already recorded in the server data's control values
 * under the source ID takes priority. Otherwise the latest view data for the source's instance is
 * asked for the field the control is bound to. That field is found by matching the controller by
 * instance GUID and the control by ID, then following the control's field GUID. Anything not found
 * yields an empty string.
 */
using System;
using System.Linq;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Execution.Sources
{
    internal class Control : BaseSource
    {
        internal override string Evaluate()
        {
            string sourceValue = string.Empty;

            var sourceID = this.SourceModel.SourceID;
            if (this.ExecutionData.ControlValues.ContainsKey(sourceID) == false)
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
                        // A null field value keeps the empty-string default.
                        if (fieldValue != null)
                        {
                            sourceValue = fieldValue;
                        }
                    }
                }
            }
            else
            {
                sourceValue = this.ExecutionData.ControlValues[sourceID];
            }

            return sourceValue;
        }

        /// <summary>
        /// Returns null when the context, its controllers, the matching controller or the control
        /// is missing. Otherwise it returns the controller field whose GUID equals the control's
        /// FieldGuid, or null when no field has that GUID.
        /// </summary>
        private FieldModel GetCurrentField()
        {
            FieldModel field = null;
            if (this.ExecutionContext != null)
            {
                if (this.ExecutionContext.Controllers != null)
                {
                    var controller = this.ExecutionContext.Controllers.FirstOrDefault(c => c.InstanceGuid == this.SourceModel.SourceInstanceGuid);
                    var control = controller?.Controls.FirstOrDefault(co => co.ControlId == this.SourceModel.SourceID);
                    if (control != null)
                    {
                        var ctl = this.ExecutionContext.Controllers.FirstOrDefault(c => c.InstanceGuid == this.SourceModel.SourceInstanceGuid);
                        field = ctl?.Fields.FirstOrDefault(f => f.Guid == control.FieldGuid);
                    }
                }
            }

            return field;

        }
    }
}
