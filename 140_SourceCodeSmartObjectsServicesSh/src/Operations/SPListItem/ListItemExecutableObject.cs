/*
 * Exposes a SharePoint list or library as a service object: it declares the object's methods from
 * the list's fields and then runs them. DefineMethods adds method definitions in groups, each
 * gated by an exclusion set, and some also by the list's moderation flag or by whether Title or
 * LinkFilename properties exist. ExecuteObject picks a Call* router by method type, and that
 * router picks an Execute* routine by method name. Most routines run the prepared execution plan
 * and shape its result into a DataTable. Attachment, version and some folder routines first
 * resolve the list and content type from the call's properties. Failures are tagged with the
 * method name, and the context is disposed after each call.
 */
#region Using Directives
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Shared.RecurrenceDates;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Data;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using ServiceObjects = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem
{
    public partial class ListItemExecutableObject : ListItemExecutableObjectBase, IExecutableObject
    {
        /// <summary>
        /// Each parameterless wrapper like this one reads the executing method's input and return
        /// properties from the service assembly. It then passes them to the overload that does the
        /// work. The same pattern repeats for each attachment operation below.
        /// </summary>
        private DataTable ExecuteGetAttachmentsMethod()
        {
            return ExecuteGetAttachmentsMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Lists the attachments of one item, optionally narrowed to one file name, and caps how
        /// many are returned.
        /// </summary>
        private DataTable ExecuteGetAttachmentsMethod(IList<Property> inputs, IList<Property> returns)
        {
            // Refreshes List and ContentType from the call's dynamic list id and content type id
            // before ListItemFunctions captures List. Without this, the functions would act on
            // whichever list the object was built with.
            GetListAndContentTypeFromProperties();

            var functions = new ListItemFunctions(Context, List);

            // The row limit comes from an optional input and falls back to the configured
            // documents throttle. The result is cast to uint for GetAttachments.
            var fileLimit = (uint)ServiceObjectHelper.GetPropertyValue(
                "K2_Int_RowLimit",
                inputs,
                SharePointService.Configuration.DocumentsThrottle);

            var itemId = GetId(inputs);

            // LinkFilename is optional here. The single-attachment read and remove below instead
            // require it and call ToString on its value.
            var linkFileName = ServiceObjectHelper.GetPropertyValue(
                "LinkFilename",
                inputs,
                string.Empty);

            var itemAttachments = functions.GetAttachments(itemId, linkFileName,fileLimit);

            // Rows are shaped against the method's return properties by
            // BuildAttachmentResultTable. The single-attachment read uses the same builder with a
            // one-element array.
            return BuildAttachmentResultTable(itemAttachments, returns);
        }

        private DataTable ExecuteGetAttachmentsListMethod()
        {
            return ExecuteGetAttachmentsListMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Lists attachment entries for an item. For a recurring-event exception, the attachments
        /// of the master series item are appended to the same table, so one call returns both sets.
        /// </summary>
        private DataTable ExecuteGetAttachmentsListMethod(IList<Property> inputs, IList<Property> returns)
        {
            GetListAndContentTypeFromProperties();

            var functions = new ListItemFunctions(Context, List);

            var itemId = GetId(inputs);

            // GetId already maps a recurrence id to its item id, so this first query uses the
            // occurrence's own item.
            var resultTable = BuildAttachmentsListResultTable(itemId, functions.GetAttachmentsList(itemId), returns);

            // The ID input is parsed again here rather than through GetId, because only the raw
            // string tells whether it names a RecurrenceIdException. Plain integer ids and other
            // recurrence ids skip this branch.
            if (RecurrenceId.TryParse(ServiceObjectHelper.GetProperty("ID", inputs).Value.ToString(), out RecurrenceId recId)
                && recId is RecurrenceIdException)
            {
                // Rows for the master series item are added to resultTable in place, keyed by
                // MasterSeriesItemID.
                AddAttachmentsListResultTable(resultTable, ((RecurrenceIdException)recId).MasterSeriesItemID, functions.GetAttachmentsList(((RecurrenceIdException)recId).MasterSeriesItemID), returns);
            }

            return resultTable;
        }

        private DataTable ExecuteAddAttachmentMethod()
        {
            return ExecuteAddAttachmentMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Adds one file to the item. The FileLeafRef input is expected to be a FileProperty
        /// carrying the file name and content; the 'as' cast yields null for any other property
        /// type.
        /// </summary>
        private DataTable ExecuteAddAttachmentMethod(IList<Property> inputs)
        {
            GetListAndContentTypeFromProperties();

            var functions = new ListItemFunctions(Context, List);

            var itemId = GetId(inputs);

            var file = ServiceObjectHelper.GetProperty("FileLeafRef", inputs) as FileProperty;

            // The value AddAttachment returns is turned into the link table handed back to the
            // caller.
            return BuildLinkToAttachmentTable(
                functions.AddAttachment(
                    itemId,
                    file.FileName,
                    file.Content));
        }

        private DataTable ExecuteGetAttachmentMethod()
        {
            return ExecuteGetAttachmentMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Reads one attachment by item id and by the required LinkFilename input.
        /// </summary>
        private DataTable ExecuteGetAttachmentMethod(IList<Property> inputs, IList<Property> returns)
        {
            GetListAndContentTypeFromProperties();

            var functions = new ListItemFunctions(Context, List);

            var itemId = GetId(inputs);

            var linkFileName = ServiceObjectHelper.GetProperty("LinkFilename", inputs).Value.ToString();

            var itemAttachment = functions.GetAttachment(itemId, linkFileName);

            // Wrapping the single result in an array lets the multi-attachment table builder
            // produce exactly one row.
            return BuildAttachmentResultTable(new[] { itemAttachment }, returns);
        }

        private void ExecuteRemoveAttachmentMethod()
        {
            ExecuteRemoveAttachmentMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Deletes one named attachment from the item. Nothing is returned, so the delete router
        /// yields no table.
        /// </summary>
        private void ExecuteRemoveAttachmentMethod(IList<Property> inputs)
        {
            GetListAndContentTypeFromProperties();

            var functions = new ListItemFunctions(Context, List);

            var itemId = GetId(inputs);

            var linkFileName = ServiceObjectHelper.GetProperty("LinkFilename", inputs).Value.ToString();

            functions.DeleteAttachment(itemId, linkFileName);
        }

        private void ExecuteRemoveAttachmentsMethod()
        {
            ExecuteRemoveAttachmentsMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Removes every attachment of the item in a single DeleteAllAttachments call.
        /// </summary>
        private void ExecuteRemoveAttachmentsMethod(IList<Property> inputs)
        {
            GetListAndContentTypeFromProperties();

            var functions = new ListItemFunctions(Context, List);

            var itemId = GetId(inputs);

            functions.DeleteAllAttachments(itemId);
        }

        /// <summary>
        /// Turns the ID input into an integer item id. A numeric form under invariant culture is
        /// tried first; failing that, a recurrence id string yields its ItemId. Anything else is
        /// logged and raised as an ArgumentException with the attachments-load message.
        /// </summary>
        private int GetId(IList<Property> inputs)
        {
            string str = ServiceObjectHelper.GetProperty("ID", inputs).Value.ToString();
            // NumberStyles.Any admits signs, whitespace, thousands separators, currency symbols
            // and decimal points. For example, " 42 " and "42.0" both parse to 42, while "42.5"
            // fails int parsing and falls through to the recurrence check.
            if (!int.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out int id))
            {
                if (RecurrenceId.TryParse(str, out RecurrenceId recId))
                {
                    return recId.ItemId;
                }

                // The logged text includes the rejected string; the thrown exception carries only
                // the resource message.
                OperationContext.Logger.LogErrorMessage("SourceCode.SmartObjects.Services.SharePoint",
                            "ExecuteGetAttachmentsListMethod",
                            Resources.error_UnableToLoadAttachments + PropertyDefinitions.Id.DisplayName + ": " + str);

                throw new ArgumentException(Resources.error_UnableToLoadAttachments);
            }

            return id;
        }

        /// <summary>
        /// Each constructor forwards its arguments unchanged to the matching base constructor.
        /// </summary>
        internal ListItemExecutableObject() { }

        internal ListItemExecutableObject(K2List k2List) : base(k2List) { }

        public ListItemExecutableObject(Context context, ServiceObject svcObject) : base(context, svcObject) { }

        public ListItemExecutableObject(Context context, List sourceList) : base(context, sourceList) { }

        public ListItemExecutableObject(Context context, List sourceLibrary, ContentType contentType) : base(context, sourceLibrary, contentType) { }

        public ListItemExecutableObject(Context context, List spList, K2List k2List) : base(context, spList, k2List) { }

        public ListItemExecutableObject(Context context, List spList, K2List k2List, ContentType spContentType, IK2ContentType k2ContentType) : base(context, spList, k2List, spContentType, k2ContentType) { }

        /// <summary>
        /// Builds the object for a runtime call. OperationContext must be a
        /// ListItemOperationContext, otherwise the cast throws InvalidCastException.
        /// </summary>
        public ListItemExecutableObject(IOperationContext operationContext) : base(operationContext)
        {
            var listItemOperationContext = (ListItemOperationContext)OperationContext;
            // The context's list, content type and client context become this object's working
            // state, which the routines below read through List, ContentType and Context.
            List = listItemOperationContext.List;
            ContentType = listItemOperationContext.ContentType;
            Context = listItemOperationContext.Context;
        }

        /// <summary>
        /// Entry point for one call. It routes by method type to a Call* router and returns that
        /// router's table, which is null for Delete and for unmatched names. Two kinds of failure
        /// are rewritten into clearer messages, and the context is disposed afterwards.
        /// </summary>
        public DataTable ExecuteObject()
        {
            // This check sits outside the try, so a missing context throws without reaching the
            // finally block that disposes the context.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            try
            {
                DataTable dataTable = null;

                // Method types other than the six handled here leave dataTable null.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Create:
                        dataTable = CallCreateMethod();
                        break;

                    case MethodType.Read:
                        dataTable = CallReadMethod();
                        break;

                    case MethodType.Update:
                        dataTable = CallUpdateMethod();
                        break;

                    case MethodType.Delete:
                        // Delete routines return nothing, so a delete call always yields a null
                        // table.
                        CallDeleteMethod();
                        break;

                    case MethodType.List:
                        dataTable = CallListMethod();
                        break;

                    case MethodType.Execute:
                        dataTable = CallExecuteMethod();
                        break;
                }
                return dataTable;
            }
            catch (WebException firstEx)
            {
                // HTTP failures are tagged with the method name. When the response body holds a
                // JSON error with error.message.value, the exception is rethrown with the server's
                // message.
                string methodName = OperationContext.Method.Name;
                firstEx.Data.Add("Broker Method", methodName);
                // Response is null when no server reply exists, for example on a failed
                // connection. In that case the original exception is rethrown unchanged at the end
                // of this catch.
                Stream responseStream = firstEx.Response?.GetResponseStream();
                if (responseStream != null)
                {
                    string responseText = null;
                    // Disposing the reader also closes the response stream, so the body is read
                    // once, here.
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        responseText = reader.ReadToEnd();
                    }
                    string serverError;
                    // Any failure in this block ends in the inner catch, which rethrows the
                    // original WebException. That covers invalid JSON, a root that is not a JSON
                    // object, an empty body, and a missing error.message.value.
                    try
                    {
                        JObject jObject = (JObject)JsonConvert.DeserializeObject(responseText);
                        if (jObject["error"]?["message"]?["value"] == null)
                        {
                            // A bare throw here rethrows the WebException being handled, and the
                            // inner catch then throws firstEx.
                            throw;
                        }

                        if (jObject["error"]["message"] == null || !jObject["error"]["message"].Any())
                        {
                            throw;
                        }

                        // Example: a body of {"error":{"message":{"lang":"en-US","value":"Item
                        // does not exist."}}} gives serverError "Item does not exist.".
                        serverError = jObject["error"]["message"]["value"].Value<string>();
                    }
                    catch (Exception)
                    {
                        throw firstEx;
                    }

                    // The new exception takes the server text as its message and the WebException
                    // as its inner exception. MergeDataCollectionInto is called so that it can
                    // carry firstEx's Data entries, including the method name.
                    var newEx = new Exception(serverError, firstEx);
                    firstEx.MergeDataCollectionInto(newEx);
                    // An exception thrown from this catch is not caught by the general catch
                    // below, because sibling catch clauses only see exceptions from the try block.
                    throw newEx;
                }
                throw;
            }
            catch (Exception ex)
            {
                // All other failures are tagged with the method name too. Only a message equal,
                // ignoring case, to the list-validation resource text is replaced with a message
                // naming the validated fields.
                string methodName = OperationContext.Method.Name;
                ex.Data.Add("Broker Method", methodName);
                if (ex.Message.Equals(Resources.error_ListValidationExceptionMessage,
                                        StringComparison.OrdinalIgnoreCase))
                {
                    // The replacement message is built from the executing method's input
                    // properties, not from the server. It therefore names every input with a
                    // validation formula, whichever one the server rejected.
                    var newEx = new Exception(BuildListValidationError(ex, OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties()));
                    ex.MergeDataCollectionInto(newEx);
                    throw newEx;
                }

                throw;
            }
            finally
            {
                // Runs on success and on every exception path after the null check, so the context
                // is disposed once per ExecuteObject call.
                OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        /// Declares the service object's methods from the list's fields, skipping each group whose
        /// method type is in the exclusion set. The base class then adds its own methods last.
        /// </summary>
        public override void DefineMethods(ServiceObject svcObj)
        {
            if (svcObj == null) throw new ArgumentNullException(Resources.error_ServiceObjectNotSet);

            // The lookup variant of listing is added under the same condition as plain listing, so
            // the two are present or absent together.
            if (!_methodTypesToExclude.Contains(MethodTypes.List))
            {
                svcObj.Methods.Create(DefineGetListItemsMethod());
                svcObj.Methods.Create(DefineGetListItemsForLookupMethod());
            }

            if (!_methodTypesToExclude.Contains(MethodTypes.Read))
            {
                svcObj.Methods.Create(DefineGetListItemByIdMethod());
                svcObj.Methods.Create(DefineGetSharePointTimeZone());

                // These checks read svcObj.Properties, so the list's fields must already be
                // defined as properties before DefineMethods runs. Otherwise the by-title and
                // by-name reads are left out.
                var titleProperty = svcObj.Properties.FirstOrDefault(p => p.Name == "Title");
                var nameProperty = svcObj.Properties.FirstOrDefault(p => p.Name == "LinkFilename");

                if (titleProperty != null)
                {
                    svcObj.Methods.Create(DefineGetListItemByTitleMethod());
                }

                if (nameProperty != null)
                {
                    svcObj.Methods.Create(DefineGetListItemByNameMethod());
                }
            }

            if (!_methodTypesToExclude.Contains(MethodTypes.Create))
            {
                svcObj.Methods.Create(DefineCreateListItemMethod());
            }

            // The four permission methods are declared under Update, matching CallUpdateMethod,
            // which routes them to ExecuteVoidOperation.
            if (!_methodTypesToExclude.Contains(MethodTypes.Update))
            {
                svcObj.Methods.Create(DefineAddGroupOrUserPermissionToListItemById());
                svcObj.Methods.Create(DefineRemoveGroupOrUserPermissionFromListItemById());
                svcObj.Methods.Create(DefineStopInheritingPermissionOnListItemById());
                svcObj.Methods.Create(DefineDeleteUniquePermissionFromListItemById());
                svcObj.Methods.Create(DefineUpdateListItemMethod());
            }

            if (!_methodTypesToExclude.Contains(MethodTypes.Delete))
            {
                svcObj.Methods.Create(DefineDeleteListItemMethod());
            }

            if (!_methodTypesToExclude.Contains(MethodTypes.Execute))
            {
                svcObj.Methods.Create(DefineRecycleListItemMethod());
                svcObj.Methods.Create(DefineRestoreListItemMethod());
            }

            // EnableModeration is evaluated first in this condition. List must therefore be set
            // and expose that property even when moderation methods are excluded.
            if (List.EnableModeration && !_methodTypesToExclude.Contains(MethodTypes.Moderation))
            {
                svcObj.Methods.Create(DefineApproveContentMethod());
            }

            if (!_methodTypesToExclude.Contains(MethodTypes.CopyMove))
            {
                svcObj.Methods.Create(DefineCopyListItemMethod());
                svcObj.Methods.Create(DefineMoveListItemMethod());
                svcObj.Methods.Create(DefineCopyListItemFromMethod());
                svcObj.Methods.Create(DefineMoveListItemFromMethod());
            }

            base.DefineMethods(svcObj);
        }

        /// <summary>
        /// Builds the list-validation message: the resource prefix, then for each input with a
        /// validation formula its display name, plus " - " and its validation message when present.
        /// Entries are separated by ";" and the whole ends with ".". Example: Title (message
        /// "Required") and Amount (no message) give prefix + " Title - Required; Amount.".
        /// </summary>
        string BuildListValidationError(Exception ex, IList<Property> inputs)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(string.Format(CultureInfo.InvariantCulture,
                Resources.error_ListValidationErrorMessage));

            // The last validated input is found first so that no ";" follows it. With no validated
            // inputs, lastProp is null and the loop body never runs.
            var lastProp = inputs
                .LastOrDefault(p => p.MetaData.ServiceProperties["validationformula"] != null);

            foreach (var validationProp in inputs
                .Where(p => p.MetaData.ServiceProperties["validationformula"] != null))
            {
                var validationMessage = validationProp.MetaData.ServiceProperties["validationmessage"];

                stringBuilder.Append(string.Format(CultureInfo.InvariantCulture,
                    " {0}", validationProp.MetaData.DisplayName));

                if (validationMessage != null)
                {
                    stringBuilder.Append(string.Format(CultureInfo.InvariantCulture,
                        " - {0}", validationMessage));
                }

                if (!validationProp.Equals(lastProp))
                {
                    stringBuilder.Append(string.Format(CultureInfo.InvariantCulture,
                    ";"));
                }
            }

            // With no validated inputs, the whole message is just the prefix followed by ".".
            stringBuilder.Append(string.Format(CultureInfo.InvariantCulture,
                "."));

            return stringBuilder.ToString();
        }

        #region CallServiceObjectMethod

        /// <summary>
        /// Routes create calls by exact method name. Other names starting with CreateListItem or
        /// CreateCalendarEvent also create an item; any remaining name returns null.
        /// </summary>
        private DataTable CallCreateMethod()
        {
            DataTable dataTable = null;

            switch (OperationContext.Method.Name)
            {
                case "CreateListItem":
                    dataTable = ExecuteCreateListItem();
                    break;

                case "AddAttachment":
                    dataTable = ExecuteAddAttachmentMethod();
                    break;

                case "CreateFolder":
                    dataTable = ExecuteCreateFolder();
                    break;

                default:
                    // The switch cases are case-sensitive, while this fallback is not. For
                    // example, "createlistitemwithdefaults" reaches ExecuteCreateListItem here.
                    if (OperationContext.Method.Name.StartsWith("CreateListItem", StringComparison.OrdinalIgnoreCase)
                        || OperationContext.Method.Name.StartsWith("CreateCalendarEvent", StringComparison.OrdinalIgnoreCase))
                    {
                        dataTable = ExecuteCreateListItem();
                    }
                    break;
            }

            return dataTable;
        }

        private DataTable CallReadMethod()
        {
            DataTable dataTable = null;

            // Unmatched read names fall out of the switch and return null.
            switch (OperationContext.Method.Name)
            {
                case "GetListItem":
                    dataTable = ExecuteGetListItemById();
                    break;

                // Both spellings route to the same by-title read.
                case "GetListItemmByTitle":
                case "GetListItemByTitle":
                    dataTable = ExecuteGetListItemByTitle();
                    break;

                case "GetListItemByName":
                    dataTable = ExecuteGetListItemByName();
                    break;

                case "GetVersion":
                    dataTable = ExecuteGetVersionMethod();
                    break;

                case "GetAttachment":
                    dataTable = ExecuteGetAttachmentMethod();
                    break;

                case "GetSharePointTimeZone":
                    dataTable = ExecuteGetSharePointTimeZone();
                    break;

                // RenderListFormDataForLookups and GetPermissionsOnListItemById are handled under
                // both the Read and List types, so either declaration of those methods is served.
                case "RenderListFormDataForLookups":
                    dataTable = ExecuteRenderListFormDataForLookupMethod();
                    break;

                case "GetListItemByTitleWithoutLookupValues":
                    dataTable = ExecuteGetListItemByTitleWithoutLookupValues();
                    break;

                case "GetListItemByNameWithoutLookupValues":
                    dataTable = ExecuteGetListItemByNameWithoutLookupValues();
                    break;

                case "GetListItemByIdWithoutLookupValues":
                    dataTable = ExecuteGetListItemByIdWithoutLookupValues();
                    break;

                case "GetPermissionsOnListItemById":
                    dataTable = ExecuteGetPermissionsMethod();
                    break;
            }

            return dataTable;
        }

        /// <summary>
        /// Delete routines produce no table, and an unmatched name returns without doing anything.
        /// </summary>
        private void CallDeleteMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "DeleteListItem":
                    ExecuteDeleteListItem();
                    break;

                case "DeleteAllVersions":
                    ExecuteDeleteAllVersionsMethod();
                    break;

                case "DeleteMinorVersions":
                    ExecuteDeleteMinorVersionMethod();
                    break;

                case "RemoveAttachment":
                    ExecuteRemoveAttachmentMethod();
                    break;

                case "RemoveAllAttachments":
                    ExecuteRemoveAttachmentsMethod();
                    break;

                case "DeleteFolder":
                    ExecuteDeleteFolder();
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Permission changes on items and folders share ExecuteVoidOperation, which runs the plan
        /// and leaves the table null. UpdateListItem and RenameFolder return a table.
        /// </summary>
        private DataTable CallUpdateMethod()
        {
            DataTable dataTable = null;

            switch (OperationContext.Method.Name)
            {
                case "StopInheritingPermissionOnListItemById":
                case "RemoveGroupOrUserPermissionFromListItemById":
                case "DeleteUniquePermissionFromListItemById":
                case "AddGroupOrUserPermissionToListItemById":
                case "AddGroupOrUserPermissionToFolder":
                case "RemoveGroupOrUserPermissionFromFolder":
                case "StopInheritingPermissionOnFolder":
                case "DeleteUniquePermissionFromFolder":
                    ExecuteVoidOperation();
                    break;

                case "UpdateListItem":
                    dataTable = ExecuteUpdateListItem();
                    break;

                case "RenameFolder":
                    dataTable = ExecuteRenameFolder();
                    break;

                default:
                    // As with create, names that merely start with UpdateListItem or
                    // UpdateCalendarEvent, ignoring case, are treated as item updates.
                    if (OperationContext.Method.Name.StartsWith("UpdateListItem", StringComparison.OrdinalIgnoreCase)
                        || OperationContext.Method.Name.StartsWith("UpdateCalendarEvent", StringComparison.OrdinalIgnoreCase))
                    {
                        dataTable = ExecuteUpdateListItem();
                    }
                    break;
            }

            return dataTable;
        }

        /// <summary>
        /// GetListItemsWithMethodOptions shares ExecuteGetListItems with GetListItems; unmatched
        /// list names return null.
        /// </summary>
        private DataTable CallListMethod()
        {
            DataTable dataTable = null;

            switch (OperationContext.Method.Name)
            {
                case "GetListItemsWithMethodOptions":
                case "GetListItems":
                    dataTable = ExecuteGetListItems();
                    break;

                case "GetListItemsByView":
                    dataTable = ExecuteGetListItemsByView();
                    break;

                case "GetListItemsWithoutLookupValues":
                    dataTable = ExecuteGetListItemsWithoutLookupValues();
                    break;

                case "GetListItemsForLookup":
                    dataTable = ExecuteGetListItemsForLookup();
                    break;

                case "GetVersions":
                    dataTable = ExecuteGetVersionsMethod();
                    break;

                case "GetAttachments":
                    dataTable = ExecuteGetAttachmentsMethod();
                    break;

                case "GetAttachmentsList":
                    dataTable = ExecuteGetAttachmentsListMethod();
                    break;

                case "GetFolders":
                    dataTable = ExecuteGetFolders();
                    break;

                case "GetFieldMetaData":
                    dataTable = ExecuteGetFieldMetaData();
                    break;

                case "RenderListFormDataForLookups":
                    dataTable = ExecuteRenderListFormDataForLookupMethod();
                    break;

                case "GetPermissionsOnFolder":
                    dataTable = ExecuteGetPermissionsOnFolder();
                    break;

                case "GetPermissionsOnListItemById":
                    dataTable = ExecuteGetPermissionsMethod();
                    break;
            }

            return dataTable;
        }

        /// <summary>
        /// Copy and move in both directions share one routine that only runs the prepared plan, so
        /// what is copied or moved depends on that plan. Restore, approval and folder restore
        /// return no table.
        /// </summary>
        private DataTable CallExecuteMethod()
        {
            DataTable dataTable = null;

            switch (OperationContext.Method.Name)
            {
                case "MoveListItemFrom":
                case "MoveListItem":
                case "CopyListItemFrom":
                case "CopyListItem":
                    dataTable = ExecuteMoveOrCopyOperation();
                    break;

                case "RestoreVersion":
                    ExecuteRestoreVersionMethod();
                    break;

                case "ApproveContent":
                    ExecuteApproveContent();
                    break;

                case "RecycleFolder":
                    dataTable = ExecuteRecycleFolder();
                    break;

                case "RestoreFolder":
                    ExecuteRestoreFolder();
                    break;

                case "RecycleListItem":
                    dataTable = ExecuteRecycleListItem();
                    break;

                case "RestoreListItem":
                    ExecuteRestoreListItem();
                    break;

                case "CopyFolder":
                    dataTable = ExecuteCopyFolder();
                    break;

                case "MoveFolder":
                    dataTable = ExecuteMoveFolder();
                    break;
            }

            return dataTable;
        }

        /// <summary>
        /// Adds the item key and LinkToItem as return properties. The key is BdcIdentity on
        /// template 600 and ID otherwise. First throws InvalidOperationException if no field has
        /// that internal name.
        /// </summary>
        private void AddIdAndLinkReturnProperties(ServiceObjects.Method method)
        {
            string identifierName = "ID";

            if (this.List.BaseTemplate.Equals(600)) identifierName = "BdcIdentity";

            Property id = SmoSPFields
                .First(smoField => smoField.InternalName.Equals(identifierName)).GetProperty();

            Property link = SmoSPFields
                .First(smoField => smoField.InternalName.Equals("LinkToItem")).GetProperty();

            method.ReturnProperties.Add(id);
            method.ReturnProperties.Add(link);
        }

        /// <summary>
        /// Only the display label depends on the template: 106 gets the calendar label and every
        /// other template the list label. The method name stays GetListItem either way.
        /// </summary>
        ServiceObjects.Method DefineGetListItemByIdMethod()
        {
            switch (List.BaseTemplate)
            {
                case 106:
                    return DefineGetListItemMethod(Resources.label_GetCalendarItemById, "ID", "GetListItem");

                default:
                    return DefineGetListItemMethod(Resources.label_GetListItemById, "ID", "GetListItem");
            }
        }

        ServiceObjects.Method DefineGetListItemByTitleMethod()
        {
            switch (List.BaseTemplate)
            {
                case 106:
                    return DefineGetListItemMethod(Resources.label_GetCalendarItemByTitle, "Title", "GetListItemByTitle");

                default:
                    return DefineGetListItemMethod(Resources.label_GetListItemByTitle, "Title", "GetListItemByTitle");
            }
        }

        ServiceObjects.Method DefineGetListItemByNameMethod()
        {
            switch (List.BaseTemplate)
            {
                case 106:
                    return DefineGetListItemMethod(Resources.label_GetCalendarItemByName, "LinkFilename", "GetListItemByName");

                default:
                    return DefineGetListItemMethod(Resources.label_GetListItemByName, "LinkFilename", "GetListItemByName");
            }
        }

        /// <summary>
        /// Lookup listing takes the display column name as an input and returns ID plus that
        /// column. ExecuteGetListItemsForLookup writes the looked-up value into the last return
        /// property, so the display column must stay last.
        /// </summary>
        ServiceObjects.Method DefineGetListItemsForLookupMethod()
        {
            var method = new ServiceObjects.Method("GetListItemsForLookup");

            method.Type = MethodType.List;

            switch (List.BaseTemplate)
            {
                case 106:
                    method.MetaData.DisplayName = Resources.label_GetCalendarItems + Resources.label_ForLookups;
                    break;

                default:
                    method.MetaData.DisplayName = Resources.label_GetListItems + Resources.label_ForLookups;
                    break;
            }

            // In dynamic mode, list methods get the full dynamic parameter set, while the
            // single-item methods below only add a site URL parameter.
            if (SharePointService.Configuration.Dynamic)
            {
                method.AddDynamicParameters();
            }

            method.AddInputProperty(PropertyDefinitions.LookupDisplayColumn, true);

            method.ReturnProperties.Add(SmoSPFields
                .First(smoField => smoField.InternalName.Equals("ID")).GetProperty());

            method.AddReturnProperty(PropertyDefinitions.LookupDisplayColumn);

            return method;
        }

        ServiceObjects.Method DefineCreateListItemMethod()
        {
            switch (List.BaseTemplate)
            {
                case 106:
                    return DefineCreateListItemMethod(Resources.label_CreateCalendarItem);

                default:
                    return DefineCreateListItemMethod(Resources.label_CreateListItem);
            }
        }

        ServiceObjects.Method DefineUpdateListItemMethod()
        {
            switch (List.BaseTemplate)
            {
                case 106:
                    return DefineUpdateListItemMethod(Resources.label_UpdateCalendarItem);

                default:
                    return DefineUpdateListItemMethod(Resources.label_UpdateListItem);
            }
        }
        
        /// <summary>
        /// A read of one item by its key field, returning every field of the item.
        /// </summary>
        ServiceObjects.Method DefineGetListItemMethod(string displayName, string keyFieldName, string methodName)
        {
            var method = new ServiceObjects.Method(methodName);

            method.Type = MethodType.Read;

            method.MetaData.DisplayName = displayName;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // The key field is both required and an input, and it also comes back among the
            // returned fields.
            var keyField = SmoSPFields.First(field => field.InternalName.Equals(keyFieldName));

            method.Validation.RequiredProperties.Add(keyField.GetProperty());
            method.InputProperties.Add(keyField.GetProperty());

            foreach (var smoField in SmoSPFields)
                method.ReturnProperties.Add(smoField.GetProperty());

            return method;
        }

        /// <summary>
        /// A list of the items, filtered by any field, returning every field.
        /// </summary>
        ServiceObjects.Method DefineGetListItemsMethod()
        {
            var method = new ServiceObjects.Method("GetListItems");

            method.Type = MethodType.List;

            method.MetaData.DisplayName = List.BaseTemplate == 106 ? Resources.label_GetCalendarItems : Resources.label_GetListItems;

            if (SharePointService.Configuration.Dynamic)
            {
                method.AddDynamicParameters();
            }

            // Every field is both a filter input and a returned column.
            foreach (var smoField in SmoSPFields)
            {
                method.InputProperties.Add(smoField.GetProperty());
                method.ReturnProperties.Add(smoField.GetProperty());
            }

            return method;
        }

        /// <summary>
        /// Creation takes every writable field; the new item's ID and link are returned.
        /// </summary>
        ServiceObjects.Method DefineCreateListItemMethod(string displayName)
        {
            var method = new ServiceObjects.Method("CreateListItem");

            method.Type = MethodType.Create;

            method.MetaData.DisplayName = displayName;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Read-only fields are left out of the inputs, and fields the list marks required
            // become required properties.
            foreach (var smoField in SmoSPFields.Where(field => !field.ReadOnly))
            {
                method.InputProperties.Add(smoField.GetProperty());

                if (smoField.Required)
                    method.Validation.RequiredProperties.Add(smoField.GetProperty());
            }

            AddIdAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// An update is keyed by ID (BdcIdentity on template 600) and takes every writable field.
        /// </summary>
        ServiceObjects.Method DefineUpdateListItemMethod(string displayName)
        {
            var method = new ServiceObjects.Method("UpdateListItem");

            method.Type = MethodType.Update;

            method.MetaData.DisplayName = displayName;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            string identifierName = List.BaseTemplate.Equals(600) ? "BdcIdentity" : "ID";
            var identifer = SmoSPFields.First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(identifer.GetProperty());
            method.InputProperties.Add(identifer.GetProperty());

            // The key is excluded here so that it is not added twice as an input.
            foreach (var smoField in SmoSPFields.Where(field => !field.ReadOnly && !field.InternalName.Equals(identifierName)))
                method.InputProperties.Add(smoField.GetProperty());

            return method;
        }

        /// <summary>
        /// Approval takes the item ID, the moderation status (a ContentApprovalTypes name) and a
        /// comment, which ExecuteApproveContent reads.
        /// </summary>
        ServiceObjects.Method DefineApproveContentMethod()
        {
            var method = new ServiceObjects.Method("ApproveContent");

            method.Type = MethodType.Execute;

            method.MetaData.DisplayName = Resources.label_ApproveContent;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Only _ModerationComments is optional; ID and _ModerationStatus are required.
            foreach (var name in new[] { "ID", "_ModerationStatus", "_ModerationComments" })
            {
                var smoField = SmoSPFields.First(field => field.InternalName.Equals(name));
                method.InputProperties.Add(smoField.GetProperty());
                if (!name.Equals("_ModerationComments"))
                    method.Validation.RequiredProperties.Add(smoField.GetProperty());
            }

            return method;
        }

        ServiceObjects.Method DefineDeleteListItemMethod()
        {
            switch (List.BaseTemplate)
            {
                case 106:
                    return DefineDeleteListItemMethod(Resources.label_DeleteCalendarItem);

                default:
                    return DefineDeleteListItemMethod(Resources.label_DeleteListItem);
            }
        }

        ServiceObjects.Method DefineDeleteListItemMethod(string displayName)
        {
            var method = new ServiceObjects.Method("DeleteListItem");

            method.Type = MethodType.Delete;

            method.MetaData.DisplayName = displayName;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            string identifierName = "ID";

            if (List.BaseTemplate.Equals(600)) identifierName = "BdcIdentity";

            var identifer = SmoSPFields
                .First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(identifer.GetProperty());

            // Add as an input property as well.
            method.InputProperties.Add(identifer.GetProperty());

            // The ignore-missing-item input is added as optional; it is not among the required
            // properties.
            Property ignoreMissingItem = ServiceObjectHelper.IgnoreMissingItemProp(Resources.label_IgnoreMissingItem);

            method.InputProperties.Add(ignoreMissingItem);

            return method;
        }

        ServiceObjects.Method DefineRecycleListItemMethod()
        {
            switch (List.BaseTemplate)
            {
                case 106:
                    return DefineRecycleListItemMethod(Resources.label_RecycleCalendarItem);

                default:
                    return DefineRecycleListItemMethod(Resources.label_RecycleListItem);
            }
        }

        ServiceObjects.Method DefineRecycleListItemMethod(string displayName)
        {
            var method = new ServiceObjects.Method("RecycleListItem");

            method.Type = MethodType.Execute;

            method.MetaData.DisplayName = displayName;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            string identifierName = "ID";

            if (this.List.BaseTemplate.Equals(600)) identifierName = "BdcIdentity";

            var identifer = SmoSPFields
                .First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(identifer.GetProperty());

            // Add as an input property as well.
            method.InputProperties.Add(identifer.GetProperty());

            Property ignoreMissingItem = ServiceObjectHelper.IgnoreMissingItemProp(Resources.label_IgnoreMissingItem);
            method.InputProperties.Add(ignoreMissingItem);

            // The recycle bin id is a return property. ExecuteRecycleListItem fills its column
            // with the Guid the plan returns, and RestoreListItem takes that id as its required
            // input.
            Property recycleBinGuid = ServiceObjectHelper.RecycleBinGuidProp(Resources.label_RecycleBinGuid);
            method.ReturnProperties.Add(recycleBinGuid);

            return method;
        }

        ServiceObjects.Method DefineRestoreListItemMethod()
        {
            var method = new ServiceObjects.Method("RestoreListItem");

            method.Type = MethodType.Execute;

            switch (List.BaseTemplate)
            {
                case 106:
                    method.MetaData.DisplayName = Resources.label_RestoreRecycleBinCalendarItem;
                    break;

                default:
                    method.MetaData.DisplayName = Resources.label_RestoreRecycleBinListItem;
                    break;
            }

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Restore takes no item key; the recycle bin id is its only input and is required.
            method.InputProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(Resources.label_RecycleBinGuid));
            method.Validation.RequiredProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(Resources.label_RecycleBinGuid));

            return method;
        }

        ServiceObjects.Method DefineCopyListItemMethod()
        {
            var method = new ServiceObjects.Method("CopyListItem");

            method.Type = MethodType.Execute;

            switch (List.BaseTemplate)
            {
                case 106:
                    method.MetaData.DisplayName = Resources.label_CopyCalendarItem;
                    break;

                default:
                    method.MetaData.DisplayName = Resources.label_CopyListItem;
                    break;
            }

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Destination site and list are made required below, while the destination folder
            // stays optional.
            var destinationSiteUrl = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destinationListTitle = ServiceObjectHelper.DestinationListTitleProp(Resources.DestinationList);
            var destinationFolder = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);

            method.InputProperties.Add(destinationSiteUrl);
            method.InputProperties.Add(destinationListTitle);
            method.InputProperties.Add(destinationFolder);

            string identifierName = "ID";

            if (this.List.BaseTemplate.Equals(600)) identifierName = "BdcIdentity";

            var identifer = SmoSPFields
                .First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(identifer.GetProperty());

            // Add as an input property as well.
            method.InputProperties.Add(identifer.GetProperty());

            method.Validation.RequiredProperties.Add(destinationSiteUrl);
            method.Validation.RequiredProperties.Add(destinationListTitle);

            AddIdAndLinkReturnProperties(method);

            return method;
        }

        ServiceObjects.Method DefineCopyListItemFromMethod()
        {
            var method = new ServiceObjects.Method("CopyListItemFrom");

            method.Type = MethodType.Execute;

            switch (List.BaseTemplate)
            {
                case 106:
                    method.MetaData.DisplayName = Resources.label_CopyCalendarItemFrom;
                    break;

                default:
                    method.MetaData.DisplayName = Resources.label_CopyListItemFrom;
                    break;
            }

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // The From variants name a source site and list instead, both required, and also
            // accept the list's Folder field as an optional input.
            var sourceSiteUrl = ServiceObjectHelper.SourceSiteUrlProp(Resources.SourceSiteUrl);
            var sourceListTitle = ServiceObjectHelper.SourceListTitleProp(Resources.SourceList);

            method.InputProperties.Add(sourceSiteUrl);
            method.InputProperties.Add(sourceListTitle);

            string identifierName = "ID";

            if (this.List.BaseTemplate.Equals(600)) identifierName = "BdcIdentity";

            var identifer = SmoSPFields
                .First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(identifer.GetProperty());

            // Add as an input property as well.
            method.InputProperties.Add(identifer.GetProperty());

            method.Validation.RequiredProperties.Add(sourceSiteUrl);
            method.Validation.RequiredProperties.Add(sourceListTitle);

            var folderPath = SmoSPFields.First(field => field.InternalName.Equals("Folder"));

            method.InputProperties.Add(folderPath.GetProperty());

            AddIdAndLinkReturnProperties(method);

            return method;
        }

        ServiceObjects.Method DefineMoveListItemMethod()
        {
            var method = new ServiceObjects.Method("MoveListItem");

            method.Type = MethodType.Execute;

            switch (List.BaseTemplate)
            {
                case 106:
                    method.MetaData.DisplayName = Resources.label_MoveCalendarItem;
                    break;

                default:
                    method.MetaData.DisplayName = Resources.label_MoveListItem;
                    break;
            }

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            var destinationSiteUrl = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destinationListTitle = ServiceObjectHelper.DestinationListTitleProp(Resources.DestinationList);
            var destinationFolder = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);

            method.InputProperties.Add(destinationSiteUrl);
            method.InputProperties.Add(destinationListTitle);
            method.InputProperties.Add(destinationFolder);

            string identifierName = "ID";

            if (this.List.BaseTemplate.Equals(600)) identifierName = "BdcIdentity";

            var identifer = SmoSPFields
                .First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(identifer.GetProperty());

            // Add as an input property as well.
            method.InputProperties.Add(identifer.GetProperty());

            method.Validation.RequiredProperties.Add(destinationSiteUrl);
            method.Validation.RequiredProperties.Add(destinationListTitle);

            AddIdAndLinkReturnProperties(method);

            return method;
        }

        ServiceObjects.Method DefineMoveListItemFromMethod()
        {
            var method = new ServiceObjects.Method("MoveListItemFrom");

            method.Type = MethodType.Execute;

            switch (List.BaseTemplate)
            {
                case 106:
                    method.MetaData.DisplayName = Resources.label_MoveCalendarItemFrom;
                    break;

                default:
                    method.MetaData.DisplayName = Resources.label_MoveListItemFrom;
                    break;
            }

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            var sourceSiteUrl = ServiceObjectHelper.SourceSiteUrlProp(Resources.SourceSiteUrl);
            var sourceListTitle = ServiceObjectHelper.SourceListTitleProp(Resources.SourceList);

            method.InputProperties.Add(sourceSiteUrl);
            method.InputProperties.Add(sourceListTitle);

            string identifierName = "ID";

            if (this.List.BaseTemplate.Equals(600)) identifierName = "BdcIdentity";

            var identifer = SmoSPFields
                .First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(identifer.GetProperty());

            // Add as an input property as well.
            method.InputProperties.Add(identifer.GetProperty());

            method.Validation.RequiredProperties.Add(sourceSiteUrl);
            method.Validation.RequiredProperties.Add(sourceListTitle);

            var folderPath = SmoSPFields.First(field => field.InternalName.Equals("Folder"));

            method.InputProperties.Add(folderPath.GetProperty());

            AddIdAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// A read with no inputs that returns one time zone column, which
        /// ExecuteGetSharePointTimeZone fills.
        /// </summary>
        ServiceObjects.Method DefineGetSharePointTimeZone()
        {
            var method = new ServiceObjects.Method("GetSharePointTimeZone");

            method.Type = MethodType.Read;

            method.MetaData.DisplayName = Resources.label_GetSharePointTimeZone;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            Property timeZone = ServiceObjectHelper.SharePointTimeZone(Resources.label_SharePointTimeZone);

            method.ReturnProperties.Add(timeZone);

            return method;
        }

        ServiceObjects.Method DefineAddGroupOrUserPermissionToListItemById()
        {
            var method = new ServiceObjects.Method("AddGroupOrUserPermissionToListItemById");
            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_AddUserOrGroupPermissionToListItemtById;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Permission methods key on ID even on template 600, unlike update, delete, recycle
            // and copy/move. Permission level is required, while the user or group input is
            // optional.
            Property identifier = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();
            Property userOrGroup = ServiceObjectHelper.UserOrGroup(Resources.label_UserAndOrGroup);
            Property permissionLevel = ServiceObjectHelper.PermissionLevel(Resources.label_PermissionLevel);

            method.Validation.RequiredProperties.Add(identifier);
            method.Validation.RequiredProperties.Add(permissionLevel);

            method.InputProperties.Add(identifier);
            method.InputProperties.Add(userOrGroup);
            method.InputProperties.Add(permissionLevel);

            return method;
        }

        ServiceObjects.Method DefineRemoveGroupOrUserPermissionFromListItemById()
        {
            var method = new ServiceObjects.Method("RemoveGroupOrUserPermissionFromListItemById");
            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_RemoveGroupOrUserPermissionFromListItemById;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Removal requires only ID; the user or group input stays optional.
            Property identifier = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();
            Property userOrGroup = ServiceObjectHelper.UserOrGroup(Resources.label_UserAndOrGroup);

            method.Validation.RequiredProperties.Add(identifier);

            method.InputProperties.Add(identifier);
            method.InputProperties.Add(userOrGroup);

            return method;
        }

        ServiceObjects.Method DefineStopInheritingPermissionOnListItemById()
        {
            var method = new ServiceObjects.Method("StopInheritingPermissionOnListItemById");
            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_StopInheritingPermissionOnListItemById;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Stopping inheritance needs only the item ID.
            Property identifier = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();

            method.Validation.RequiredProperties.Add(identifier);

            method.InputProperties.Add(identifier);

            return method;
        }

        ServiceObjects.Method DefineDeleteUniquePermissionFromListItemById()
        {
            var method = new ServiceObjects.Method("DeleteUniquePermissionFromListItemById");
            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_DeleteUniquePermissionFromListItemById;

            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            Property identifier = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID")).GetProperty();

            // Both must be set as input and required properties.
            method.Validation.RequiredProperties.Add(identifier);
            method.InputProperties.Add(identifier);

            return method;
        }
        #endregion

        #region ExecuteServiceObjectMethod(s)

        /// <summary>
        /// A null plan result gives the ID/link table built from a null item. Otherwise the created
        /// item's ID and link are built against the context's site URL.
        /// </summary>
        private DataTable ExecuteCreateListItem()
        {
            // Each plan-driven routine runs OperationContext.ExecutionPlan through a
            // TransientPlanExecutor and reads no method inputs itself; what is done comes from the
            // plan.
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spResult = clientCommands.ExecutePlan();

            if (spResult == null)
            {
                return BuildIdAndLinkToItemResultTable(null);
            }

            return (spResult.Value as ListItem).BuildIdAndLinkToItemResultTable(OperationContext.Context.ClientContext.GetContextSiteUrl());
        }

        /// <summary>
        /// Runs the listing plan, then copies the total record count from the plan data to the
        /// service assembly. It also turns on IncludeTotalRecordCount, so the count is sent along
        /// with the rows.
        /// </summary>
        private DataTable ExecuteGetListItems()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            IList<ListItem> listItems = clientCommands.ExecutePlan().Value as IList<ListItem>;

            // PlanData is dynamic, so TotalRecordCount is bound at run time; a plan data object
            // without it throws RuntimeBinderException.
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            int totalRecordCount = planData.TotalRecordCount;

            OperationContext.ServiceAssemblyBase.TotalRecordCount = totalRecordCount;
            OperationContext.ServiceAssemblyBase.ServicePackage.IncludeTotalRecordCount = true;

            return BuildReturnResultTable(listItems, OperationContext);
        }

        private DataTable ExecuteGetListItemsByView()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            IList<ListItem> listItems = clientCommands.ExecutePlan().Value as IList<ListItem>;

            return BuildDynamicResultTable(listItems, OperationContext);
        }

        /// <summary>
        /// Reads items as raw REST dictionaries rather than ListItem objects and parses them into
        /// runtime fields.
        /// </summary>
        private DataTable ExecuteGetListItemsWithoutLookupValues()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            List<Dictionary<string, object>> data = (List<Dictionary<string, object>>)clientCommands.ExecutePlan().Value;

            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            planData.SiteCollectionUrl = SharePointService.Configuration.SiteUrl;

            // Must get the RelativeSiteUrl from plan context, which has been through the correct url selection conditional.  DO NOT get this from Configuration object above.
            string relativeUrl = planData.RelativeSiteUrl;

            // We are pulling the return properties from plan data to reduce the number of HTTP calls we make per operation.
            // If out of the box plan creation code changes how return proeprties are stored on plan data, we will need to reflect
            // this change as well.
            IList<Property> returnProperties = planData.ReturnProperties;

            List<List<RuntimeField>> results = RuntimeHelper.ParseRuntimeFieldsFromMultiRESTResult(data, relativeUrl, returnProperties);

            // RemoveFolderResults drops folder rows from the listing. The single-item variant
            // further down keeps whatever the plan returns.
            return BuildRESTResultTable(results, OperationContext).RemoveFolderResults();
        }

        /// <summary>
        /// Returns one row per item whose lookup column holds a non-empty value. Example: items {ID
        /// 1, Title "A"} and {ID 2, Title ""} with LinkTitleNoMenu requested give one row, "1" with
        /// "A".
        /// </summary>
        private DataTable ExecuteGetListItemsForLookup()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            IList<ListItem> listItems = clientCommands.ExecutePlan().Value as IList<ListItem>;

            string lookupPropName = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.LookupDisplayColumn.Name,
                                                                  OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());

            // LinkTitleNoMenu, matched ignoring case, is read from the Title field instead.
            if (StringComparer.OrdinalIgnoreCase.Equals(lookupPropName, "LinkTitleNoMenu")) lookupPropName = "Title";

            var dataTable = OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties().InstantiateNewResultTableForReturnProperties();

            foreach (var item in listItems)
            {
                if (item[lookupPropName] != null && !String.IsNullOrEmpty(item[lookupPropName].ToString()))
                {
                    var row = dataTable.NewRow();
                    // ID is stored in its string form.
                    row["ID"] = item["ID"].ToString();
                    // The value goes into the method's last return property, which
                    // DefineGetListItemsForLookupMethod makes the display column.
                    AddFieldValue(row,
                        OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties().LastOrDefault(),
                        item, false, lookupPropName);
                    dataTable.Rows.Add(row);
                }
            }

            return dataTable;
        }

        private DataTable ExecuteGetListItemByTitle()
        {
            return ExecuteGetListItemBySingleIdentifier();
        }

        private DataTable ExecuteGetListItemByTitleWithoutLookupValues()
        {
            return ExecuteGetListItemBySingleFieldWithoutLookupValues();
        }

        /// <summary>
        /// Shared by the by-ID, by-title and by-name reads without lookup values. It runs the plan
        /// and parses its REST dictionaries as the listing routine does, but does not remove folder
        /// rows.
        /// </summary>
        private DataTable ExecuteGetListItemBySingleFieldWithoutLookupValues()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            SPClientCommandResult spResult = clientCommands.ExecutePlan();

            // Returns empty resultset if both required query properties were left empty.
            if (spResult == null)
            {
                return BuildReturnResultTable(new List<ListItem>(), OperationContext);
            }

            List<Dictionary<string, object>> data = (List<Dictionary<string, object>>)spResult.Value;


            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            planData.SiteCollectionUrl = SharePointService.Configuration.SiteUrl;

            // Must get the RelativeSiteUrl from plan context, which has been through the correct url selection conditional.  DO NOT get this from Configuration object above.
            string relativeUrl = planData.RelativeSiteUrl;

            // We are pulling the return properties from plan data to reduce the number of HTTP calls we make per operation.
            // If out of the box plan creation code changes how return proeprties are stored on plan data, we will need to reflect
            // this change as well.
            IList<Property> returnProperties = planData.ReturnProperties;

            List<List<RuntimeField>> results = RuntimeHelper.ParseRuntimeFieldsFromMultiRESTResult(data, relativeUrl, returnProperties);

            return BuildRESTResultTable(results, OperationContext);
        }

        private DataTable ExecuteGetListItemByName()
        {
            return ExecuteGetListItemBySingleIdentifier();
        }

        private DataTable ExecuteGetListItemByNameWithoutLookupValues()
        {
            return ExecuteGetListItemBySingleFieldWithoutLookupValues();
        }

        private DataTable ExecuteGetListItemById()
        {
            return ExecuteGetListItemBySingleIdentifier();
        }

        private DataTable ExecuteGetListItemByIdWithoutLookupValues()
        {
            return ExecuteGetListItemBySingleFieldWithoutLookupValues();
        }

        /// <summary>
        /// Shared by the by-ID, by-title and by-name reads. It runs the plan and returns one row
        /// for the item found.
        /// </summary>
        private DataTable ExecuteGetListItemBySingleIdentifier()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            SPClientCommandResult spResult = clientCommands.ExecutePlan();

            // Returns empty resultset if both required query properties were left empty.
            if (spResult == null)
            {
                return BuildReturnResultTable(new List<ListItem>(), OperationContext);
            }

            ListItem listItem = spResult.Value as ListItem;

            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            // List is replaced with the list the plan resolved before the table is built. Later
            // uses of List on this object see that list too.
            List = planData.List;

            return BuildReturnResultTable(new List<ListItem>() { listItem }, OperationContext);
        }

        /// <summary>
        /// Builds ID and display-value pairs for a lookup field from a JSON string returned by the
        /// plan.
        /// </summary>
        private DataTable ExecuteRenderListFormDataForLookupMethod()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            SPClientCommandResult spResult = clientCommands.ExecutePlan();

            // Returns empty resultset if both required query properties were left empty.
            if (spResult == null)
            {
                return BuildReturnResultTable(new List<ListItem>(), OperationContext);
            }

            var jsonData = spResult.Value as string;
            
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            var lookupField = new DataTable();
            lookupField.Locale = CultureInfo.InvariantCulture;
            lookupField.Columns.Add(PropertyDefinitions.Id.Name);
            lookupField.Columns.Add(PropertyDefinitions.LookupDisplayColumnValue.Name);

            // First tries d.RenderListFormData, itself a JSON string. JObject.Parse throws on
            // invalid JSON or a non-object root, and that exception reaches ExecuteObject.
            var jsonRenderData = JObject.Parse(jsonData)?.SelectToken("d.RenderListFormData")?.ToString();

            if (!string.IsNullOrWhiteSpace(jsonRenderData))
            {
                // The field name comes from plan data; for example, FieldName "Customer" selects
                // ListSchema.Customer.Choices. Each choice's LookupId and LookupValue fill one
                // row.
                var renderListFormDataChoices = JObject.Parse(jsonRenderData)?.SelectToken("ListSchema." + planData?.FieldName + ".Choices");
                if (renderListFormDataChoices != null)
                {
                    foreach (var lookupVal in renderListFormDataChoices)
                    {
                        var row = lookupField.NewRow();
                        row[PropertyDefinitions.Id.Name] = lookupVal["LookupId"];
                        row[PropertyDefinitions.LookupDisplayColumnValue.Name] = lookupVal["LookupValue"];
                        lookupField.Rows.Add(row);
                    }
                }
            }
            else
            {
                // Without the nested render data, the choices are read from the top level of the
                // same JSON. If neither is present, the table has its two columns but no rows.
                var choices = JObject.Parse(jsonData)?.SelectToken("Choices");
                if (choices != null)
                {
                    foreach (var lookupVal in choices)
                    {
                        var row = lookupField.NewRow();
                        row[PropertyDefinitions.Id.Name] = lookupVal["LookupId"];
                        row[PropertyDefinitions.LookupDisplayColumnValue.Name] = lookupVal["LookupValue"];
                        lookupField.Rows.Add(row);
                    }
                }

            }
            return lookupField;
        }

        /// <summary>
        /// Runs the delete plan; its result is not read.
        /// </summary>
        private void ExecuteDeleteListItem()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spResult = clientCommands.ExecutePlan();
        }

        /// <summary>
        /// Builds the ID and link of the updated item against the context's site URL.
        /// </summary>
        private DataTable ExecuteUpdateListItem()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spResult = clientCommands.ExecutePlan();

            return (spResult.Value as ListItem).BuildIdAndLinkToItemResultTable(OperationContext.Context.ClientContext.GetContextSiteUrl());
        }

        /// <summary>
        /// The item the plan returns, or null when its value is not a ListItem, is turned into the
        /// ID/link table.
        /// </summary>
        private DataTable ExecuteMoveOrCopyOperation()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            var item = clientCommands.ExecutePlan().Value as ListItem;
            return BuildIdAndLinkToItemResultTable(item);
        }

        /// <summary>
        /// The plan's value is parsed as a Guid from its string form, and Guid.Parse throws
        /// FormatException for any other text.
        /// </summary>
        private DataTable ExecuteRecycleListItem()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            var result = Guid.Parse(clientCommands.ExecutePlan().Value.ToString());
            DataTable dataTable = new DataTable { Locale = CultureInfo.InvariantCulture };

            // When the Guid equals new Guid(), a table with no columns or rows is returned;
            // otherwise one row holds the recycle bin id.
            if (result.Equals(new Guid()))
            {
                return dataTable;
            }

            dataTable.Columns.Add(PropertyDefinitions.RecycleBinItemId.Name);

            DataRow dataRow = dataTable.NewRow();

            dataRow[PropertyDefinitions.RecycleBinItemId.Name] = result;

            dataTable.Rows.Add(dataRow);

            return dataTable;
        }

        private void ExecuteRestoreListItem()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spResult = clientCommands.ExecutePlan();
        }

        /// <summary>
        /// Runs the plan, then writes the .NET time zone id from SharePointRegionalSettings into
        /// the single SharePoint_TimeZone column.
        /// </summary>
        private DataTable ExecuteGetSharePointTimeZone()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spResult = clientCommands.ExecutePlan();

            using (DataTable dataTable = RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties()))
            {
                dataTable.Locale = CultureInfo.InvariantCulture;
                DataRow dataRow = dataTable.NewRow();

                dataRow["SharePoint_TimeZone"] = SharePointRegionalSettings.SharePointTimeZoneInfo.DotNetTimeZoneId;

                dataTable.Rows.Add(dataRow);

                return dataTable;
            }
        }

        private void ExecuteVoidOperation()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spResult = clientCommands.ExecutePlan();
        }
        #endregion

        #region ListBase+ ListItemBase Execution methods.

        /// <summary>
        /// The version, restore-version, approval, field-metadata, copy-folder and move-folder
        /// wrappers resolve List and ContentType first. They then call the base overload with the
        /// executing method's properties.
        /// </summary>
        DataTable ExecuteGetVersionMethod()
        {
            GetListAndContentTypeFromProperties();

            return ExecuteGetVersionMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties(),
                OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        DataTable ExecuteRenameFolder()
        {
            return RenameFolder();
        }

        private void ExecuteDeleteAllVersionsMethod()
        {
            GetListAndContentTypeFromProperties();

            ExecuteDeleteAllVersionsMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        private void ExecuteDeleteMinorVersionMethod()
        {
            GetListAndContentTypeFromProperties();

            ExecuteDeleteMinorVersionMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Folder deletion, renaming and listing skip GetListAndContentTypeFromProperties and use
        /// List as it stands.
        /// </summary>
        private void ExecuteDeleteFolder()
        {
            ExecuteDeleteFolder(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Runs the versions plan, then builds the table through the base overload given the return
        /// properties.
        /// </summary>
        private DataTable ExecuteGetVersionsMethod()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spResult = clientCommands.ExecutePlan();

            return ExecuteGetVersionsMethod(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetFolders()
        {
            return GetFolders();
        }

        /// <summary>
        /// Field metadata is built for the method held by ListItemOperationContext, so this also
        /// requires that context type.
        /// </summary>
        private DataTable ExecuteGetFieldMetaData()
        {
            GetListAndContentTypeFromProperties();

            return ExecuteGetFieldMetaData(((ListItemOperationContext)OperationContext).Method);
        }

        private void ExecuteRestoreVersionMethod()
        {
            GetListAndContentTypeFromProperties();

            ExecuteRestoreVersionMethod(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        private void ExecuteApproveContent()
        {
            GetListAndContentTypeFromProperties();

            ExecuteApproveContent(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        /// <summary>
        /// Unlike RecycleListItem, the plan's value is unboxed straight to Guid, so it must be a
        /// boxed Guid or InvalidCastException is thrown. A row is always written.
        /// </summary>
        private DataTable ExecuteRecycleFolder()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);

            var result = (Guid)clientCommands.ExecutePlan().Value;
            using (DataTable dataTable = new DataTable { Locale = CultureInfo.InvariantCulture })
            {
                dataTable.Columns.Add(PropertyDefinitions.RecycleBinItemId.Name);

                DataRow dataRow = dataTable.NewRow();

                dataRow[PropertyDefinitions.RecycleBinItemId.Name] = result;

                dataTable.Rows.Add(dataRow);

                return dataTable;
            }
        }

        private void ExecuteRestoreFolder()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spResult = clientCommands.ExecutePlan();
        }

        public DataTable ExecuteCopyFolder()
        {
            GetListAndContentTypeFromProperties();

            return ExecuteCopyFolder(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }

        public DataTable ExecuteMoveFolder()
        {
            GetListAndContentTypeFromProperties();

            return ExecuteMoveFolder(
                OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
        }
        #endregion

        /// <summary>
        /// Brings List and ContentType in line with the current call, then queues the web's URLs
        /// for loading.
        /// </summary>
        private void GetListAndContentTypeFromProperties()
        {
            Guid listId = RuntimeHelper.GetDynamicParameterListId(OperationContext, true);

            // We got the list id from a dynamic parameter expression or custom action. We need to get the list
            if (listId != Guid.Empty)
            {
                List = new ListFunctions(Context).GetListById(listId);
            }

            // We got a content type: Get it
            var contentTypeId = OperationContext.ServiceAssemblyBase.GetServiceProperties().GetServicePropertyValue(PropertyDefinitions.ContentTypeId.Name);
            // The content type is looked up in List. The list id must therefore be resolved before
            // this step, or the content type would come from the previous list.
            if (!string.IsNullOrEmpty(contentTypeId))
            {
                var functions = new ContentTypeFunctions(Context);
                ContentType = functions.GetContentTypeById(List, contentTypeId);
            }

            // Load registers the web's Url and ServerRelativeUrl for retrieval; nothing is fetched
            // by this call itself.
            Context.ClientContext.Load(Context.ClientContext.Web, w => w.Url, w => w.ServerRelativeUrl);
        }

        /// <summary>
        /// Lists each role assignment as the member's title and its permission level names joined
        /// with commas. Example: a group bound to Read and Edit gives one row holding that group's
        /// title and "Read,Edit".
        /// </summary>
        private DataTable ExecuteGetPermissionsMethod()
        {
            var clientCommands = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            SPClientCommandResult spResult = clientCommands.ExecutePlan();

            DataTable dataTable = new DataTable("ResultSet");

            DataColumn dataColumn = new DataColumn("K2_Int_UserAndOrGroupDisplay");
            dataTable.Columns.Add(dataColumn);
            dataColumn = new DataColumn("K2_Int_PermissionLevelDisplay");
            dataTable.Columns.Add(dataColumn);

            RoleAssignmentCollection roles = spResult.Value as RoleAssignmentCollection;

            foreach (RoleAssignment role in roles)
            {
                var member = role.Member;
                var definition = role.RoleDefinitionBindings;

                var row = dataTable.NewRow();

                var definitionBuilder = new StringBuilder();
                // Every name but the last gets a trailing comma, then the last is appended alone,
                // so the string never ends in a comma.
                for (var i = 0; i < definition.Count - 1; i++)
                {
                    var def = definition[i];
                    definitionBuilder.Append(def.Name);
                    definitionBuilder.Append(',');
                }

                definitionBuilder.Append(definition[definition.Count - 1].Name);

                row["K2_Int_UserAndOrGroupDisplay"] = member.Title;
                row["K2_Int_PermissionLevelDisplay"] = definitionBuilder.ToString();

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        private DataTable ExecuteGetPermissionsOnFolder()
        {
            return GetPermissionsOnFolder();
        }
    }
}
