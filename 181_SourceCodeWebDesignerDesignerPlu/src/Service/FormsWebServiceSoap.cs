namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service {
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName="Service.FormsWebServiceSoap")]
    public interface FormsWebServiceSoap {
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/CheckIfDeployed", ReplyAction="*")]
        System.IAsyncResult BeginCheckIfDeployed(CheckIfDeployedRequest request, System.AsyncCallback callback, object asyncState);
        
        CheckIfDeployedResponse EndCheckIfDeployed(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormCheckedOutToUser", ReplyAction="*")]
        System.IAsyncResult BeginGetFormCheckedOutToUser(GetFormCheckedOutToUserRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormCheckedOutToUserResponse EndGetFormCheckedOutToUser(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/EnsureFormCheckedOutToCurrentUser", ReplyAction="*")]
        System.IAsyncResult BeginEnsureFormCheckedOutToCurrentUser(EnsureFormCheckedOutToCurrentUserRequest request, System.AsyncCallback callback, object asyncState);
        
        EnsureFormCheckedOutToCurrentUserResponse EndEnsureFormCheckedOutToCurrentUser(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/CancelFormCheckOut", ReplyAction="*")]
        System.IAsyncResult BeginCancelFormCheckOut(CancelFormCheckOutRequest request, System.AsyncCallback callback, object asyncState);
        
        CancelFormCheckOutResponse EndCancelFormCheckOut(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/DoStateRulesContainWorkflowAllocateForActivity", ReplyAction="*")]
        System.IAsyncResult BeginDoStateRulesContainWorkflowAllocateForActivity(DoStateRulesContainWorkflowAllocateForActivityRequest request, System.AsyncCallback callback, object asyncState);
        
        DoStateRulesContainWorkflowAllocateForActivityResponse EndDoStateRulesContainWorkflowAllocateForActivity(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormStatesXml", ReplyAction="*")]
        System.IAsyncResult BeginGetFormStatesXml(GetFormStatesXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormStatesXmlResponse EndGetFormStatesXml(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormStateRulesXml", ReplyAction="*")]
        System.IAsyncResult BeginGetFormStateRulesXml(GetFormStateRulesXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormStateRulesXmlResponse EndGetFormStateRulesXml(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormDefaultStateRuleXml", ReplyAction="*")]
        System.IAsyncResult BeginGetFormDefaultStateRuleXml(GetFormDefaultStateRuleXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormDefaultStateRuleXmlResponse EndGetFormDefaultStateRuleXml(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormStateActionXml", ReplyAction="*")]
        System.IAsyncResult BeginGetFormStateActionXml(GetFormStateActionXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormStateActionXmlResponse EndGetFormStateActionXml(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetCurrentFormStateActionXml", ReplyAction="*")]
        System.IAsyncResult BeginGetCurrentFormStateActionXml(GetCurrentFormStateActionXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCurrentFormStateActionXmlResponse EndGetCurrentFormStateActionXml(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetRuleHandlersXml", ReplyAction="*")]
        System.IAsyncResult BeginGetRuleHandlersXml(GetRuleHandlersXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        GetRuleHandlersXmlResponse EndGetRuleHandlersXml(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetRuleHandlersActivityNameXml", ReplyAction="*")]
        System.IAsyncResult BeginGetRuleHandlersActivityNameXml(GetRuleHandlersActivityNameXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        GetRuleHandlersActivityNameXmlResponse EndGetRuleHandlersActivityNameXml(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormParameters", ReplyAction="*")]
        System.IAsyncResult BeginGetFormParameters(GetFormParametersRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormParametersResponse EndGetFormParameters(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormDetails", ReplyAction="*")]
        System.IAsyncResult BeginGetFormDetails(GetFormDetailsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormDetailsResponse EndGetFormDetails(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormViewsActions", ReplyAction="*")]
        System.IAsyncResult BeginGetFormViewsActions(GetFormViewsActionsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormViewsActionsResponse EndGetFormViewsActions(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormViewsFieldsXml", ReplyAction="*")]
        System.IAsyncResult BeginGetFormViewsFieldsXml(GetFormViewsFieldsXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormViewsFieldsXmlResponse EndGetFormViewsFieldsXml(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormsSmartObjects", ReplyAction="*")]
        System.IAsyncResult BeginGetFormsSmartObjects(GetFormsSmartObjectsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormsSmartObjectsResponse EndGetFormsSmartObjects(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetSmartObjectDetails", ReplyAction="*")]
        System.IAsyncResult BeginGetSmartObjectDetails(GetSmartObjectDetailsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetSmartObjectDetailsResponse EndGetSmartObjectDetails(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ValidateProcessXml", ReplyAction="*")]
        System.IAsyncResult BeginValidateProcessXml(ValidateProcessXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        ValidateProcessXmlResponse EndValidateProcessXml(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetCategoryForms", ReplyAction="*")]
        System.IAsyncResult BeginGetCategoryForms(GetCategoryFormsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCategoryFormsResponse EndGetCategoryForms(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetCategoryFormsDynamic", ReplyAction="*")]
        System.IAsyncResult BeginGetCategoryFormsDynamic(GetCategoryFormsDynamicRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCategoryFormsDynamicResponse EndGetCategoryFormsDynamic(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetSecondaryItemReferences", ReplyAction="*")]
        System.IAsyncResult BeginGetSecondaryItemReferences(GetSecondaryItemReferencesRequest request, System.AsyncCallback callback, object asyncState);
        
        GetSecondaryItemReferencesResponse EndGetSecondaryItemReferences(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetWorkflowCategory", ReplyAction="*")]
        System.IAsyncResult BeginGetWorkflowCategory(GetWorkflowCategoryRequest request, System.AsyncCallback callback, object asyncState);
        
        GetWorkflowCategoryResponse EndGetWorkflowCategory(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetFormSmartObjectForItemReference", ReplyAction="*")]
        System.IAsyncResult BeginGetFormSmartObjectForItemReference(GetFormSmartObjectForItemReferenceRequest request, System.AsyncCallback callback, object asyncState);
        
        GetFormSmartObjectForItemReferenceResponse EndGetFormSmartObjectForItemReference(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetUniqueSMOProperties", ReplyAction="*")]
        System.IAsyncResult BeginGetUniqueSMOProperties(GetUniqueSMOPropertiesRequest request, System.AsyncCallback callback, object asyncState);
        
        GetUniqueSMOPropertiesResponse EndGetUniqueSMOProperties(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/CanWizardConfigureForm", ReplyAction="*")]
        System.IAsyncResult BeginCanWizardConfigureForm(CanWizardConfigureFormRequest request, System.AsyncCallback callback, object asyncState);
        
        CanWizardConfigureFormResponse EndCanWizardConfigureForm(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/CanWizardConfigureClientEventForm", ReplyAction="*")]
        System.IAsyncResult BeginCanWizardConfigureClientEventForm(CanWizardConfigureClientEventFormRequest request, System.AsyncCallback callback, object asyncState);
        
        CanWizardConfigureClientEventFormResponse EndCanWizardConfigureClientEventForm(System.IAsyncResult result);

        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetStartFormSettings", ReplyAction="*")]
        System.IAsyncResult BeginGetStartFormSettings(GetStartFormSettingsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetStartFormSettingsResponse EndGetStartFormSettings(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetActivityFormsUserTaskSettings", ReplyAction="*")]
        System.IAsyncResult BeginGetActivityFormsUserTaskSettings(GetActivityFormsUserTaskSettingsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetActivityFormsUserTaskSettingsResponse EndGetActivityFormsUserTaskSettings(System.IAsyncResult result);

        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/PublishFormChanges", ReplyAction="*")]
        System.IAsyncResult BeginPublishFormChanges(PublishFormChangesRequest request, System.AsyncCallback callback, object asyncState);
        
        PublishFormChangesResponse EndPublishFormChanges(System.IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/PublishClientFormChanges", ReplyAction="*")]
        System.IAsyncResult BeginPublishClientFormChanges(PublishClientFormChangesRequest request, System.AsyncCallback callback, object asyncState);
        
        PublishClientFormChangesResponse EndPublishClientFormChanges(System.IAsyncResult result);
    }
}
