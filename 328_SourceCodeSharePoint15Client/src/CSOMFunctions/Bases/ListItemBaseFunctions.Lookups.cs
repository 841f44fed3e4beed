using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using SourceCode.SharePoint15.Client.Properties;
using SourceCode.SharePoint15.Client.Shared;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    /// <summary>
    /// Finds list items: by one scalar field from the plan, by id or file name, by the plan's
    /// query or a CAML query; and writes managed metadata field values.
    /// </summary>
    public partial class ListItemBaseFunctions
    {
        /// <summary>
        /// The first item of the plan's List whose ScalarFieldName equals ScalarFieldValue, or null;
        /// the item also goes into the plan as ListItem.
        /// </summary>
        internal ListItem GetListItemByScalarField(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            List list = planData.List;
            var clientContext = clientExecutionPlanContext.Context.ClientContext;

            var items = list.GetItems(CamlQueryFunctions.CreateBasicItemByScalarFieldQuery(clientExecutionPlanContext));
            clientContext.Load(items);
            clientContext.ExecuteQuery();

            ListItem listItem = items.FirstOrDefault();
            planData.ListItem = listItem;
            return listItem;
        }

        /// <summary>
        /// The item with the id; folderpath and recursiveAll do not narrow a lookup by id. A missing
        /// item gives null when returnNullIfNotExists is set, otherwise the server's error.
        /// </summary>
        public ListItem GetListItem(int listItemId, string folderpath, bool recursiveAll, bool returnNullIfNotExists,
                                    params Expression<Func<ListItem, object>>[] retrievals)
        {
            var listItem = this.List.GetItemById(listItemId);
            Context.ClientContext.Load(listItem, retrievals);
            try
            {
                Context.ClientContext.ExecuteQuery();
            }
            catch (ServerException) when (returnNullIfNotExists)
            {
                return null;
            }

            return FormatDateTimeFieldValues(listItem);
        }

        /// <summary>
        /// The item whose file or folder name is name, in folderPath (all levels down when
        /// recursiveAll is set).
        /// </summary>
        public ListItem GetListItem(string name, string folderPath, bool recursiveAll, bool returnNullIfNotExists,
                                    params Expression<Func<ListItem, object>>[] retrievals)
        {
            var query = new CamlQuery
            {
                ViewXml = string.Format(CultureInfo.InvariantCulture,
                    "<View{0}><Query><Where><Eq><FieldRef Name=\"FileLeafRef\" /><Value Type=\"File\">{1}</Value></Eq></Where></Query><RowLimit>1</RowLimit></View>",
                    recursiveAll ? " Scope=\"RecursiveAll\"" : string.Empty, SecurityElement.Escape(name))
            };
            if (!string.IsNullOrEmpty(folderPath))
            {
                Context.ClientContext.Load(this.List, l => l.RootFolder.ServerRelativeUrl);
                Context.ClientContext.ExecuteQuery();
                query.FolderServerRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(this.List.RootFolder.ServerRelativeUrl, true, true) + UrlFunctions.GetFormattedRelativeUrl(folderPath, false);
            }

            var items = Context.ClientContext.LoadQuery(this.List.GetItems(query).IncludeWithDefaultProperties(retrievals));
            Context.ClientContext.ExecuteQuery();

            var listItem = items.FirstOrDefault();
            if (listItem == null && !returnNullIfNotExists)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_FileWithNameNotFound, name));
            }

            return listItem == null ? null : FormatDateTimeFieldValues(listItem);
        }

        /// <summary>
        /// The first item in folderPath whose fields equal searchFields.
        /// </summary>
        public ListItem GetListItem(IList<RuntimeField> searchFields, string folderPath, bool includeFile)
        {
            return GetListItems(searchFields, folderPath, includeFile, 1, false, null).FirstOrDefault();
        }

        /// <summary>
        /// The items of the plan's List that the plan's query (CamlQueryFunctions.CreateCamlQuery)
        /// selects, with its ListItemRetrievals when given.
        /// </summary>
        public IList<ListItem> GetListItems(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            List list = planData.List;
            var retrievals = clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals")
                ? (Expression<Func<ListItem, object>>[])planData.ListItemRetrievals
                : new Expression<Func<ListItem, object>>[0];

            var clientContext = clientExecutionPlanContext.Context.ClientContext;
            var items = clientContext.LoadQuery(list.GetItems(CamlQueryFunctions.CreateCamlQuery(clientExecutionPlanContext)).IncludeWithDefaultProperties(retrievals));
            clientContext.ExecuteQuery();
            return items.Select(FormatDateTimeFieldValues).ToList();
        }

        /// <summary>
        /// All items of the list with the fields viewFields, all levels down when recursiveAll is
        /// set.
        /// </summary>
        public IList<ListItem> GetListItems(IList<string> viewFields, bool recursiveAll, params Expression<Func<ListItem, object>>[] retrievals)
        {
            var query = new CamlQuery
            {
                ViewXml = string.Format(CultureInfo.InvariantCulture, "<View{0}><ViewFields>{1}</ViewFields></View>",
                    recursiveAll ? " Scope=\"RecursiveAll\"" : string.Empty,
                    string.Concat(viewFields.Select(f => "<FieldRef Name=\"" + SecurityElement.Escape(f) + "\" />")))
            };
            var items = Context.ClientContext.LoadQuery(this.List.GetItems(query).IncludeWithDefaultProperties(retrievals));
            Context.ClientContext.ExecuteQuery();
            return items.ToList();
        }

        /// <summary>
        /// The items of the list that the query selects.
        /// </summary>
        public IList<ListItem> GetListItems(CamlQuery camlQuery)
        {
            var items = this.List.GetItems(camlQuery);
            Context.ClientContext.Load(items);
            Context.ClientContext.ExecuteQuery();
            return items.Select(FormatDateTimeFieldValues).ToList();
        }

        /// <summary>
        /// Sets a managed metadata field from "Label|TermGuid".
        /// </summary>
        private void AssignTaxonomyFieldType(IClientExecutionPlanContext clientExecutionPlanContext, ListItem listItem, RuntimeField inputField)
        {
            var field = GetTaxonomyField(clientExecutionPlanContext, listItem, inputField);
            var value = inputField.Value?.ToString();
            if (string.IsNullOrEmpty(value))
            {
                field.ValidateSetValue(listItem, null);
                return;
            }

            field.SetFieldValueByValue(listItem, ToTaxonomyFieldValue(value));
        }

        /// <summary>
        /// Sets a multi-value managed metadata field from "Label|TermGuid" values separated by ';'.
        /// </summary>
        private void AssignTaxonomyFieldTypeMulti(IClientExecutionPlanContext clientExecutionPlanContext, ListItem listItem, RuntimeField inputField)
        {
            var field = GetTaxonomyField(clientExecutionPlanContext, listItem, inputField);
            var terms = (inputField.Value?.ToString() ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(ToTaxonomyFieldValue)
                .Select(term => string.Format(CultureInfo.InvariantCulture, "{0};#{1}|{2}", term.WssId, term.Label, term.TermGuid));
            var values = new TaxonomyFieldValueCollection(clientExecutionPlanContext.Context.ClientContext, string.Join(";#", terms), field);
            field.SetFieldValueByValueCollection(listItem, values);
        }

        private static TaxonomyField GetTaxonomyField(IClientExecutionPlanContext clientExecutionPlanContext, ListItem listItem, RuntimeField inputField)
        {
            var clientContext = clientExecutionPlanContext.Context.ClientContext;
            return clientContext.CastTo<TaxonomyField>(listItem.ParentList.Fields.GetByInternalNameOrTitle(inputField.InternalName));
        }

        private static TaxonomyFieldValue ToTaxonomyFieldValue(string labelAndTermGuid)
        {
            var parts = labelAndTermGuid.Split('|');
            return new TaxonomyFieldValue { Label = parts[0].Trim(), TermGuid = parts.Length > 1 ? parts[1].Trim() : string.Empty, WssId = -1 };
        }
    }
}
