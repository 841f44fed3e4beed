/*
 * Creates or updates a batch of SharePoint list items in one call. It reads the target list title
 * and a dictionary of identifier keys mapped to field values from the dynamic plan data. It loads
 * every item of the list in one round trip and matches each key in memory against one identifier
 * field, or against several fields joined together. Unmatched keys go to CreateListItem and
 * matched items go to UpdateListItem, with the field values passed through the shared plan data. A
 * final ExecuteQuery sends the batch, and it is reached only when the caller marked the context as
 * terminal.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Logging;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web.Hosting;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListItemFunctions : ListItemBaseFunctions
    {
        /// <summary>
        /// Expects PlanData to carry CreateOrUpdateListTitle, CreateOrUpdateFields,
        /// IdentifierField, ListItemRetrievals and ListRetrievals. UseComplexIdentifier,
        /// IdentifierFields, UseBackupPlan and BackupPlanCreateOrUpdateFields are needed only for
        /// the options they enable.
        /// </summary>
        public void CreateOrUpdateListItemCollection(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            string listTitle = planData.CreateOrUpdateListTitle;
            List list;
            IDictionary<string, IList<RuntimeField>> newItemFields;
            IDictionary<ListItem, IList<RuntimeField>> updateItemListDic;
            Expression<Func<ListItem, object>>[] ctViewFields;
            ListItemCollection listItems;
            bool useComplexIdentifier = false;
            bool useBackupPlan = false;

            ClientExecutionPlanContext executionPlanContext = (ClientExecutionPlanContext)clientExecutionPlanContext;
            if (executionPlanContext.PropertyExistsInPlanData("UseComplexIdentifier"))
                Boolean.TryParse(planData.UseComplexIdentifier.ToString(), out useComplexIdentifier);

            IDictionary<string, IList<RuntimeField>> createOrUpdateFields;

            if (executionPlanContext.PropertyExistsInPlanData("UseBackupPlan"))
            {
                useBackupPlan = planData.UseBackupPlan;

                // When UseBackupPlan is true, the backup field set replaces the normal one for the
                // whole run.
                createOrUpdateFields = (IDictionary<string, IList<RuntimeField>>)(useBackupPlan ? planData.BackupPlanCreateOrUpdateFields : planData.CreateOrUpdateFields);
            }
            else
            {
                createOrUpdateFields = (IDictionary<string, IList<RuntimeField>>)planData.CreateOrUpdateFields;
            }

            newItemFields = new Dictionary<string, IList<RuntimeField>>();
            updateItemListDic = new Dictionary<ListItem, IList<RuntimeField>>();
            string identifierFieldName = planData.IdentifierField;
            ctViewFields = planData.ListItemRetrievals;
            Expression<Func<List, object>>[] ctListFields = planData.ListRetrievals;

            list = clientExecutionPlanContext.Context.ClientContext.Web.Lists.GetByTitle(listTitle);
            // The all-items query fetches the whole list, with the requested view fields, so
            // matching needs no further round trips.
            listItems = list.GetItems(CamlQuery.CreateAllItemsQuery());
            ((ClientRuntimeContext)clientExecutionPlanContext.Context.ClientContext).LoadQuery<ListItem>(listItems.IncludeWithDefaultProperties<ListItem>((Expression<Func<ListItem, object>>[])ctViewFields));
            ((ClientRuntimeContext)clientExecutionPlanContext.Context.ClientContext).Load<ListItemCollection>(listItems, new Expression<Func<ListItemCollection, object>>[0]);
            ((ClientRuntimeContext)clientExecutionPlanContext.Context.ClientContext).Load<List>(list, (Expression<Func<List, object>>[])ctListFields);

            ((ClientRuntimeContext)clientExecutionPlanContext.Context.ClientContext).ExecuteQuery();
            // The loaded list and items are put back on the plan data, where the create and update
            // calls share the same context object.
            planData.List = list;
            planData.ListItems = listItems;

            foreach (var createOrUpdateField in createOrUpdateFields)
            {
                ListItem oListItem = null;

                if (useComplexIdentifier)
                {
                    IList<string> identifyingFields = planData.IdentifierFields;

                    foreach (ListItem item in listItems)
                    {
                        // Example: with identifier fields Title and Code, an item holding "Ab" and
                        // "12" builds "Ab12", which matches the key "AB12" because the comparison
                        // ignores case.
                        bool allEmpty = false;
                        StringBuilder fieldValue = new StringBuilder();

                        foreach (string identifyingField in identifyingFields)
                        {
                            if (item[identifyingField] == null)
                            {
                                allEmpty = true;
                                break;
                            }

                            fieldValue.Append(item[identifyingField].ToString());
                        }

                        // An item with any identifying field empty is skipped, and the search
                        // moves on to the next item in the collection.
                        if (allEmpty)
                            continue;

                        if (String.Equals(fieldValue.ToString(), createOrUpdateField.Key, StringComparison.OrdinalIgnoreCase))
                        {
                            oListItem = item;
                            break;
                        }
                    }
                }
                else
                {
                    // The first item whose identifier field is set and equals the key, ignoring
                    // case, is chosen, and later matches are ignored.
                    oListItem = listItems.FirstOrDefault(item => item[identifierFieldName] != null && item[identifierFieldName].ToString().Equals(createOrUpdateField.Key, StringComparison.OrdinalIgnoreCase));
                }

                // If two keys resolve to the same existing item, the second Add throws
                // ArgumentException.
                if (oListItem == null)
                    newItemFields.Add(createOrUpdateField);
                else
                    updateItemListDic.Add(oListItem, createOrUpdateField.Value);
            }

            foreach (var createOrUpdateField in newItemFields)
            {
                // Each delegated call runs with IsTerminal cleared, and the caller's value is
                // restored afterwards. The check and ExecuteQuery at the end therefore depend on
                // the value this method was entered with.
                bool oldValue = clientExecutionPlanContext.IsTerminal;
                clientExecutionPlanContext.IsTerminal = false;
                // Fields is overwritten on each pass, so CreateListItem sees only the current
                // key's values.
                planData.Fields = createOrUpdateField.Value;

                CreateListItem(clientExecutionPlanContext);
                clientExecutionPlanContext.IsTerminal = oldValue;
            }

            foreach (KeyValuePair<ListItem, IList<RuntimeField>> item in updateItemListDic)
            {
                bool oldValue = clientExecutionPlanContext.IsTerminal;
                clientExecutionPlanContext.IsTerminal = false;
                // The matched ListItem and its values are handed over through plan data, not as
                // arguments.
                planData.ListItem = item.Key;
                planData.Fields = item.Value;

                UpdateListItem(clientExecutionPlanContext);
                clientExecutionPlanContext.IsTerminal = oldValue;
            }

            // This operation must end a plan. A non-terminal context raises the formatted error
            // before anything is sent.
            if (!clientExecutionPlanContext.IsTerminal)
                throw new InvalidOperationException(String.Format(Resources.error_CommandTerminalOperationError, "CreateOrUpdateListItem"));

            // One round trip sends everything the create and update calls queued on the client
            // context.
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
        }
    }
}
