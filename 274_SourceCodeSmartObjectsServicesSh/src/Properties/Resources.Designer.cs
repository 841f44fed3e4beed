namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Properties {

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class Resources {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal Resources() {
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
        get {
            if ((resourceMan == null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources", typeof(Resources).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    internal static string AddClaimTypeMapping_ArgumentException_RoleClaim1 {
        get {
            return ResourceManager.GetString("AddClaimTypeMapping_ArgumentException_RoleClaim1", resourceCulture);
        }
    }
    
    internal static string AddSecurityLabel_requiredValueMessage {
        get {
            return ResourceManager.GetString("AddSecurityLabel_requiredValueMessage", resourceCulture);
        }
    }
    
    internal static string ArgumentException_CannotParse {
        get {
            return ResourceManager.GetString("ArgumentException_CannotParse", resourceCulture);
        }
    }
    
    internal static string DynamicUrlJavaScriptFallback {
        get {
            return ResourceManager.GetString("DynamicUrlJavaScriptFallback", resourceCulture);
        }
    }
    
    internal static string EnableCommonSmartObjectCaching {
        get {
            return ResourceManager.GetString("EnableCommonSmartObjectCaching", resourceCulture);
        }
    }
    
    internal static string EnableUnsupportedListCaching {
        get {
            return ResourceManager.GetString("EnableUnsupportedListCaching", resourceCulture);
        }
    }
    
    internal static string error_AADResourceNotFound {
        get {
            return ResourceManager.GetString("error_AADResourceNotFound", resourceCulture);
        }
    }
    
    internal static string error_AccessDenied {
        get {
            return ResourceManager.GetString("error_AccessDenied", resourceCulture);
        }
    }
    
    internal static string error_activateSiteCollection {
        get {
            return ResourceManager.GetString("error_activateSiteCollection", resourceCulture);
        }
    }
    
    internal static string error_AppOnlyRPExistsCheckFailed {
        get {
            return ResourceManager.GetString("error_AppOnlyRPExistsCheckFailed", resourceCulture);
        }
    }
    
    internal static string error_AppSettingNotFound {
        get {
            return ResourceManager.GetString("error_AppSettingNotFound", resourceCulture);
        }
    }
    
    internal static string error_CannotCastFormBaseObjectToViewObject {
        get {
            return ResourceManager.GetString("error_CannotCastFormBaseObjectToViewObject", resourceCulture);
        }
    }
    
    internal static string error_CatIdParseFail {
        get {
            return ResourceManager.GetString("error_CatIdParseFail", resourceCulture);
        }
    }
    
    internal static string error_CouldNotParsePropertyAsGuid {
        get {
            return ResourceManager.GetString("error_CouldNotParsePropertyAsGuid", resourceCulture);
        }
    }
    
    internal static string error_CurrentPrincipalDomain {
        get {
            return ResourceManager.GetString("error_CurrentPrincipalDomain", resourceCulture);
        }
    }
    
    internal static string error_FormAlreadyExist {
        get {
            return ResourceManager.GetString("error_FormAlreadyExist", resourceCulture);
        }
    }
    
    internal static string error_FormCheckedOutByAnotherUser {
        get {
            return ResourceManager.GetString("error_FormCheckedOutByAnotherUser", resourceCulture);
        }
    }
    
    internal static string error_FormsEnvironmentNameGeneralSettings {
        get {
            return ResourceManager.GetString("error_FormsEnvironmentNameGeneralSettings", resourceCulture);
        }
    }
    
    internal static string error_GenerateReportsModifyRights {
        get {
            return ResourceManager.GetString("error_GenerateReportsModifyRights", resourceCulture);
        }
    }
    
    internal static string error_GetClaimsOnPremOnly {
        get {
            return ResourceManager.GetString("error_GetClaimsOnPremOnly", resourceCulture);
        }
    }
    
    internal static string error_InvalidAppCatalogUrl {
        get {
            return ResourceManager.GetString("error_InvalidAppCatalogUrl", resourceCulture);
        }
    }
    
    internal static string error_InvalidAppCatalogUrlFormat {
        get {
            return ResourceManager.GetString("error_InvalidAppCatalogUrlFormat", resourceCulture);
        }
    }
    
    internal static string error_InvalidFileExtension {
        get {
            return ResourceManager.GetString("error_InvalidFileExtension", resourceCulture);
        }
    }
    
    internal static string error_InvalidListIdInQueryString {
        get {
            return ResourceManager.GetString("error_InvalidListIdInQueryString", resourceCulture);
        }
    }
    
    internal static string error_InvalidManagementSmOVersion {
        get {
            return ResourceManager.GetString("error_InvalidManagementSmOVersion", resourceCulture);
        }
    }
    
    internal static string error_InvalidRecurrenceType {
        get {
            return ResourceManager.GetString("error_InvalidRecurrenceType", resourceCulture);
        }
    }
    
    internal static string error_InvalidRecurrenceXml {
        get {
            return ResourceManager.GetString("error_InvalidRecurrenceXml", resourceCulture);
        }
    }
    
    internal static string error_InvalidSharePointServiceTypeGuid {
        get {
            return ResourceManager.GetString("error_InvalidSharePointServiceTypeGuid", resourceCulture);
        }
    }
    
    internal static string error_InvalidSiteCollectionUrl {
        get {
            return ResourceManager.GetString("error_InvalidSiteCollectionUrl", resourceCulture);
        }
    }
    
    internal static string error_InvalidSiteURL {
        get {
            return ResourceManager.GetString("error_InvalidSiteURL", resourceCulture);
        }
    }
    
    internal static string error_IsPrimaryListNotFound {
        get {
            return ResourceManager.GetString("error_IsPrimaryListNotFound", resourceCulture);
        }
    }
    
    internal static string error_K2AppNotFound {
        get {
            return ResourceManager.GetString("error_K2AppNotFound", resourceCulture);
        }
    }
    
    internal static string error_K2ServerNotFound {
        get {
            return ResourceManager.GetString("error_K2ServerNotFound", resourceCulture);
        }
    }
    
    internal static string error_K2ServerUrlUnavailable {
        get {
            return ResourceManager.GetString("error_K2ServerUrlUnavailable", resourceCulture);
        }
    }
    
    internal static string error_LookupColumnsNotSetup {
        get {
            return ResourceManager.GetString("error_LookupColumnsNotSetup", resourceCulture);
        }
    }
    
    internal static string error_MismatchAppId {
        get {
            return ResourceManager.GetString("error_MismatchAppId", resourceCulture);
        }
    }
    
    internal static string error_NoDefaultEnvFieldFound {
        get {
            return ResourceManager.GetString("error_NoDefaultEnvFieldFound", resourceCulture);
        }
    }
    
    internal static string error_NoHandlerActionsToAddDynamicUrlParameters {
        get {
            return ResourceManager.GetString("error_NoHandlerActionsToAddDynamicUrlParameters", resourceCulture);
        }
    }
    
    internal static string error_NotAuthorizedToAccessSiteCollection {
        get {
            return ResourceManager.GetString("error_NotAuthorizedToAccessSiteCollection", resourceCulture);
        }
    }
    
    internal static string error_PackagingEmptyInput {
        get {
            return ResourceManager.GetString("error_PackagingEmptyInput", resourceCulture);
        }
    }
    
    internal static string error_PackagingErrorHead {
        get {
            return ResourceManager.GetString("error_PackagingErrorHead", resourceCulture);
        }
    }
    
    internal static string error_RegenerateReportsModifyRights {
        get {
            return ResourceManager.GetString("error_RegenerateReportsModifyRights", resourceCulture);
        }
    }
    
    internal static string error_RegenerateSmartObjectBeforeSmartForms {
        get {
            return ResourceManager.GetString("error_RegenerateSmartObjectBeforeSmartForms", resourceCulture);
        }
    }
    
    internal static string error_ReRunRegistrationWiz {
        get {
            return ResourceManager.GetString("error_ReRunRegistrationWiz", resourceCulture);
        }
    }
    
    internal static string error_ResouceNameSiteUrlRequired {
        get {
            return ResourceManager.GetString("error_ResouceNameSiteUrlRequired", resourceCulture);
        }
    }
    
    internal static string error_RetrievingObject {
        get {
            return ResourceManager.GetString("error_RetrievingObject", resourceCulture);
        }
    }
    
    internal static string error_RoleDoesNotExist {
        get {
            return ResourceManager.GetString("error_RoleDoesNotExist", resourceCulture);
        }
    }
    
    internal static string error_RuleNotImplementedException {
        get {
            return ResourceManager.GetString("error_RuleNotImplementedException", resourceCulture);
        }
    }
    
    internal static string error_RunAppCatRegWiz {
        get {
            return ResourceManager.GetString("error_RunAppCatRegWiz", resourceCulture);
        }
    }
    
    internal static string error_RunRegistrationWiz {
        get {
            return ResourceManager.GetString("error_RunRegistrationWiz", resourceCulture);
        }
    }
    
    internal static string error_ServiceInstanceNotFound {
        get {
            return ResourceManager.GetString("error_ServiceInstanceNotFound", resourceCulture);
        }
    }
    
    internal static string error_ServiceInstanceSettingsHasInvalidXml {
        get {
            return ResourceManager.GetString("error_ServiceInstanceSettingsHasInvalidXml", resourceCulture);
        }
    }
    
    internal static string error_SetAtLeastOneInputProp {
        get {
            return ResourceManager.GetString("error_SetAtLeastOneInputProp", resourceCulture);
        }
    }
    
    internal static string error_sfEnvFieldNameNotFoundExRunRegistrationWiz {
        get {
            return ResourceManager.GetString("error_sfEnvFieldNameNotFoundExRunRegistrationWiz", resourceCulture);
        }
    }
    
    internal static string error_SiteCollectionInWrongWepApp {
        get {
            return ResourceManager.GetString("error_SiteCollectionInWrongWepApp", resourceCulture);
        }
    }
    
    internal static string error_SiteCollectionURLCannotBeASubSite {
        get {
            return ResourceManager.GetString("error_SiteCollectionURLCannotBeASubSite", resourceCulture);
        }
    }
    
    internal static string error_SiteCollectionURLNotValid {
        get {
            return ResourceManager.GetString("error_SiteCollectionURLNotValid", resourceCulture);
        }
    }
    
    internal static string error_SiteCollUrlNotAvailable {
        get {
            return ResourceManager.GetString("error_SiteCollUrlNotAvailable", resourceCulture);
        }
    }
    
    internal static string error_SmartFormsRuntimeUrl {
        get {
            return ResourceManager.GetString("error_SmartFormsRuntimeUrl", resourceCulture);
        }
    }
    
    internal static string error_SmartObjectPropertyIsRequired {
        get {
            return ResourceManager.GetString("error_SmartObjectPropertyIsRequired", resourceCulture);
        }
    }
    
    internal static string error_smoNotFoundExRunRegistrationWiz {
        get {
            return ResourceManager.GetString("error_smoNotFoundExRunRegistrationWiz", resourceCulture);
        }
    }
    
    internal static string error_smoOutOfSyncUpdateApp {
        get {
            return ResourceManager.GetString("error_smoOutOfSyncUpdateApp", resourceCulture);
        }
    }
    
    internal static string error_SolutionParticipantsAndSolutionDesignersNotPopulated {
        get {
            return ResourceManager.GetString("error_SolutionParticipantsAndSolutionDesignersNotPopulated", resourceCulture);
        }
    }
    
    internal static string error_SPGroupProviderExist {
        get {
            return ResourceManager.GetString("error_SPGroupProviderExist", resourceCulture);
        }
    }
    
    internal static string error_TitleContainsIllegalCharacters {
        get {
            return ResourceManager.GetString("error_TitleContainsIllegalCharacters", resourceCulture);
        }
    }
    
    internal static string error_UnableToDeploy {
        get {
            return ResourceManager.GetString("error_UnableToDeploy", resourceCulture);
        }
    }
    
    internal static string error_UnableToDetermineAppDeploymentState {
        get {
            return ResourceManager.GetString("error_UnableToDetermineAppDeploymentState", resourceCulture);
        }
    }
    
    internal static string error_UnableToDetermineSFRuntimeUrl {
        get {
            return ResourceManager.GetString("error_UnableToDetermineSFRuntimeUrl", resourceCulture);
        }
    }
    
    internal static string error_UnableToFindCategoryID {
        get {
            return ResourceManager.GetString("error_UnableToFindCategoryID", resourceCulture);
        }
    }
    
    internal static string error_UnableToRetrieveConnString {
        get {
            return ResourceManager.GetString("error_UnableToRetrieveConnString", resourceCulture);
        }
    }
    
    internal static string error_UnableToRetrieveSetting {
        get {
            return ResourceManager.GetString("error_UnableToRetrieveSetting", resourceCulture);
        }
    }
    
    internal static string error_unauthorized {
        get {
            return ResourceManager.GetString("error_unauthorized", resourceCulture);
        }
    }
    
    internal static string error_UpdateApp {
        get {
            return ResourceManager.GetString("error_UpdateApp", resourceCulture);
        }
    }
    
    internal static string error_UserDoesNotHaveApproveItemsRights {
        get {
            return ResourceManager.GetString("error_UserDoesNotHaveApproveItemsRights", resourceCulture);
        }
    }
    
    internal static string error_UserNotFoundOnSiteCollection {
        get {
            return ResourceManager.GetString("error_UserNotFoundOnSiteCollection", resourceCulture);
        }
    }
    
    internal static string error_ViewAlreadyExist {
        get {
            return ResourceManager.GetString("error_ViewAlreadyExist", resourceCulture);
        }
    }
    
    internal static string error_ViewCheckedOutByAnotherUser {
        get {
            return ResourceManager.GetString("error_ViewCheckedOutByAnotherUser", resourceCulture);
        }
    }
    
    internal static string FormGeneration_Available {
        get {
            return ResourceManager.GetString("FormGeneration_Available", resourceCulture);
        }
    }
    
    internal static string FormGeneration_Selected {
        get {
            return ResourceManager.GetString("FormGeneration_Selected", resourceCulture);
        }
    }
    
    internal static string generatePackage_ListSetting_member_not_found {
        get {
            return ResourceManager.GetString("generatePackage_ListSetting_member_not_found", resourceCulture);
        }
    }
    
    internal static string generatePackage_targetList_not_found {
        get {
            return ResourceManager.GetString("generatePackage_targetList_not_found", resourceCulture);
        }
    }
    
    internal static string HeadingRecurrence {
        get {
            return ResourceManager.GetString("HeadingRecurrence", resourceCulture);
        }
    }
    
    internal static string IncompatiblePackage {
        get {
            return ResourceManager.GetString("IncompatiblePackage", resourceCulture);
        }
    }
    
    internal static string IncompatiblePackageOnline {
        get {
            return ResourceManager.GetString("IncompatiblePackageOnline", resourceCulture);
        }
    }
    
    internal static string Invalid_Property {
        get {
            return ResourceManager.GetString("Invalid_Property", resourceCulture);
        }
    }
    
    internal static string K2WorkflowsECBAction {
        get {
            return ResourceManager.GetString("K2WorkflowsECBAction", resourceCulture);
        }
    }
    
    internal static string labe_MethodNamingDocument {
        get {
            return ResourceManager.GetString("labe_MethodNamingDocument", resourceCulture);
        }
    }
    
    internal static string label_Action {
        get {
            return ResourceManager.GetString("label_Action", resourceCulture);
        }
    }
    
    internal static string label_ActionTitle {
        get {
            return ResourceManager.GetString("label_ActionTitle", resourceCulture);
        }
    }
    
    internal static string label_ActivateDesignerSPWizards {
        get {
            return ResourceManager.GetString("label_ActivateDesignerSPWizards", resourceCulture);
        }
    }
    
    internal static string label_ActivateSiteCollection {
        get {
            return ResourceManager.GetString("label_ActivateSiteCollection", resourceCulture);
        }
    }
    
    internal static string label_ActivateSiteCollections {
        get {
            return ResourceManager.GetString("label_ActivateSiteCollections", resourceCulture);
        }
    }
    
    internal static string label_ActivityInstancesGridControlName {
        get {
            return ResourceManager.GetString("label_ActivityInstancesGridControlName", resourceCulture);
        }
    }
    
    internal static string label_ActivityInstancesGridOnClickRuleNamePropValue {
        get {
            return ResourceManager.GetString("label_ActivityInstancesGridOnClickRuleNamePropValue", resourceCulture);
        }
    }
    
    internal static string label_ActivityInstancesGridText {
        get {
            return ResourceManager.GetString("label_ActivityInstancesGridText", resourceCulture);
        }
    }
    
    internal static string label_Add {
        get {
            return ResourceManager.GetString("label_Add", resourceCulture);
        }
    }
    
    internal static string label_AddAttachment {
        get {
            return ResourceManager.GetString("label_AddAttachment", resourceCulture);
        }
    }
    
    internal static string label_AddAttachmentButton {
        get {
            return ResourceManager.GetString("label_AddAttachmentButton", resourceCulture);
        }
    }
    
    internal static string label_AddAttachmentButtonName {
        get {
            return ResourceManager.GetString("label_AddAttachmentButtonName", resourceCulture);
        }
    }
    
    internal static string label_AddAttachmentsCancelButtonOnClickEventRuleName {
        get {
            return ResourceManager.GetString("label_AddAttachmentsCancelButtonOnClickEventRuleName", resourceCulture);
        }
    }
    
    internal static string label_AddAttachmentsSubViewControlActionsLocationName {
        get {
            return ResourceManager.GetString("label_AddAttachmentsSubViewControlActionsLocationName", resourceCulture);
        }
    }
    
    internal static string label_AddAttachmentViewTitle {
        get {
            return ResourceManager.GetString("label_AddAttachmentViewTitle", resourceCulture);
        }
    }
    
    internal static string label_AddressWatermark {
        get {
            return ResourceManager.GetString("label_AddressWatermark", resourceCulture);
        }
    }
    
    internal static string label_AddWebhookSubscription {
        get {
            return ResourceManager.GetString("label_AddWebhookSubscription", resourceCulture);
        }
    }
    
    internal static string label_AdminSiteUrl {
        get {
            return ResourceManager.GetString("label_AdminSiteUrl", resourceCulture);
        }
    }
    
    internal static string label_AllDayEventDesc {
        get {
            return ResourceManager.GetString("label_AllDayEventDesc", resourceCulture);
        }
    }
    
    internal static string label_ApplicationFullControl {
        get {
            return ResourceManager.GetString("label_ApplicationFullControl", resourceCulture);
        }
    }
    
    internal static string label_AppUninstallUrl {
        get {
            return ResourceManager.GetString("label_AppUninstallUrl", resourceCulture);
        }
    }
    
    internal static string label_AppVersion {
        get {
            return ResourceManager.GetString("label_AppVersion", resourceCulture);
        }
    }
    
    internal static string label_AreaItem {
        get {
            return ResourceManager.GetString("label_AreaItem", resourceCulture);
        }
    }
    
    internal static string label_AssociatedRealms {
        get {
            return ResourceManager.GetString("label_AssociatedRealms", resourceCulture);
        }
    }
    
    internal static string label_attachmentLinkHeaderText {
        get {
            return ResourceManager.GetString("label_attachmentLinkHeaderText", resourceCulture);
        }
    }
    
    internal static string label_Attachments {
        get {
            return ResourceManager.GetString("label_Attachments", resourceCulture);
        }
    }
    
    internal static string label_AttachmentsListViewAreaControl {
        get {
            return ResourceManager.GetString("label_AttachmentsListViewAreaControl", resourceCulture);
        }
    }
    
    internal static string label_AttachmentsListViewAttachmentLinkToAttachment {
        get {
            return ResourceManager.GetString("label_AttachmentsListViewAttachmentLinkToAttachment", resourceCulture);
        }
    }
    
    internal static string label_AttachmentsListViewTitle {
        get {
            return ResourceManager.GetString("label_AttachmentsListViewTitle", resourceCulture);
        }
    }
    
    internal static string label_AuthenticationMode {
        get {
            return ResourceManager.GetString("label_AuthenticationMode", resourceCulture);
        }
    }
    
    internal static string label_AuthEx {
        get {
            return ResourceManager.GetString("label_AuthEx", resourceCulture);
        }
    }
    
    internal static string label_AuthorizationEndpoint {
        get {
            return ResourceManager.GetString("label_AuthorizationEndpoint", resourceCulture);
        }
    }
    
    internal static string label_BaseTemplate {
        get {
            return ResourceManager.GetString("label_BaseTemplate", resourceCulture);
        }
    }
    
    internal static string label_BaseType {
        get {
            return ResourceManager.GetString("label_BaseType", resourceCulture);
        }
    }
    
    internal static string label_BuildSharePointUrl {
        get {
            return ResourceManager.GetString("label_BuildSharePointUrl", resourceCulture);
        }
    }
    
    internal static string label_buttonCloseName {
        get {
            return ResourceManager.GetString("label_buttonCloseName", resourceCulture);
        }
    }
    
    internal static string label_ButtonCloseOnClickRuleNamePropValue {
        get {
            return ResourceManager.GetString("label_ButtonCloseOnClickRuleNamePropValue", resourceCulture);
        }
    }
    
    internal static string label_ButtonGenName {
        get {
            return ResourceManager.GetString("label_ButtonGenName", resourceCulture);
        }
    }
    
    internal static string label_Cancel {
        get {
            return ResourceManager.GetString("label_Cancel", resourceCulture);
        }
    }
    
    internal static string label_CancelButton {
        get {
            return ResourceManager.GetString("label_CancelButton", resourceCulture);
        }
    }
    
    internal static string label_CategoryId {
        get {
            return ResourceManager.GetString("label_CategoryId", resourceCulture);
        }
    }
    
    internal static string label_CheckIfWorkflowExists {
        get {
            return ResourceManager.GetString("label_CheckIfWorkflowExists", resourceCulture);
        }
    }
    
    internal static string label_CheckInButton {
        get {
            return ResourceManager.GetString("label_CheckInButton", resourceCulture);
        }
    }
    
    internal static string label_CheckInButtonName {
        get {
            return ResourceManager.GetString("label_CheckInButtonName", resourceCulture);
        }
    }
    
    internal static string label_ClientId {
        get {
            return ResourceManager.GetString("label_ClientId", resourceCulture);
        }
    }
    
    internal static string label_ClientSecret {
        get {
            return ResourceManager.GetString("label_ClientSecret", resourceCulture);
        }
    }
    
    internal static string label_Close {
        get {
            return ResourceManager.GetString("label_Close", resourceCulture);
        }
    }
    
    internal static string label_CloseButtonText {
        get {
            return ResourceManager.GetString("label_CloseButtonText", resourceCulture);
        }
    }
    
    internal static string label_ConcatOnly_Prop_Description {
        get {
            return ResourceManager.GetString("label_ConcatOnly_Prop_Description", resourceCulture);
        }
    }
    
    internal static string label_ContentTypeGroup {
        get {
            return ResourceManager.GetString("label_ContentTypeGroup", resourceCulture);
        }
    }
    
    internal static string label_ContentTypeId {
        get {
            return ResourceManager.GetString("label_ContentTypeId", resourceCulture);
        }
    }
    
    internal static string label_ContentTypeIdTextBoxChanged {
        get {
            return ResourceManager.GetString("label_ContentTypeIdTextBoxChanged", resourceCulture);
        }
    }
    
    internal static string label_ContentTypeName {
        get {
            return ResourceManager.GetString("label_ContentTypeName", resourceCulture);
        }
    }
    
    internal static string label_ContentTypeNameLabelName {
        get {
            return ResourceManager.GetString("label_ContentTypeNameLabelName", resourceCulture);
        }
    }
    
    internal static string label_ContentTypeNames {
        get {
            return ResourceManager.GetString("label_ContentTypeNames", resourceCulture);
        }
    }
    
    internal static string label_ControlDescLabelName {
        get {
            return ResourceManager.GetString("label_ControlDescLabelName", resourceCulture);
        }
    }
    
    internal static string label_CountDataLabelChangedRule {
        get {
            return ResourceManager.GetString("label_CountDataLabelChangedRule", resourceCulture);
        }
    }
    
    internal static string label_CreatedAtLabelName {
        get {
            return ResourceManager.GetString("label_CreatedAtLabelName", resourceCulture);
        }
    }
    
    internal static string label_CreatedByDataLabel {
        get {
            return ResourceManager.GetString("label_CreatedByDataLabel", resourceCulture);
        }
    }
    
    internal static string label_CreatedByLabelName {
        get {
            return ResourceManager.GetString("label_CreatedByLabelName", resourceCulture);
        }
    }
    
    internal static string label_CreatedByModifiedByBy {
        get {
            return ResourceManager.GetString("label_CreatedByModifiedByBy", resourceCulture);
        }
    }
    
    internal static string label_CreatedByModifiedByCell {
        get {
            return ResourceManager.GetString("label_CreatedByModifiedByCell", resourceCulture);
        }
    }
    
    internal static string label_CreatedByModifiedByCreated {
        get {
            return ResourceManager.GetString("label_CreatedByModifiedByCreated", resourceCulture);
        }
    }
    
    internal static string label_CreatedByModifiedByCreatedOn {
        get {
            return ResourceManager.GetString("label_CreatedByModifiedByCreatedOn", resourceCulture);
        }
    }
    
    internal static string label_CreatedByModifiedByLastModified {
        get {
            return ResourceManager.GetString("label_CreatedByModifiedByLastModified", resourceCulture);
        }
    }
    
    internal static string label_CreatedByModifiedByLastModifiedOn {
        get {
            return ResourceManager.GetString("label_CreatedByModifiedByLastModifiedOn", resourceCulture);
        }
    }
    
    internal static string label_CreatedByModifiedByRow {
        get {
            return ResourceManager.GetString("label_CreatedByModifiedByRow", resourceCulture);
        }
    }
    
    internal static string label_CreatedDataLabelName {
        get {
            return ResourceManager.GetString("label_CreatedDataLabelName", resourceCulture);
        }
    }
    
    internal static string label_CreateRPReturnUrl {
        get {
            return ResourceManager.GetString("label_CreateRPReturnUrl", resourceCulture);
        }
    }
    
    internal static string label_DataLabelControlNamePart {
        get {
            return ResourceManager.GetString("label_DataLabelControlNamePart", resourceCulture);
        }
    }
    
    internal static string label_DeactivateSiteCollection {
        get {
            return ResourceManager.GetString("label_DeactivateSiteCollection", resourceCulture);
        }
    }
    
    internal static string label_DefaultForm {
        get {
            return ResourceManager.GetString("label_DefaultForm", resourceCulture);
        }
    }
    
    internal static string label_DefaultServer {
        get {
            return ResourceManager.GetString("label_DefaultServer", resourceCulture);
        }
    }
    
    internal static string label_Delete {
        get {
            return ResourceManager.GetString("label_Delete", resourceCulture);
        }
    }
    
    internal static string label_DeleteAttachmentButtonName {
        get {
            return ResourceManager.GetString("label_DeleteAttachmentButtonName", resourceCulture);
        }
    }
    
    internal static string label_DeleteWebhookSubscription {
        get {
            return ResourceManager.GetString("label_DeleteWebhookSubscription", resourceCulture);
        }
    }
    
    internal static string label_DeleteWorkflowMethodProp_DeleteRemoteEvents {
        get {
            return ResourceManager.GetString("label_DeleteWorkflowMethodProp_DeleteRemoteEvents", resourceCulture);
        }
    }
    
    internal static string label_DeleteWorkflowMethodProp_ListId {
        get {
            return ResourceManager.GetString("label_DeleteWorkflowMethodProp_ListId", resourceCulture);
        }
    }
    
    internal static string label_DeleteWorkflowMethodProp_SiteUrl {
        get {
            return ResourceManager.GetString("label_DeleteWorkflowMethodProp_SiteUrl", resourceCulture);
        }
    }
    
    internal static string label_Deny {
        get {
            return ResourceManager.GetString("label_Deny", resourceCulture);
        }
    }
    
    internal static string label_DescriptionWatermark {
        get {
            return ResourceManager.GetString("label_DescriptionWatermark", resourceCulture);
        }
    }
    
    internal static string label_Display {
        get {
            return ResourceManager.GetString("label_Display", resourceCulture);
        }
    }
    
    internal static string label_DisplayFormUrl {
        get {
            return ResourceManager.GetString("label_DisplayFormUrl", resourceCulture);
        }
    }
    
    internal static string label_DocumentLabelControlNamePart {
        get {
            return ResourceManager.GetString("label_DocumentLabelControlNamePart", resourceCulture);
        }
    }
    
    internal static string label_DoNotAllowAccountForFallback {
        get {
            return ResourceManager.GetString("label_DoNotAllowAccountForFallback", resourceCulture);
        }
    }
    
    internal static string label_DoSiteCollSpecificTasks {
        get {
            return ResourceManager.GetString("label_DoSiteCollSpecificTasks", resourceCulture);
        }
    }
    
    internal static string label_DoSubSiteCheck {
        get {
            return ResourceManager.GetString("label_DoSubSiteCheck", resourceCulture);
        }
    }
    
    internal static string label_DropDownContentTypeName {
        get {
            return ResourceManager.GetString("label_DropDownContentTypeName", resourceCulture);
        }
    }
    
    internal static string label_Edit {
        get {
            return ResourceManager.GetString("label_Edit", resourceCulture);
        }
    }
    
    internal static string label_EditButtonOnChangeRuleName {
        get {
            return ResourceManager.GetString("label_EditButtonOnChangeRuleName", resourceCulture);
        }
    }
    
    internal static string label_EditFormUrl {
        get {
            return ResourceManager.GetString("label_EditFormUrl", resourceCulture);
        }
    }
    
    internal static string label_EditSeries {
        get {
            return ResourceManager.GetString("label_EditSeries", resourceCulture);
        }
    }
    
    internal static string label_EndDateDateControlName {
        get {
            return ResourceManager.GetString("label_EndDateDateControlName", resourceCulture);
        }
    }
    
    internal static string label_EndtDateTimeControlName {
        get {
            return ResourceManager.GetString("label_EndtDateTimeControlName", resourceCulture);
        }
    }
    
    internal static string label_EnsureSiteCollectionInfo {
        get {
            return ResourceManager.GetString("label_EnsureSiteCollectionInfo", resourceCulture);
        }
    }
    
    internal static string label_EnvLibSFDesignerFieldName {
        get {
            return ResourceManager.GetString("label_EnvLibSFDesignerFieldName", resourceCulture);
        }
    }
    
    internal static string label_EnvLibSFRuntimeFieldName {
        get {
            return ResourceManager.GetString("label_EnvLibSFRuntimeFieldName", resourceCulture);
        }
    }
    
    internal static string label_Error {
        get {
            return ResourceManager.GetString("label_Error", resourceCulture);
        }
    }
    
    internal static string label_EventDateDateControlName {
        get {
            return ResourceManager.GetString("label_EventDateDateControlName", resourceCulture);
        }
    }
    
    internal static string label_EventDateTimeControlName {
        get {
            return ResourceManager.GetString("label_EventDateTimeControlName", resourceCulture);
        }
    }
    
    internal static string label_EventLogSource {
        get {
            return ResourceManager.GetString("label_EventLogSource", resourceCulture);
        }
    }
    
    internal static string label_FeatureName {
        get {
            return ResourceManager.GetString("label_FeatureName", resourceCulture);
        }
    }
    
    internal static string label_File {
        get {
            return ResourceManager.GetString("label_File", resourceCulture);
        }
    }
    
    internal static string label_FileAttachmentOnChangeRuleName {
        get {
            return ResourceManager.GetString("label_FileAttachmentOnChangeRuleName", resourceCulture);
        }
    }
    
    internal static string label_FormsBaseURL {
        get {
            return ResourceManager.GetString("label_FormsBaseURL", resourceCulture);
        }
    }
    
    internal static string label_FormSettingsDisplayItemType {
        get {
            return ResourceManager.GetString("label_FormSettingsDisplayItemType", resourceCulture);
        }
    }
    
    internal static string label_FormSettingsEditItemType {
        get {
            return ResourceManager.GetString("label_FormSettingsEditItemType", resourceCulture);
        }
    }
    
    internal static string label_FormSettingsIsSpfx {
        get {
            return ResourceManager.GetString("label_FormSettingsIsSpfx", resourceCulture);
        }
    }
    
    internal static string label_FormSettingsNewItemType {
        get {
            return ResourceManager.GetString("label_FormSettingsNewItemType", resourceCulture);
        }
    }
    
    internal static string label_FormSettingsSaveContentType {
        get {
            return ResourceManager.GetString("label_FormSettingsSaveContentType", resourceCulture);
        }
    }
    
    internal static string label_FormSettingsSaveSettings {
        get {
            return ResourceManager.GetString("label_FormSettingsSaveSettings", resourceCulture);
        }
    }
    
    internal static string label_FormsResetVersion {
        get {
            return ResourceManager.GetString("label_FormsResetVersion", resourceCulture);
        }
    }
    
    internal static string label_FormsUrlXml {
        get {
            return ResourceManager.GetString("label_FormsUrlXml", resourceCulture);
        }
    }
    
    internal static string label_FormSystemName {
        get {
            return ResourceManager.GetString("label_FormSystemName", resourceCulture);
        }
    }
    
    internal static string label_FormTitleDocument {
        get {
            return ResourceManager.GetString("label_FormTitleDocument", resourceCulture);
        }
    }
    
    internal static string label_FullProcessNamesTextBoxName {
        get {
            return ResourceManager.GetString("label_FullProcessNamesTextBoxName", resourceCulture);
        }
    }
    
    internal static string label_GenerateArtifactsForSharePointList {
        get {
            return ResourceManager.GetString("label_GenerateArtifactsForSharePointList", resourceCulture);
        }
    }
    
    internal static string label_GenerateReports {
        get {
            return ResourceManager.GetString("label_GenerateReports", resourceCulture);
        }
    }
    
    internal static string label_GenerateSmartForms {
        get {
            return ResourceManager.GetString("label_GenerateSmartForms", resourceCulture);
        }
    }
    
    internal static string label_GetActivatedSiteCollections {
        get {
            return ResourceManager.GetString("label_GetActivatedSiteCollections", resourceCulture);
        }
    }
    
    internal static string label_GetFeatureStatus {
        get {
            return ResourceManager.GetString("label_GetFeatureStatus", resourceCulture);
        }
    }
    
    internal static string label_GetIdentityResolvingEnabled {
        get {
            return ResourceManager.GetString("label_GetIdentityResolvingEnabled", resourceCulture);
        }
    }
    
    internal static string label_GetK2ForSharePointFormDetails {
        get {
            return ResourceManager.GetString("label_GetK2ForSharePointFormDetails", resourceCulture);
        }
    }
    
    internal static string label_GetK2ForSharePointViewDetails {
        get {
            return ResourceManager.GetString("label_GetK2ForSharePointViewDetails", resourceCulture);
        }
    }
    
    internal static string label_GetK2ServerCount {
        get {
            return ResourceManager.GetString("label_GetK2ServerCount", resourceCulture);
        }
    }
    
    internal static string label_GetK2ServerForSiteCollection {
        get {
            return ResourceManager.GetString("label_GetK2ServerForSiteCollection", resourceCulture);
        }
    }
    
    internal static string label_GetK2ServerList {
        get {
            return ResourceManager.GetString("label_GetK2ServerList", resourceCulture);
        }
    }
    
    internal static string label_GetK2ServerUrlForSite {
        get {
            return ResourceManager.GetString("label_GetK2ServerUrlForSite", resourceCulture);
        }
    }
    
    internal static string label_GetListChanges {
        get {
            return ResourceManager.GetString("label_GetListChanges", resourceCulture);
        }
    }
    
    internal static string label_GetSiteActivationStatus {
        get {
            return ResourceManager.GetString("label_GetSiteActivationStatus", resourceCulture);
        }
    }
    
    internal static string label_GetSiteCountForActivation {
        get {
            return ResourceManager.GetString("label_GetSiteCountForActivation", resourceCulture);
        }
    }
    
    internal static string label_GetSiteCountForUninstallation {
        get {
            return ResourceManager.GetString("label_GetSiteCountForUninstallation", resourceCulture);
        }
    }
    
    internal static string label_GetSiteRelativeUrlForSite {
        get {
            return ResourceManager.GetString("label_GetSiteRelativeUrlForSite", resourceCulture);
        }
    }
    
    internal static string label_GetSitesWithActiveApp {
        get {
            return ResourceManager.GetString("label_GetSitesWithActiveApp", resourceCulture);
        }
    }
    
    internal static string label_GetSiteUninstallationStatus {
        get {
            return ResourceManager.GetString("label_GetSiteUninstallationStatus", resourceCulture);
        }
    }
    
    internal static string label_GetSPFXAppDetails {
        get {
            return ResourceManager.GetString("label_GetSPFXAppDetails", resourceCulture);
        }
    }
    
    internal static string label_GetSubscriptionDetails {
        get {
            return ResourceManager.GetString("label_GetSubscriptionDetails", resourceCulture);
        }
    }
    
    internal static string label_GetSubscriptions {
        get {
            return ResourceManager.GetString("label_GetSubscriptions", resourceCulture);
        }
    }
    
    internal static string label_Hidden {
        get {
            return ResourceManager.GetString("label_Hidden", resourceCulture);
        }
    }
    
    internal static string label_HyperlinkWaterMarkText {
        get {
            return ResourceManager.GetString("label_HyperlinkWaterMarkText", resourceCulture);
        }
    }
    
    internal static string label_Id {
        get {
            return ResourceManager.GetString("label_Id", resourceCulture);
        }
    }
    
    internal static string label_IdentityFQN {
        get {
            return ResourceManager.GetString("label_IdentityFQN", resourceCulture);
        }
    }
    
    internal static string label_InstallType {
        get {
            return ResourceManager.GetString("label_InstallType", resourceCulture);
        }
    }
    
    internal static string label_IsFormsGenerationSupported {
        get {
            return ResourceManager.GetString("label_IsFormsGenerationSupported", resourceCulture);
        }
    }
    
    internal static string label_IsOnlineSite {
        get {
            return ResourceManager.GetString("label_IsOnlineSite", resourceCulture);
        }
    }
    
    internal static string label_IssuerDesc {
        get {
            return ResourceManager.GetString("label_IssuerDesc", resourceCulture);
        }
    }
    
    internal static string label_IssuerIssuer {
        get {
            return ResourceManager.GetString("label_IssuerIssuer", resourceCulture);
        }
    }
    
    internal static string label_IssuerName {
        get {
            return ResourceManager.GetString("label_IssuerName", resourceCulture);
        }
    }
    
    internal static string label_IssuerThumbprint {
        get {
            return ResourceManager.GetString("label_IssuerThumbprint", resourceCulture);
        }
    }
    
    internal static string label_IssuerUri {
        get {
            return ResourceManager.GetString("label_IssuerUri", resourceCulture);
        }
    }
    
    internal static string label_IssuerUseForLogin {
        get {
            return ResourceManager.GetString("label_IssuerUseForLogin", resourceCulture);
        }
    }
    
    internal static string label_IsSupportedList {
        get {
            return ResourceManager.GetString("label_IsSupportedList", resourceCulture);
        }
    }
    
    internal static string label_IsValid {
        get {
            return ResourceManager.GetString("label_IsValid", resourceCulture);
        }
    }
    
    internal static string label_K2_Int_PDActive {
        get {
            return ResourceManager.GetString("label_K2_Int_PDActive", resourceCulture);
        }
    }
    
    internal static string label_K2_Int_Reason {
        get {
            return ResourceManager.GetString("label_K2_Int_Reason", resourceCulture);
        }
    }
    
    internal static string label_K2Administrators {
        get {
            return ResourceManager.GetString("label_K2Administrators", resourceCulture);
        }
    }
    
    internal static string label_K2AppCatSiteUrl {
        get {
            return ResourceManager.GetString("label_K2AppCatSiteUrl", resourceCulture);
        }
    }
    
    internal static string label_K2AppSettingsSiteUrl {
        get {
            return ResourceManager.GetString("label_K2AppSettingsSiteUrl", resourceCulture);
        }
    }
    
    internal static string label_K2AppSiteUrl {
        get {
            return ResourceManager.GetString("label_K2AppSiteUrl", resourceCulture);
        }
    }
    
    internal static string label_K2CalendarRecurrenceViewWhenButtonIsClicked {
        get {
            return ResourceManager.GetString("label_K2CalendarRecurrenceViewWhenButtonIsClicked", resourceCulture);
        }
    }
    
    internal static string label_K2FQN {
        get {
            return ResourceManager.GetString("label_K2FQN", resourceCulture);
        }
    }
    
    internal static string label_K2RoleName {
        get {
            return ResourceManager.GetString("label_K2RoleName", resourceCulture);
        }
    }
    
    internal static string label_K2ServerMismatch {
        get {
            return ResourceManager.GetString("label_K2ServerMismatch", resourceCulture);
        }
    }
    
    internal static string label_K2ServerUrl {
        get {
            return ResourceManager.GetString("label_K2ServerUrl", resourceCulture);
        }
    }
    
    internal static string label_LabelName {
        get {
            return ResourceManager.GetString("label_LabelName", resourceCulture);
        }
    }
    
    internal static string label_LastModifiedAtDataLabelName {
        get {
            return ResourceManager.GetString("label_LastModifiedAtDataLabelName", resourceCulture);
        }
    }
    
    internal static string label_LastModifiedAtLabelName {
        get {
            return ResourceManager.GetString("label_LastModifiedAtLabelName", resourceCulture);
        }
    }
    
    internal static string label_LastModifiedByDataLabel {
        get {
            return ResourceManager.GetString("label_LastModifiedByDataLabel", resourceCulture);
        }
    }
    
    internal static string label_LastModifiedByLabel {
        get {
            return ResourceManager.GetString("label_LastModifiedByLabel", resourceCulture);
        }
    }
    
    internal static string label_LinkSmartObjects {
        get {
            return ResourceManager.GetString("label_LinkSmartObjects", resourceCulture);
        }
    }
    
    internal static string label_linkSmOScopeForListLib {
        get {
            return ResourceManager.GetString("label_linkSmOScopeForListLib", resourceCulture);
        }
    }
    
    internal static string label_linkSmOScopeForNone {
        get {
            return ResourceManager.GetString("label_linkSmOScopeForNone", resourceCulture);
        }
    }
    
    internal static string label_linkSmOScopeForSiteColl {
        get {
            return ResourceManager.GetString("label_linkSmOScopeForSiteColl", resourceCulture);
        }
    }
    
    internal static string label_LinkToItemLabelControlName {
        get {
            return ResourceManager.GetString("label_LinkToItemLabelControlName", resourceCulture);
        }
    }
    
    internal static string label_LinkToItemLabelControlNamePart {
        get {
            return ResourceManager.GetString("label_LinkToItemLabelControlNamePart", resourceCulture);
        }
    }
    
    internal static string label_ListDisplayControlNamePart {
        get {
            return ResourceManager.GetString("label_ListDisplayControlNamePart", resourceCulture);
        }
    }
    
    internal static string label_ListId {
        get {
            return ResourceManager.GetString("label_ListId", resourceCulture);
        }
    }
    
    internal static string label_ListName {
        get {
            return ResourceManager.GetString("label_ListName", resourceCulture);
        }
    }
    
    internal static string label_ListSmartObjectSystemName {
        get {
            return ResourceManager.GetString("label_ListSmartObjectSystemName", resourceCulture);
        }
    }
    
    internal static string label_ListTemplateId {
        get {
            return ResourceManager.GetString("label_ListTemplateId", resourceCulture);
        }
    }
    
    internal static string label_ListTitle {
        get {
            return ResourceManager.GetString("label_ListTitle", resourceCulture);
        }
    }
    
    internal static string label_ListUnsupportedContentTypes {
        get {
            return ResourceManager.GetString("label_ListUnsupportedContentTypes", resourceCulture);
        }
    }
    
    internal static string label_ListUnsupportedFields {
        get {
            return ResourceManager.GetString("label_ListUnsupportedFields", resourceCulture);
        }
    }
    
    internal static string label_MainTableName {
        get {
            return ResourceManager.GetString("label_MainTableName", resourceCulture);
        }
    }
    
    internal static string label_ManageECBActions {
        get {
            return ResourceManager.GetString("label_ManageECBActions", resourceCulture);
        }
    }
    
    internal static string label_ManageFormSettingsData {
        get {
            return ResourceManager.GetString("label_ManageFormSettingsData", resourceCulture);
        }
    }
    
    internal static string label_ManageFormsXml {
        get {
            return ResourceManager.GetString("label_ManageFormsXml", resourceCulture);
        }
    }
    
    internal static string label_ManageK2ApplicationForms {
        get {
            return ResourceManager.GetString("label_ManageK2ApplicationForms", resourceCulture);
        }
    }
    
    internal static string label_ManageK2ServerURL {
        get {
            return ResourceManager.GetString("label_ManageK2ServerURL", resourceCulture);
        }
    }
    
    internal static string label_ManagementSmOsOnly {
        get {
            return ResourceManager.GetString("label_ManagementSmOsOnly", resourceCulture);
        }
    }
    
    internal static string label_MethodNamingListItem {
        get {
            return ResourceManager.GetString("label_MethodNamingListItem", resourceCulture);
        }
    }
    
    internal static string label_MethodNamingUpdate {
        get {
            return ResourceManager.GetString("label_MethodNamingUpdate", resourceCulture);
        }
    }
    
    internal static string label_MultiChoiceDelimiterExpressionName {
        get {
            return ResourceManager.GetString("label_MultiChoiceDelimiterExpressionName", resourceCulture);
        }
    }
    
    internal static string label_New {
        get {
            return ResourceManager.GetString("label_New", resourceCulture);
        }
    }
    
    internal static string label_NewFormUrl {
        get {
            return ResourceManager.GetString("label_NewFormUrl", resourceCulture);
        }
    }
    
    internal static string label_NewListTitle {
        get {
            return ResourceManager.GetString("label_NewListTitle", resourceCulture);
        }
    }
    
    internal static string label_OAuthAuthRequired {
        get {
            return ResourceManager.GetString("label_OAuthAuthRequired", resourceCulture);
        }
    }
    
    internal static string label_OAuthAuthRequiredReturnUri {
        get {
            return ResourceManager.GetString("label_OAuthAuthRequiredReturnUri", resourceCulture);
        }
    }
    
    internal static string label_OAuthException {
        get {
            return ResourceManager.GetString("label_OAuthException", resourceCulture);
        }
    }
    
    internal static string label_OAuthResource {
        get {
            return ResourceManager.GetString("label_OAuthResource", resourceCulture);
        }
    }
    
    internal static string label_OAuthToken {
        get {
            return ResourceManager.GetString("label_OAuthToken", resourceCulture);
        }
    }
    
    internal static string label_Office365 {
        get {
            return ResourceManager.GetString("label_Office365", resourceCulture);
        }
    }
    
    internal static string label_OnSubviewForRuleName {
        get {
            return ResourceManager.GetString("label_OnSubviewForRuleName", resourceCulture);
        }
    }
    
    internal static string label_OverwriteExistingForms {
        get {
            return ResourceManager.GetString("label_OverwriteExistingForms", resourceCulture);
        }
    }
    
    internal static string label_OverwriteExistingSmartObjects {
        get {
            return ResourceManager.GetString("label_OverwriteExistingSmartObjects", resourceCulture);
        }
    }
    
    internal static string label_Password {
        get {
            return ResourceManager.GetString("label_Password", resourceCulture);
        }
    }
    
    internal static string label_PeoplePickerOnResolveCandidateRuleName {
        get {
            return ResourceManager.GetString("label_PeoplePickerOnResolveCandidateRuleName", resourceCulture);
        }
    }
    
    internal static string label_PreviewLabelControlText {
        get {
            return ResourceManager.GetString("label_PreviewLabelControlText", resourceCulture);
        }
    }
    
    internal static string label_ReadOnly {
        get {
            return ResourceManager.GetString("label_ReadOnly", resourceCulture);
        }
    }
    
    internal static string label_Realm {
        get {
            return ResourceManager.GetString("label_Realm", resourceCulture);
        }
    }
    
    internal static string label_RecurrenceButton {
        get {
            return ResourceManager.GetString("label_RecurrenceButton", resourceCulture);
        }
    }
    
    internal static string label_RecurrenceButtonName {
        get {
            return ResourceManager.GetString("label_RecurrenceButtonName", resourceCulture);
        }
    }
    
    internal static string label_RecurrenceDataDataLabelName {
        get {
            return ResourceManager.GetString("label_RecurrenceDataDataLabelName", resourceCulture);
        }
    }
    
    internal static string label_RecurrenceDataDisplayDataLabelName {
        get {
            return ResourceManager.GetString("label_RecurrenceDataDisplayDataLabelName", resourceCulture);
        }
    }
    
    internal static string label_RecurrenceDesc {
        get {
            return ResourceManager.GetString("label_RecurrenceDesc", resourceCulture);
        }
    }
    
    internal static string label_RecurrenceSubViewHeading {
        get {
            return ResourceManager.GetString("label_RecurrenceSubViewHeading", resourceCulture);
        }
    }
    
    internal static string label_RefreshIdentityCacheGroup {
        get {
            return ResourceManager.GetString("label_RefreshIdentityCacheGroup", resourceCulture);
        }
    }
    
    internal static string label_RemoveOrphanSiteReference {
        get {
            return ResourceManager.GetString("label_RemoveOrphanSiteReference", resourceCulture);
        }
    }
    
    internal static string label_RenameAndRegen {
        get {
            return ResourceManager.GetString("label_RenameAndRegen", resourceCulture);
        }
    }
    
    internal static string label_RenameListObjects {
        get {
            return ResourceManager.GetString("label_RenameListObjects", resourceCulture);
        }
    }
    
    internal static string label_ReportFormListHyperlinkName {
        get {
            return ResourceManager.GetString("label_ReportFormListHyperlinkName", resourceCulture);
        }
    }
    
    internal static string label_ReportFormListHyperlinkText {
        get {
            return ResourceManager.GetString("label_ReportFormListHyperlinkText", resourceCulture);
        }
    }
    
    internal static string label_ReportFormListNameTextBoxName {
        get {
            return ResourceManager.GetString("label_ReportFormListNameTextBoxName", resourceCulture);
        }
    }
    
    internal static string label_ReportFormReportsLabelName {
        get {
            return ResourceManager.GetString("label_ReportFormReportsLabelName", resourceCulture);
        }
    }
    
    internal static string label_ReportFormReportsLabelText {
        get {
            return ResourceManager.GetString("label_ReportFormReportsLabelText", resourceCulture);
        }
    }
    
    internal static string label_ReportFormSiteHyperlinkName {
        get {
            return ResourceManager.GetString("label_ReportFormSiteHyperlinkName", resourceCulture);
        }
    }
    
    internal static string label_ReportFormSiteHyperlinkText {
        get {
            return ResourceManager.GetString("label_ReportFormSiteHyperlinkText", resourceCulture);
        }
    }
    
    internal static string label_ReportFormSiteNameTextBoxName {
        get {
            return ResourceManager.GetString("label_ReportFormSiteNameTextBoxName", resourceCulture);
        }
    }
    
    internal static string label_ResetAlltoToActivate {
        get {
            return ResourceManager.GetString("label_ResetAlltoToActivate", resourceCulture);
        }
    }
    
    internal static string label_ResetNotActivatedtoToActivate {
        get {
            return ResourceManager.GetString("label_ResetNotActivatedtoToActivate", resourceCulture);
        }
    }
    
    internal static string label_ResetSiteCollActivationState {
        get {
            return ResourceManager.GetString("label_ResetSiteCollActivationState", resourceCulture);
        }
    }
    
    internal static string label_ResetSiteCollUninstallState {
        get {
            return ResourceManager.GetString("label_ResetSiteCollUninstallState", resourceCulture);
        }
    }
    
    internal static string label_resolvingEnabled {
        get {
            return ResourceManager.GetString("label_resolvingEnabled", resourceCulture);
        }
    }
    
    internal static string label_ResourceAudience {
        get {
            return ResourceManager.GetString("label_ResourceAudience", resourceCulture);
        }
    }
    
    internal static string label_ResourceGuid {
        get {
            return ResourceManager.GetString("label_ResourceGuid", resourceCulture);
        }
    }
    
    internal static string label_ResourceName {
        get {
            return ResourceManager.GetString("label_ResourceName", resourceCulture);
        }
    }
    
    internal static string label_ResourceType {
        get {
            return ResourceManager.GetString("label_ResourceType", resourceCulture);
        }
    }
    
    internal static string label_Result {
        get {
            return ResourceManager.GetString("label_Result", resourceCulture);
        }
    }
    
    internal static string label_RootSiteUrl {
        get {
            return ResourceManager.GetString("label_RootSiteUrl", resourceCulture);
        }
    }
    
    internal static string label_RuleListClick {
        get {
            return ResourceManager.GetString("label_RuleListClick", resourceCulture);
        }
    }
    
    internal static string label_RuleName {
        get {
            return ResourceManager.GetString("label_RuleName", resourceCulture);
        }
    }
    
    internal static string label_SaveAndSubmitButton {
        get {
            return ResourceManager.GetString("label_SaveAndSubmitButton", resourceCulture);
        }
    }
    
    internal static string label_SaveButton {
        get {
            return ResourceManager.GetString("label_SaveButton", resourceCulture);
        }
    }
    
    internal static string label_SaveButtonName {
        get {
            return ResourceManager.GetString("label_SaveButtonName", resourceCulture);
        }
    }
    
    internal static string label_SecurityLabelName {
        get {
            return ResourceManager.GetString("label_SecurityLabelName", resourceCulture);
        }
    }
    
    internal static string label_ServiceAccount {
        get {
            return ResourceManager.GetString("label_ServiceAccount", resourceCulture);
        }
    }
    
    internal static string label_ServiceDesc {
        get {
            return ResourceManager.GetString("label_ServiceDesc", resourceCulture);
        }
    }
    
    internal static string label_ServiceDisplayName {
        get {
            return ResourceManager.GetString("label_ServiceDisplayName", resourceCulture);
        }
    }
    
    internal static string label_ServiceInstanceId {
        get {
            return ResourceManager.GetString("label_ServiceInstanceId", resourceCulture);
        }
    }
    
    internal static string label_ServiceInstanceName {
        get {
            return ResourceManager.GetString("label_ServiceInstanceName", resourceCulture);
        }
    }
    
    internal static string label_ServiceInstanceSystemName {
        get {
            return ResourceManager.GetString("label_ServiceInstanceSystemName", resourceCulture);
        }
    }
    
    internal static string label_ServiceInstanceType {
        get {
            return ResourceManager.GetString("label_ServiceInstanceType", resourceCulture);
        }
    }
    
    internal static string label_ServiceName {
        get {
            return ResourceManager.GetString("label_ServiceName", resourceCulture);
        }
    }
    
    internal static string label_ServiceTypeId {
        get {
            return ResourceManager.GetString("label_ServiceTypeId", resourceCulture);
        }
    }
    
    internal static string label_SetFormsUrl {
        get {
            return ResourceManager.GetString("label_SetFormsUrl", resourceCulture);
        }
    }
    
    internal static string label_SFSiteUrl {
        get {
            return ResourceManager.GetString("label_SFSiteUrl", resourceCulture);
        }
    }
    
    internal static string label_SharePointSiteName {
        get {
            return ResourceManager.GetString("label_SharePointSiteName", resourceCulture);
        }
    }
    
    internal static string label_SharePointTimeZoneTextBox {
        get {
            return ResourceManager.GetString("label_SharePointTimeZoneTextBox", resourceCulture);
        }
    }
    
    internal static string label_SharePointTimeZoneTextBoxChanged {
        get {
            return ResourceManager.GetString("label_SharePointTimeZoneTextBoxChanged", resourceCulture);
        }
    }
    
    internal static string label_SilverlightDesignTools {
        get {
            return ResourceManager.GetString("label_SilverlightDesignTools", resourceCulture);
        }
    }
    
    internal static string label_SiteActivationActivated {
        get {
            return ResourceManager.GetString("label_SiteActivationActivated", resourceCulture);
        }
    }
    
    internal static string label_SiteActivationActivating {
        get {
            return ResourceManager.GetString("label_SiteActivationActivating", resourceCulture);
        }
    }
    
    internal static string label_SiteActivationNotActivated {
        get {
            return ResourceManager.GetString("label_SiteActivationNotActivated", resourceCulture);
        }
    }
    
    internal static string label_siteActivationStatus {
        get {
            return ResourceManager.GetString("label_siteActivationStatus", resourceCulture);
        }
    }
    
    internal static string label_SiteActivationToActivate {
        get {
            return ResourceManager.GetString("label_SiteActivationToActivate", resourceCulture);
        }
    }
    
    internal static string label_SiteCollAutoActivate {
        get {
            return ResourceManager.GetString("label_SiteCollAutoActivate", resourceCulture);
        }
    }
    
    internal static string label_SiteCollDisplayValue {
        get {
            return ResourceManager.GetString("label_SiteCollDisplayValue", resourceCulture);
        }
    }
    
    internal static string label_SiteCollURL {
        get {
            return ResourceManager.GetString("label_SiteCollURL", resourceCulture);
        }
    }
    
    internal static string label_SiteCollURLList {
        get {
            return ResourceManager.GetString("label_SiteCollURLList", resourceCulture);
        }
    }
    
    internal static string label_SiteRelativeUrl {
        get {
            return ResourceManager.GetString("label_SiteRelativeUrl", resourceCulture);
        }
    }
    
    internal static string label_SitesActivatedCount {
        get {
            return ResourceManager.GetString("label_SitesActivatedCount", resourceCulture);
        }
    }
    
    internal static string label_SitesActivatingCount {
        get {
            return ResourceManager.GetString("label_SitesActivatingCount", resourceCulture);
        }
    }
    
    internal static string label_SitesCount {
        get {
            return ResourceManager.GetString("label_SitesCount", resourceCulture);
        }
    }
    
    internal static string label_SitesNotActivatedCount {
        get {
            return ResourceManager.GetString("label_SitesNotActivatedCount", resourceCulture);
        }
    }
    
    internal static string label_SitesNotUpdatedCount {
        get {
            return ResourceManager.GetString("label_SitesNotUpdatedCount", resourceCulture);
        }
    }
    
    internal static string label_SitesToActivateCount {
        get {
            return ResourceManager.GetString("label_SitesToActivateCount", resourceCulture);
        }
    }
    
    internal static string label_SitesToUninstallCount {
        get {
            return ResourceManager.GetString("label_SitesToUninstallCount", resourceCulture);
        }
    }
    
    internal static string label_SitesUninstallFailedCount {
        get {
            return ResourceManager.GetString("label_SitesUninstallFailedCount", resourceCulture);
        }
    }
    
    internal static string label_SiteTitle {
        get {
            return ResourceManager.GetString("label_SiteTitle", resourceCulture);
        }
    }
    
    internal static string label_SiteUninstallationStatus {
        get {
            return ResourceManager.GetString("label_SiteUninstallationStatus", resourceCulture);
        }
    }
    
    internal static string label_SiteUninstallFailed {
        get {
            return ResourceManager.GetString("label_SiteUninstallFailed", resourceCulture);
        }
    }
    
    internal static string label_SiteUrl {
        get {
            return ResourceManager.GetString("label_SiteUrl", resourceCulture);
        }
    }
    
    internal static string label_SmartFormsDesignerURL {
        get {
            return ResourceManager.GetString("label_SmartFormsDesignerURL", resourceCulture);
        }
    }
    
    internal static string label_SmartFormsRuntimeURL {
        get {
            return ResourceManager.GetString("label_SmartFormsRuntimeURL", resourceCulture);
        }
    }
    
    internal static string label_SmartObjectSystemName {
        get {
            return ResourceManager.GetString("label_SmartObjectSystemName", resourceCulture);
        }
    }
    
    internal static string label_smoAccessCategory {
        get {
            return ResourceManager.GetString("label_smoAccessCategory", resourceCulture);
        }
    }
    
    internal static string label_smoAccessDescription {
        get {
            return ResourceManager.GetString("label_smoAccessDescription", resourceCulture);
        }
    }
    
    internal static string label_smoAccessListId {
        get {
            return ResourceManager.GetString("label_smoAccessListId", resourceCulture);
        }
    }
    
    internal static string label_smoAccessName {
        get {
            return ResourceManager.GetString("label_smoAccessName", resourceCulture);
        }
    }
    
    internal static string label_smoAccessScope {
        get {
            return ResourceManager.GetString("label_smoAccessScope", resourceCulture);
        }
    }
    
    internal static string label_SmoAccessType {
        get {
            return ResourceManager.GetString("label_SmoAccessType", resourceCulture);
        }
    }
    
    internal static string label_SmoId {
        get {
            return ResourceManager.GetString("label_SmoId", resourceCulture);
        }
    }
    
    internal static string label_smoLink {
        get {
            return ResourceManager.GetString("label_smoLink", resourceCulture);
        }
    }
    
    internal static string label_smoType {
        get {
            return ResourceManager.GetString("label_smoType", resourceCulture);
        }
    }
    
    internal static string label_SolutionDesigners {
        get {
            return ResourceManager.GetString("label_SolutionDesigners", resourceCulture);
        }
    }
    
    internal static string label_SolutionParticipants {
        get {
            return ResourceManager.GetString("label_SolutionParticipants", resourceCulture);
        }
    }
    
    internal static string label_SourceUrl {
        get {
            return ResourceManager.GetString("label_SourceUrl", resourceCulture);
        }
    }
    
    internal static string label_SpecifiedUserAccount {
        get {
            return ResourceManager.GetString("label_SpecifiedUserAccount", resourceCulture);
        }
    }
    
    internal static string label_SPGroupDesc {
        get {
            return ResourceManager.GetString("label_SPGroupDesc", resourceCulture);
        }
    }
    
    internal static string label_SPGroupId {
        get {
            return ResourceManager.GetString("label_SPGroupId", resourceCulture);
        }
    }
    
    internal static string label_SPGroupTitle {
        get {
            return ResourceManager.GetString("label_SPGroupTitle", resourceCulture);
        }
    }
    
    internal static string label_SPListSettingGuid {
        get {
            return ResourceManager.GetString("label_SPListSettingGuid", resourceCulture);
        }
    }
    
    internal static string label_StartWorkflowButtonName {
        get {
            return ResourceManager.GetString("label_StartWorkflowButtonName", resourceCulture);
        }
    }
    
    internal static string label_StaticClaimNameId {
        get {
            return ResourceManager.GetString("label_StaticClaimNameId", resourceCulture);
        }
    }
    
    internal static string label_StaticClaimNameIdIssuer {
        get {
            return ResourceManager.GetString("label_StaticClaimNameIdIssuer", resourceCulture);
        }
    }
    
    internal static string label_StaticClaimUPN {
        get {
            return ResourceManager.GetString("label_StaticClaimUPN", resourceCulture);
        }
    }
    
    internal static string label_Success {
        get {
            return ResourceManager.GetString("label_Success", resourceCulture);
        }
    }
    
    internal static string label_Successful {
        get {
            return ResourceManager.GetString("label_Successful", resourceCulture);
        }
    }
    
    internal static string label_TenantDomainName {
        get {
            return ResourceManager.GetString("label_TenantDomainName", resourceCulture);
        }
    }
    
    internal static string label_TextBoxContentTypeFormUrl {
        get {
            return ResourceManager.GetString("label_TextBoxContentTypeFormUrl", resourceCulture);
        }
    }
    
    internal static string label_TextBoxContentTypeId {
        get {
            return ResourceManager.GetString("label_TextBoxContentTypeId", resourceCulture);
        }
    }
    
    internal static string label_TextBoxContentTypeIdParamValue {
        get {
            return ResourceManager.GetString("label_TextBoxContentTypeIdParamValue", resourceCulture);
        }
    }
    
    internal static string label_TextBoxInitializedContentTypeName {
        get {
            return ResourceManager.GetString("label_TextBoxInitializedContentTypeName", resourceCulture);
        }
    }
    
    internal static string label_TextBoxIsSharePointFormRedirect {
        get {
            return ResourceManager.GetString("label_TextBoxIsSharePointFormRedirect", resourceCulture);
        }
    }
    
    internal static string label_TokenEndpoint {
        get {
            return ResourceManager.GetString("label_TokenEndpoint", resourceCulture);
        }
    }
    
    internal static string label_Uninstall {
        get {
            return ResourceManager.GetString("label_Uninstall", resourceCulture);
        }
    }
    
    internal static string label_UninstallAll {
        get {
            return ResourceManager.GetString("label_UninstallAll", resourceCulture);
        }
    }
    
    internal static string label_UninstallationStatusActive {
        get {
            return ResourceManager.GetString("label_UninstallationStatusActive", resourceCulture);
        }
    }
    
    internal static string label_UninstallationStatusUninstalled {
        get {
            return ResourceManager.GetString("label_UninstallationStatusUninstalled", resourceCulture);
        }
    }
    
    internal static string label_UninstallationStatusUninstalling {
        get {
            return ResourceManager.GetString("label_UninstallationStatusUninstalling", resourceCulture);
        }
    }
    
    internal static string label_UninstallationStatusUnknown {
        get {
            return ResourceManager.GetString("label_UninstallationStatusUnknown", resourceCulture);
        }
    }
    
    internal static string label_UninstallSiteCollApps {
        get {
            return ResourceManager.GetString("label_UninstallSiteCollApps", resourceCulture);
        }
    }
    
    internal static string label_UpdateTenantManagementSmartObjects {
        get {
            return ResourceManager.GetString("label_UpdateTenantManagementSmartObjects", resourceCulture);
        }
    }
    
    internal static string label_UpdateWebhookSubscription {
        get {
            return ResourceManager.GetString("label_UpdateWebhookSubscription", resourceCulture);
        }
    }
    
    internal static string label_UploadButton {
        get {
            return ResourceManager.GetString("label_UploadButton", resourceCulture);
        }
    }
    
    internal static string label_UPN {
        get {
            return ResourceManager.GetString("label_UPN", resourceCulture);
        }
    }
    
    internal static string label_URLValidationPatternName {
        get {
            return ResourceManager.GetString("label_URLValidationPatternName", resourceCulture);
        }
    }
    
    internal static string label_UrlValues_Prop_Description {
        get {
            return ResourceManager.GetString("label_UrlValues_Prop_Description", resourceCulture);
        }
    }
    
    internal static string label_UseCurrentUser {
        get {
            return ResourceManager.GetString("label_UseCurrentUser", resourceCulture);
        }
    }
    
    internal static string label_UserCanDeleteAll {
        get {
            return ResourceManager.GetString("label_UserCanDeleteAll", resourceCulture);
        }
    }
    
    internal static string label_UserHasCategoryRights {
        get {
            return ResourceManager.GetString("label_UserHasCategoryRights", resourceCulture);
        }
    }
    
    internal static string label_Username {
        get {
            return ResourceManager.GetString("label_Username", resourceCulture);
        }
    }
    
    internal static string label_UserNeededRights {
        get {
            return ResourceManager.GetString("label_UserNeededRights", resourceCulture);
        }
    }
    
    internal static string label_UserNeededRightsCategoryName {
        get {
            return ResourceManager.GetString("label_UserNeededRightsCategoryName", resourceCulture);
        }
    }
    
    internal static string label_userPerformanceGridControlName {
        get {
            return ResourceManager.GetString("label_userPerformanceGridControlName", resourceCulture);
        }
    }
    
    internal static string label_userPerformanceGridText {
        get {
            return ResourceManager.GetString("label_userPerformanceGridText", resourceCulture);
        }
    }
    
    internal static string label_UserUPN {
        get {
            return ResourceManager.GetString("label_UserUPN", resourceCulture);
        }
    }
    
    internal static string label_ValidateSiteCollectionUrl {
        get {
            return ResourceManager.GetString("label_ValidateSiteCollectionUrl", resourceCulture);
        }
    }
    
    internal static string label_ValidationGroupForSaveFormName {
        get {
            return ResourceManager.GetString("label_ValidationGroupForSaveFormName", resourceCulture);
        }
    }
    
    internal static string label_ValidationMaxValuesOperator {
        get {
            return ResourceManager.GetString("label_ValidationMaxValuesOperator", resourceCulture);
        }
    }
    
    internal static string label_ValidationMessage {
        get {
            return ResourceManager.GetString("label_ValidationMessage", resourceCulture);
        }
    }
    
    internal static string label_ValidationMinValuesOperator {
        get {
            return ResourceManager.GetString("label_ValidationMinValuesOperator", resourceCulture);
        }
    }
    
    internal static string label_ValidationPatternExample {
        get {
            return ResourceManager.GetString("label_ValidationPatternExample", resourceCulture);
        }
    }
    
    internal static string label_ValidationPatternMessage {
        get {
            return ResourceManager.GetString("label_ValidationPatternMessage", resourceCulture);
        }
    }
    
    internal static string label_ValidationPatternName {
        get {
            return ResourceManager.GetString("label_ValidationPatternName", resourceCulture);
        }
    }
    
    internal static string label_ValidationPatternPercentageMessage {
        get {
            return ResourceManager.GetString("label_ValidationPatternPercentageMessage", resourceCulture);
        }
    }
    
    internal static string label_ValidationRangeValuesOperator {
        get {
            return ResourceManager.GetString("label_ValidationRangeValuesOperator", resourceCulture);
        }
    }
    
    internal static string label_ValueForSFSourceFieldNames {
        get {
            return ResourceManager.GetString("label_ValueForSFSourceFieldNames", resourceCulture);
        }
    }
    
    internal static string label_View {
        get {
            return ResourceManager.GetString("label_View", resourceCulture);
        }
    }
    
    internal static string label_ViewInitRuleNamePropValue {
        get {
            return ResourceManager.GetString("label_ViewInitRuleNamePropValue", resourceCulture);
        }
    }
    
    internal static string label_WFAttachmentsRowCountChangedRuleName {
        get {
            return ResourceManager.GetString("label_WFAttachmentsRowCountChangedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WFCommentsRowCountChangedRuleName {
        get {
            return ResourceManager.GetString("label_WFCommentsRowCountChangedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WFReportFormUrl {
        get {
            return ResourceManager.GetString("label_WFReportFormUrl", resourceCulture);
        }
    }
    
    internal static string label_WhenAddAttachmentButtonIsClickedRuleName {
        get {
            return ResourceManager.GetString("label_WhenAddAttachmentButtonIsClickedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WhenAllDayEventCheckBoxIsChanged {
        get {
            return ResourceManager.GetString("label_WhenAllDayEventCheckBoxIsChanged", resourceCulture);
        }
    }
    
    internal static string label_WhenContentTypeDropDownControlIsChanged {
        get {
            return ResourceManager.GetString("label_WhenContentTypeDropDownControlIsChanged", resourceCulture);
        }
    }
    
    internal static string label_WhenEventDateCalendarIsChangedRuleName {
        get {
            return ResourceManager.GetString("label_WhenEventDateCalendarIsChangedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WhenEventDateDateIsChangedRuleName {
        get {
            return ResourceManager.GetString("label_WhenEventDateDateIsChangedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WhenEventDateTimeIsChangedRuleName {
        get {
            return ResourceManager.GetString("label_WhenEventDateTimeIsChangedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WhenItemIsClicked {
        get {
            return ResourceManager.GetString("label_WhenItemIsClicked", resourceCulture);
        }
    }
    
    internal static string label_WhenK2CalendarRecurrenceViewSubviewHasClosedRuleName {
        get {
            return ResourceManager.GetString("label_WhenK2CalendarRecurrenceViewSubviewHasClosedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WhenRecurrenceButtonIsClickedRuleName {
        get {
            return ResourceManager.GetString("label_WhenRecurrenceButtonIsClickedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WhenRecurrenceCheckBoxIsChangedRuleName {
        get {
            return ResourceManager.GetString("label_WhenRecurrenceCheckBoxIsChangedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WhenStartWorkflowButtonIsClickedRuleName {
        get {
            return ResourceManager.GetString("label_WhenStartWorkflowButtonIsClickedRuleName", resourceCulture);
        }
    }
    
    internal static string label_WhenViewSubviewIsClosingRuleName {
        get {
            return ResourceManager.GetString("label_WhenViewSubviewIsClosingRuleName", resourceCulture);
        }
    }
    
    internal static string label_workflowExists {
        get {
            return ResourceManager.GetString("label_workflowExists", resourceCulture);
        }
    }
    
    internal static string label_WorkflowForDisplayName {
        get {
            return ResourceManager.GetString("label_WorkflowForDisplayName", resourceCulture);
        }
    }
    
    internal static string label_WorkflowInstancesChartOnClickRuleNamePropValue {
        get {
            return ResourceManager.GetString("label_WorkflowInstancesChartOnClickRuleNamePropValue", resourceCulture);
        }
    }
    
    internal static string label_WorkflowInstancesControlName {
        get {
            return ResourceManager.GetString("label_WorkflowInstancesControlName", resourceCulture);
        }
    }
    
    internal static string label_WorkflowInstancesGridControlName {
        get {
            return ResourceManager.GetString("label_WorkflowInstancesGridControlName", resourceCulture);
        }
    }
    
    internal static string label_WorkflowInstancesGridOnClickRuleNamePropValue {
        get {
            return ResourceManager.GetString("label_WorkflowInstancesGridOnClickRuleNamePropValue", resourceCulture);
        }
    }
    
    internal static string label_WorkflowInstancesGridText {
        get {
            return ResourceManager.GetString("label_WorkflowInstancesGridText", resourceCulture);
        }
    }
    
    internal static string label_WorkflowName {
        get {
            return ResourceManager.GetString("label_WorkflowName", resourceCulture);
        }
    }
    
    internal static string label_WorkflowReportsTitle {
        get {
            return ResourceManager.GetString("label_WorkflowReportsTitle", resourceCulture);
        }
    }
    
    internal static string label_WorkflowReportsViewDesc {
        get {
            return ResourceManager.GetString("label_WorkflowReportsViewDesc", resourceCulture);
        }
    }
    
    internal static string label_WorkflowTimeText {
        get {
            return ResourceManager.GetString("label_WorkflowTimeText", resourceCulture);
        }
    }
    
    internal static string labelAmp {
        get {
            return ResourceManager.GetString("labelAmp", resourceCulture);
        }
    }
    
    internal static string labelGreaterThan {
        get {
            return ResourceManager.GetString("labelGreaterThan", resourceCulture);
        }
    }
    
    internal static string labelLessThan {
        get {
            return ResourceManager.GetString("labelLessThan", resourceCulture);
        }
    }
    
    internal static string MethodEnsureApplicationSettings {
        get {
            return ResourceManager.GetString("MethodEnsureApplicationSettings", resourceCulture);
        }
    }
    
    internal static string MethodGetMSOnlineRedirectUri {
        get {
            return ResourceManager.GetString("MethodGetMSOnlineRedirectUri", resourceCulture);
        }
    }
    
    internal static string MethodGetSharePointMetaData {
        get {
            return ResourceManager.GetString("MethodGetSharePointMetaData", resourceCulture);
        }
    }
    
    internal static string MethodGetSharePointOnlineTrustUrl {
        get {
            return ResourceManager.GetString("MethodGetSharePointOnlineTrustUrl", resourceCulture);
        }
    }
    
    internal static string PackageFileEmpty {
        get {
            return ResourceManager.GetString("PackageFileEmpty", resourceCulture);
        }
    }
    
    internal static string ParametersRequireAtLeastOneValue {
        get {
            return ResourceManager.GetString("ParametersRequireAtLeastOneValue", resourceCulture);
        }
    }
    
    internal static string resyncSpecific {
        get {
            return ResourceManager.GetString("resyncSpecific", resourceCulture);
        }
    }
    
    internal static string ServiceObjectNotFound {
        get {
            return ResourceManager.GetString("ServiceObjectNotFound", resourceCulture);
        }
    }
    
    internal static string SessionDoesNotExistError {
        get {
            return ResourceManager.GetString("SessionDoesNotExistError", resourceCulture);
        }
    }
    
    internal static string SmartObjectCommonCachingExpiration {
        get {
            return ResourceManager.GetString("SmartObjectCommonCachingExpiration", resourceCulture);
        }
    }
    
    internal static string SmartObjectCommonCachingExpirationDefaultValue {
        get {
            return ResourceManager.GetString("SmartObjectCommonCachingExpirationDefaultValue", resourceCulture);
        }
    }
    
    internal static string SPApplicationUrl {
        get {
            return ResourceManager.GetString("SPApplicationUrl", resourceCulture);
        }
    }
    
    internal static string SPCustomField16 {
        get {
            return ResourceManager.GetString("SPCustomField16", resourceCulture);
        }
    }
    
    internal static string SPErrorsFound {
        get {
            return ResourceManager.GetString("SPErrorsFound", resourceCulture);
        }
    }
    
    internal static string SPList16 {
        get {
            return ResourceManager.GetString("SPList16", resourceCulture);
        }
    }
    
    internal static string SPOnlineModernFormsFeatureDescription {
        get {
            return ResourceManager.GetString("SPOnlineModernFormsFeatureDescription", resourceCulture);
        }
    }
    
    internal static string SPOnlineModernFormsFeatureDisplayName {
        get {
            return ResourceManager.GetString("SPOnlineModernFormsFeatureDisplayName", resourceCulture);
        }
    }
    
    internal static string SPRelativeSiteUrl {
        get {
            return ResourceManager.GetString("SPRelativeSiteUrl", resourceCulture);
        }
    }
    
    internal static string Task_NotAvailable {
        get {
            return ResourceManager.GetString("Task_NotAvailable", resourceCulture);
        }
    }
    
    internal static string UnableToFindHostVersionInformation {
        get {
            return ResourceManager.GetString("UnableToFindHostVersionInformation", resourceCulture);
        }
    }
    
    internal static string UnsupportedListCachingExpiration {
        get {
            return ResourceManager.GetString("UnsupportedListCachingExpiration", resourceCulture);
        }
    }
    
    internal static string UnsupportedListCachingExpirationDefaultValue {
        get {
            return ResourceManager.GetString("UnsupportedListCachingExpirationDefaultValue", resourceCulture);
        }
    }
    
    internal static string Warning_userSmartObject {
        get {
            return ResourceManager.GetString("Warning_userSmartObject", resourceCulture);
        }
    }
    
    internal static string WebhooksFeatureDescription {
        get {
            return ResourceManager.GetString("WebhooksFeatureDescription", resourceCulture);
        }
    }
    
    internal static string WebhooksFeatureDisplayName {
        get {
            return ResourceManager.GetString("WebhooksFeatureDisplayName", resourceCulture);
        }
    }
    
    internal static string WFAttachmentsRowCountChangedRuleFriendlyName {
        get {
            return ResourceManager.GetString("WFAttachmentsRowCountChangedRuleFriendlyName", resourceCulture);
        }
    }
    
    internal static string WFCommentsRowCountChangedRuleFriendlyName {
        get {
            return ResourceManager.GetString("WFCommentsRowCountChangedRuleFriendlyName", resourceCulture);
        }
    }
    
    internal static string WorkflowDeleteCleanUp_RequiredParameterMissing {
        get {
            return ResourceManager.GetString("WorkflowDeleteCleanUp_RequiredParameterMissing", resourceCulture);
        }
    }
}
}
