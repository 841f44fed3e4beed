/*
 * Deletes a category, the categories below it and everything filed in them, and reports what could
 * not be removed. DeleteCategory drives the work: GetCategoryDetails walks the tree into a map of
 * category id to its items, and DiscardFormViewCheckouts undoes checkouts held by the caller named
 * in fqn. DeleteCategoryItems then removes SmartObjects, process sets, workflows, logs and the
 * remaining forms and views. Emptied categories are deleted last, deepest first. Failed items pass
 * between steps as lists of CategoryData, while exceptions and workflows locked by others build up
 * in instance fields that GenerateErrorInformation turns into a CategoryInformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Forms.Authoring;
using SourceCode.WebDesigner.Management;
using SourceCode.Workflow.Management;
using SourceCode.SmartObjects.Services.K2Management.WebDesigner.Management;
using SourceCode.SmartObjects.Services.K2Management.Services;
using Newtonsoft.Json;
using System.Security.Principal;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
    /// <summary>
    /// The exception and locked-workflow lists are filled during DeleteCategory and nothing clears
    /// them, so a second call on the same instance also reports the first call's problems.
    /// </summary>
    public sealed class CategoryDeleteHelper : IDisposable
    {
        /// <summary>
        /// Every server and client object created here uses this connection; Dispose disposes it,
        /// so the caller hands it over.
        /// </summary>
        private SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection _connection = null;
        /// <summary>
        /// Every exception caught in any step lands here; a non-empty list makes DeleteCategory
        /// throw or fills ErrorTrace.
        /// </summary>
        private List<Exception> _exceptions = null;

        /// <summary>
        /// Workflows found locked and not created by the user named in fqn, listed by name in the
        /// error detail.
        /// </summary>
        private List<SourceCode.Categories.Client.CategoryData> _lockedWorkflows = null;

        public CategoryDeleteHelper(BaseAPIConnection connection)
        {
            // Null gives ArgumentNullException; a connection that is not both connected and
            // authenticated gives InvalidOperationException, before any field is set.
            if (connection is null)
                throw new ArgumentNullException("connection");
            if (!connection.IsConnected || !connection.IsAuthenticated)
                throw new InvalidOperationException(Properties.Resources.ErrorConnectionNotConnectedOrAuthenticated);

            this._connection = connection;
            this._exceptions = new List<Exception>();
            _lockedWorkflows = new List<SourceCode.Categories.Client.CategoryData>();
        }

        /// <summary>
        /// Order matters: checkouts are undone before items are deleted, and items before
        /// categories, because a category is only removed when nothing recorded as failed still
        /// belongs to it. With throwException set, any collected exception or failed item raises an
        /// AggregateException and success returns null; otherwise a CategoryInformation is always
        /// returned, with empty error fields when nothing failed.
        /// </summary>
        internal CategoryInformation DeleteCategory(int catId, bool removeLogs, string fqn, bool throwException = false)
        {
            // This server also performs the final category deletes and the name lookup below.
            var server = new SourceCode.Categories.Client.CategoryServer();
            server.Connection = this._connection;
            //Get any nested categories
            var categoryDetails = GetCategoryDetails(catId);
            //Discard any view/form checkouts
            List<SourceCode.Categories.Client.CategoryData> failedCheckIns = DiscardFormViewCheckouts(categoryDetails, fqn, throwException);
            //Remove the items held in the categories
            List<SourceCode.Categories.Client.CategoryData> failedDeletions = DeleteCategoryItems(categoryDetails, failedCheckIns, removeLogs, fqn);

            //bring together failures to indicate where categories may not be able to be deleted
            List<SourceCode.Categories.Client.CategoryData> failures = new List<SourceCode.Categories.Client.CategoryData>(failedCheckIns);
            // Used only to block category deletes by category id and, with throwException, to
            // force a throw; a category appears once per failed item it holds.
            failures.AddRange(failedDeletions);

            var manager = server.GetCategoryManager(1, false);
            // The placeholder stays when the id does not resolve; otherwise a non-empty display
            // name is preferred over the internal name.
            var categoryFriendlyName = "[Unresolved Name]";
            var targetCategory = manager.Categories.GetCategoryById(catId);
            if (!(targetCategory is null))
                categoryFriendlyName = !string.IsNullOrEmpty(targetCategory.Metadata.DisplayName) ? targetCategory.Metadata.DisplayName : targetCategory.Name;


            //order them by lowest category for deletion before others and reverse the sort order, so deepest nested items are removed first
            SortedDictionary<int, List<SourceCode.Categories.Client.Category>> catDeleteOrder = new SortedDictionary<int, List<SourceCode.Categories.Client.Category>>(new ReverseComparer());
            // Groups categories by depth; ReverseComparer makes the dictionary enumerate the
            // largest depth first, e.g. a target at depth 1 with a child at depth 2 is visited as
            // 2, then 1.
            foreach (var cat in categoryDetails.Keys)
            {
                var category = manager.Categories.GetCategoryById(cat);
                var catDepth = GetCategoryDepth(category);
                if (catDeleteOrder.ContainsKey(catDepth))
                {
                    catDeleteOrder[catDepth].Add(category);
                }
                else
                    catDeleteOrder.Add(catDepth, new List<SourceCode.Categories.Client.Category> { category });
            }
            //finally delete the category from bottom up, can't be sure how the caller is ordering them
            try
            {
                // Each category delete has its own try, so one failed delete does not stop the
                // remaining deletes.
                foreach (var item in catDeleteOrder)
                {
                    // Categories at the same depth are tried in the order they were grouped.
                    foreach (var category in item.Value)
                    {
                        //check this category has no failed deletions
                        bool hasFailures = false;
                        // Only items recorded directly in this category block it; the parent of a
                        // blocked category is still attempted, and any exception its delete throws
                        // is collected below.
                        foreach (var f in failures)
                        {
                            if (f.Category.Id == category.Id)
                            {
                                //can't delete this category as something in it hasn't been deleted!
                                hasFailures = true;
                                break;
                            }
                        }
                        if (!hasFailures)
                        {
                            try
                            {
                                server.DeleteCategory(category.Id);
                            }
                            catch (Exception ex)
                            {
                                // Logged at Info and collected, so the remaining categories are
                                // still tried.
                                Log.WriteEntry(ex.Message, Services.LogLevel.Info);
                                _exceptions.Add(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry(ex.Message, Services.LogLevel.Info);
                _exceptions.Add(ex);
            }

            // Failure lists are consulted too: a failed item that raised no exception, such
            // as a workflow locked by another user, also causes a throw.
            if (throwException)
            {
                if (_exceptions.Count > 0 || failures.Count > 0)
                    throw new AggregateException(string.Format(Properties.Resources.CategoryDelete_ErrorMessage, categoryFriendlyName), _exceptions);

                // Null here means no exception was collected and no item failed.
                return null;
            }
            else
                return GenerateErrorInformation(categoryFriendlyName, failedCheckIns, failedDeletions);
        }

        /// <summary>
        /// ErrorMessage is set only when something failed, ErrorDetail is always set, as an empty
        /// string when nothing went wrong, and ErrorTrace only when exceptions were collected.
        /// </summary>
        private CategoryInformation GenerateErrorInformation(string categoryName, List<SourceCode.Categories.Client.CategoryData> failedCheckOuts, List<SourceCode.Categories.Client.CategoryData> failedDeletions)
        {
            CategoryInformation catInfo = new CategoryInformation();
            if (failedCheckOuts.Count > 0 || failedDeletions.Count > 0 || this._exceptions.Count > 0)
                catInfo.ErrorMessage = string.Format(Properties.Resources.CategoryDelete_ErrorMessage, categoryName);
            StringBuilder sb = new StringBuilder();
            if (failedCheckOuts.Count > 0)
            {
                StringBuilder formSb = new StringBuilder();
                StringBuilder viewSb = new StringBuilder();
                // viewSb collects form names and formSb collects view names; below, formSb is
                // printed under the view heading and viewSb under the form heading, so each name
                // lands under its own type.
                for (int i = 0; i < failedCheckOuts.Count; i++)
                {
                    var item = failedCheckOuts[i];
                    if (item.DataType == SourceCode.Categories.Client.CategoryServer.dataType.Form)
                    {
                        // A comma goes before every name but the first, e.g. forms F1 and F2 give
                        // F1,F2.
                        if (viewSb.Length > 0)
                        {
                            viewSb.Append(",");
                        }
                        viewSb.Append(item.Name);
                    }
                    if (item.DataType == SourceCode.Categories.Client.CategoryServer.dataType.View)
                    {
                        if (formSb.Length > 0)
                        {
                            formSb.Append(",");
                        }
                        formSb.Append(item.Name);
                    }
                }
                if (formSb.Length > 0)
                {
                    sb.AppendLine(Properties.Resources.CategoryDelete_ErrorDetail_FailedViewCheckIns);
                    sb.Append(" ");
                    sb.Append(formSb);
                    sb.AppendLine();
                }
                if (viewSb.Length > 0)
                {
                    sb.AppendLine(Properties.Resources.CategoryDelete_ErrorDetail_FailedFormCheckIns);
                    sb.Append(" ");
                    sb.Append(viewSb);
                    sb.AppendLine();
                }
                if (this._lockedWorkflows.Count > 0)
                {
                    sb.AppendLine(Properties.Resources.CategoryDelete_ErrorDetail_LockedWorkflows);
                    sb.Append(" ");
                    for (int i = 0; i < _lockedWorkflows.Count; i++)
                    {
                        var item = this._lockedWorkflows[i];
                        sb.Append(item.Name);
                        if (i < _lockedWorkflows.Count - 1)
                        {
                            sb.Append(",");
                        }

                    }
                    sb.AppendLine();
                }
            }
            // Failed deletions are joined with commas under their heading, with no leading space
            // or trailing line break, unlike the sections above.
            if (failedDeletions.Count > 0)
            {
                sb.AppendLine(Properties.Resources.CategoryDelete_ErrorDetail_FailedDeletions);
                for (int i = 0; i < failedDeletions.Count; i++)
                {
                    var item = failedDeletions[i];
                    sb.Append(item.Name);
                    if (i < failedDeletions.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
            }
            if (this._exceptions.Count > 0 && sb.Length == 0)
            {
                //there were issues but none reported on failure or deletion, catch all
                sb.AppendLine(Properties.Resources.CategoryDelete_UnknownError);
            }
            catInfo.ErrorDetail = sb.ToString();
            // Each exception adds a reason line, a trace line and a blank line.
            if (this._exceptions.Count > 0)
            {
                StringBuilder excSb = new StringBuilder();
                foreach (var ex in _exceptions)
                {
                    excSb.AppendLine(Properties.Resources.CategoryDelete_ErrorTrace_Reason + " " + ex.Message);
                    excSb.AppendLine(Properties.Resources.CategoryDelete_ErrorTrace_Trace + " " + ex.StackTrace.ToString());
                    excSb.AppendLine();
                }
                catInfo.ErrorTrace = excSb.ToString();
            }
            return catInfo;
        }

        private string GetWorkflowFullname(int id)
        {
            string fqn = null;
            try
            {
                using (var cmd = Data.DatabaseContext.CreateCommand(@"SELECT Name FROM Designer.ProcessXML WHERE Id = " + id.ToString()))
                {
                    var reader = cmd.ExecuteReader();
                    reader.Read();
                    fqn = reader.GetString(0);
                    cmd.Dispose();
                }

                return fqn;
            }
            catch (Exception ex)
            {
                Log.WriteEntry(ex.Message, Services.LogLevel.Info);
                return null;
            }
        }
        /// <summary>
        /// Visits every item of every category once. SmartObjects, process sets and workflows are
        /// deleted on the spot, while logs and forms or views are queued and handled after the
        /// loop. Items whose Data does not parse as the expected Guid or int are skipped without
        /// counting as deleted or failed. Returns the items that could not be removed.
        /// </summary>
        private List<SourceCode.Categories.Client.CategoryData> DeleteCategoryItems(Dictionary<int, List<SourceCode.Categories.Client.CategoryData>> categoryDetails, List<SourceCode.Categories.Client.CategoryData> failedCheckIns, bool deleteLogs, string fqn)
        {
            // Items added here block deletion of their category in DeleteCategory.
            var CategoryDeleteFailures = new List<SourceCode.Categories.Client.CategoryData>();
            // The forms and views queued in contexts; if the batch delete throws, all of them
            // become failures.
            var FormCheckIns = new List<SourceCode.Categories.Client.CategoryData>();
            // Names of workflows left in place because of a lock; log deletes for these names are
            // skipped.
            List<string> ProcSetNames = new List<string>();
            // Process names taken from Log items' Data, deleted after the loop.
            List<string> spObjectNames = new List<string>();
            // Each queued form or view gets one Context of its type, keyed by its Guid.
            List<Context> contexts = new List<Context>();
            var soServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer()
            {
                Connection = this._connection
            };
            var formsServer = new SourceCode.Forms.Management.FormsManager()
            {
                Connection = this._connection
            };
            var wdServer = new SourceCode.WebDesigner.Management.WebDesignerManagementServer()
            {
                Connection = this._connection
            };
            var designerClient = new SourceCode.Designer.Client.BeltaTiaManagementClient()
            {
                Connection = this._connection
            };
            var wfServer = new SourceCode.Workflow.Management.WorkflowManagementServer()
            {
                Connection = this._connection
            };

            foreach (var cat in categoryDetails)
            {
                foreach (var catData in cat.Value)
                {
                    // An exception marks only this item as failed, and the loop goes on with the
                    // next item.
                    try
                    {
                        //SmartObject
                        if (catData.DataType == SourceCode.Categories.Client.CategoryServer.dataType.SmartObject)
                        {
                            if (Guid.TryParse(catData.Data, out Guid objectId))
                            {
                                soServer.DeleteSmartObject(objectId, true);
                            }
                        }
                        //Process Set
                        else if (catData.DataType == SourceCode.Categories.Client.CategoryServer.dataType.ProcessSet)
                        {
                            if (int.TryParse(catData.Data, out int procId))
                            {
                                var procName = catData.Name;
                                // The process set goes first, then its workflow definition by full
                                // name.
                                wdServer.DeleteProcess(procId);
                                //remove the process definition, optionally with its logs
                                if (!string.IsNullOrEmpty(procName))
                                {
                                    // A name that already has a backslash is used as is; otherwise
                                    // the last segment of CategoryPath is prefixed, e.g. path A\B
                                    // with name P gives B\P, and path A gives A\P; a path whose
                                    // only backslash is at index 0 is used whole.
                                    if (procName.IndexOf('\\') < 0)
                                    {
                                        //naming exclude process name, need the path
                                        if (catData.CategoryPath.IndexOf("\\") > 0)
                                        {
                                            var lastSep = catData.CategoryPath.LastIndexOf('\\');
                                            procName = catData.CategoryPath.Substring(lastSep + 1, catData.CategoryPath.Length - lastSep - 1) + "\\" + procName;
                                        }
                                        else
                                            procName = string.Format(@"{0}\{1}", catData.CategoryPath, procName);
                                    }
                                    wfServer.DeleteProcessDefinition(procName, 0, deleteLogs);
                                }

                            }
                        }
                        //Workflow
                        else if (catData.DataType == SourceCode.Categories.Client.CategoryServer.dataType.Workflow)
                        {
                            // Stays true unless the workflow is locked and this code does not or
                            // cannot unlock it.
                            bool deleteWorkflow = true;
                            if (int.TryParse(catData.Data, out int procSetId))
                            {
                                //validate if workflow is currently checked out / locked already
                                string lockResult = ExecuteBeltaTiaMethod(designerClient, SourceCode.Designer.Client.FrameworkMethodInfoConstants.Method.GetProcessesPerNames, new object[] { new string[] { catData.Name } }).ToString();
                                var result = JsonConvert.DeserializeObject<List<SourceCode.SmartObjects.Services.K2Management.WebDesigner.Management.ProcessInfo>>(lockResult);
                                if (result.Count > 0 && result[0].IsLocked)
                                {
                                    //only if we created the workflow do we unlock it, otherwise it couldn't be deleted by us anyway.
                                    if (result[0].CreatedBy.ToUpper() == fqn.ToUpper())
                                    {
                                        try
                                        {
                                            // Unlocks with the current LockedBy value; if this
                                            // throws, the workflow is kept and recorded as failed.
                                            ExecuteBeltaTiaMethod(designerClient, SourceCode.Designer.Client.FrameworkMethodInfoConstants.Method.UnlockProcess, new object[] { procSetId, result[0].LockedBy });
                                        }
                                        catch (Exception exc) {
                                            deleteWorkflow = false;
                                            CategoryDeleteFailures.Add(catData);
                                            this._exceptions.Add(exc);
                                            Log.WriteEntry(exc.Message, Services.LogLevel.Info);
                                        }
                                    }
                                    else
                                    {
                                        // The workflow stays and is listed as locked and as a
                                        // failure, but no exception is added, which is why
                                        // DeleteCategory also checks the failure lists before
                                        // deciding whether to throw.
                                        this._lockedWorkflows.Add(catData);

                                        CategoryDeleteFailures.Add(catData);
                                        deleteWorkflow = false;
                                    }
                                }
                                // A kept workflow's name goes to ProcSetNames so that a Log item
                                // with the same name is not deleted after the loop.
                                if (deleteWorkflow)
                                {
                                    var deleteOption = -1;
                                    ExecuteBeltaTiaMethod(designerClient, SourceCode.Designer.Client.FrameworkMethodInfoConstants.Method.DeleteProcessById, new object[] { procSetId, fqn, deleteOption });
                                }
                                else
                                    ProcSetNames.Add(catData.Name);
                            }
                        }
                        //Log
                        else if (catData.DataType == SourceCode.Categories.Client.CategoryServer.dataType.Log)
                        {
                            // Only queued here, because the log delete must wait until every kept
                            // workflow name is known.
                            spObjectNames.Add(catData.Data);
                        }
                        //View
                        else if (catData.DataType == SourceCode.Categories.Client.CategoryServer.dataType.View)
                        {
                            if (Guid.TryParse(catData.Data, out Guid viewId))
                            {
                                // Items whose checkout could not be undone are already failures,
                                // so they stay out of the batch; their Data always parses, since
                                // DiscardFormViewCheckouts only records items whose Data is a
                                // Guid.
                                if (failedCheckIns.Exists(x => Guid.Parse(x.Data) == viewId))
                                    continue;
                                Context viewContext = new Context(ContextType.View, viewId);
                                contexts.Add(viewContext);
                                FormCheckIns.Add(catData);

                            }
                        }
                        //Form
                        else if (catData.DataType == SourceCode.Categories.Client.CategoryServer.dataType.Form)
                        {
                            if (Guid.TryParse(catData.Data, out Guid formId))
                            {
                                if (failedCheckIns.Exists(x => Guid.Parse(x.Data) == formId))
                                    continue;

                                Context viewContext = new Context(ContextType.Form, formId);
                                contexts.Add(viewContext);
                                FormCheckIns.Add(catData);

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this._exceptions.Add(ex);
                        CategoryDeleteFailures.Add(catData);
                        Log.WriteEntry(ex.Message, Services.LogLevel.Info);
                    }
                }
            }

            // A failing log delete is collected so the form and view batch delete still runs.
            foreach (var proc in spObjectNames)
            {
                //if process couldnt be deleted / process set, ignore the log delete
                if (!ProcSetNames.Contains(proc))
                {
                    try
                    {
                        // The Log item's Data serves as the process name, with the same deleteLogs
                        // flag used for process sets.
                        wfServer.DeleteProcessDefinition(proc, 0, deleteLogs);
                    }
                    catch (Exception ex)
                    {
                        this._exceptions.Add(ex);
                        Log.WriteEntry(ex.Message, Services.LogLevel.Info);
                    }
                }
            }

            //form delete
            try
            {
                // All queued forms and views go in one call after every other item type; on any
                // exception every one of them is marked as failed.
                formsServer.DeleteContexts(contexts);
            }
            catch (Exception ex)
            {
                CategoryDeleteFailures.AddRange(FormCheckIns);
                this._exceptions.Add(ex);
                Log.WriteEntry(ex.Message, Services.LogLevel.Info);
            }

            return CategoryDeleteFailures;
        }

        /// <summary>
        /// For each form or view whose Data is a Guid: one that cannot be found fails; one checked
        /// out by fqn is queued for undo; one checked out by anyone else fails; one not checked out
        /// is left for DeleteCategoryItems. Queued undos then run in two batches, views first, then
        /// forms.
        /// </summary>
        private List<SourceCode.Categories.Client.CategoryData> DiscardFormViewCheckouts(Dictionary<int, List<SourceCode.Categories.Client.CategoryData>> categoryDetails, string fqn, bool throwException = false)
        {
            var formsServer = new SourceCode.Forms.Management.FormsManager()
            {
                Connection = this._connection
            };

            var inUseViews = new List<SourceCode.Categories.Client.CategoryData>();
            var inUseForms = new List<SourceCode.Categories.Client.CategoryData>();

            var failedCheckOuts = new List<SourceCode.Categories.Client.CategoryData>();
            foreach (var cat in categoryDetails)
            {
                foreach (var catData in cat.Value)
                {
                    // Items whose Data is not a Guid are ignored, so every returned item has a
                    // Data that Guid.Parse accepts.
                    if (Guid.TryParse(catData.Data, out Guid doId))
                    {
                        //View
                        if (catData.DataType == SourceCode.Categories.Client.CategoryServer.dataType.View)
                        {
                            var view = formsServer.GetView(doId);
                            if (view == null)
                                failedCheckOuts.Add(catData);
                            else if (view.IsCheckedOut)
                            {
                                // Case-insensitive match against fqn.
                                if (view.CheckedOutBy.ToUpper() == fqn.ToUpper())
                                    inUseViews.Add(catData);
                                else
                                {
                                    // The exception is recorded only when the caller asked to
                                    // throw; otherwise this failure shows only in the returned
                                    // list.
                                    if (throwException)
                                    {
                                        CheckedOutByOtherUserException exc = new SourceCode.Forms.Management.CheckedOutByOtherUserException(string.Format(Properties.Resources.CategoryDelete_ViewCheckedOut, view.DisplayName), null);
                                        this._exceptions.Add(exc);
                                    }
                                    failedCheckOuts.Add(catData);
                                }
                            }
                        }
                        //Form
                        else if (catData.DataType == SourceCode.Categories.Client.CategoryServer.dataType.Form)
                        {
                            var form = formsServer.GetForm(doId);
                            if (form == null)
                                failedCheckOuts.Add(catData);
                            else if (form.IsCheckedOut)
                            {
                                if (form.CheckedOutBy.ToUpper() == fqn.ToUpper())
                                    inUseForms.Add(catData);
                                else
                                {
                                    if (throwException)
                                    {
                                        CheckedOutByOtherUserException exc = new SourceCode.Forms.Management.CheckedOutByOtherUserException(string.Format(Properties.Resources.CategoryDelete_FormCheckedOut, form.DisplayName), null);
                                        this._exceptions.Add(exc);
                                    }
                                    failedCheckOuts.Add(catData);
                                }
                            }
                        }
                    }
                }
            }

            // Runs even when no view was queued, passing an empty list.
            try
            {
                List<Guid> viewIds = new List<Guid>();
                foreach (var view in inUseViews)
                {
                    viewIds.Add(Guid.Parse(view.Data));
                }
                formsServer.UndoViewsCheckOut(viewIds);
            }
            catch (ViewsCheckedOutByOtherUserException cex)
            {
                //remove those views from checkins that other users have the checkout on, others continue to be checked in
                foreach (var viewFail in cex.Views)
                {
                    //find the cat data
                    foreach (var view in inUseViews)
                    {
                        // Matched by Guid; a reported view that is not in inUseViews is ignored.
                        if (Guid.Parse(view.Data) == viewFail.Guid)
                        {
                            failedCheckOuts.Add(view);
                            break;
                        }
                    }
                }
                // With this exception only the reported views count as failed; the other queued
                // views count as undone.
                this._exceptions.Add(cex);
                Log.WriteEntry(cex.Message, Services.LogLevel.Info);
            }
            catch (Exception ex)
            {
                // A general exception gives no per-view detail, so every queued view counts as
                // failed.
                this._exceptions.Add(ex);
                Log.WriteEntry(ex.Message, Services.LogLevel.Info);
                //if any fail, add all to failure
                failedCheckOuts.AddRange(inUseViews);
            }

            try
            {
                List<Guid> formIds = new List<Guid>();
                foreach (var form in inUseForms)
                {
                    formIds.Add(Guid.Parse(form.Data));
                }

                formsServer.UndoFormsCheckOut(formIds);
            }
            catch (FormsNotCheckedInException cex)
            {
                //remove those forms from checkins that other users have the checkout on, others continue to be checked in
                foreach (var formFail in cex.Forms)
                {
                    //find the cat data
                    foreach (var form in inUseForms)
                    {
                        // Matched by Guid in the same way as views, using the forms that
                        // FormsNotCheckedInException lists.
                        if (Guid.Parse(form.Data) == formFail.Guid)
                        {
                            failedCheckOuts.Add(form);
                            break;
                        }
                    }
                }
                this._exceptions.Add(cex);
                Log.WriteEntry(cex.Message, Services.LogLevel.Info);
            }
            catch (Exception ex)
            {
                this._exceptions.Add(ex);
                Log.WriteEntry(ex.Message, Services.LogLevel.Info);
                //if any fail, add all to failure
                failedCheckOuts.AddRange(inUseForms);
            }

            return failedCheckOuts;
        }

        /// <summary>
        /// Builds a map from each category id in the subtree, the given one included, to the items
        /// filed directly in it, using an explicit stack instead of recursion. Example: root 1 with
        /// children 2 and 3, where 2 has child 4, yields keys 1, 2, 3 and 4, each with its own
        /// items. An unknown id yields an empty map, so DeleteCategory removes nothing and reports
        /// no error.
        /// </summary>
        internal Dictionary<int, List<SourceCode.Categories.Client.CategoryData>> GetCategoryDetails(int categoryId)
        {
            var categoryDetails = new Dictionary<int, List<SourceCode.Categories.Client.CategoryData>>();
            var server = new SourceCode.Categories.Client.CategoryServer() { Connection = this._connection };
            var manager = server.GetCategoryManager(1, true, true);
            var cat = manager.Categories.GetCategoryById(categoryId);
            //Validate cat exists
            if (cat is null)
                return categoryDetails;

            categoryDetails.Add(categoryId, new List<SourceCode.Categories.Client.CategoryData>());

            Stack<int> categoryIds = new Stack<int>();
            while (!(cat is null))
            {
                
                var details = categoryDetails[cat.Id];

                //Add data
                if (cat.DataList.Count > 0)
                {
                    foreach (var item in cat.DataList)
                    {
                        details.Add(item);
                    }
                }
                //add child cats
                if (cat.ChildCategoryIds.Count > 0)
                {
                    foreach (var childCat in cat.ChildCategoryIds)
                    {
                        // Dictionary.Add throws on an id that is already a key, so a category
                        // reached twice stops the walk with an exception.
                        categoryDetails.Add(childCat.Value, new List<SourceCode.Categories.Client.CategoryData>());
                        categoryIds.Push(childCat.Value);
                    }
                }
                
                // An empty stack means every discovered category has been visited.
                if (categoryIds.Count == 0)
                    break;
                // Pops the most recently pushed child, so the walk is depth-first. A child id that
                // does not resolve ends the loop, and any ids still stacked keep empty item lists.
                cat = manager.Categories.GetCategoryById(categoryIds.Pop());
            }
            return categoryDetails;
        }

        /// <summary>
        /// Counts parent links up to a category with no parent, e.g. a category whose parent has no
        /// parent has depth 1.
        /// </summary>
        private int GetCategoryDepth(SourceCode.Categories.Client.Category category)
        {
            int depth = 0;
            var current = category.ParentCategory;
            while (!(current is null))
            {
                depth += 1;
                current = current.ParentCategory;
            }
            return depth;
        }

        /// <summary>
        /// Every designer call uses the same host, id and class constants and an empty string
        /// argument; only the method name and parameters vary.
        /// </summary>
        private object ExecuteBeltaTiaMethod(SourceCode.Designer.Client.BeltaTiaManagementClient designerClient, string methodName, object[] parameters)
        {
            return designerClient.ExecuteFrameworkMethod(SourceCode.Designer.Client.FrameworkMethodInfoConstants.Hosts.SmartForms, SourceCode.Designer.Client.FrameworkMethodInfoConstants.Id.Process, SourceCode.Designer.Client.FrameworkMethodInfoConstants.ClassId.Processdataservice, methodName, "", parameters);
        }
        #region IDisposable Support

        /// <summary>
        /// Dispose Implementation.
        /// </summary>
        public void Dispose()
        {
            // The connection came from the caller, yet it is disposed here, so the caller must not
            // use it after Dispose.
            if (this._connection != null)
                this._connection.Dispose();

            this.IsDisposed = true;
        }

        public bool IsDisposed { get; private set; } = false;
        #endregion

        /// <summary>
        /// Sorts ints in descending order: Compare(3, 1) returns -1, so 3 comes before 1.
        /// </summary>
        private class ReverseComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                if (x > y) return -1;
                else if (x < y) return 1;
                else return 0;
            }
        }
    }
}
