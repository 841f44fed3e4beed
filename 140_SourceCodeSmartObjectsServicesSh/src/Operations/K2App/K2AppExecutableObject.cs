/*
 * Runs the app-level broker methods of a SharePoint service as an executable object and returns
 * each result as a DataTable. ExecuteObject picks a handler first by the method's type (List,
 * Execute or Read) and then by the method's name. Most handlers run the operation's execution plan
 * through TransientPlanExecutor and turn the plan's result value or its PlanData into rows. A few
 * call SmartObjects on the host server or build service object XML from a list description. Every
 * handler reads the one OperationContext given at construction, and ExecuteObject disposes that
 * context's SharePoint context when the call ends.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.K2Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System;
using static SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper;
using static SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers.ConfigHelper;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using static SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Plans.ReadCommands;
using static SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.PropertyRetrievals;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.ExceptionHandlers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Collections;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App
{
    using MethodType = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType;
    using K2ApplicationMethod = SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.K2ApplicationMethod;
    using GroupMethod = SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.GroupMethod;
    using FieldInternalName = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.FieldInternalName;
    using KnownFieldTypes = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants.TypeAsString;
    /// <summary>
    /// Custom executable object for the app operations.
    /// </summary>
    public partial class K2AppExecutableObject : IExecutableObject
    {
        /// <summary>
        /// Holds everything a handler needs: the broker method being run, its execution plan and
        /// plan data, the SharePoint context and the service assembly with its input and return
        /// properties. It is shared by all handlers and must be set before ExecuteObject is called.
        /// </summary>
        public IOperationContext OperationContext { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="K2AppExecutableObject"/> class.
        /// </summary>
        /// <param name="operationContext">The operation context.</param>
        public K2AppExecutableObject(IOperationContext operationContext) { OperationContext = operationContext; }

        #region -- Scope : Data Execution --

        /// <summary>
        /// Executes the object in the context allocated to live in the service discovery.
        /// </summary>
        /// <returns>System.Data.DataTable.</returns>
        /// <exception cref="ArgumentException">error: Execution context not instantiated </exception>
        public DataTable ExecuteObject()
        {
            // This check sits outside the try block on purpose. If it were inside, the finally
            // block would dereference the null context and throw NullReferenceException, hiding
            // the ArgumentException raised here.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            try
            {
                // Dispatches on the method type. Create and Update are not routed anywhere useful,
                // Delete runs its handler and then falls through to the null return, and a type
                // with no case also returns null.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Create:
                        return CallCreateMethod();
                    case MethodType.Read:
                        return CallReadMethod();
                    case MethodType.Update:
                        return CallUpdateMethod();
                    case MethodType.Delete:
                        CallDeleteMethod();
                        break;
                    case MethodType.List:
                        return CallListMethod();
                    case MethodType.Execute:
                        return CallExecuteMethod();
                }
                return null;
            }
            catch (Exception exception)
            {
                // Adds the broker method name to the exception's Data dictionary so that code
                // further up can report which method failed. The bare throw that follows keeps the
                // original stack trace.
                var brokerMethodName = OperationContext.Method.Name;
                exception.Data.Add("Broker Method", brokerMethodName);
                throw;
            }
            finally
            {
                // Runs after every outcome, whether a table was returned or an exception was
                // rethrown, so the SharePoint context is released exactly once per call. Any later
                // call on the same instance would work with a context that has already been
                // disposed.
                OperationContext.Context.Dispose();
            }
        }

        private DataTable CallListMethod()
        {
            // The default table is returned unchanged when the method name matches no case, so an
            // unknown List method gives an empty, column-less table rather than null.
            var resultTable = new DataTable("ResultsTable");
            // Each case replaces the default table with the one its handler builds. The case
            // labels are the constant method names defined in K2ApplicationMethod.
            switch (OperationContext.Method.Name)
            {
                case K2ApplicationMethod.GetListRelationshipsForRefresh:
                    resultTable = ExecuteGetListRelationshipsForRefresh();
                    break;
                case K2ApplicationMethod.GetK2FQNForSharePointUsers:
                    resultTable = ExecuteGetK2FQNForSharePointUsers();
                    break;
                case K2ApplicationMethod.GetK2FQNForSharePointGroups:
                    resultTable = ExecuteGetK2FQNForSharePointGroups();
                    break;
                case K2ApplicationMethod.GetK2EmailsForSharePointGroupMembers:
                    resultTable = ExecuteGetK2EmailsForSharePointGroupMembers();
                    break;
                case K2ApplicationMethod.GetK2EmailsForSharePointUsers:
                    resultTable = ExecuteGetK2EmailsForSharePointUsers();
                    break;
                case K2ApplicationMethod.GetUnsupportedFieldsByListId:
                    resultTable = ExecuteGetListUnsupportedFieldsByIdMethod();
                    break;
                case K2ApplicationMethod.GetUnsupportedContentTypesByListId:
                    resultTable = ExecuteGetListUnuspportedContentTypesByIdMethod();
                    break;
                case K2ApplicationMethod.GetContentTypesWithInvalidInputs:
                    resultTable = ExecuteGetContentTypesWithInvalidInputs();
                    break;
                case K2ApplicationMethod.AddSiteCollRibbonUserCustomActions:
                    resultTable = ExecuteAddSiteCollRibbonUserCustomActionsMethod();
                    break;
                case K2ApplicationMethod.GetK2TrackingSettings:
                    resultTable = ExecuteGetK2TrackingSettingsMethod();
                    break;
                case K2ApplicationMethod.GetK2TrackingSettingsForK2Server:
                    resultTable = ExecuteGetK2TrackingSettingsForK2ServerMethod();
                    break;
                case K2ApplicationMethod.GetK2ServerTrackingSettings:
                    resultTable = ExecuteGetK2ServerTrackingSettingsMethod();
                    break;
                default:
                    break;
            }
            return resultTable;
        }

        private DataTable CallExecuteMethod()
        {
            // Several Execute handlers only run their plan for its side effects and return
            // nothing, so for those methods the caller receives this empty ResultsTable.
            DataTable resultTable = new DataTable("ResultsTable");
            switch (OperationContext.Method.Name)
            {
                case K2ApplicationMethod.ManageVelvaDexettings:
                    ExecuteManageVelvaDexettings();
                    break;
                case K2ApplicationMethod.SetListFormsUrl:
                    ExecuteSetListFormsUrl();
                    break;
                case K2ApplicationMethod.SetListFormsUrlFromXml:
                    ExecuteSetListFormsUrlFromXml();
                    break;
                case K2ApplicationMethod.ResetListFormsUrl:
                    ExecuteResetListFormsUrl();
                    break;
                case K2ApplicationMethod.ManageK2ApplicationForms:
                    resultTable = ExecuteManageK2ApplicationForms();
                    break;
                case K2ApplicationMethod.RemoveApp:
                    ExecuteRemoveApp();
                    break;
                case K2ApplicationMethod.GetListFormsUrl:
                    // GetListFormsUrl returns straight out of the switch. The other cases assign
                    // resultTable and break.
                    return ExecuteGetListFormsUrl();
                case K2ApplicationMethod.AddWebRibbonUserCustomActions:
                    resultTable = ExecuteAddWebRibbonUserCustomActionsMethod();
                    break;
                case K2ApplicationMethod.DeactivateSiteCollection:
                    resultTable = ExecuteDeactivateSiteCollectionMethod();
                    break;
                case K2ApplicationMethod.DeactivateSite:
                    resultTable = ExecuteDeactivateSiteMethod();
                    break;
                case K2ApplicationMethod.UploadK2WebParts:
                    resultTable = ExecuteUploadK2WebPartsMethod();
                    break;
                case K2ApplicationMethod.CreateOrUpdateK2TrackingSetting:
                    resultTable = ExecuteCreateOrUpdateK2TrackingSettingMethod();
                    break;
                case K2ApplicationMethod.RemoveK2TrackingSetting:
                    resultTable = ExecuteRemoveK2TrackingSettingMethod();
                    break;
                case K2ApplicationMethod.CreateOrUpdateK2ServerTrackingSetting:
                    resultTable = ExecuteCreateOrUpdateK2ServerTrackingSettingMethod();
                    break;
                case K2ApplicationMethod.RemoveK2ServerTrackingSetting:
                    resultTable = ExecuteRemoveK2ServerTrackingSettingMethod();
                    break;
            }
            return resultTable;
        }

        private void CallDeleteMethod() { throw new NotImplementedException(); }

        private DataTable CallReadMethod()
        {
            // Unlike the List and Execute dispatchers, an unknown Read method name yields null
            // here rather than an empty table.
            switch (OperationContext.Method.Name)
            {
                case K2ApplicationMethod.GetSmartFormsDetails:
                    return ExecuteGetSmartFormsDetails();
                case K2ApplicationMethod.GetVelvaDexettings:
                    return ExecuteGetVelvaDexettings();
                case K2ApplicationMethod.GetK2SettingsListById:
                    return ExecuteGetK2SettingsListByIdMethod();
                case K2ApplicationMethod.GetSPListServiceObjectXml:
                    return ExecuteGetSPListServiceObjectXml();
                case K2ApplicationMethod.GetSPListSchemaHash:
                    return ExecuteGetSPListSchemaHash();
                case K2ApplicationMethod.GetSmartObjectName:
                    return ExecuteGetSmartObjectName();
                case K2ApplicationMethod.GetSmartObjetMethodsDefinition:
                    return ExecuteGetSmartObjectMethodsDefinition();
                case K2ApplicationMethod.IsFormsGenerationSupported:
                    return ExecuteIsFormsGenerationSupported();
                case K2ApplicationMethod.GetK2ForSharePointFormDetails:
                    return ExecuteGetK2ForSharePointFormDetailsMethod();
                case K2ApplicationMethod.GetFormNamesForCurrentList:
                    return ExecuteGetFormNamesForCurrentList();
                case K2ApplicationMethod.GetK2TrackingSetting:
                    return ExecuteGetK2TrackingSettingMethod();
                case K2ApplicationMethod.GetK2ServerTrackingSetting:
                    return ExecuteGetK2ServerTrackingSettingMethod();
                default:
                    return null;
            }
        }

        private DataTable CallCreateMethod() { throw new NotImplementedException(); }

        private DataTable CallUpdateMethod() { throw new NotImplementedException(); }

        private DataTable ExecuteGetSmartFormsDetails()
        {
            // Runs the plan, which is expected to yield the SharePoint List with its content types
            // and root folder already loaded. Those members are read below without any further
            // query.
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // The "as" cast yields null when the plan returned anything other than a List, and
            // that case ends in the ArgumentNullException at the bottom of the method.
            var list = spCommandResult.Value as List;

            if (list != null)
            {
                // Keeps only the content types that pass the configured-property filter for the
                // running SharePoint version and the validity check. The HashSet holds them for
                // the default lookup that follows.
                var validContentTypes = new HashSet<ContentType>(
                    list.ContentTypes.ToList()
                                     .FilterContentTypesByConfiguredProperties(RuntimeHelper.GetSharePointVersion(OperationContext.Context))
                                     .GetValidContentTypes(false));

                // The first entry of the root folder's content type order is taken as the list's
                // default. It is indexed without a count check, so the order must hold at least
                // one entry.
                var defaultContentTypeIdStrinValue = list.RootFolder.ContentTypeOrder[0].StringValue;
                // Looks for the valid content type whose id matches that default, ignoring case.
                // If the default was filtered out, the first valid content type is used instead,
                // and First throws when none are valid.
                var defaultContentType = validContentTypes.FirstOrDefault(validContentType => validContentType.Id.ToString()
                                                                 .Equals(defaultContentTypeIdStrinValue, StringComparison.OrdinalIgnoreCase)) ??
                                         validContentTypes.First();

                // The single result row describes the list. SharePointServerVersion is typed int
                // because it takes the server version's Major number, and the two flags are typed
                // bool.
                var resultSetDataTable = new DataTable("resultSet")
                {
                    Columns =
                    {
                        {PropertyDefinitions.Title.Name, typeof (string)},
                        {PropertyDefinitions.SharePointServerVersion.Name, typeof (int)},
                        {PropertyDefinitions.ListBaseType.Name, typeof (string)},
                        {PropertyDefinitions.DefaultContentTypeName.Name, typeof (string)},
                        {PropertyDefinitions.ListContentTypeId.Name, typeof (string)},
                        {PropertyDefinitions.ListContentTypesEnabled.Name, typeof (bool)},
                        {PropertyDefinitions.ListAttachmentsEnabled.Name, typeof (bool)},
                        {PropertyDefinitions.EntityTypeName.Name, typeof (string)},
                        {PropertyDefinitions.ListServerRelativeUrl.Name, typeof (string)}
                    }
                };

                var newRow = resultSetDataTable.NewRow();
                newRow[PropertyDefinitions.Title.Name] = list.Title;
                // Only the major part of the server version is kept, so for example a server
                // version 16.0.x reports 16.
                newRow[PropertyDefinitions.SharePointServerVersion.Name] = OperationContext.Context.ClientContext.ServerVersion.Major;
                newRow[PropertyDefinitions.ListBaseType.Name] = list.BaseType.ToString();
                newRow[PropertyDefinitions.DefaultContentTypeName.Name] = defaultContentType.Name;
                newRow[PropertyDefinitions.ListContentTypeId.Name] = defaultContentType.Id.StringValue;
                newRow[PropertyDefinitions.ListContentTypesEnabled.Name] = list.ContentTypesEnabled;
                newRow[PropertyDefinitions.ListAttachmentsEnabled.Name] = list.EnableAttachments;
                newRow[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
                newRow[PropertyDefinitions.ListServerRelativeUrl.Name] = list.RootFolder.ServerRelativeUrl;
                resultSetDataTable.Rows.Add(newRow);

                return resultSetDataTable;
            }
            // Reached only when the plan's value was not a List. The parameter name passed to the
            // exception is "listResult".
            throw new ArgumentNullException("listResult");
        }

        /// <summary>
        /// The plan does all of the work. The result value is not read, so the caller gets the
        /// empty table from CallExecuteMethod.
        /// </summary>
        private void ExecuteManageVelvaDexettings()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
        }

        private DataTable ExecuteGetVelvaDexettings()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // This is a hard cast to the nested K2SettingsList type. A value of another type
            // throws InvalidCastException, and a null value casts fine but fails on the first
            // property read below.
            var settingsList = (SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Plans.ReadCommands.K2SettingsList)(spCommandResult.Value);

            // The table gets one column per settings property and exactly one row.
            var resultSettingsDataTable = BuildVelvaDexettingsTable();
            var newRow = resultSettingsDataTable.NewRow();
            newRow[PropertyDefinitions.SmartFormsRuntimeUrl.Name] = settingsList.SmartFormsRuntimeUrl;
            newRow[PropertyDefinitions.SolutionDesigners.Name] = settingsList.SolutionDesigners;
            newRow[PropertyDefinitions.SolutionParticipants.Name] = settingsList.SolutionParticipants;
            // The two EnvLib field-name settings are written to the SmartFormsDesignerFieldName
            // and SmartFormsRuntimeFieldName columns. The column names differ from the setting
            // names.
            newRow[PropertyDefinitions.SmartFormsDesignerFieldName.Name] = settingsList.EnvLibSFDesignerFieldName;
            newRow[PropertyDefinitions.SmartFormsRuntimeFieldName.Name] = settingsList.EnvLibSFRuntimeFieldName;
            newRow[PropertyDefinitions.ApplicationFullControl.Name] = settingsList.K2ApplicationFullControl;
            newRow[PropertyDefinitions.FormsBaseUrl.Name] = settingsList.K2ApplicationFormsBaseURL;
            newRow[PropertyDefinitions.ApplicationVersion.Name] = settingsList.K2ApplicationVersion;
            newRow[PropertyDefinitions.SiteCollectionAutoActivate.Name] = settingsList.SiteCollAutoActivate;
            resultSettingsDataTable.Rows.Add(newRow);

            return resultSettingsDataTable;
        }

        private DataTable ExecuteGetK2SettingsListByIdMethod()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            var list = spCommandResult.Value as List;

            // The columns come from the executing method's declared return properties. Every
            // column assigned below must be among them, or the DataRow indexer throws.
            var resultSettingsDataTable = RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            var newRow = resultSettingsDataTable.NewRow();
            newRow[PropertyDefinitions.GuidId.Name] = list.Id.ToString();
            newRow[PropertyDefinitions.Title.Name] = list.Title;
            newRow[PropertyDefinitions.ParentWebTitle.Name] = list.ParentWeb.Title;
            newRow[PropertyDefinitions.RootFolderName.Name] = list.RootFolder.Name;
            // The BaseType enum is stored as is, not as a string. How it appears in the output
            // depends on the type of the column created from the return property.
            newRow[PropertyDefinitions.ListBaseType.Name] = list.BaseType;
            resultSettingsDataTable.Rows.Add(newRow);

            return resultSettingsDataTable;
        }

        /// <summary>
        /// The form urls of the list's content type that the plan read: those the modern forms
        /// name in their client-side settings, else those of the content type itself.
        /// </summary>
        private DataTable ExecuteGetListFormsUrl()
        {
            // The plan's value is expected to be a dictionary that maps a form name (NewForm,
            // EditForm or DisplayForm) to the url given in the modern forms' client-side settings.
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // Any other value, including null, gives an empty dictionary, so every url then falls
            // back to the content type's own form url.
            var clientSideFormUrls = spCommandResult.Value as Dictionary<string, string> ?? new Dictionary<string, string>();

            // The plan also leaves the content type and list it read in PlanData. The content type
            // may be null, and the null-conditional reads below allow for that.
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            var contentType = (ContentType)planData.ContentType;
            var list = (List)planData.List;

            // Prefers the client-side url when it is present and not empty. For example, with
            // {"EditForm": ""} and a content type EditFormUrl of "x", the result is "x". With no
            // entry and a null content type, the result is null.
            Func<string, string, string> formUrl = (form, contentTypeUrl) =>
                clientSideFormUrls.TryGetValue(form, out var url) && !string.IsNullOrEmpty(url) ? url : contentTypeUrl;

            var resultTable = RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            var newRow = resultTable.NewRow();
            newRow[PropertyDefinitions.NewFormUrl.Name] = formUrl("NewForm", contentType?.NewFormUrl);
            newRow[PropertyDefinitions.EditFormUrl.Name] = formUrl("EditForm", contentType?.EditFormUrl);
            newRow[PropertyDefinitions.DisplayFormUrl.Name] = formUrl("DisplayForm", contentType?.DisplayFormUrl);
            // True only when a content type was read, the root folder order has at least one entry
            // and the content type's id equals the first entry, ignoring case. This count check
            // lets an empty order give false instead of throwing.
            newRow[PropertyDefinitions.ListIsDefaultContentType.Name] = contentType != null
                && list.RootFolder.ContentTypeOrder.Count > 0
                && contentType.StringId.Equals(list.RootFolder.ContentTypeOrder[0].StringValue, StringComparison.OrdinalIgnoreCase);
            resultTable.Rows.Add(newRow);

            return resultTable;
        }

        private void ExecuteSetListFormsUrl()
        {
            // Run only for the plan's side effects. The result is discarded and the caller
            // receives an empty table.
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
        }

        private void ExecuteRemoveApp()
        {
            // The plan carries out the removal. Nothing from its result reaches the caller beyond
            // the empty table built in CallExecuteMethod.
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
        }

        private void ExecuteSetListFormsUrlFromXml()
        {
            // The plan both reads the XML input and applies it. This method adds nothing beyond
            // running it.
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
        }

        private void ExecuteResetListFormsUrl()
        {
            // As with the other form-url setters, success is signalled only by returning without
            // an exception.
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
        }

        private DataTable ExecuteGetListRelationshipsForRefresh()
        {
            // Holds lower-cased internal names of fields that configuration excludes from the
            // relationship rows.
            var propertyNameList = new List<string>();
            // ExcludedFields is an XML string. Only direct children of its root are read, and only
            // those with name="InternalName" count. For example, a child with name="InternalName"
            // value="MyField" adds "myfield".
            var excludedFields = SharePointService.Configuration.ExcludedFields;

            if (!string.IsNullOrEmpty(excludedFields))
            {
                // XElement.Parse throws on malformed configuration XML, which stops the whole
                // refresh before the plan runs.
                foreach (var element in XElement.Parse(excludedFields, LoadOptions.None).Elements())
                {
                    var key = element.Attribute("name")?.Value;
                    if (!string.IsNullOrEmpty(key) && key.Equals("InternalName", StringComparison.OrdinalIgnoreCase))
                    {
                        var value = element.Attribute("value")?.Value;
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Lower-casing both this value and each field's internal name in the
                            // filter below makes the exclusion match regardless of case.
                            propertyNameList.Add(value.ToLower());
                        }
                    }
                }
            }

            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            var list = spCommandResult.Value as List;

            // The main list row, followed by its attachment row when attachments are enabled,
            // always comes first. Field and content type rows follow in collection order.
            var resultTable = CreateRefreshListsDataTable();
            AddMainListForRefresh(list, resultTable);

            // A field contributes rows only if it is visible, writable, not one of the calendar or
            // contact fields rejected by IsValidServiceObjectField and not excluded by
            // configuration.
            foreach (var field in list.Fields.Where(field => !field.Hidden && !field.ReadOnlyField && IsValidServiceObjectField(list, field) && !propertyNameList.Contains(field.InternalName.ToLower())))
            {
                // The three type checks are separate ifs compared ignoring case. Each one adds its
                // own row kind: lookup, choice or taxonomy.
                if (field.TypeAsString.Equals(KnownFieldTypes.Lookup, StringComparison.OrdinalIgnoreCase) ||
                    field.TypeAsString.Equals(KnownFieldTypes.LookupMulti, StringComparison.OrdinalIgnoreCase))
                {
                    AddLookupListsForRefresh(list, field, resultTable);
                }

                if (field.TypeAsString.Equals(KnownFieldTypes.Choice, StringComparison.OrdinalIgnoreCase) ||
                    field.TypeAsString.Equals(KnownFieldTypes.MultiChoice, StringComparison.OrdinalIgnoreCase) ||
                    field.TypeAsString.Equals(KnownFieldTypes.OutcomeChoice, StringComparison.OrdinalIgnoreCase))
                {
                    AddChoiceFieldsForRefresh(list, field, resultTable);
                }

                // Taxonomy fields are recognized by these literal type names rather than by
                // KnownFieldTypes constants.
                if (field.TypeAsString.Equals("TaxonomyFieldType", StringComparison.OrdinalIgnoreCase) ||
                    field.TypeAsString.Equals("TaxonomyFieldTypeMulti", StringComparison.OrdinalIgnoreCase))
                {
                    AddTaxonomyFieldsForRefresh(list, field, resultTable);
                }
            }

            // Content type rows are added only when the list both allows and has enabled content
            // types. Otherwise the table is returned with the list, attachment and field rows
            // only.
            if (!list.AllowContentTypes || !list.ContentTypesEnabled)
            {
                return resultTable;
            }

            // Uses the same configured-property filter and validity check as
            // ExecuteGetSmartFormsDetails, so both methods agree on which content types count.
            var contentTypeCollection = list.ContentTypes.ToList().FilterContentTypesByConfiguredProperties(RuntimeHelper.GetSharePointVersion(OperationContext.Context)).GetValidContentTypes(false);
            // Reuses the sequence if it is already a list, so Count and the later loop do not
            // enumerate the filter twice.
            var contentTypeList = contentTypeCollection as IList<ContentType> ?? contentTypeCollection.ToList();

            // With zero or one valid content type, no CONTENTTYPE or DOCUMENTSET rows are
            // produced. Only lists with a real choice of content types get them.
            if (contentTypeList.Count <= 1)
            {
                return resultTable;
            }

            AddContentTypesForRefresh(list, contentTypeList, resultTable);
            return resultTable;
        }

        /// <summary>
        /// Returns false for certain system fields of calendar and contact lists so they produce no
        /// relationship rows. Fields of any other list are always accepted.
        /// </summary>
        private static bool IsValidServiceObjectField(List list, Field field)
        {
            if (list.IsCalendarList())
            {
                // These comparisons use string.Equals without a StringComparison, so they are
                // ordinal and case-sensitive. "ParticipantsPicker_Value" is matched as a literal
                // rather than through a constant.
                if (field.InternalName.Equals(FieldInternalName.ParticipantsPicker) ||
                    field.InternalName.Equals("ParticipantsPicker_Value") ||
                    field.InternalName.Equals(FieldInternalName.Facilities) ||
                    field.InternalName.Equals(FieldInternalName.FreeBusy) ||
                    field.InternalName.Equals(FieldInternalName.Overbook))
                    return false;
            }
            if (list.IsContactList())
            {
                if (field.InternalName.Equals(FieldInternalName.LastNamePhonetic) ||
                    field.InternalName.Equals(FieldInternalName.FirstNamePhonetic) ||
                    field.InternalName.Equals(FieldInternalName.CompanyPhonetic))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The shared column layout for every row kind. Columns a row kind does not set stay
        /// DBNull, for example FieldInternalName on LIST rows and ListIsDefaultContentType on all
        /// rows except content type rows.
        /// </summary>
        private DataTable CreateRefreshListsDataTable()
        {
            return new DataTable
            {
                Locale = CultureInfo.InvariantCulture,
                Columns =
                {
                    {PropertyDefinitions.ListRelationshipType.Name, typeof (string)},
                    {PropertyDefinitions.ListId.Name, typeof (string)},
                    {PropertyDefinitions.Title.Name, typeof (string)},
                    {PropertyDefinitions.EntityTypeName.Name, typeof (string)},
                    {PropertyDefinitions.ListServerRelativeUrl.Name, typeof (string)},
                    {PropertyDefinitions.ListParentWebUrl.Name, typeof(string)},
                    {PropertyDefinitions.ListAttachmentsEnabled.Name, typeof (bool)},
                    {PropertyDefinitions.ListContentTypeName.Name, typeof(string)},
                    {PropertyDefinitions.ListIsDefaultContentType.Name, typeof (bool)},
                    {PropertyDefinitions.FieldInternalName.Name, typeof(string)}
                }
            };
        }

        /// <summary>
        /// Writes the LIST row describing the list itself, including the name of its default
        /// content type as found by GetDefaultContentType. The row carries no field name.
        /// </summary>
        private void AddMainListForRefresh(List list, DataTable dataTable)
        {
            var newTableRow = dataTable.NewRow();
            newTableRow[PropertyDefinitions.ListRelationshipType.Name] = "LIST";
            newTableRow[PropertyDefinitions.ListId.Name] = list.Id.ToString();
            newTableRow[PropertyDefinitions.Title.Name] = list.Title;
            newTableRow[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
            newTableRow[PropertyDefinitions.ListServerRelativeUrl.Name] = list.RootFolder.ServerRelativeUrl;
            newTableRow[PropertyDefinitions.ListAttachmentsEnabled.Name] = list.EnableAttachments;
            newTableRow[PropertyDefinitions.ListParentWebUrl.Name] = list.ParentWebUrl;
            var defaultContentType = list.ContentTypes.GetDefaultContentType(list);
            newTableRow[PropertyDefinitions.ListContentTypeName.Name] = defaultContentType.Name;

            dataTable.Rows.Add(newTableRow);

            // The ATTACHMENT row follows directly after the LIST row it belongs to.
            if (list.EnableAttachments)
            {
                AddAttachmentForRefresh(list, dataTable);
            }
        }

        /// <summary>
        /// The ATTACHMENT row repeats the identity columns of the list it is called for. This is
        /// either the main list or a lookup's target list.
        /// </summary>
        private void AddAttachmentForRefresh(List list, DataTable dataTable)
        {
            var newRow = dataTable.NewRow();
            newRow[PropertyDefinitions.ListRelationshipType.Name] = "ATTACHMENT";
            newRow[PropertyDefinitions.ListId.Name] = list.Id.ToString();
            newRow[PropertyDefinitions.Title.Name] = list.Title;
            newRow[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
            newRow[PropertyDefinitions.ListServerRelativeUrl.Name] = list.RootFolder.ServerRelativeUrl;
            newRow[PropertyDefinitions.ListAttachmentsEnabled.Name] = list.EnableAttachments;
            newRow[PropertyDefinitions.ListParentWebUrl.Name] = list.ParentWebUrl;
            dataTable.Rows.Add(newRow);
        }

        private void AddLookupListsForRefresh(List list, Field field, DataTable dataTable)
        {
            // The field's SchemaXml is parsed to find the List attribute, which names the lookup's
            // target list.
            var schemaXml = XElement.Parse(field.SchemaXml);

            // A missing List attribute, or one equal to KnownConsts.Self ignoring case, is treated
            // as a lookup into the same list. The row then uses this list's own data, and no query
            // or attachment row is added.
            if (schemaXml.Attribute(KnownConsts.List) == null || schemaXml.Attribute(KnownConsts.List).Value.Equals(KnownConsts.Self, StringComparison.OrdinalIgnoreCase))
            {
                var newTableRow = dataTable.NewRow();
                newTableRow[PropertyDefinitions.ListRelationshipType.Name] = "LOOKUP";
                newTableRow[PropertyDefinitions.ListId.Name] = list.Id.ToString();
                newTableRow[PropertyDefinitions.Title.Name] = list.Title;
                newTableRow[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
                newTableRow[PropertyDefinitions.ListServerRelativeUrl.Name] = list.RootFolder.ServerRelativeUrl;
                newTableRow[PropertyDefinitions.ListAttachmentsEnabled.Name] = list.EnableAttachments;
                newTableRow[PropertyDefinitions.ListParentWebUrl.Name] = list.ParentWebUrl;
                newTableRow[PropertyDefinitions.FieldInternalName.Name] = field.InternalName;
                dataTable.Rows.Add(newTableRow);

                return;
            }

            // The List attribute must parse as a GUID here. A value in any other form makes
            // Guid.Parse throw FormatException and ends the refresh.
            var lookupListId = Guid.Parse(XElement.Parse(field.SchemaXml).Attribute(KnownConsts.List).Value);
            // Fetches the target list by id from the configured SiteUrl with the lookup
            // retrievals, which makes a separate call for each lookup field that points elsewhere.
            var lookupList = new ListFunctions(OperationContext.Context).GetLookupListById(SharePointService.Configuration.SiteUrl, lookupListId, GetLookupListRetrievals(), out var lookupListContext);

            // A target list that cannot be found aborts the whole refresh with an exception whose
            // message includes the field's title.
            if (lookupList == null)
            {
                throw new Exception(String.Format(Resources.error_FieldLookupListNotFound, field.Title));
            }

            // The LOOKUP row describes the target list, not the list being refreshed. The lookup
            // field's internal name ties the row back to its source.
            var newRow = dataTable.NewRow();
            newRow[PropertyDefinitions.ListRelationshipType.Name] = "LOOKUP";
            newRow[PropertyDefinitions.ListId.Name] = lookupList.Id.ToString();
            newRow[PropertyDefinitions.Title.Name] = lookupList.Title;
            newRow[PropertyDefinitions.EntityTypeName.Name] = lookupList.EntityTypeName;
            newRow[PropertyDefinitions.ListServerRelativeUrl.Name] = lookupList.RootFolder.ServerRelativeUrl;
            newRow[PropertyDefinitions.ListAttachmentsEnabled.Name] = lookupList.EnableAttachments;
            newRow[PropertyDefinitions.ListParentWebUrl.Name] = lookupList.ParentWebUrl;
            newRow[PropertyDefinitions.FieldInternalName.Name] = field.InternalName;
            dataTable.Rows.Add(newRow);

            // The target list's attachment row is added for each lookup that points at it, and
            // rows are not de-duplicated. Two lookups to the same attachment-enabled list
            // therefore give two identical ATTACHMENT rows.
            if (lookupList.EnableAttachments)
            {
                AddAttachmentForRefresh(lookupList, dataTable);
            }
        }

        /// <summary>
        /// Writes one CHOICE row per choice, multi-choice or outcome-choice field. The row pairs
        /// the list's identity with the field's internal name.
        /// </summary>
        private void AddChoiceFieldsForRefresh(List list, Field field, DataTable dataTable)
        {
            var newTableRow = dataTable.NewRow();
            newTableRow[PropertyDefinitions.ListRelationshipType.Name] = "CHOICE";
            newTableRow[PropertyDefinitions.ListId.Name] = list.Id.ToString();
            newTableRow[PropertyDefinitions.Title.Name] = list.Title;
            newTableRow[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
            newTableRow[PropertyDefinitions.ListServerRelativeUrl.Name] = list.RootFolder.ServerRelativeUrl;
            newTableRow[PropertyDefinitions.ListAttachmentsEnabled.Name] = list.EnableAttachments;
            newTableRow[PropertyDefinitions.ListParentWebUrl.Name] = list.ParentWebUrl;
            newTableRow[PropertyDefinitions.FieldInternalName.Name] = field.InternalName;
            dataTable.Rows.Add(newTableRow);
        }

        /// <summary>
        /// Writes one TAXONOMY row per taxonomy field, with the same columns as a CHOICE row.
        /// </summary>
        private void AddTaxonomyFieldsForRefresh(List list, Field field, DataTable dataTable)
        {
            var newTableRow = dataTable.NewRow();
            newTableRow[PropertyDefinitions.ListRelationshipType.Name] = "TAXONOMY";
            newTableRow[PropertyDefinitions.ListId.Name] = list.Id.ToString();
            newTableRow[PropertyDefinitions.Title.Name] = list.Title;
            newTableRow[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
            newTableRow[PropertyDefinitions.ListServerRelativeUrl.Name] = list.RootFolder.ServerRelativeUrl;
            newTableRow[PropertyDefinitions.ListAttachmentsEnabled.Name] = list.EnableAttachments;
            newTableRow[PropertyDefinitions.ListParentWebUrl.Name] = list.ParentWebUrl;
            newTableRow[PropertyDefinitions.FieldInternalName.Name] = field.InternalName;
            dataTable.Rows.Add(newTableRow);
        }

        private void AddUserGroupFieldsForRefresh(List list, Field field, DataTable dataTable)
        {
            var newTableRow = dataTable.NewRow();
            newTableRow[PropertyDefinitions.ListRelationshipType.Name] = "USERGROUP";
            newTableRow[PropertyDefinitions.ListId.Name] = list.Id.ToString();
            newTableRow[PropertyDefinitions.Title.Name] = list.Title;
            newTableRow[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
            newTableRow[PropertyDefinitions.ListServerRelativeUrl.Name] = list.RootFolder.ServerRelativeUrl;
            newTableRow[PropertyDefinitions.ListAttachmentsEnabled.Name] = list.EnableAttachments;
            newTableRow[PropertyDefinitions.ListParentWebUrl.Name] = list.ParentWebUrl;
            newTableRow[PropertyDefinitions.FieldInternalName.Name] = field.InternalName;
            dataTable.Rows.Add(newTableRow);
        }

        /// <summary>
        /// Writes one row per valid content type. In a document library a document set content type
        /// is tagged DOCUMENTSET. Every other case, including all content types of non-library
        /// lists, is tagged CONTENTTYPE.
        /// </summary>
        private void AddContentTypesForRefresh(List list, IEnumerable<ContentType> contentTypeCollection, DataTable dataTable)
        {
            foreach (var contentType in contentTypeCollection)
            {
                var newTableRow = dataTable.NewRow();
                if (list.BaseType.Equals(BaseType.DocumentLibrary))
                {
                    if (contentType.IsDocumentSetContentType())
                    {
                        newTableRow[PropertyDefinitions.ListRelationshipType.Name] = "DOCUMENTSET";
                    }
                    else
                    {
                        newTableRow[PropertyDefinitions.ListRelationshipType.Name] = "CONTENTTYPE";
                    }
                }
                else
                {
                    newTableRow[PropertyDefinitions.ListRelationshipType.Name] = "CONTENTTYPE";
                }
                // The list id is stored here as the Guid itself. The other row kinds store
                // list.Id.ToString().
                newTableRow[PropertyDefinitions.ListId.Name] = list.Id;
                newTableRow[PropertyDefinitions.Title.Name] = list.Title;
                newTableRow[PropertyDefinitions.EntityTypeName.Name] = list.EntityTypeName;
                newTableRow[PropertyDefinitions.ListServerRelativeUrl.Name] = list.RootFolder.ServerRelativeUrl;
                newTableRow[PropertyDefinitions.ListParentWebUrl.Name] = list.ParentWebUrl;
                newTableRow[PropertyDefinitions.ListAttachmentsEnabled.Name] = list.EnableAttachments;
                // A content type is flagged as default when its id equals the first entry of the
                // root folder's content type order, ignoring case. At most one row can match,
                // since each content type has a distinct id.
                newTableRow[PropertyDefinitions.ListIsDefaultContentType.Name] = contentType.Id.StringValue.Equals(list.RootFolder.ContentTypeOrder[0].StringValue, StringComparison.OrdinalIgnoreCase);
                newTableRow[PropertyDefinitions.ListContentTypeName.Name] = contentType.Name;
                dataTable.Rows.Add(newTableRow);
            }
        }

        /// <summary>
        /// Turns the plan's SharePoint users into one K2FQN row each. Claims login names are
        /// resolved through a SmartObject call, and every other login name is copied unchanged.
        /// </summary>
        private DataTable ExecuteGetK2FQNForSharePointUsers()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            var users = spCommandResult.Value as IEnumerable<User>;

            var resultTable = new DataTable("resultTable") {Locale = CultureInfo.InvariantCulture};
            resultTable.Columns.Add(PropertyDefinitions.K2FQN.Name, typeof (string));

            // The host server connection string is read from the executing method's
            // HostServerConnectionString input property.
            var connectionString = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.HostServerConnectionString.Name, OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
            foreach (var spUser in users)
            {
                // A login name containing "|" is treated as a claims login and resolved. A login
                // name with no "|" becomes the row value as it stands.
                if (spUser.LoginName.Contains("|"))
                {
                    // Calls the GetK2UserFromClaimsLoginName read method with the login name as
                    // its only input. A null result adds no row, so an unresolved user simply
                    // drops out of the table.
                    var k2User = ExecuteSmartObjectReadMethod("SharePointUserFunctionsService_SharePointUsers", "GetK2UserFromClaimsLoginName", connectionString, new Dictionary<string, string> { { "LoginName", spUser.LoginName } });
                    if (k2User != null)
                    {
                        var newResultRow = resultTable.NewRow();
                        newResultRow[PropertyDefinitions.K2FQN.Name] = k2User["K2FQN"].Value;
                        resultTable.Rows.Add(newResultRow);
                    }
                }
                else
                {
                    var newResultRow = resultTable.NewRow();
                    newResultRow[PropertyDefinitions.K2FQN.Name] = spUser.LoginName;
                    resultTable.Rows.Add(newResultRow);
                }
            }

            return resultTable;
        }

        /// <summary>
        /// Expands the plan's list items into K2FQN rows. The handling depends on the ContentTypeId
        /// prefix: a person-style item, a mapped group name or the members of a UMGroup lookup.
        /// </summary>
        private DataTable ExecuteGetK2FQNForSharePointGroups()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();

            var connectionString = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.HostServerConnectionString.Name, OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());
            // If the input property is missing or empty, the HostServer entry of the application's
            // connection strings is used instead.
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
            }

            // K2Label is passed as the labelName input when UMGroup groups are looked up in the
            // 0x010B branch.
            var k2Label = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.K2Label.Name, OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties());

            var resultTable = new DataTable("resultTable") {Locale = CultureInfo.InvariantCulture};
            resultTable.Columns.Add("K2FQN", typeof (string));
            // Each item is classified by the prefix of its ContentTypeId field. An item whose id
            // starts with none of the three prefixes adds no row.
            foreach (var listItem in spCommandResult.Value as IEnumerable<ListItem>)
            {
                var k2FQN = string.Empty;
                // For 0x010A items the Name field is used. It is resolved through the claims
                // SmartObject when it contains "|", and copied as it stands otherwise, just as for
                // users.
                if (listItem.FieldValues[KnownConsts.ContentTypeId].ToString().StartsWith("0x010A"))
                {
                    k2FQN = listItem.FieldValues[KnownConsts.Name].ToString();
                    if (k2FQN.Contains("|"))
                    {
                        var k2User = ExecuteSmartObjectReadMethod("SharePointUserFunctionsService_SharePointUsers", "GetK2UserFromClaimsLoginName", connectionString, new Dictionary<string, string> { { "LoginName", k2FQN } });
                        if (k2User != null)
                        {
                            var newResultRow = resultTable.NewRow();
                            newResultRow[PropertyDefinitions.K2FQN.Name] = k2User["K2FQN"].Value;
                            resultTable.Rows.Add(newResultRow);
                        }
                    }
                    else
                    {
                        var newResultRow = resultTable.NewRow();
                        newResultRow[PropertyDefinitions.K2FQN.Name] = k2FQN;
                        resultTable.Rows.Add(newResultRow);
                    }
                }
                else if (listItem.FieldValues[KnownConsts.ContentTypeId].ToString().StartsWith("0x010C"))
                {
                    k2FQN = listItem.FieldValues[KnownConsts.Title].ToString();
                    var groupstring = listItem.FieldValues[KnownConsts.Name].ToString();
                    // Cuts Name at its last "|". For example "a|b|c" becomes "a|b". A Name with no
                    // "|" makes LastIndexOf return -1, and Substring then throws.
                    groupstring = groupstring.Substring(0, groupstring.LastIndexOf("|", StringComparison.InvariantCultureIgnoreCase));
                    // Finds the label whose mapped value equals the cut name, ignoring case.
                    // SingleOrDefault throws when more than one mapping holds that value.
                    var mapping = SharePointService.SecurityManager.LabelToGroupSPStsRstrMap().SingleOrDefault(m => m.Value.Equals(groupstring, StringComparison.InvariantCultureIgnoreCase));
                    var label = SharePointService.SecurityManager.GetDefaultSecurityLabel();
                    // When no mapping matched, the default pair has a null Key and the default
                    // security label is kept. The row then becomes label + ":" + Title, for
                    // example "LBL:Sales".
                    if (mapping.Key != null)
                    {
                        label = mapping.Key;
                    }
                    var newResultRow = resultTable.NewRow();
                    newResultRow["K2FQN"] = label + ":" + listItem.FieldValues[KnownConsts.Title].ToString();
                    resultTable.Rows.Add(newResultRow);
                }
                else if (listItem.FieldValues[KnownConsts.ContentTypeId].ToString().StartsWith("0x010B"))
                {
                    k2FQN = listItem.FieldValues[KnownConsts.Title].ToString();
                    // The realm is the title of the web reached through the item's parent list
                    // context. Only groups whose provider name equals it are kept.
                    var realm = ((listItem.ParentList.ParentWeb).Context as ClientContext).Web.Title;
                    var smartObjectName = "UMGroup";
                    var methodName = GroupMethod.GetGroups;
                    // Lists UMGroup groups with the given label and the item's Title as the name.
                    // A separate SmartObject connection is opened for each such item.
                    var generatedGroupTable = ExecuteSmartObjectListMethod(smartObjectName, methodName, connectionString, new Dictionary<string, string>
                    {
                        {"labelName", k2Label},
                        {"Name", k2FQN}
                    });

                    // Parses each returned FQN and keeps the row only when its provider name
                    // equals the realm, ignoring case. A group can therefore add zero or more
                    // rows.
                    foreach (var row in generatedGroupTable.Rows.Cast<DataRow>().Where(row => new SourceCode.Hosting.Server.Interfaces.FQName(row["FQN"].ToString()).ProviderName.Equals(realm, StringComparison.OrdinalIgnoreCase)))
                    {
                        var newResultRow = resultTable.NewRow();
                        newResultRow["K2FQN"] = row["FQN"];
                        resultTable.Rows.Add(newResultRow);
                    }
                }
            }
            return resultTable;
        }

        private DataTable ExecuteGetK2EmailsForSharePointUsers()
        {
            var planExecuter = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var result = planExecuter.ExecutePlan();
            // The plan's value is expected to be the resolved users, and each one adds a row.
            var users = (result.Value as IEnumerable<User>);

            var resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
            resultTable.Locale = CultureInfo.InvariantCulture;
            resultTable.Columns.Add(PropertyDefinitions.K2Mail.Name, typeof(string));

            // Every user adds a row, even one whose Email is null or empty, unlike the
            // group-member variant, which skips empty addresses.
            foreach (var spUser in users)
            {
                var newResultRow = resultTable.NewRow();
                newResultRow[PropertyDefinitions.K2Mail.Name] = spUser.Email;
                resultTable.Rows.Add(newResultRow);
            }

            return resultTable;
        }

        private DataTable ExecuteGetK2EmailsForSharePointGroupMembers()
        {
            var planExecuter = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var result = planExecuter.ExecutePlan();
            // The plan leaves its data in PlanData: the site's list items under ListItems and the
            // loaded groups under GroupCollection.
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            var clientPlanContext = (ClientExecutionPlanContext)OperationContext.ExecutionPlan.ClientExecutionPlanContext;

            var resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
            resultTable.Locale = CultureInfo.InvariantCulture;
            resultTable.Columns.Add(PropertyDefinitions.K2Mail.Name, typeof(string));

            // When the plan stored no ListItems, the method returns an empty table with only the
            // K2Mail column.
            if (clientPlanContext.PropertyExistsInPlanData("ListItems"))
            {
                // Takes emails only from items whose ContentTypeId starts with 0x010A and whose
                // EMail value is not null. Empty strings are filtered out in the loop.
                foreach (var email in ((ListItemCollection)planData.ListItems)
                            .ToList()
                            .Where(li => li["ContentTypeId"].ToString().StartsWith("0x010A") && li[KnownConsts.EMail] != null)
                            .Select(li => li[KnownConsts.EMail].ToString()))
                {
                    if (!String.IsNullOrEmpty(email))
                    {
                        var newResultRow = resultTable.NewRow();
                        newResultRow[PropertyDefinitions.K2Mail.Name] = email;
                        resultTable.Rows.Add(newResultRow);
                    }
                }

                // GroupCollection is read whenever ListItems exists, so the plan must set both
                // together. Addresses are not de-duplicated, and a user listed directly and in a
                // group appears twice.
                foreach (var ssGroup in (List<Group>)planData.GroupCollection)
                {
                    foreach (var ssUser in ssGroup.Users)
                    {
                        if (!String.IsNullOrEmpty(ssUser.Email))
                        {
                            var newResultRow = resultTable.NewRow();
                            newResultRow[PropertyDefinitions.K2Mail.Name] = ssUser.Email;
                            resultTable.Rows.Add(newResultRow);
                        }
                    }
                }
            }

            return resultTable;
        }

        private DataTable ExecuteGetSPListServiceObjectXml()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan's value is the list description as a JSON string. Anything that is not a
            // string turns into null before K2List.CreateNew is called.
            var spCommandResult = transientPlanExecutor.ExecutePlan();

            var K2list = K2List.CreateNew(spCommandResult.Value as string);
            // A Content describe context reuses the logger, SharePoint context and service
            // assembly of this operation, so the service objects are built as a content describe
            // would build them.
            var describeContext = new DescribeOperationContext(OperationContext.Logger, OperationContext.Context, OperationContext.ServiceAssemblyBase, DescribeType.Content);
            var listServiceObjectRowIncludedCollection = ContentServiceObjectsBuilder.CreateServiceObjectsForK2List(K2list, describeContext, SharePointService.Configuration, OperationContext.Logger);
            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;
            resultTable.Columns.Add("ServiceObjectXml", typeof(string));

            // Throws when the builder produced no service object. Only the first one is
            // serialized.
            if (listServiceObjectRowIncludedCollection.Count.Equals(0))
                throw new Exception(Resources.error_ServiceObjRetrieval);

            var sb = new StringBuilder();
            // The using block disposes the XmlWriter, which flushes it, before the StringBuilder
            // is read. Reading sb inside the block could return incomplete XML.
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { }))
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ServiceObject));
                serializer.Serialize(writer, listServiceObjectRowIncludedCollection[0]);
            }

            var newResultRow = resultTable.NewRow();
            newResultRow["ServiceObjectXml"] = sb.ToString();
            resultTable.Rows.Add(newResultRow);

            return resultTable;
        }

        private DataTable ExecuteGetSPListSchemaHash()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // The plan's value is turned into a string and must not be empty. That string is the
            // list description parsed below.
            var K2ListStr = spCommandResult.Value.ToString();

            if (string.IsNullOrEmpty(K2ListStr))
            {
                throw new ArgumentException("listResult");
            }

            var K2list = K2List.CreateNew(K2ListStr);
            // The hash is computed by GetSchemaHashCode over the SchemaXml property of the parsed
            // list and returned as the single ListSchemaHash value.
            var listSchemaHashCode = GetSchemaHashCode(K2list.GetProperty<string>("SchemaXml"));

            var resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture, Columns = { { "ListSchemaHash", typeof(string) } } };
            var newResultRow = resultTable.NewRow();
            newResultRow["ListSchemaHash"] = listSchemaHashCode;
            resultTable.Rows.Add(newResultRow);

            return resultTable;
        }

        private DataTable ExecuteManageK2ApplicationForms()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();

            // Execution plan could use a backup plan.
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            // The cast to ClientExecutionPlanContext gives access to PropertyExistsInPlanData.
            // Reading a property that was never set on the dynamic PlanData would throw.
            var clientPlanContext = (ClientExecutionPlanContext)OperationContext.ExecutionPlan.ClientExecutionPlanContext;
            bool fullControlApp;
            string formsBaseUrlValue;
            // When the plan recorded UseBackupPlan and set it to true, the backup values are
            // reported. In every other case, including when the flag is absent, the primary values
            // are reported.
            if (clientPlanContext.PropertyExistsInPlanData("UseBackupPlan"))
            {
                if (planData.UseBackupPlan)
                {
                    fullControlApp = planData.BackupPlanFullControlApp;
                    formsBaseUrlValue = planData.BackupPlanFormsBaseUrlValue;
                }
                else
                {
                    fullControlApp = planData.FullControlApp;
                    formsBaseUrlValue = planData.FormsBaseUrlValue;
                }
            }
            else
            {
                fullControlApp = planData.FullControlApp;
                formsBaseUrlValue = planData.FormsBaseUrlValue;
            }

            // The result has one row. It reports the full-control flag and forms base url that the
            // plan ended up applying.
            var resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture, Columns = { { PropertyDefinitions.ApplicationFullControl.Name, typeof(string) }, { PropertyDefinitions.FormsBaseUrl.Name, typeof(string) } } };
            var newResultRow = resultTable.NewRow();
            newResultRow[PropertyDefinitions.ApplicationFullControl.Name] = fullControlApp;
            newResultRow[PropertyDefinitions.FormsBaseUrl.Name] = formsBaseUrlValue;
            resultTable.Rows.Add(newResultRow);

            return resultTable;
        }

        private DataTable ExecuteGetSmartObjectName()
        {
            // Reads the executing method's inputs and passes them to the overload below, which
            // does the work.
            var inputs = OperationContext.ServiceAssemblyBase.GetExecutingMethodInputProperties();
            return ExecuteGetSmartObjectName(inputs);
        }

        private DataTable ExecuteGetSmartObjectName(IList<Property> inputs)
        {
            var resultTable = new DataTable { Columns = { { PropertyDefinitions.SmartObjectSystemName.Name, typeof(string) } } };

            // The inputs are mapped by property name as the code reads them: RelativeUrl gives the
            // list url, Title gives the site-relative url and EntityPropertyName gives the name
            // prefix.
            var listRelativeServerUrl = GetPropertyValue(PropertyDefinitions.RelativeUrl.Name, inputs);
            var siteRelativeUrl = GetPropertyValue(PropertyDefinitions.Title.Name, inputs);
            var soNamePrefix = GetPropertyValue(PropertyDefinitions.EntityPropertyName.Name, inputs);

            // The service object name is built first from the context's site url and the inputs.
            // The SmartObject system name is then derived from the site url and that service
            // object name, so the order matters.
            var serviceObjectSystemName = GenerateServiceObjectSystemName(OperationContext.Context.SiteUrl, siteRelativeUrl, listRelativeServerUrl, soNamePrefix);
            string smartObjectSystemName = GenerateSmartObjectSystemName(OperationContext.Context.SiteUrl, serviceObjectSystemName);
            var newResultRow = resultTable.NewRow();
            newResultRow[PropertyDefinitions.SmartObjectSystemName.Name] = smartObjectSystemName;
            resultTable.Rows.Add(newResultRow);

            return resultTable;
        }

        private DataTable ExecuteGetK2ForSharePointFormDetailsMethod()
        {
            // Builds one JSON document about the list. It reports its identity, parent web, root
            // folder and support state, plus the generated content types and the unsupported
            // fields and content types.
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            var list = spCommandResult.Value as List;
            if (list == null)
            {
                throw new ArgumentException("listResult");
            }

            var listId = list.Id.ToString();
            var listTitle = list.Title;
            var parentWebTitle = list.ParentWeb.Title;
            // List support is checked against Version16 here, while the unsupported field and
            // content type lookups below use the version detected at runtime.
            bool isListSupported = list.IsListSupported(SharePointVersion.Version16);

            var jsonResult = new K2List
            {
                {KnownConsts.Id, listId},
                {KnownConsts.Title, listTitle},
                {KnownConsts.Supported, isListSupported},
                {KnownConsts.BaseType, list.BaseType}
            };
            jsonResult.ParentWeb = new K2Web {{KnownConsts.Title, parentWebTitle}};
            jsonResult.RootFolder = new K2RootFolder {{KnownConsts.Name, list.RootFolder.Name}};

            string generatedContentTypesOnList;
            // IsFormsGenerationSupported returns the support flag and, through the out parameter,
            // a comma-separated list of content type titles.
            jsonResult.SetProperty(KnownConsts.FormsGenerationSupported, list.IsFormsGenerationSupported(out generatedContentTypesOnList));

            // RemoveEmptyEntries skips blank parts. For example "A,,B" yields A and B, and an
            // empty string yields no entries. Each title is added with Inputs set to false.
            foreach (var contentTypeTitle in generatedContentTypesOnList.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
            {
                jsonResult.ContentTypes.Add(new K2ContentType { { KnownConsts.Title, contentTypeTitle }, { KnownConsts.Inputs, false } });
            }

            foreach (var unsupportedFieldTitle in list.Fields.GetUnsupportedFields(RuntimeHelper.GetSharePointVersion(OperationContext.Context)))
            {
                jsonResult.Fields.Add(new K2Field { { KnownConsts.Title, unsupportedFieldTitle.Title }, { KnownConsts.Supported, false } });
            }

            // Unsupported content types are added to the same ContentTypes collection as the
            // generated ones and are told apart by Supported=false.
            foreach (var unsupportedContentTypeTitle in list.ContentTypes.GetUnsupportedContentTypes(RuntimeHelper.GetSharePointVersion(OperationContext.Context)))
            {
                jsonResult.ContentTypes.Add(new K2ContentType { { KnownConsts.Title, unsupportedContentTypeTitle.Name }, { KnownConsts.Supported, false } });
            }

            var resultTable = new DataTable { Columns = { { PropertyDefinitions.JsonResult.Name, typeof(string) } } };
            var newResultRow = resultTable.NewRow();
            // JsonConvert serializes the whole K2List, so the output shape follows that type's
            // serialization.
            newResultRow[PropertyDefinitions.JsonResult.Name] = JsonConvert.SerializeObject(jsonResult);
            resultTable.Rows.Add(newResultRow);

            return resultTable;
        }

        private DataTable ExecuteGetFormNamesForCurrentList()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // The plan's value is the list description as JSON. It is parsed, filtered and written
            // back out as JSON.
            var jsonList = spCommandResult.Value.ToString();
            if (jsonList == null)
                throw new ArgumentException("jsonString");

            var k2List = K2List.CreateNew(jsonList);
            // Content types are filtered with Version16 fixed rather than the runtime version. The
            // list's collection is then replaced by only the valid ones.
            var supportedContentTypes = k2List.ContentTypes.ToList().FilterContentTypesByConfiguredProperties(SharePointVersion.Version16);
            k2List.ContentTypes = new HashSet<K2ContentType>(supportedContentTypes.GetValidContentTypes(false));

            var resultTable = new DataTable { Columns = { { PropertyDefinitions.JsonResult.Name, typeof(string) } } };
            var newResultRow = resultTable.NewRow();
            newResultRow[PropertyDefinitions.JsonResult.Name] = JsonConvert.SerializeObject(k2List);
            resultTable.Rows.Add(newResultRow);

            return resultTable;
        }

        private DataTable ExecuteGetSmartObjectMethodsDefinition()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // The plan stores the list description as JSON in PlanData.ListJsonResult.
            // RequiresCleanup and List may also be set there.
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            K2List K2list = K2List.CreateNew((string)planData.ListJsonResult);
            var describeContext = new DescribeOperationContext(OperationContext.Logger, OperationContext.Context, OperationContext.ServiceAssemblyBase, DescribeType.Content);
            var listServiceObjectRowIncludedCollection = ContentServiceObjectsBuilder.CreateServiceObjectsForK2List(K2list, describeContext, SharePointService.Configuration, OperationContext.Logger);

            // "== true" on the dynamic value is true only for a boolean true, so a missing or
            // false flag skips the delete.
            if (planData.RequiresCleanup == true)
            {
                List sourceList = planData.List;

                if (sourceList != null)
                {
                    // Deletes the list the plan stored in PlanData.List and commits the deletion
                    // at once. This happens after the service object was built from the JSON, so
                    // the build no longer needs the list.
                    sourceList.DeleteObject();
                    OperationContext.Context.ClientContext.ExecuteQuery();
                }
            }

            var sb = new StringBuilder();
            // Only the first service object is used. It is serialized to XML so that its method
            // and property elements can be rearranged with LINQ to XML.
            var serviceObject = listServiceObjectRowIncludedCollection[0];
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { }))
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ServiceObject));
                serializer.Serialize(writer, serviceObject);
            }

            // The result root starts empty and takes the service object's method elements. Adding
            // elements that already have a parent copies them, so serviceObjectElement stays
            // intact for the property lookups in addMethodPropertyMetadata.
            var resultXmlRoot = new XElement("methods");
            var serviceObjectElement = XElement.Parse(sb.ToString());
            var serviceObjectMethodsElement = serviceObjectElement.Element("methods");
            // A serialized service object without a methods element cannot be described, and an
            // ArgumentException is thrown.
            if (serviceObjectMethodsElement == null)
                throw new ArgumentException("methods");
            resultXmlRoot.Add(serviceObjectMethodsElement.Elements());
            // Enriches each copied method in place with property display names, types, lengths and
            // required flags taken from the service object's properties.
            resultXmlRoot = addMethodPropertyMetadata(serviceObjectElement, resultXmlRoot);

            resultXmlRoot.Add(new XAttribute("serviceInstanceName", OperationContext.ServiceAssemblyBase.Service.Name));
            // objectType and serviceType are added together, and only when the serialized service
            // object carries a non-empty type attribute.
            var objectType = (serviceObjectElement.Attribute("type") != null) ? serviceObjectElement.Attribute("type").Value : String.Empty;
            if (!string.IsNullOrEmpty(objectType))
            {
                resultXmlRoot.Add(new XAttribute("objectType", objectType));
                resultXmlRoot.Add(new XAttribute("serviceType", "SourceCode.SmartObjects.Services.SharePoint.SharePointService"));
            }

            var resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture, Columns = { { PropertyDefinitions.MethodDefinitionXml.Name, typeof(string) } } };
            var newResultRow = resultTable.NewRow();
            newResultRow[PropertyDefinitions.MethodDefinitionXml.Name] = resultXmlRoot.ToString().Trim();
            resultTable.Rows.Add(newResultRow);

            return resultTable;
        }

        private DataTable ExecuteAddSiteCollRibbonUserCustomActionsMethod()
        {
            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;
            resultTable.Columns.Add(PropertyDefinitions.RootSiteUrl.Name, typeof(string));
            resultTable.Columns.Add(PropertyDefinitions.ServerRelativeUrl.Name, typeof(string));

            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // The plan's value is cast directly to a string dictionary. Each key becomes
            // ServerRelativeUrl and each value becomes RootSiteUrl in one row.
            var idURLCol = (Dictionary<string, string>)spCommandResult.Value;

            foreach (var idURLPair in idURLCol)
            {
                var newRowResult = resultTable.NewRow();
                newRowResult[PropertyDefinitions.RootSiteUrl.Name] = idURLPair.Value;
                newRowResult[PropertyDefinitions.ServerRelativeUrl.Name] = idURLPair.Key;
                resultTable.Rows.Add(newRowResult);
            }

            return resultTable;
        }

        private DataTable ExecuteGetK2TrackingSettingsMethod()
        {
            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;

            resultTable.Columns.Add(PropertyDefinitions.SiteCollectionUrl.Name, typeof(string));
            resultTable.Columns.Add(PropertyDefinitions.K2Url.Name, typeof(string));

            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // Each tracking-setting item gives one row of its SiteCollURL and K2URL values,
            // converted with ToString.
            var listItemCollection = spCommandResult.Value as IList<ListItem>;

            foreach (var listItem in listItemCollection)
            {
                var newRowResult = resultTable.NewRow();
                newRowResult[PropertyDefinitions.SiteCollectionUrl.Name] = listItem[KnownConsts.SiteCollURL].ToString();
                newRowResult[PropertyDefinitions.K2Url.Name] = listItem[KnownConsts.K2URL].ToString();
                resultTable.Rows.Add(newRowResult);
            }

            return resultTable;
        }

        private DataTable ExecuteGetK2TrackingSettingsForK2ServerMethod()
        {
            // The K2 url to search for is read from PlanData before the plan runs.
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            string searchK2Url = planData.K2Url;

            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;

            resultTable.Columns.Add(PropertyDefinitions.SiteCollectionUrl.Name, typeof(string));

            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            var listItemCollection = spCommandResult.Value as IList<ListItem>;

            foreach (var listItem in listItemCollection)
            {
                // Match ignoring case but otherwise exactly, so a stored url ending in "/" does
                // not match a search url without it.
                if (listItem[KnownConsts.K2URL].ToString().Equals(searchK2Url, StringComparison.OrdinalIgnoreCase))
                {
                    var newRowResult = resultTable.NewRow();
                    newRowResult[PropertyDefinitions.SiteCollectionUrl.Name] = listItem[KnownConsts.SiteCollURL].ToString();
                    resultTable.Rows.Add(newRowResult);
                }
            }

            return resultTable;
        }

        private DataTable ExecuteGetK2ServerTrackingSettingsMethod()
        {
            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;

            resultTable.Columns.Add(PropertyDefinitions.K2Url.Name, typeof(string));
            resultTable.Columns.Add(PropertyDefinitions.DefaultServer.Name, typeof(string));
            resultTable.Columns.Add(PropertyDefinitions.SmartFormsRuntimeUrl.Name, typeof(string));

            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // Each server tracking item gives one row with its url, its Default value as a string
            // and its runtime url.
            var listItemCollection = spCommandResult.Value as IList<ListItem>;

            foreach (var listItem in listItemCollection)
            {
                var newRowResult = resultTable.NewRow();
                newRowResult[PropertyDefinitions.K2Url.Name] = listItem[KnownConsts.K2URL].ToString();
                newRowResult[PropertyDefinitions.DefaultServer.Name] = listItem[KnownConsts.Default].ToString();
                newRowResult[PropertyDefinitions.SmartFormsRuntimeUrl.Name] = listItem[KnownConsts.SFRuntimeURL].ToString();
                resultTable.Rows.Add(newRowResult);
            }

            return resultTable;
        }

        private DataTable ExecuteAddWebRibbonUserCustomActionsMethod()
        {
            var resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture, Columns = { { PropertyDefinitions.Result.Name, typeof(string) } } };
            var newRowResult = resultTable.NewRow();

            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            var spCommandResult = transientPlanExecutor.ExecutePlan();
            // The plan's value is converted with ToString as the single Result. A null value
            // throws here.
            newRowResult[PropertyDefinitions.Result.Name] = (spCommandResult.Value).ToString();
            resultTable.Rows.Add(newRowResult);

            return resultTable;
        }

        private DataTable ExecuteDeactivateSiteCollectionMethod()
        {
            var resultTable = new DataTable { Locale = CultureInfo.InvariantCulture };
            resultTable.Columns.Add(PropertyDefinitions.Result.Name, typeof(string));
            var newRowResult = resultTable.NewRow();

            // Any exception from the plan is turned into its message in the Result column, so this
            // method returns a row rather than throwing for plan failures.
            try
            {
                TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
                var spCommandResult = transientPlanExecutor.ExecutePlan();
                // Resources.label_Success is written only when the plan completed without an
                // exception.
                newRowResult[PropertyDefinitions.Result.Name] = Resources.label_Success;
            }
            catch (Exception ex)
            {
                newRowResult[PropertyDefinitions.Result.Name] = ex.Message;
            }

            resultTable.Rows.Add(newRowResult);

            return resultTable;
        }

        private DataTable ExecuteDeactivateSiteMethod()
        {
            var resultTable = new DataTable { Locale = CultureInfo.InvariantCulture };
            resultTable.Columns.Add(PropertyDefinitions.Result.Name, typeof(string));
            var newRowResult = resultTable.NewRow();

            try
            {
                // Same pattern as the site collection variant: a plan failure is reported as its
                // message in the Result row instead of being thrown.
                TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
                var spCommandResult = transientPlanExecutor.ExecutePlan();
                newRowResult[PropertyDefinitions.Result.Name] = Resources.label_Success;
            }
            catch (Exception ex)
            {
                newRowResult[PropertyDefinitions.Result.Name] = ex.Message;
            }

            resultTable.Rows.Add(newRowResult);
            return resultTable;
        }

        private DataTable ExecuteCreateOrUpdateK2TrackingSettingMethod()
        {
            dynamic planDataObject = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            // Both urls are read from PlanData as strings. A non-string value makes the implicit
            // dynamic conversion throw before the try block.
            string siteUrl = planDataObject.SiteCollectionUrl;
            string k2Url = planDataObject.K2Url;

            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;

            resultTable.Columns.Add(PropertyDefinitions.Result.Name, typeof(string));
            var newRowResult = resultTable.NewRow();

            try
            {
                // Both checks always run. When both urls are empty, the K2Url message assigned
                // second is the one that remains.
                if (string.IsNullOrEmpty(siteUrl))
                {
                    newRowResult[PropertyDefinitions.Result.Name] = string.Format(Resources.error_InvalidUrl, PropertyDefinitions.SiteCollectionUrl.Name);
                }

                if (string.IsNullOrEmpty(k2Url))
                {
                    newRowResult[PropertyDefinitions.Result.Name] = string.Format(Resources.error_InvalidUrl, PropertyDefinitions.K2Url.Name);
                }

                // The Result cell starts as DBNull, whose ToString is the empty string. An empty
                // value here therefore means neither check wrote a message, and only then does the
                // plan run.
                if (string.IsNullOrEmpty(newRowResult[PropertyDefinitions.Result.Name].ToString()))
                {
                    TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
                    var spCommandResult = transientPlanExecutor.ExecutePlan();
                    newRowResult[PropertyDefinitions.Result.Name] = Resources.label_Success;
                }
            }
            catch (Exception ex)
            {
                newRowResult[PropertyDefinitions.Result.Name] = ex.Message;
            }

            resultTable.Rows.Add(newRowResult);

            return resultTable;
        }

        private DataTable ExecuteRemoveK2TrackingSettingMethod()
        {
            dynamic planDataObject = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            // GetValidateUrl runs before the try block, so an exception it throws reaches
            // ExecuteObject rather than becoming a Result message. An invalid url comes back as
            // the empty string.
            string siteUrl = GetValidateUrl(planDataObject.SiteCollectionUrl);

            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;

            resultTable.Columns.Add(PropertyDefinitions.Result.Name, typeof(string));
            var newRowResult = resultTable.NewRow();

            try
            {
                // A site collection url that failed validation gets the invalid-url message and
                // the plan is not run.
                if (string.IsNullOrEmpty(siteUrl))
                {
                    newRowResult[PropertyDefinitions.Result.Name] = string.Format(Resources.error_InvalidUrl, PropertyDefinitions.SiteCollectionUrl.Name);
                }
                else
                {
                    TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
                    var spCommandResult = transientPlanExecutor.ExecutePlan();
                    newRowResult[PropertyDefinitions.Result.Name] = Resources.label_Success;
                }
            }
            catch (Exception ex)
            {
                newRowResult[PropertyDefinitions.Result.Name] = ex.Message;
            }

            resultTable.Rows.Add(newRowResult);

            return resultTable;
        }

        private DataTable ExecuteCreateOrUpdateK2ServerTrackingSettingMethod()
        {
            dynamic planDataObject = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            // The K2 url and runtime url come from PlanData. Both must be non-empty for the plan
            // to run.
            string k2Url = planDataObject.K2Url;
            string sfRuntimeUrl = planDataObject.SmartFormsRuntimeUrl;

            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;

            resultTable.Columns.Add(PropertyDefinitions.Result.Name, typeof(string));
            var newRowResult = resultTable.NewRow();

            try
            {
                if (string.IsNullOrEmpty(k2Url))
                {
                    newRowResult[PropertyDefinitions.Result.Name] = string.Format(Resources.error_InvalidUrl, PropertyDefinitions.K2Url.Name);
                }

                // Checked after the K2 url, so when both are empty the SmartFormsRuntimeUrl
                // message is the one reported.
                if (string.IsNullOrEmpty(sfRuntimeUrl))
                {
                    newRowResult[PropertyDefinitions.Result.Name] = string.Format(Resources.error_InvalidUrl, PropertyDefinitions.SmartFormsRuntimeUrl.Name);
                }

                if (string.IsNullOrEmpty(newRowResult[PropertyDefinitions.Result.Name].ToString()))
                {
                    TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
                    var spCommandResult = transientPlanExecutor.ExecutePlan();
                    newRowResult[PropertyDefinitions.Result.Name] = Resources.label_Success;
                }
            }
            catch (Exception ex)
            {
                newRowResult[PropertyDefinitions.Result.Name] = ex.Message;
            }

            resultTable.Rows.Add(newRowResult);

            return resultTable;
        }

        private DataTable ExecuteRemoveK2ServerTrackingSettingMethod()
        {
            dynamic planDataObject = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            // Normalized by GetValidateUrl outside the try block. An invalid url becomes the empty
            // string and is reported below.
            string k2Url = GetValidateUrl(planDataObject.K2Url);

            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;

            resultTable.Columns.Add(PropertyDefinitions.Result.Name, typeof(string));
            var newRowResult = resultTable.NewRow();

            try
            {
                if (string.IsNullOrEmpty(k2Url))
                {
                    newRowResult[PropertyDefinitions.Result.Name] = string.Format(Resources.error_InvalidUrl, PropertyDefinitions.K2Url.Name);
                }
                else
                {
                    TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
                    var spCommandResult = transientPlanExecutor.ExecutePlan();
                    newRowResult[PropertyDefinitions.Result.Name] = Resources.label_Success;
                }
            }
            catch (Exception ex)
            {
                newRowResult[PropertyDefinitions.Result.Name] = ex.Message;
            }

            resultTable.Rows.Add(newRowResult);

            return resultTable;
        }

        private DataTable ExecuteGetK2TrackingSettingMethod()
        {
            dynamic planDataObject = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            // The site collection url is validated before the plan runs, and an invalid one skips
            // the plan.
            string siteUrl = GetValidateUrl(planDataObject.SiteCollectionUrl);

            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;

            resultTable.Columns.Add(PropertyDefinitions.SiteCollectionUrl.Name, typeof(string));
            resultTable.Columns.Add(PropertyDefinitions.K2Url.Name, typeof(string));
            resultTable.Columns.Add(PropertyDefinitions.Result.Name, typeof(string));

            var newRowResult = resultTable.NewRow();

            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    newRowResult[PropertyDefinitions.Result.Name] = string.Format(Resources.error_InvalidUrl, PropertyDefinitions.SiteCollectionUrl.Name);
                }
                else
                {
                    TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
                    var spCommandResult = transientPlanExecutor.ExecutePlan();
                    // The plan's value is the matching setting item. A null value or one of
                    // another type is reported as label_SiteCollSettingNotFound in the Result
                    // column.
                    var listItem = spCommandResult.Value as ListItem;

                    if (listItem == null)
                    {
                        newRowResult[PropertyDefinitions.Result.Name] = Resources.label_SiteCollSettingNotFound;
                    }
                    else
                    {
                        // On success the row carries the stored urls and the success label. On any
                        // failure path only Result is filled.
                        newRowResult[PropertyDefinitions.SiteCollectionUrl.Name] = listItem[KnownConsts.SiteCollURL].ToString();
                        newRowResult[PropertyDefinitions.K2Url.Name] = listItem[KnownConsts.K2URL].ToString();
                        newRowResult[PropertyDefinitions.Result.Name] = Resources.label_Success;
                    }
                }
            }
            catch (Exception ex)
            {
                newRowResult[PropertyDefinitions.Result.Name] = ex.Message;
            }

            resultTable.Rows.Add(newRowResult);

            return resultTable;
        }

        private DataTable ExecuteGetK2ServerTrackingSettingMethod()
        {
            dynamic planDataObject = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            // Same validation pattern as the site collection lookup, applied to the K2 server url.
            string k2Url = GetValidateUrl(planDataObject.K2Url);

            var resultTable = new DataTable("resultTable");
            resultTable.Locale = CultureInfo.InvariantCulture;

            resultTable.Columns.Add(PropertyDefinitions.K2Url.Name, typeof(string));
            resultTable.Columns.Add(PropertyDefinitions.DefaultServer.Name, typeof(string));
            resultTable.Columns.Add(PropertyDefinitions.SmartFormsRuntimeUrl.Name, typeof(string));
            resultTable.Columns.Add(PropertyDefinitions.Result.Name, typeof(string));

            var newRowResult = resultTable.NewRow();

            try
            {
                if (string.IsNullOrEmpty(k2Url))
                {
                    newRowResult[PropertyDefinitions.Result.Name] = string.Format(Resources.error_InvalidUrl, PropertyDefinitions.K2Url.Name);
                }
                else
                {
                    TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
                    var spCommandResult = transientPlanExecutor.ExecutePlan();
                    var listItem = spCommandResult.Value as ListItem;

                    // A missing server setting is reported with label_SiteCollSettingNotFound, the
                    // same label the site collection variant uses.
                    if (listItem == null)
                    {
                        newRowResult[PropertyDefinitions.Result.Name] = Resources.label_SiteCollSettingNotFound;
                    }
                    else
                    {
                        newRowResult[PropertyDefinitions.K2Url.Name] = listItem[KnownConsts.K2URL].ToString();
                        newRowResult[PropertyDefinitions.DefaultServer.Name] = listItem[KnownConsts.Default].ToString();
                        newRowResult[PropertyDefinitions.SmartFormsRuntimeUrl.Name] = listItem[KnownConsts.SFRuntimeURL].ToString();
                        newRowResult[PropertyDefinitions.Result.Name] = Resources.label_Success;
                    }
                }
            }
            catch (Exception ex)
            {
                newRowResult[PropertyDefinitions.Result.Name] = ex.Message;
            }

            resultTable.Rows.Add(newRowResult);

            return resultTable;
        }
        #endregion

        #region -- Scope : Utils --

        /// <summary>
        /// One cache for the whole process, shared by every instance and thread.
        /// ConcurrentDictionary allows concurrent reads and writes without extra locking.
        /// </summary>
        public static ConcurrentDictionary<string, K2SettingsList> _settingsListCache = new ConcurrentDictionary<string, K2SettingsList>();

        /// <summary>
        /// Holds the nine settings values as strings. They are set once in the constructor and read
        /// through private-set properties, while IsDirty is the only member that can change
        /// afterwards.
        /// </summary>
        public class K2SettingsList
        {
            /// <summary>
            /// The one publicly settable flag on an otherwise fixed set of values.
            /// </summary>
            public bool IsDirty { get; set; }
            public string SmartFormsRuntimeUrl { get; private set; }
            public string SolutionDesigners { get; private set; }
            public string SolutionParticipants { get; private set; }
            public string K2ApplicationFullControl { get; private set; }
            public string K2ApplicationFormsBaseURL { get; private set; }
            public string K2ApplicationVersion { get; private set; }
            public string EnvLibSFDesignerFieldName { get; private set; }
            public string EnvLibSFRuntimeFieldName { get; private set; }
            public string SiteCollAutoActivate { get; private set; }

            public K2SettingsList(string smartFormsRuntimeUrl, string solutionDesigners, string solutionParticipants, string k2ApplicationFullControl, string k2ApplicationFormsBaseURL, string k2ApplicationVersion, string envLibSFDesignerFieldName, string envLibSFRuntimeFieldName, string siteCollAutoActivate)
            {
                this.SmartFormsRuntimeUrl = smartFormsRuntimeUrl;
                this.SolutionDesigners = solutionDesigners;
                this.SolutionParticipants = solutionParticipants;
                this.K2ApplicationFullControl = k2ApplicationFullControl;
                this.K2ApplicationFormsBaseURL = k2ApplicationFormsBaseURL;
                this.K2ApplicationVersion = k2ApplicationVersion;
                this.EnvLibSFDesignerFieldName = envLibSFDesignerFieldName;
                this.EnvLibSFRuntimeFieldName = envLibSFRuntimeFieldName;
                this.SiteCollAutoActivate = siteCollAutoActivate;
            }

            /// <summary>
            /// A cached entry counts as valid only when all nine values are neither null nor empty.
            /// For example, one empty SiteCollAutoActivate makes the whole entry invalid.
            /// </summary>
            public bool ValidCache()
            {
                // test for null or empty values
                return (!string.IsNullOrEmpty(SmartFormsRuntimeUrl) &&
                        !string.IsNullOrEmpty(SolutionDesigners) &&
                        !string.IsNullOrEmpty(SolutionParticipants) &&
                        !string.IsNullOrEmpty(K2ApplicationFullControl) &&
                        !string.IsNullOrEmpty(K2ApplicationFormsBaseURL) &&
                        !string.IsNullOrEmpty(K2ApplicationVersion) &&
                        !string.IsNullOrEmpty(EnvLibSFDesignerFieldName) &&
                        !string.IsNullOrEmpty(EnvLibSFRuntimeFieldName) &&
                        !string.IsNullOrEmpty(SiteCollAutoActivate));
            }
        }

        #endregion

        #region Util

        /// <summary>
        /// The column set matches the values ExecuteGetVelvaDexettings writes, all typed string.
        /// </summary>
        private DataTable BuildVelvaDexettingsTable()
        {
            var resultSettingsDataTable = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture,
                Columns =
                {
                    {PropertyDefinitions.SmartFormsRuntimeUrl.Name, typeof (string)},
                    {PropertyDefinitions.SolutionDesigners.Name, typeof (string)},
                    {PropertyDefinitions.SolutionParticipants.Name, typeof (string)},
                    {PropertyDefinitions.ApplicationFullControl.Name, typeof (string)},
                    {PropertyDefinitions.FormsBaseUrl.Name, typeof (string)},
                    {PropertyDefinitions.ApplicationVersion.Name, typeof (string)},
                    {PropertyDefinitions.SmartFormsDesignerFieldName.Name, typeof (string)},
                    {PropertyDefinitions.SmartFormsRuntimeFieldName.Name, typeof (string)},
                    {PropertyDefinitions.SiteCollectionAutoActivate.Name, typeof (string)}
                }
            };

            return resultSettingsDataTable;
        }


        /// <summary>
        /// The columns come from the method's return properties. Each field adds a row with only
        /// its Title set.
        /// </summary>
        private DataTable BuildUnsupportedFieldsTable(IEnumerable<Field> fields, IList<Property> returns)
        {
            var resultDataTable = RuntimeHelper.InstantiateResultTable(returns);
            foreach (var field in fields)
            {
                CreateTableRowForListField(resultDataTable, field);
            }
            return resultDataTable;
        }

        private void CreateTableRowForListField(DataTable dt, Field field)
        {
            var newRow = dt.NewRow();
            newRow[PropertyDefinitions.Title.Name] = field.Title;
            dt.Rows.Add(newRow);
        }

        /// <summary>
        /// The columns come from the method's return properties. A null collection gives a table
        /// with no rows, and each content type adds a row with only its name set.
        /// </summary>
        private DataTable BuildUnsupportedContentTypesTable(IEnumerable<ContentType> contentTypeCol, IList<Property> returns)
        {
            using (var resultDataTable = RuntimeHelper.InstantiateResultTable(returns))
            {
                resultDataTable.Locale = CultureInfo.InvariantCulture;
                if (contentTypeCol == null)
                {
                    return resultDataTable;
                }
                foreach (var contentType in contentTypeCol)
                {
                    CreateTableRowForContentTypeFields(resultDataTable, contentType);
                }
                return resultDataTable;
            }
        }

        private void CreateTableRowForContentTypeFields(DataTable dt, ContentType contentType)
        {
            var newRow = dt.NewRow();
            newRow[PropertyDefinitions.ListContentTypeName.Name] = contentType.Name;
            dt.Rows.Add(newRow);
        }

        /// <summary>
        /// Opens a SmartObject connection with the given connection string and fills the named list
        /// method's filter and inputs. It then returns the rows as a DataTable, and the connection
        /// is disposed when the using block ends.
        /// </summary>
        private DataTable ExecuteSmartObjectListMethod(string smartObjectName, string methodName, string hostServerConnectionString, Dictionary<string, string> inputProperties, Filter filter = null)
        {
            var smoServer = new SmartObjectClientServer();
            using (var connection = smoServer.CreateConnection())
            {
                connection.Open(hostServerConnectionString);
                var smObj = smoServer.GetSmartObject(smartObjectName);
                smObj.MethodToExecute = methodName;

                if (filter != null)
                {
                    // The filter is set only when a caller passes one.
                    // ExecuteGetK2FQNForSharePointGroups does not pass one.
                    smObj.ListMethods[methodName].Filter = filter;
                }
                foreach (var input in inputProperties)
                {
                    // Each dictionary key must name an input property of that list method. The
                    // string value is assigned as it stands.
                    smObj.ListMethods[methodName].InputProperties[input.Key].Value = input.Value;
                }

                var result = smoServer.ExecuteListDataTable(smObj);
                return result;
            }
        }

        /// <summary>
        /// Runs a SmartObject read method and returns the properties of the single result. A null
        /// input dictionary means no inputs are set.
        /// </summary>
        private SmartPropertyCollection ExecuteSmartObjectReadMethod(string smartObjectName, string methodName, string hostServerConnectionString, Dictionary<string, string> inputProperties)
        {
            var smoServer = new SmartObjectClientServer();
            SmartObject smObj = null;
            using (var connection = smoServer.CreateConnection())
            {
                connection.Open(SharePointService.Configuration.HostServerConnString);
                smObj = smoServer.GetSmartObject(smartObjectName);
                smObj.MethodToExecute = methodName;
                if (inputProperties != null)
                {
                    foreach (var input in inputProperties)
                    {
                        smObj.Methods[methodName].InputProperties[input.Key].Value = input.Value;
                    }
                }
                // ExecuteScalar returns the populated SmartObject. Callers index its Properties by
                // name, for example "K2FQN".
                var result = smoServer.ExecuteScalar(smObj);
                return result.Properties;
            }
        }

        private DataTable ExecuteGetListUnsupportedFieldsByIdMethod()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan's value must be a List with its fields loaded. Unsupported fields are
            // judged against Version16 rather than the runtime version.
            var fieldsUnsupported = (transientPlanExecutor.ExecutePlan().Value as List).Fields.ToList().GetUnsupportedFields(SharePointVersion.Version16);

            return BuildUnsupportedFieldsTable(fieldsUnsupported, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetListUnuspportedContentTypesByIdMethod()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // Same as the field variant, for content types, also judged against Version16.
            var contentTypesUnsupported = (transientPlanExecutor.ExecutePlan().Value as List).ContentTypes.ToList().GetUnsupportedContentTypes(SharePointVersion.Version16);

            return BuildUnsupportedContentTypesTable(contentTypesUnsupported, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable ExecuteGetContentTypesWithInvalidInputs()
        {
            // Always throws NotImplementedException. The message is built from
            // error_MethodObsolete with the IsFormsGenerationSupported method name.
            throw new NotImplementedException(string.Format(Resources.error_MethodObsolete, K2ApplicationMethod.IsFormsGenerationSupported));
        }

        private DataTable ExecuteIsFormsGenerationSupported()
        {
            TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            string contentTypesUnsupported;
            // The out parameter receives the unsupported content types as one string, which is
            // stored as is next to the boolean result.
            var isFormsGenerationSupported = (transientPlanExecutor.ExecutePlan().Value as List).IsFormsGenerationSupported(out contentTypesUnsupported);

            // The table comes from an extension on the return properties. The row must set only
            // columns those properties define.
            var resultTable = this.OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties().InstantiateNewResultTableForReturnProperties();
            var newRow = resultTable.NewRow();
            newRow[PropertyDefinitions.UnsupportedContentTypes.Name] = contentTypesUnsupported;
            newRow[PropertyDefinitions.IsFormsGenerationSupported.Name] = isFormsGenerationSupported;
            resultTable.Rows.Add(newRow);

            return resultTable;
        }

        /// <summary>
        /// Rewrites each method element in place and returns the same element. Required names from
        /// validation, and display and type metadata looked up in the service object's properties
        /// by name, become attributes on the input and return properties. The metadata, validation
        /// and parameters elements are then pruned.
        /// </summary>
        private XElement addMethodPropertyMetadata(XElement serviceObjectXml, XElement methodsXml)
        {
            foreach (var methodXml in methodsXml.Elements())
            {
                // Null means the method had no validation element, or one with no children. In
                // both cases no input is marked required.
                List<string> methodRequiredProps = null;
                if (methodXml.Element("validation") != null)
                {
                    var validationXml = methodXml.Element("validation");
                    if (validationXml != null && validationXml.HasElements)
                    {
                        methodRequiredProps = new List<string>();
                        // A validation element with children but no requiredproperties gives an
                        // empty list.
                        foreach (var reqPropXml in methodXml.Element("validation")?.Element("requiredproperties")?.Elements() ?? Enumerable.Empty<XElement>())
                        {
                            // The Contains check keeps each required name once even when
                            // requiredproperties lists it twice.
                            if (!methodRequiredProps.Contains(reqPropXml.Attribute("name").Value))
                            {
                                methodRequiredProps.Add(reqPropXml.Attribute("name").Value);
                            }
                        }
                    }
                    // Validation is removed after its names are collected, so the output carries
                    // only the required attributes added below.
                    methodXml.Element("validation")?.Remove();
                }

                var methodInputXml = methodXml.Element("input");
                if (methodInputXml != null)
                {
                    foreach (var inputPropXml in methodInputXml.Elements())
                    {
                        var inPropName = inputPropXml.Attribute("name").Value;
                        var maxLength = string.Empty;
                        var allowMultiples = string.Empty;
                        var userSelectionMode = string.Empty;
                        // Looks up the service object property with the same name as the input. An
                        // input with no matching property gets only the required attribute, if
                        // that applies.
                        var serviceObjectSource = serviceObjectXml.XPathSelectElement("properties/property[@name='" + inPropName + "']");
                        if (serviceObjectSource != null)
                        {
                            // A property without an sotype attribute is treated as "text". This
                            // means its CharacterLength can become maxlength and sotype="text" is
                            // always written.
                            var sourceSOType = serviceObjectSource.Attribute("sotype") != null ? serviceObjectSource.Attribute("sotype").Value : "text";
                            if (sourceSOType.ToLowerInvariant().Equals("text")
                                && serviceObjectSource.XPathSelectElement("metadata/service/key[@name='CharacterLength']") != null)
                            {
                                // maxlength comes from CharacterLength only for text properties.
                                // For example, a number property with a CharacterLength key gets
                                // no maxlength.
                                maxLength = serviceObjectSource.XPathSelectElement("metadata/service/key[@name='CharacterLength']").Value;
                            }
                            if (serviceObjectSource.XPathSelectElement("metadata/service/key[@name='AllowMultiples']") != null)
                            {
                                allowMultiples = serviceObjectSource.XPathSelectElement("metadata/service/key[@name='AllowMultiples']").Value;
                            }
                            if (serviceObjectSource.XPathSelectElement("metadata/service/key[@name='UserSelectionMode']") != null)
                            {
                                userSelectionMode = serviceObjectSource.XPathSelectElement("metadata/service/key[@name='UserSelectionMode']").Value;
                            }

                            var inPropDispName = serviceObjectSource.XPathSelectElement("metadata/display/displayname") != null ? serviceObjectSource.XPathSelectElement("metadata/display/displayname").Value : string.Empty;
                            if (!string.IsNullOrEmpty(inPropDispName))
                            {
                                inputPropXml.Add(new XAttribute("displayName", inPropDispName));
                            }
                            if (!string.IsNullOrEmpty(sourceSOType))
                            {
                                inputPropXml.Add(new XAttribute("sotype", sourceSOType));
                            }
                            if (!string.IsNullOrEmpty(maxLength))
                            {
                                inputPropXml.Add(new XAttribute("maxlength", maxLength));
                            }
                            if (!string.IsNullOrEmpty(allowMultiples))
                            {
                                inputPropXml.Add(new XAttribute("allowsMultiples", allowMultiples));
                            }
                            if (!string.IsNullOrEmpty(userSelectionMode))
                            {
                                inputPropXml.Add(new XAttribute("userSelectionMode", userSelectionMode));
                            }
                        }
                        // Only inputs are marked required. Return properties below get the same
                        // metadata without this step.
                        if (methodRequiredProps != null && methodRequiredProps.Contains(inPropName))
                        {
                            inputPropXml.Add(new XAttribute("required", "true"));
                        }
                    }
                }

                var methodReturnXml = methodXml.Element("return");
                if (methodReturnXml != null)
                {
                    foreach (var returnPropXml in methodReturnXml.Elements())
                    {
                        var retPropName = returnPropXml.Attribute("name").Value;
                        var maxLength = string.Empty;
                        var allowMultiples = string.Empty;
                        var userSelectionMode = string.Empty;
                        // Return properties are looked up in the service object's properties by
                        // name and enriched exactly like inputs.
                        var serviceObjectSource = serviceObjectXml.XPathSelectElement("properties/property[@name='" + retPropName + "']");
                        if (serviceObjectSource != null)
                        {
                            var sourceSOType = serviceObjectSource.Attribute("sotype") != null ? serviceObjectSource.Attribute("sotype").Value : "text";
                            if (sourceSOType.ToLowerInvariant().Equals("text")
                                && serviceObjectSource.XPathSelectElement("metadata/service/key[@name='CharacterLength']") != null)
                            {
                                maxLength = serviceObjectSource.XPathSelectElement("metadata/service/key[@name='CharacterLength']").Value;
                            }
                            if (serviceObjectSource.XPathSelectElement("metadata/service/key[@name='AllowMultiples']") != null)
                            {
                                allowMultiples = serviceObjectSource.XPathSelectElement("metadata/service/key[@name='AllowMultiples']").Value;
                            }
                            if (serviceObjectSource.XPathSelectElement("metadata/service/key[@name='UserSelectionMode']") != null)
                            {
                                userSelectionMode = serviceObjectSource.XPathSelectElement("metadata/service/key[@name='UserSelectionMode']").Value;
                            }

                            var retPropDispName = serviceObjectSource.XPathSelectElement("metadata/display/displayname") != null ? serviceObjectSource.XPathSelectElement("metadata/display/displayname").Value : string.Empty;
                            if (!string.IsNullOrEmpty(retPropDispName))
                            {
                                returnPropXml.Add(new XAttribute("displayName", retPropDispName));
                            }
                            if (!string.IsNullOrEmpty(sourceSOType))
                            {
                                returnPropXml.Add(new XAttribute("sotype", sourceSOType));
                            }
                            if (!string.IsNullOrEmpty(maxLength))
                            {
                                returnPropXml.Add(new XAttribute("maxlength", maxLength));
                            }
                            if (!string.IsNullOrEmpty(allowMultiples))
                            {
                                returnPropXml.Add(new XAttribute("allowsMultiples", allowMultiples));
                            }
                            if (!string.IsNullOrEmpty(userSelectionMode))
                            {
                                returnPropXml.Add(new XAttribute("userSelectionMode", userSelectionMode));
                            }
                        }
                    }
                }

                // The method's display name is read before metadata might be removed a few lines
                // below.
                var methodDisplayName = (methodXml.XPathSelectElement("metadata/display/displayname") != null) ? methodXml.XPathSelectElement("metadata/display/displayname").Value : string.Empty;
                if (methodXml.XPathSelectElement("metadata/service") != null && methodXml.XPathSelectElement("metadata/service").HasElements)
                {
                    // The service metadata element is copied to be a direct child of the method,
                    // because an element that already has a parent is cloned when added. This
                    // happens only when it has children.
                    methodXml.Add(methodXml.XPathSelectElement("metadata/service"));
                }
                // Metadata is removed only when a display name was found. Without one the original
                // metadata stays, next to any service copy made above.
                if (!string.IsNullOrEmpty(methodDisplayName))
                {
                    methodXml.Add(new XAttribute("displayName", methodDisplayName));
                    methodXml.Element("metadata")?.Remove();
                }

                // Parameters are always dropped from the output method definition.
                if (methodXml.Element("parameters") != null)
                {
                    methodXml.Element("parameters")?.Remove();
                }
            }
            return methodsXml;
        }

        private string GetValidateUrl(string url)
        {
            // The url is escaped before the absolute-url check, so unescaped characters do not by
            // themselves fail it. Relative urls fail the check and give the empty string.
            if (Uri.IsWellFormedUriString(Uri.EscapeUriString(url), UriKind.Absolute))
            {
                // Only one trailing slash is removed. A url ending in "/" loses that one
                // character, while one ending in "//" keeps a single "/".
                if (url.EndsWith("/"))
                {
                    return url.Substring(0, url.Length - 1);
                }

                return url;
            }

            return string.Empty;
        }

        private DataTable ExecuteUploadK2WebPartsMethod()
        {
            var resultTable = new DataTable();
            resultTable.Locale = CultureInfo.InvariantCulture;
            resultTable.Columns.Add(PropertyDefinitions.Result.Name, typeof(string));

            var resultRow = resultTable.NewRow();
            try
            {
                // The plan performs the upload. Only whether it threw matters for the Result row.
                TransientPlanExecutor transientPlanExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
                var clientResult = transientPlanExecutor.ExecutePlan();
                resultRow[PropertyDefinitions.Result.Name] = Resources.label_Success;
            }
            catch (ServerUnauthorizedAccessException)
            {
                // This catch must stay before the general Exception catch. Otherwise the marker
                // string would be replaced by the exception's message.
                resultRow[PropertyDefinitions.Result.Name] = "SERVERUNAUTHORIZEDACCESSEXCEPTION"; // Consumers of this method needs to know if this specific exception occurred.
            }
            catch (Exception ex)
            {
                // Any other failure is reported as its message in the Result column instead of
                // being thrown to ExecuteObject.
                resultRow[PropertyDefinitions.Result.Name] = ex.Message;
            }

            resultTable.Rows.Add(resultRow);

            return resultTable;
        }
        #endregion
    }
}
