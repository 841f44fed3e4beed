/*
 * Runs a choice service object's method and returns the resulting rows as a DataTable. Only a list
 * method named GetFieldMetaData yields data. It executes the prepared plan, reads the field that
 * the plan returns, and writes one row per choice with a flag on the default. Any other method
 * type or name returns null instead of raising an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using Field = Microsoft.SharePoint.Client.Field;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice
{
    internal class ChoiceExecutableObject : IExecutableObject
    {
        public IOperationContext OperationContext { get; set; }

        public ChoiceExecutableObject(IOperationContext operationContext)
        {
            OperationContext = operationContext;
        }

        public DataTable ExecuteObject()
        {
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            switch (OperationContext.Method.Type)
            {
                case MethodType.List:
                {
                    return CallListMethod();
                }
            }

            return null;
        }

        private DataTable CallListMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "GetFieldMetaData":
                {
                    return GetFieldMetadata();
                }
            }

            return null;
        }

        private DataTable GetFieldMetadata()
        {
            var planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var planValue = planExecutor.ExecutePlan().Value;

            // The plan's final value is treated as a SharePoint client Field, and any other value
            // makes this cast throw.
            var field = (Field) planValue;
            var choices = new string[] { };
            string defaultValue = null;

            // Choice and OutcomeChoice fields are cast to FieldChoice, and MultiChoice fields are
            // cast to FieldMultiChoice, to read their Choices and DefaultValue. Any other field
            // type keeps the empty choices and the null default, which gives a table with both
            // columns and no rows.
            if (field.FieldTypeKind == Microsoft.SharePoint.Client.FieldType.Choice || field.FieldTypeKind == Microsoft.SharePoint.Client.FieldType.OutcomeChoice)
            {
                var choiceField = OperationContext.Context.ClientContext.CastTo<Microsoft.SharePoint.Client.FieldChoice>(field);
                choices = choiceField.Choices;
                defaultValue = choiceField.DefaultValue;
            }
            else if (field.FieldTypeKind == Microsoft.SharePoint.Client.FieldType.MultiChoice)
            {
                var choiceField = OperationContext.Context.ClientContext.CastTo<Microsoft.SharePoint.Client.FieldMultiChoice>(field);
                choices = choiceField.Choices;
                defaultValue = choiceField.DefaultValue;
            }

            string fieldName = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.FieldInternalNameOrTitle;

            var resultset = new DataTable("ResultSet")
            {
                Locale = CultureInfo.InvariantCulture
            };

            // The value column is named from the internal name or title stored in plan data, so
            // the column name differs from field to field.
            resultset.Columns.Add(new DataColumn(fieldName));
            resultset.Columns.Add(new DataColumn("IsDefault", typeof(bool)));

            if (choices != null && choices.Any())
            {
                foreach (var choice in choices)
                {
                    var row = resultset.NewRow();
                    row[fieldName] = choice;
                    row["IsDefault"] = false;

                    // The default match ignores case. With choices "Red" and "Green" and the
                    // default "red", only the Red row gets IsDefault true. A null default marks no
                    // row.
                    if (choice.Equals(defaultValue, StringComparison.OrdinalIgnoreCase))
                    {
                        row["IsDefault"] = true;
                    }

                    resultset.Rows.Add(row);
                }
            }

            return resultset;
        }
    }
}
