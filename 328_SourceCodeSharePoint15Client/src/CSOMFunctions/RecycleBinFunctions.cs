/*
 * Wraps SharePoint client object model (CSOM) recycle-bin work: it reads and filters recycle bin
 * entries, recycles lists, folders, list items, documents and document sets, and deletes or
 * restores entries. Methods that take an IClientExecutionPlanContext read their inputs from the
 * dynamic PlanData, queue CSOM requests, call ExecuteQuery only when the step is terminal, and
 * write results back to PlanData for later steps. GetRecycleBinItemById stores
 * data.RecycleBinItem, which DeleteRecycleBinItem and RestoreItem read. GetRecycleBinItems stores
 * data.RecycleBinItems, which DeleteRecycleBinItems reads. The other overloads work on the Context
 * passed to the constructor and run their requests at once.
 */
#pragma warning disable 1591

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client.CSOMFunctions;
    using SourceCode.SharePoint15.Client.Objects;
    using SourceCode.SharePoint15.Client.Shared;
    using SourceCode.SharePoint15.Client.Properties;

    /// <summary>
    /// Stateless apart from the Context. The dynamic expression builders share one static
    /// ParameterExpression.
    /// </summary>
    public class RecycleBinFunctions
    {
        // ReSharper disable once MemberCanBePrivate.Local
        private const string AssemblyName = "SourceCode.SharePoint15.Client";

        // ReSharper disable once MemberCanBePrivate.Local
        private const string ClassName = "SourceCode.SharePoint15.Client.RecycleBinFunctions";
        /// <summary>
        /// Both filter builders build their bodies over this instance, and each Where lambda is
        /// created with the same instance. Expression.Lambda needs the parameter in the body and
        /// the parameter list to be the same object, so a fresh Parameter here would make the
        /// lambda fail to build. The string is only the parameter's display name.
        /// </summary>
        private static readonly ParameterExpression RecycleBinItemParameter = Expression.Parameter(typeof(RecycleBinItem), "Parameter Expression");
        /// <summary>
        /// Stays null when the parameterless constructor is used, so every overload that reads
        /// _conText needs the Context constructor.
        /// </summary>
        private readonly Context _conText;

        public RecycleBinFunctions()
        {
        }

        public RecycleBinFunctions(Context context)
        {
            _conText = context;
        }

        /// <summary>
        /// Gets the result by loading the whole recycle bin through GetRecycleBin, one round trip,
        /// and then matching Id in memory. It returns a new single-element List, so if several
        /// entries matched, only the first is kept. It throws when none match, so it never returns
        /// an empty sequence. RestoreItem(Guid) relies on the List type.
        /// </summary>
        public IEnumerable<RecycleBinItem> GetRecycleBinItem(Guid recycleId)
        {
            var recycleBinItem = GetRecycleBin().Where(item => item.Id == recycleId).ToList();
            if (recycleBinItem.Any())
            {
                return new List<RecycleBinItem>
                {
                    recycleBinItem.First(),
                };
            }

            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_RecycleBinItemNotFound));
        }

        /// <summary>
        /// GetById and Load only queue requests. The item's properties are filled only after
        /// ExecuteQuery, either here on a terminal step or by a later step in the same plan.
        /// RecycleBinItemRetrievals must hold an array of include expressions, and
        /// data.RecycleBinItemId must be a Guid, or the casts throw.
        /// </summary>
        public RecycleBinItem GetRecycleBinItemById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;

            // See https://msdn.microsoft.com/en-us/library/jj164022.aspx
            var recycleBinItemUId = (Guid)data.RecycleBinItemId;
            var includeProperties = (Expression<Func<RecycleBinItem, object>>[])data.RecycleBinItemRetrievals;

            var recycleBinItem = clientExecutionPlanContext.Context.ClientContext.Web.RecycleBin.GetById(recycleBinItemUId);
            clientExecutionPlanContext.Context.ClientContext.Load(recycleBinItem, includeProperties);

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            // The proxy is stored even when not yet executed, so a later delete or restore step
            // can queue against it in the same batch.
            data.RecycleBinItem = recycleBinItem;

            return recycleBinItem;
        }

        /// <summary>
        /// Reads the query that GetRecycleBinItemsQuery builds from data.RecycleBinItemsQuery.
        /// LoadQuery returns an enumerable that CSOM fills only on ExecuteQuery.
        /// </summary>
        public IEnumerable<RecycleBinItem> GetRecycleBinItems(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;

            IList<QueryField> queryFields = (IList<QueryField>)data.QueryFields;

            IQueryable<RecycleBinItem> recycleBinItemsQuery = (IQueryable<RecycleBinItem>)data.RecycleBinItemsQuery;
            var itemsQuery = clientExecutionPlanContext.Context.ClientContext.LoadQuery(recycleBinItemsQuery);

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                // Reuses the result if it is already a List; otherwise it copies it into one.
                var recycleBinList = itemsQuery as List<RecycleBinItem> ?? itemsQuery.ToList();

                // After the server-side Where, QueryFields are also passed through
                // CsomFilters.FilterRecycleBinItems in memory, but only on the terminal path and
                // only when there is at least one item.
                if (queryFields != null && queryFields.Count > 0 && recycleBinList.Any())
                {
                    CsomFilters csomFilters = new CsomFilters();
                    recycleBinList = csomFilters.FilterRecycleBinItems(recycleBinList, queryFields).ToList();
                }

                data.RecycleBinItems = recycleBinList;

                return recycleBinList;
            }

            // On a non-terminal step the stored value is the still-unfilled LoadQuery result, and
            // no in-memory filter has run.
            data.RecycleBinItems = itemsQuery;

            return itemsQuery;
        }

        /// <summary>
        /// If the QueryFields key is absent, or it is null or empty, the whole web recycle bin is
        /// emptied with DeleteAll. Otherwise only the entries in data.RecycleBinItems are deleted
        /// one by one. So a filtered delete needs an earlier GetRecycleBinItems step in the plan.
        /// </summary>
        public void DeleteRecycleBinItems(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;
            // Requires the concrete ClientExecutionPlanContext, because the cast throws
            // InvalidCastException for any other implementation.
            bool propertyExists = ((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("QueryFields");
            if (propertyExists)
            {
                IList<QueryField> queryFields = (IList<QueryField>)data.QueryFields;

                if (queryFields == null || queryFields.Count == 0)
                {
                    var recycleBin = clientExecutionPlanContext.Context.ClientContext.Web.RecycleBin;
                    recycleBin.DeleteAll();
                }
                else
                {
                    // DeleteObject queues one delete per entry. All of them are sent together by
                    // the ExecuteQuery below, or by a later step.
                    IEnumerable<RecycleBinItem> recycleBinItems = (IEnumerable<RecycleBinItem>)data.RecycleBinItems;
                    foreach (var recycleBin in recycleBinItems)
                    {
                        recycleBin.DeleteObject();
                    }
                }
            }
            else
            {
                var recycleBin = clientExecutionPlanContext.Context.ClientContext.Web.RecycleBin;
                recycleBin.DeleteAll();
            }

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Works on the proxy that GetRecycleBinItemById stored. Without that earlier step,
        /// data.RecycleBinItem is not there to cast.
        /// </summary>
        public void DeleteRecycleBinItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;
            RecycleBinItem recycleBinItem = (RecycleBinItem)data.RecycleBinItem;

            recycleBinItem.DeleteObject();

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Must be the terminal step, because the recycle id in the ClientResult has a value only
        /// after ExecuteQuery. A non-terminal step throws InvalidOperationException.
        /// </summary>
        public Guid RecycleList(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;

            List list = (List)data.List;
            var item = list.Recycle();

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            else
            {
                string message = String.Format(Resources.error_CommandTerminalOperationError, "RecycleList");
                throw new System.InvalidOperationException(message);
            }

            if (item != null)
            {
                // Converting through ToString and the Guid constructor yields the same Guid value.
                // The id is stored as ListRecycleId for later steps.
                var recycleId = new Guid(item.Value.ToString());
                data.ListRecycleId = recycleId;
                return recycleId;
            }
            else
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_RecycleBinItemIdNull));
            }
        }

        /// <summary>
        /// Same flow as RecycleList. The folder is found by data.FolderServerRelativeUrl, and the
        /// id is stored as FolderRecycleId.
        /// </summary>
        public Guid RecycleFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;
            string dir = (string)data.FolderServerRelativeUrl;

            var item = clientExecutionPlanContext.Context.ClientContext.Web.GetFolderByServerRelativeUrl(dir).Recycle();

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            else
            {
                string message = String.Format(Resources.error_CommandTerminalOperationError, "RecycleList");
                throw new System.InvalidOperationException(message);
            }

            if (item != null)
            {
                var recycleId = new Guid(item.Value.ToString());
                data.FolderRecycleId = recycleId;
                return recycleId;
            }
            else
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_RecycleBinItemIdNull));
            }
        }

        /// <summary>
        /// The path is built from the list's root folder URL, so RootFolder.ServerRelativeUrl must
        /// already be loaded. For example, "/sites/a/Shared Documents" plus "Reports/Drafts" gives
        /// "/sites/a/Shared Documents/Reports/Drafts". The recycle is executed at once.
        /// </summary>
        public Guid RecycleFolder(List list, string folderPath)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            var folder = _conText.ClientContext.Web.GetFolderByServerRelativeUrl(list.RootFolder.ServerRelativeUrl + "/" + folderPath).Recycle();

            _conText.ClientContext.ExecuteQuery();

            if (folder != null)
            {
                return new Guid(folder.Value.ToString());
            }

            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_RecycleBinItemIdNull));
        }

        /// <summary>
        /// itemId is used only in the not-found message and stays 0 when the key is absent.
        /// IgnoreMissingItem must be present in PlanData, because it is cast to bool.
        /// </summary>
        public Guid RecycleListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var executionPlanContext = (ClientExecutionPlanContext)clientExecutionPlanContext;

            dynamic data = clientExecutionPlanContext.PlanData;

            int itemId = 0;

            if (executionPlanContext.PropertyExistsInPlanData("ListItemID"))
            {
                itemId = (int)data.ListItemId;
            }

            var ignoreMissingItems = (bool)data.IgnoreMissingItem;

            ListItem listItem = (ListItem)data.ListItem;

            // For a missing item with ignore set, the method logs, stores Guid.Empty as
            // ListItemRecycleId so later steps still find the key, and returns without any
            // request.
            if (listItem == null)
            {
                if (ignoreMissingItems)
                {
                    clientExecutionPlanContext.Logger.LogErrorMessage("RecycleListItem", Resources.log_ItemToRecycleNotFound);
                    data.ListItemRecycleId = Guid.Empty;
                    return Guid.Empty;
                }

                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_ItemWithIdNotFound, itemId));
            }

            // Like RecycleList, this is valid only as a terminal step.
            ClientResult<Guid> item = listItem.Recycle();

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            else
            {
                string message = String.Format(Resources.error_CommandTerminalOperationError, "RecycleList");
                throw new System.InvalidOperationException(message);
            }


            if (item != null)
            {
                var itemValue = item.Value;
                var recycleId = new Guid(itemValue.ToString());
                data.ListItemRecycleId = recycleId;
                return recycleId;
            }

            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_RecycleBinItemIdNull));
        }

        /// <summary>
        /// Looks the document up by item id through DocumentFunctions and hands its File to the
        /// File overload, which applies the missing and checked-out rules.
        /// </summary>
        public Guid RecycleDocument(int itemId, List list, bool ignoreMissingDocument, bool deleteCheckedOutDocument)
        {
            var documentFn = new DocumentFunctions(_conText, list);
            var file = documentFn.GetDocument(itemId, true).File;
            return RecycleDocument(file, ignoreMissingDocument, deleteCheckedOutDocument);
        }

        public Guid RecycleDocument(string fileName, string folder, List list, bool ignoreMissingDocument, bool deleteCheckedOutDocument)
        {
            var documentFn = new DocumentFunctions(_conText, list);
            var file = documentFn.GetDocument(fileName, folder, true).File;
            return RecycleDocument(file, ignoreMissingDocument, deleteCheckedOutDocument);
        }

        /// <summary>
        /// Expects data.ListItem to have its File, and the File's CheckOutType, already loaded by
        /// an earlier step, because CSOM throws on reading an unloaded property. This method calls
        /// ExecuteQuery itself whatever IsTerminal says.
        /// </summary>
        public Guid RecycleDocument(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;

            ListItem listItem = (ListItem)data.ListItem;
            bool ignoreMissingDocument = (bool)data.IgnoreMissingDocument;

            if (listItem == null || listItem.File == null)
            {
                if (ignoreMissingDocument)
                {
                    clientExecutionPlanContext.Logger.LogErrorMessage("RecycleDocument", Resources.log_ItemToRecycleNotFound);
                    data.DocumentRecycleId = Guid.Empty;
                    return Guid.Empty;
                }

                throw new Exception(Resources.error_DocumentNotExists);
            }

            File file = listItem.File;
            bool deleteCheckedOutDocument = (bool)data.DeleteCheckedOutDocument;

            // When the file is checked out Online, it is recycled only if DeleteCheckedOutDocument
            // is set. Any failure in that attempt is caught, logged, and turned into Guid.Empty
            // instead of an exception. When the flag is not set, it throws.
            if (file.CheckOutType.Equals(CheckOutType.Online))
            {
                if (deleteCheckedOutDocument)
                {
                    try
                    {
                        var item = file.Recycle();
                        clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                        clientExecutionPlanContext.Logger.LogErrorMessage("RecycleDocument", string.Format(CultureInfo.InvariantCulture, Resources.log_CheckedOutDocumentRecycled, "Recycle Document event"));
                        var itemValue = item.Value;
                        var recycleId = new Guid(itemValue.ToString());
                        data.DocumentRecycleId = recycleId;
                        return recycleId;
                    }
                    catch
                    {
                        clientExecutionPlanContext.Logger.LogErrorMessage("RecycleDocument", string.Format(CultureInfo.InvariantCulture, Resources.log_CheckedOutDocumentNotRecycled, "Recycle Document event"));
                        data.DocumentRecycleId = Guid.Empty;
                        return Guid.Empty;
                    }
                }

                throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
            }

            // For a file that is not checked out Online, it recycles and executes at once and
            // stores the id as DocumentRecycleId.
            ClientResult<Guid> item2 = file.Recycle();
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            var itemValue2 = item2.Value;
            var recycleId2 = new Guid(itemValue2.ToString());

            data.DocumentRecycleId = recycleId2;
            return recycleId2;
        }

        /// <summary>
        /// Same rules as the plan overload, except that nothing is logged and CheckOutType is
        /// fetched here with its own round trip before the check. A null file gives Guid.Empty when
        /// ignoreMissingDocument is set.
        /// </summary>
        public Guid RecycleDocument(File file, bool ignoreMissingDocument, bool deleteCheckedOutDocument)
        {
            if (file == null)
            {
                if (ignoreMissingDocument)
                {
                    return Guid.Empty;
                }

                throw new Exception(Resources.error_DocumentNotExists);
            }

            _conText.ClientContext.Load(file, f => f.CheckOutType);
            _conText.ClientContext.ExecuteQuery();
            if (file.CheckOutType.Equals(CheckOutType.Online))
            {
                if (deleteCheckedOutDocument)
                {
                    // Every exception from the recycle or the query is swallowed and reported only
                    // as Guid.Empty.
                    try
                    {
                        var item = file.Recycle();
                        _conText.ClientContext.ExecuteQuery();
                        var itemValue = item.Value;
                        return new Guid(itemValue.ToString());
                    }
                    catch
                    {
                        return Guid.Empty;
                    }
                }

                throw new Exception(Resources.error_DocumentAlreadyCheckedOut);
            }

            var recycleFile = file.Recycle();
            _conText.ClientContext.ExecuteQuery();
            var item2 = recycleFile.Value;
            return new Guid(item2.ToString());
        }

        /// <summary>
        /// A null document set from the lookup reaches RecycleDocumentSet(ListItem), which throws
        /// ArgumentNullException.
        /// </summary>
        public Guid RecycleDocumentSet(List list, ContentType contentType, int id)
        {
            var docSetFn = new DocumentSetFunctions(_conText, list, contentType);
            var docSet = docSetFn.GetDocumentSet(id);
            return RecycleDocumentSet(docSet);
        }

        /// <summary>
        /// The name overload checks for null itself, so its error names the document set that was
        /// not found.
        /// </summary>
        public Guid RecycleDocumentSet(List list, ContentType contentType, string docSetName, string folderPath)
        {
            var docSetFn = new DocumentSetFunctions(_conText, list, contentType);
            var docSet = docSetFn.GetDocumentSet(docSetName, folderPath, false);
            if (docSet == null)
            {
                throw new Exception(string.Format(Resources.error_DocSetNotFound, docSetName));
            }

            return RecycleDocumentSet(docSet);
        }

        /// <summary>
        /// Recycles and executes immediately. It returns the new recycle bin id, or throws if the
        /// ClientResult is null.
        /// </summary>
        public Guid RecycleDocumentSet(ListItem docSetItem)
        {
            if (docSetItem == null)
            {
                throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, Resources.error_DocumentSetNotFound));
            }

            var recycleDocSet = docSetItem.Recycle();
            _conText.ClientContext.ExecuteQuery();

            if (recycleDocSet != null)
            {
                return new Guid(recycleDocSet.Value.ToString());
            }

            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_RecycleBinItemIdNull));
        }

        /// <summary>
        /// GetRecycleBinItem either returns a List or throws when nothing matches. So the null
        /// check guards only the cast, and a missing id surfaces as that method's exception. The
        /// restore runs at once.
        /// </summary>
        public void RestoreItem(Guid recycleId)
        {
            var recycleBinItem = GetRecycleBinItem(recycleId) as List<RecycleBinItem>;
            if (recycleBinItem != null)
            {
                recycleBinItem.First().Restore();
                _conText.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Restores the proxy stored by GetRecycleBinItemById. On a non-terminal step, the request
        /// waits for a later ExecuteQuery.
        /// </summary>
        public void RestoreItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;

            RecycleBinItem recycleBinItem = (RecycleBinItem)data.RecycleBinItem;

            recycleBinItem.Restore();
            
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Servers with a major version above 14 use the web recycle bin; older ones use the site
        /// collection's. Author and DeletedBy are included with the default properties. When the
        /// filter is non-null, a Queryable.Where call is wrapped around the query's current
        /// expression and the same provider builds the new query, so the predicate can be made from
        /// keys known only at run time.
        /// </summary>
        internal IQueryable<RecycleBinItem> GetRecycleBinItemsQuery(Dictionary<string, string> searchFields)
        {
            var baseRecycleBinItems = _conText.ClientContext.ServerVersion.Major > 14
                ? _conText.ClientContext.Web.RecycleBin.IncludeWithDefaultProperties(rbi => rbi.Author, rbi => rbi.DeletedBy)
                : _conText.ClientContext.Site.RecycleBin.IncludeWithDefaultProperties(rbi => rbi.Author, rbi => rbi.DeletedBy);

            // The lambda is built over the same ParameterExpression that
            // BuildRecycleBinExpression uses for the filter body.
            var param = RecycleBinItemParameter;
            var whereExpression = BuildRecycleBinExpression(searchFields);

            if (whereExpression != null)
            {
                MethodCallExpression whereCallExpression = Expression.Call(
                    typeof(Queryable),
                    "Where",
                    new[] { baseRecycleBinItems.ElementType },
                    baseRecycleBinItems.Expression,
                    Expression.Lambda<Func<RecycleBinItem, bool>>(whereExpression, param));

                baseRecycleBinItems = baseRecycleBinItems.Provider.CreateQuery<RecycleBinItem>(whereCallExpression);
            }

            // Queryable.AsQueryable returns a source that is already an IQueryable<RecycleBinItem>
            // unchanged, so the caller still gets the CSOM query.
            return ((IEnumerable<RecycleBinItem>)baseRecycleBinItems).AsQueryable();
        }

        /// <summary>
        /// Unlike the internal overload, this one always uses the web recycle bin. The included
        /// properties come from RecycleBinItemRetrievals, and a Where is added only when
        /// QueryFields has at least one entry that builds a filter.
        /// </summary>
        public IQueryable<RecycleBinItem> GetRecycleBinItemsQuery(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var executionPlanContext = (ClientExecutionPlanContext)clientExecutionPlanContext;

            dynamic data = executionPlanContext.PlanData;

            var recycleBin = clientExecutionPlanContext.Context.ClientContext.Web.RecycleBin;
            Expression<Func<RecycleBinItem, object>>[] includeProperties = (Expression<Func<RecycleBinItem, object>>[])data.RecycleBinItemRetrievals;
            var baseRecycleBinItems = recycleBin.IncludeWithDefaultProperties(includeProperties);

            IEnumerable<QueryField> queryFields = (IEnumerable<QueryField>)data.QueryFields;
            if (queryFields != null && queryFields.Any())
            {
                var whereExpression = BuildRecycleBinExpressionForQueryFields(clientExecutionPlanContext);

                if (whereExpression != null)
                {
                    var param = RecycleBinItemParameter;

                    MethodCallExpression whereCallExpression = Expression.Call(
                        typeof(Queryable),
                        "Where",
                        new[] { baseRecycleBinItems.ElementType },
                        baseRecycleBinItems.Expression,
                        Expression.Lambda<Func<RecycleBinItem, bool>>(whereExpression, param));

                    baseRecycleBinItems = baseRecycleBinItems.Provider.CreateQuery<RecycleBinItem>(whereCallExpression);
                }
            }

            return ((IEnumerable<RecycleBinItem>)baseRecycleBinItems).AsQueryable();
        }

        /// <summary>
        /// Turns each QueryField into an equality on a RecycleBinItem property and joins them with
        /// AndAlso in list order. For example, Title "Budget" and LeafName "budget.xlsx" give Title
        /// == "Budget" AndAlso LeafName == "budget.xlsx". The method returns null when no field
        /// matches a supported name, and the caller then adds no Where.
        /// </summary>
        private Expression BuildRecycleBinExpressionForQueryFields(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic data = clientExecutionPlanContext.PlanData;
            IEnumerable<QueryField> queryFields = (IEnumerable<QueryField>)data.QueryFields;

            var param = RecycleBinItemParameter;
            Expression filter = null, combinedFilter = null;
            Expression value = null;
            foreach (var queryField in queryFields)
            {
                Expression property = null;

                // A null PropertyValue throws before any expression is built.
                if (queryField.PropertyValue == null)
                {
                    throw new ArgumentNullException("queryFields");
                }

                var propertyValue = queryField.PropertyValue.ToString();
                switch (queryField.PropertyName)
                {
                    case "Id":
                        property = Expression.Property(param, "Id");
                        // The value must parse as a Guid, or the constructor throws
                        // FormatException.
                        value = Expression.Constant(new Guid(propertyValue));
                        break;
                    case "Title":
                        property = Expression.Property(param, "Title");
                        value = Expression.Constant(propertyValue);
                        break;
                    case "LeafName":
                        property = Expression.Property(param, "LeafName");
                        value = Expression.Constant(propertyValue);
                        break;
                    case "DeletedBy":
                        property = Expression.Property(param, "DeletedBy");
                        // Compares DeletedBy.LoginName rather than the user object. Reflection
                        // takes the LoginName property from the declared type of DeletedBy.
                        PropertyInfo propertyInfo = typeof(RecycleBinItem).GetProperty("DeletedBy").PropertyType.GetProperty("LoginName");
                        property = Expression.Property(property, propertyInfo);
                        value = Expression.Constant(queryField.PropertyValue.ToString());
                        break;
                }

                if (value != null && property != null)
                {
                    filter = Expression.Equal(property, value);
                }

                if (combinedFilter != null)
                {
                    filter = Expression.AndAlso(combinedFilter, filter);
                }

                combinedFilter = filter;
            }

            return filter;
        }

        /// <summary>
        /// Builds the same AndAlso chain from a dictionary, in the dictionary's enumeration order,
        /// and returns null for an empty dictionary.
        /// </summary>
        private Expression BuildRecycleBinExpression(Dictionary<string, string> searchFields)
        {
            var param = RecycleBinItemParameter;
            Expression filter = null, combinedFilter = null;
            foreach (var searchField in searchFields)
            {
                // value is reset for each key, so a key outside the switch adds no filter of its
                // own.
                Expression value = null;
                // Each key must name a public property of RecycleBinItem. Otherwise GetProperty
                // returns null and Expression.Property throws, before the switch is reached.
                Expression property = Expression.Property(param, typeof(RecycleBinItem).GetProperty(searchField.Key));
                var valueString = searchField.Value;
                switch (searchField.Key)
                {
                    case "Id":
                        value = Expression.Constant(new Guid(valueString));
                        break;
                    case "Title":
                        value = Expression.Constant(valueString);
                        break;
                    case "DeletedBy":
                        // EnsureUser queues a request and returns a User client object. The
                        // equality compares the DeletedBy property with that object.
                        value = Expression.Constant(_conText.ClientContext.Web.EnsureUser(valueString));
                        break;
                    case "DeletedDate":
                        // Parsed with the invariant culture, so the string's format does not
                        // depend on the machine's locale.
                        value = Expression.Constant(Convert.ToDateTime(valueString, CultureInfo.InvariantCulture));
                        break;
                }

                if (value != null)
                {
                    filter = Expression.Equal(property, value);
                }

                if (combinedFilter != null)
                {
                    filter = Expression.AndAlso(combinedFilter, filter);
                }

                combinedFilter = filter;
            }

            return filter;
        }

        /// <summary>
        /// Picks the recycle bin by server version in the same way as the internal query builder.
        /// It loads every entry with the listed properties and executes at once, so each call is
        /// one round trip returning the whole bin.
        /// </summary>
        private IEnumerable<RecycleBinItem> GetRecycleBin()
        {
            var recycleBin = _conText.ClientContext.ServerVersion.Major > 14
                ? _conText.ClientContext.Web.RecycleBin
                : _conText.ClientContext.Site.RecycleBin;

            // See, https://msdn.microsoft.com/en-us/library/jj164022.aspx
            var query = _conText.ClientContext.LoadQuery(
                recycleBin.IncludeWithDefaultProperties(
                    rbi => rbi.Author,
                    rbi => rbi.DeletedBy,
                    rbi => rbi.DeletedDate,
                    rbi => rbi.Id,
                    rbi => rbi.ItemType,
                    rbi => rbi.LeafName,
                    rbi => rbi.Title));

            _conText.ClientContext.ExecuteQuery();
            return query;
        }
    }
}
