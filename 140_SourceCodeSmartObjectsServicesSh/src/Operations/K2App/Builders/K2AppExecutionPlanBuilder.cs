/*
 * Maps a method name to the execution plan that carries it out. Create switches on MethodName,
 * which the constructor hands to ExecutionPlanBuilderBase. For each recognised name it builds a
 * new plan index over the base's ClientExecutionPlanContext and InputProperties, then calls one
 * factory method on that index. ReadPlanIndex, UpdatePlanIndex and the SPGroup ReadPlanIndex
 * supply the plans. A caller gets back a plan, null for one name, or an exception for one retired
 * name and for any unrecognised name.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Plans;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Builders
{
    /// <summary>
    /// Keeps no state of its own; everything Create reads comes from the base class.
    /// </summary>
    internal class K2AppExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        /// <summary>
        /// Passes every argument to the base unchanged. Of the values stored there, Create reads
        /// only MethodName, ClientExecutionPlanContext and InputProperties.
        /// </summary>
        internal K2AppExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, SourceCode.SmartObjects.Services.ServiceSDK.ServiceAssemblyBase serviceAssemblyBase) :
            base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
        }

        /// <summary>
        /// Builds a new plan index object on every call, so two calls never share an index
        /// instance. The name comparison is the exact, case-sensitive equality of a C# string
        /// switch: "getsmartformsdetails" does not match "GetSmartFormsDetails" and falls through
        /// to the default branch.
        /// </summary>
        public IExecutionPlan Create()
        {
            switch (MethodName)
            {
                // Each case pairs one method name with one index class and one factory method. A
                // new method name needs a case here, or Create throws for it.
                case "GetSmartFormsDetails":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetSmartFormsDetailsExecutionPlan();
                case "GetSPListSchemaHash":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetListSchemaHashExecutionPlan();
                case "GetVelvaDexettings":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetVelvaDexettingsExecutionPlan();
                case "GetK2ForSharePointFormDetails":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetK2ForSharePointFormDetailsExecutionPlan();
                case "GetListRelationshipsForRefresh":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetListRelationshipsForRefreshExecutionPlan();
                case "GetFormNamesForCurrentList":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetFormNamesForCurrentListExecutionPlan();
                case "ManageK2ApplicationForms":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).EnsureK2ApplicationForms();
                case "SetListFormsUrl":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).SetListFormsUrlExecutionPlan();
                case "ManageVelvaDexettings":
                    // Passes null to EnsureK2SettingsListExecutionPlan. It is the only call in
                    // this switch that takes an argument beyond the index's own context and input
                    // properties.
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).EnsureK2SettingsListExecutionPlan(null);
                case "SetListFormsUrlFromXml":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).SetListFormsUrlFromXmlExecutionPlan();
                case "ResetListFormsUrl":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).ResetListFormsUrlExecutionPlan();
                case "GetListFormsUrl":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetListFormsUrlExecutionPlan();
                case "RemoveApp":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RemoveAppExecutionPlan();
                case "GetSPListServiceObjectXml":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetServiceObjectXmlExecutionPlan();
                case "GetSmartObjetMethodsDefinition":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetSmartObjetMethodsDefinitionExecutionPlan();
                case "GetSmartObjectName":
                    // Builds no plan and returns null, so code that calls Create has to allow a
                    // null result for this name.
                    return null;
                case "GetK2SettingsListById":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetVelvaDexettingsListByIdExecutionPlan();
                case "IsFormsGenerationSupported":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).IsFormsGenerationSupportedExecutionPlan();
                case "GetContentTypesWithInvalidInputs":
                    // Throws instead of returning a plan. The message comes from the
                    // error_MethodObsolete resource, with "IsFormsGenerationSupported" inserted as
                    // its format argument.
                    throw new NotImplementedException(string.Format(Properties.Resources.error_MethodObsolete, "IsFormsGenerationSupported"));
                case "GetUnsupportedFieldsByListId":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetUnSupportedFieldsByListIdExecutionPlan();
                case "GetUnsupportedContentTypesByListId":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetUnsupportedContentTypesByListIdExecutionPlan();
                case "GetK2FQNForSharePointUsers":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetK2FQNForSharePointUsersExecutionPlan();
                case "GetK2EmailsForSharePointUsers":
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetK2EmailsForSharePointUsers();
                case "GetK2EmailsForSharePointGroupMembers":
                    // The cast goes through object, so the compiler accepts it whatever the
                    // factory method's declared return type is. At run time it throws
                    // InvalidCastException unless the returned object is an SPExecutionPlan.
                    return (SPExecutionPlan)(object)new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetK2EmailsForSharePointGroupMembersExecutionPlan();
                case "GetK2FQNForSharePointGroups":
                    // Uses the fully qualified SPGroup ReadPlanIndex, which is a different type
                    // from the K2App ReadPlanIndex in the other read cases. Its
                    // GetPrincipalsByIdsExecutionPlan builds the plan from the same context and
                    // input properties.
                    return new SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetPrincipalsByIdsExecutionPlan();
                case "DeactivateSite":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).DeactivateSiteExecutionPlan();
                case "DeactivateSiteCollection":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).DeactivateSiteCollectionExecutionPlan();
                case "AddWebRibbonUserCustomActions":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).AddWebRibbonUserCustomActionsExecutionPlan();
                case "AddSiteCollRibbonUserCustomActions":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).AddSiteCollRibbonUserCustomActionsExecutionPlan();
                case "UploadK2WebParts":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).UploadK2WebPartsExecutionPlan();
                // The tracking-setting names go to UpdatePlanIndex, including the Get ones.
                case "GetK2TrackingSettings":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).GetK2TrackingSettingsExecutionPlan();
                case "GetK2TrackingSetting":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).GetK2TrackingSettingExecutionPlan();
                case "GetK2TrackingSettingsForK2Server":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).GetK2TrackingSettingsForK2ServerExecutionPlan();
                case "RemoveK2TrackingSetting":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RemoveK2TrackingSettingExecutionPlan();
                case "CreateOrUpdateK2TrackingSetting":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).CreateOrUpdateK2TrackingSettingExecutionPlan();
                case "GetK2ServerTrackingSettings":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).GetK2ServerTrackingSettingsExecutionPlan();
                case "GetK2ServerTrackingSetting":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).GetK2ServerTrackingSettingExecutionPlan();
                case "RemoveK2ServerTrackingSetting":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RemoveK2ServerTrackingSettingExecutionPlan();
                case "CreateOrUpdateK2ServerTrackingSetting":
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).CreateOrUpdateK2ServerTrackingSettingExecutionPlan();
                default:
                    // Catches every name without a case, including a null MethodName, because a
                    // string switch sends null to default. The resource message is formatted with
                    // the name; a null name formats as empty text.
                    throw new ArgumentException(string.Format(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
