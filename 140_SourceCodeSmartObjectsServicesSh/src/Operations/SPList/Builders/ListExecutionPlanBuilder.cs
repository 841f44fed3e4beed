/*
 * Maps a SmartObject method name to the execution plan that carries out the matching list
 * operation. Create switches on the MethodName held by the base builder. It then constructs a
 * read, create, update or delete plan index over the same client plan context and input
 * properties, and returns the plan that index builds for that method. Names with no case raise an
 * ArgumentException, so every supported method must appear here for its plan to be found.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders
{
    using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;
    using System.Collections.Generic;

    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Taxonomy;

    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Factories;
    using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;

    internal class ListExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        #region Constructors

        /// <summary>
        /// Passes every argument to the base builder, which exposes them to Create as MethodName,
        /// InputProperties and ClientExecutionPlanContext.
        /// </summary>
        internal ListExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> paramaters, ServiceAssemblyBase serviceAssemblyBase)
            : base(clientExecutionPlanContext, methodName, inputProperties, paramaters, serviceAssemblyBase)
        {
            //// no base initialization needed
        }

        #endregion

        #region Methods

        /// <summary>
        /// A fresh plan index is built on each call, so no state carries over between plans. The
        /// choice rests only on MethodName, which the string switch compares exactly and
        /// case-sensitively.
        /// </summary>
        public IExecutionPlan Create()
        {
            switch (this.MethodName)
            {
                // The three single-list reads differ only in which ReadPlanIndex plan method they
                // call; the index receives the same inputs in each case.
                case "GetListById":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, InputProperties);
                        return readPlanIndex.GetListByIdExecutionPlan();
                    }

                case "GetListByTitle":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListByTitleExecutionPlan();
                    }

                case "GetListByName":
                    {
                        var readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListByNameExecutionPlan();
                    }

                // Both P-and-D reads pass false to the read index, as GetLists does further down;
                // the flag is interpreted inside ReadPlanIndex.
                case "GetListsForPAndD":
                    {
                        var readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListsForPAndDExecutionPlan(false);
                    }

                case "GetListForPAndD":
                    {
                        var readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListForPAndDExecutionPlan(false);
                    }

                // CreateList is the only method served by CreatePlanIndex.
                case "CreateList":
                    {
                        CreatePlanIndex createPlanIndex = new CreatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return createPlanIndex.CreateListExecutionPlan();
                    }

                // UpdateList and UpdateListById resolve to two separate plans on UpdatePlanIndex;
                // both receive the same input properties.
                case "UpdateList":
                    {
                        UpdatePlanIndex updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.UpdateListExecutionPlan();
                    }

                case "UpdateListById":
                    {
                        UpdatePlanIndex updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.UpdateListByIdExecutionPlan();
                    }

                // DeleteListByTitle maps to DeleteListExecutionPlan, whose name carries no ByTitle
                // part, while DeleteListById has its own plan.
                case "DeleteListByTitle":
                    {
                        DeletePlanIndex deletePlanIndex = new DeletePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return deletePlanIndex.DeleteListExecutionPlan();
                    }

                case "DeleteListById":
                    {
                        DeletePlanIndex deletePlanIndex = new DeletePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return deletePlanIndex.DeleteListByIdExecutionPlan();
                    }

                // GetLists passes false to GetListsExecutionPlan, as the P-and-D list read does.
                case "GetLists":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListsExecutionPlan(false);
                    }

                // Content types can be read by list ID or by list title, and each way has its own
                // read plan.
                case "GetContentTypesByListId":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetContentTypesByListIdExecutionPlan();
                    }

                case "GetContentTypesByListTitle":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetContentTypesByListTitleExecutionPlan();
                    }

                // The case label keeps its Method suffix, so callers must send the name exactly as
                // written; it maps to CheckListExistsByIdExecutionPlan.
                case "CheckIfListExistsByIdMethod":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.CheckListExistsByIdExecutionPlan();
                    }

                // Field reads come in three forms: all fields of a list by ID, one field by ID,
                // and one field by internal name.
                case "GetListFieldsById":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListFieldsByIdExecutionPlan();
                    }

                case "GetListFieldById":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListFieldByIdExecutionPlan();
                    }

                case "GetListFieldByInternalName":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListFieldByInternalNameExecutionPlan();
                    }

                    case "GetListWithSpecifiedProperties":
                    {
                        var readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListWithSpecifiedPropertiesPropertiesExecutionPlan();
                    }

                // Permission changes, recycling, restore, breaking inheritance, removing unique
                // permissions and adding content types all build their plans from UpdatePlanIndex,
                // as UpdateList does.
                case "AddUserOrGroupPermissionToListById":
                    {
                        var updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.AddUserOrGroupPermissionToListByIdExecutionPlan();
                    }

                case "RemoveUserOrGroupPermissionFromListById":
                    {
                        var updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.RemoveUserOrGroupPermissionFromListByIdExecutionPlan();
                    }

                // IsListSupported is the only read here whose plan method puts Get in front of the
                // method name: GetIsListSupportedExecutionPlan.
                case "IsListSupported":
                    {
                        ReadPlanIndex readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetIsListSupportedExecutionPlan();
                    }

                // Recycling a list, by title or by ID, is built as an update plan rather than a
                // delete plan.
                case "RecycleListByTitle":
                    {
                        var updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.RecycleListByTitleExecutionPlan();
                    }

                case "RecycleListById":
                    {
                        var updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.RecycleListByIdExecutionPlan();
                    }

                // RestoreList has a single plan, with no by-ID or by-title variant in this switch.
                case "RestoreList":
                    {
                        var updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.RestoreListExecutionPlan();
                    }

                // Stopping permission inheritance and deleting unique permissions are both keyed
                // by list ID only in this switch.
                case "StopInheritingPermissionsOnListById":
                    {
                        var updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.StopInheritingPermissionsOnListByIdExecutionPlan();
                    }

                case "DeleteUniquePermissionsFromListById":
                    {
                        var updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.DeleteUniquePermissionsFromListByIdExecutionPlan();
                    }
                // GetListItemFieldValuesById is served by the same ReadPlanIndex as the list
                // reads.
                case "GetListItemFieldValuesById":
                    {
                        var readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return readPlanIndex.GetListItemFieldValuesByIdExecutionPlan();
                    }

                case "AddContentTypes":
                    {
                        var updatePlanIndex = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        return updatePlanIndex.AddContentTypesExecutionPlan();
                    }

                // Any other name reaches this branch, including a null MethodName. The resource
                // message is formatted with the method name, so the error shows which name had no
                // plan.
                default:
                    throw new System.ArgumentException(string.Format(Properties.Resources.error_ExecutionPlanNotFoundForMethod, this.MethodName));
            }
        }

        #endregion
    }
}
