using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.ResolverFramework;

using SourceCode.Framework.Data;

using KO = SourceCode.KO;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// Resolves a data field value from a comma separated "scope,field[,listOption]" string. For
    /// destination scope it can return one field's values across all destinations or only completed
    /// slots.
    /// </summary>
    public sealed class DataFieldPartResolver : RuntimeDataResolverBase
    {
        enum FilterCriteria { All, Completed };

        /// <summary>
        /// Initializes a new instance of the DataFieldPartResolver class.
        /// </summary>
        public DataFieldPartResolver() : base() { RequiresContext = true; }

        public override string Id
        {
            get
            {
                return "A6A4C4F4-180F-4c11-8D9E-D9CE81EFEFC2";
            }
        }

        /// <summary>
        /// Returns an instance of the value
        /// </summary>
        /// <param name="data">Comma separated scope, field name and optional list option</param>
        /// <returns></returns>
        public override object OnGetValue(string data)
        {
            // Fewer than two comma separated parts makes parameters[1] throw
            // IndexOutOfRangeException. A fourth or later part means the list option is ignored.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            object value = null;
            try
            {
                string[] parameters = data.Split(new char[] { ',' });
                string scope = parameters[0];
                string fieldName = parameters[1];
                string listOption = string.Empty;
                if(parameters.Length==3)
                {
                    listOption = parameters[2];
                }
                value = GetValueInternal(scope, fieldName, listOption);
                return value;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Initializes the field with the provided value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="data">Comma separated scope and field name</param>
        public override void OnSetValue(string data, object value)
        {
            string[] parameters = data.Split(new char[] { ',' });
            string scope = parameters[0];
            string fieldName = parameters[1];
            SetValueInternal(scope, fieldName, value);
        }

        /// <summary>
        /// Initializes the specified field with the provided value
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        private void SetValueInternal(string scope, string fieldName, Object value)
        {
            KO.DataField dataField = KOHelper.GetDataField(ResolverManager.Context, scope, fieldName);
            // File fields store bytes, so a string value is taken as base64. If decoding fails,
            // the string is stored unchanged.
            if (dataField.FieldType == KO.DataType.File && value is string)
            {
                try
                {
                    // if the base64 conversion is not successful, set the value with plain string.
                    value = Convert.FromBase64String((string)value);
                }
                catch
                { }
            }
            dataField.Value = value;
        }

        /// <summary>
        /// Returns the current value of the specified field
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="fieldName"></param>
        /// <param name="listOption"></param>
        /// <returns></returns>
        private object GetValueInternal(string scope, string fieldName, string listOption)
        {
            object value = null;
            string source = scope;
            // The list option only matters for destination scope. For example "process,Amount,all"
            // still reads the single process field.
            if (string.Equals(scope, "destination", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(listOption))
            {
                source = scope + "_" + listOption;
            }

            // An unknown scope or list option matches no case and returns null.
            switch (source.ToLowerInvariant())
            {
                case "process":
                case "process_none":
                case "activity":
                case "activity_none":
                case "destination":
                case "destination_none":
                    {
                        // Uses scope, not source, so "destination_none" resolves to the plain
                        // "destination" scope.
                        value = KOHelper.GetDataField(ResolverManager.Context, scope, fieldName).Value;
                        break;
                    }
                case "destination_all":
                case "destination_slots":
                    {
                        KO.ActivityInstance actInst = KOHelper.GetActivityInstance(ResolverManager.Context);
                        ArrayList list = new ArrayList();

                        FilterCriteria filterCriteria = FilterCriteria.All;

                        if (0==string.Compare(source, "destination_slots", StringComparison.OrdinalIgnoreCase))
                        {
                            filterCriteria = FilterCriteria.Completed;
                        }

                        foreach (KO.DataField df in GetDataFields(actInst, fieldName, filterCriteria))
                        {
                            list.Add(df.Value);
                        }

                        // Padding case: for example, with 3 slots and only slots 1 and 3 done, the
                        // list holds 2 values and the array has length 3 with its last entry null.
                        // Values shift forward rather than keeping slot positions. A value-typed
                        // element type leaves default values, not null.
                        if (actInst.SingleInstance && actInst.WorklistSlots.Count > 0 || filterCriteria == FilterCriteria.Completed && list.Count < actInst.Slots)
                        {
                            // we have a single instance activity or all slots are not complete
                            // Object should be an array and filled with NULL for empty spaces
                            // Empty spaces are only available if not all the items have a value, like slot 2 of 3 has no data, we fill it with a NULL
                            // since there will not be such an entry in the destinations array
                            // Its a problem if the fields don't have the same DataType by normal (eg. int data + NULL)
                            Array arr = Array.CreateInstance(ValueType, actInst.Slots);
                            for (int i = 0; i < list.Count; i++)
                            {
                                arr.SetValue(list[i], i);
                            }
                            value = arr;
                        }
                        else
                        {
                            // we will return an array, because there may be more than one
                            // even if its a multi instance activity and only one destination
                            value = list.ToArray(ValueType);
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // convert the byte [] to base64string
            if (value != null && ValueType == typeof(String) && value.GetType() == typeof(byte[]))
            {
                value = Convert.ToBase64String((Byte[])value);
            }
            return value;
        }

        /// <summary>
        /// Returns a list of data fields
        /// </summary>
        /// <param name="actInst">Activity Instance to return the data from</param>
        /// <param name="dataFieldName">The name of the DataField</param>
        /// <param name="status"></param>
        /// <returns>List of DataFields</returns>
        private List<KO.DataField> GetDataFields(KO.ActivityInstance actInst, string dataFieldName, FilterCriteria status)
        {
            List<KO.DataField> dataFields = new List<KO.DataField>();
            // This must match the condition in GetValueInternal, so the same source, worklist
            // slots or destinations, decides both collection and padding.
            bool singleInstance = actInst.SingleInstance && actInst.WorklistSlots.Count > 0;

            // we have a single instance activity (only one destination with slots)
            // we have to check the worklist entries as they contain the datafields of the slots
            if (singleInstance)
            {
                for (int i = 0; i < actInst.WorklistSlots.Count; i++)
                {
                    switch (status)
                    {
                        case FilterCriteria.All:
                            {
                                dataFields.Add(actInst.WorklistSlots[i].DataFields[dataFieldName]);
                                break;
                            }
                        case FilterCriteria.Completed:
                            {
                                // Slots count as completed only in Done status. Destinations count
                                // only in Completed status.
                                if (actInst.WorklistSlots[i].Status == KO.ActInstSlotStatus.Done)
                                {
                                    dataFields.Add(actInst.WorklistSlots[i].DataFields[dataFieldName]);
                                }
                                break;
                            }
                    }
                }
            }
            else
            {
                for (int i = 0; i < actInst.Destinations.Count; i++)
                {
                    switch (status)
                    {
                        case FilterCriteria.All:
                            {
                                dataFields.Add(actInst.Destinations[i].DataFields[dataFieldName]);
                                break;
                            }
                        case FilterCriteria.Completed:
                            {
                                if (actInst.Destinations[i].Status == KO.ActInstDestStatus.Completed)
                                {
                                    dataFields.Add(actInst.Destinations[i].DataFields[dataFieldName]);
                                }
                                break;
                            }
                    }
                }
            }
            return dataFields;
        }
    }
}
