/*
 * Copies process data field values as a data mapping set directs, one mapping at a time, in the
 * set's order. A mapping runs only if its execute value passes Helpers.CanExecute. Its input and
 * return control names then have their braces stripped and are looked up as wizard data fields.
 * The titles of those fields are resolved into keys of the activity instance's process data
 * fields, and the input field's value is written to the return field. The Helpers instance handles
 * every name and condition resolution.
 */
using SourceCode.KO;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.DataMappings;

namespace SourceCode.Workflow.SmartWizards.Runtime.Resolver
{
    public class DataMappingResolver
    {
        /// <summary>
        /// Its ActivityInstance.ProcessInstance.DataFields is both the source and the target of
        /// every copy.
        /// </summary>
        private ActivityInstanceDestination _activityInstanceDestination;
        private Helpers _helpers;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataMappingResolver" /> class.
        /// </summary>
        /// <param name="activityInstanceDestination">The activity instance destination.</param>
        /// <param name="helpers">The helpers.</param>
        public DataMappingResolver(ActivityInstanceDestination activityInstanceDestination, Helpers helpers)
        {
            _activityInstanceDestination = activityInstanceDestination;
            _helpers = helpers;
        }

        /// <summary>
        /// Resolves the data mapping.
        /// </summary>
        /// <param name="dataMappingSet">The data mapping set.</param>
        /// <exception cref="System.ArgumentNullException">dataMappingSet</exception>
        public void ResolveDataMapping(DataMappingSet dataMappingSet)
        {
            if (dataMappingSet == null)
            {
                throw new System.ArgumentNullException("dataMappingSet");
            }

            foreach (DataMapping dataMapping in dataMappingSet.dataMappings)
            {
                // A null or empty execute value passes, so mappings without a condition always
                // run.
                if (_helpers.CanExecute(dataMapping.execute))
                {
                    var inputControl = dataMapping.inputControl;
                    var returnControl = dataMapping.returnControl;

                    // lets resolve tokens to SmartWizardData Fields
                    inputControl = _helpers.ResolveTokenizedControlName(inputControl, false);
                    returnControl = _helpers.ResolveTokenizedControlName(returnControl, false);

                    // Get the data field names
                    var inputControlKey = _helpers.GetDataFieldName(inputControl);
                    // GetDataFieldName throws ArgumentException when no wizard data field has this
                    // name, and that stops the remaining mappings of the set.
                    var returningControlKey = _helpers.GetDataFieldName(returnControl);

                    // If either process data field lookup gives null, the mapping is skipped
                    // without error.
                    if (_activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[inputControlKey] != null &&
                        _activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[returningControlKey] != null)
                    {
                        _activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[returningControlKey].Value = _activityInstanceDestination.ActivityInstance.ProcessInstance.DataFields[inputControlKey].Value;
                    }
                }
            }
        }
    }
}
