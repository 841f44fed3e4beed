using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "FrameworkInterop.FrameworkInteropSoap")]
    public interface FrameworkInteropSoap
    {
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/DeleteProcess", ReplyAction = "*")]
        IAsyncResult BeginDeleteProcess(DeleteProcessRequest request, AsyncCallback callback, object asyncState);
        
        DeleteProcessResponse EndDeleteProcess(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetUsers", ReplyAction = "*")]
        IAsyncResult BeginGetUsers(GetUsersRequest request, AsyncCallback callback, object asyncState);
        
        GetUsersResponse EndGetUsers(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetUsersPerDomain", ReplyAction = "*")]
        IAsyncResult BeginGetUsersPerDomain(GetUsersPerDomainRequest request, AsyncCallback callback, object asyncState);
        
        GetUsersPerDomainResponse EndGetUsersPerDomain(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/DeleteFavoriteUser", ReplyAction = "*")]
        IAsyncResult BeginDeleteFavoriteUser(DeleteFavoriteUserRequest request, AsyncCallback callback, object asyncState);
        
        DeleteFavoriteUserResponse EndDeleteFavoriteUser(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/DeleteProcessTemplate", ReplyAction = "*")]
        IAsyncResult BeginDeleteProcessTemplate(DeleteProcessTemplateRequest request, AsyncCallback callback, object asyncState);
        
        DeleteProcessTemplateResponse EndDeleteProcessTemplate(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetOutcomeXml", ReplyAction = "*")]
        IAsyncResult BeginGetOutcomeXml(GetOutcomeXmlRequest request, AsyncCallback callback, object asyncState);
        
        GetOutcomeXmlResponse EndGetOutcomeXml(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetOutcomes", ReplyAction = "*")]
        IAsyncResult BeginGetOutcomes(GetOutcomesRequest request, AsyncCallback callback, object asyncState);
        
        GetOutcomesResponse EndGetOutcomes(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetContextFields", ReplyAction = "*")]
        IAsyncResult BeginGetContextFields(GetContextFieldsRequest request, AsyncCallback callback, object asyncState);
        
        GetContextFieldsResponse EndGetContextFields(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcesses", ReplyAction = "*")]
        IAsyncResult BeginGetProcesses(GetProcessesRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessesResponse EndGetProcesses(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessXMLHistoryList", ReplyAction = "*")]
        IAsyncResult BeginGetProcessXMLHistoryList(GetProcessXMLHistoryListRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessXMLHistoryListResponse EndGetProcessXMLHistoryList(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessXMLHistoryXML", ReplyAction = "*")]
        IAsyncResult BeginGetProcessXMLHistoryXML(GetProcessXMLHistoryXMLRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessXMLHistoryXMLResponse EndGetProcessXMLHistoryXML(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessXML", ReplyAction = "*")]
        IAsyncResult BeginGetProcessXML(GetProcessXMLRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessXMLResponse EndGetProcessXML(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessXMLById", ReplyAction = "*")]
        IAsyncResult BeginGetProcessXMLById(GetProcessXMLByIdRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessXMLByIdResponse EndGetProcessXMLById(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/SaveProcessXML", ReplyAction = "*")]
        IAsyncResult BeginSaveProcessXML(SaveProcessXMLRequest request, AsyncCallback callback, object asyncState);
        
        SaveProcessXMLResponse EndSaveProcessXML(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/SaveProcessXmlNoUserName", ReplyAction = "*")]
        IAsyncResult BeginSaveProcessXmlNoUserName(SaveProcessXmlNoUserNameRequest request, AsyncCallback callback, object asyncState);
        
        SaveProcessXmlNoUserNameResponse EndSaveProcessXmlNoUserName(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetWizards", ReplyAction = "*")]
        IAsyncResult BeginGetWizards(GetWizardsRequest request, AsyncCallback callback, object asyncState);
        
        GetWizardsResponse EndGetWizards(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetWizardXml", ReplyAction = "*")]
        IAsyncResult BeginGetWizardXml(GetWizardXmlRequest request, AsyncCallback callback, object asyncState);
        
        GetWizardXmlResponse EndGetWizardXml(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetExtendedWizards", ReplyAction = "*")]
        IAsyncResult BeginGetExtendedWizards(GetExtendedWizardsRequest request, AsyncCallback callback, object asyncState);
        
        GetExtendedWizardsResponse EndGetExtendedWizards(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessTemplateXml", ReplyAction = "*")]
        IAsyncResult BeginGetProcessTemplateXml(GetProcessTemplateXmlRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessTemplateXmlResponse EndGetProcessTemplateXml(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessTemplates", ReplyAction = "*")]
        IAsyncResult BeginGetProcessTemplates(GetProcessTemplatesRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessTemplatesResponse EndGetProcessTemplates(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/DeployProcess", ReplyAction = "*")]
        IAsyncResult BeginDeployProcess(DeployProcessRequest request, AsyncCallback callback, object asyncState);
        
        DeployProcessResponse EndDeployProcess(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/DeployProcessWithStatus", ReplyAction = "*")]
        IAsyncResult BeginDeployProcessWithStatus(DeployProcessWithStatusRequest request, AsyncCallback callback, object asyncState);

        DeployProcessWithStatusResponse EndDeployProcessWithStatus(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/ExportProcess", ReplyAction = "*")]
        IAsyncResult BeginExportProcess(ExportProcessRequest request, AsyncCallback callback, object asyncState);
        
        ExportProcessResponse EndExportProcess(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/SaveProcessTemplate", ReplyAction = "*")]
        IAsyncResult BeginSaveProcessTemplate(SaveProcessTemplateRequest request, AsyncCallback callback, object asyncState);
        
        SaveProcessTemplateResponse EndSaveProcessTemplate(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/ShareProcess", ReplyAction = "*")]
        IAsyncResult BeginShareProcess(ShareProcessRequest request, AsyncCallback callback, object asyncState);
        
        ShareProcessResponse EndShareProcess(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessShare", ReplyAction = "*")]
        IAsyncResult BeginGetProcessShare(GetProcessShareRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessShareResponse EndGetProcessShare(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetFavouriteUsers", ReplyAction = "*")]
        IAsyncResult BeginGetFavouriteUsers(GetFavouriteUsersRequest request, AsyncCallback callback, object asyncState);
        
        GetFavouriteUsersResponse EndGetFavouriteUsers(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/CollectSearchData", ReplyAction = "*")]
        IAsyncResult BeginCollectSearchData(CollectSearchDataRequest request, AsyncCallback callback, object asyncState);
        
        CollectSearchDataResponse EndCollectSearchData(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessGuides", ReplyAction = "*")]
        IAsyncResult BeginGetProcessGuides(GetProcessGuidesRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessGuidesResponse EndGetProcessGuides(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/SaveFavourites", ReplyAction = "*")]
        IAsyncResult BeginSaveFavourites(SaveFavouritesRequest request, AsyncCallback callback, object asyncState);
        
        SaveFavouritesResponse EndSaveFavourites(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetSmartObjectInputs", ReplyAction = "*")]
        IAsyncResult BeginGetSmartObjectInputs(GetSmartObjectInputsRequest request, AsyncCallback callback, object asyncState);
        
        GetSmartObjectInputsResponse EndGetSmartObjectInputs(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetSmartObjectFields", ReplyAction = "*")]
        IAsyncResult BeginGetSmartObjectFields(GetSmartObjectFieldsRequest request, AsyncCallback callback, object asyncState);
        
        GetSmartObjectFieldsResponse EndGetSmartObjectFields(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/ValidateExpression", ReplyAction = "*")]
        IAsyncResult BeginValidateExpression(ValidateExpressionRequest request, AsyncCallback callback, object asyncState);
        
        ValidateExpressionResponse EndValidateExpression(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/SaveStartRights", ReplyAction = "*")]
        IAsyncResult BeginSaveStartRights(SaveStartRightsRequest request, AsyncCallback callback, object asyncState);
        
        SaveStartRightsResponse EndSaveStartRights(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessRightsFromServer", ReplyAction = "*")]
        IAsyncResult BeginGetProcessRightsFromServer(GetProcessRightsFromServerRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessRightsFromServerResponse EndGetProcessRightsFromServer(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/SaveObjectsForLaterUse", ReplyAction = "*")]
        IAsyncResult BeginSaveObjectsForLaterUse(SaveObjectsForLaterUseRequest request, AsyncCallback callback, object asyncState);
        
        SaveObjectsForLaterUseResponse EndSaveObjectsForLaterUse(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetObjectsForLaterUse", ReplyAction = "*")]
        IAsyncResult BeginGetObjectsForLaterUse(GetObjectsForLaterUseRequest request, AsyncCallback callback, object asyncState);
        
        GetObjectsForLaterUseResponse EndGetObjectsForLaterUse(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetObjectForLaterUse", ReplyAction = "*")]
        IAsyncResult BeginGetObjectForLaterUse(GetObjectForLaterUseRequest request, AsyncCallback callback, object asyncState);
        
        GetObjectForLaterUseResponse EndGetObjectForLaterUse(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/DeleteObjectForLaterUse", ReplyAction = "*")]
        IAsyncResult BeginDeleteObjectForLaterUse(DeleteObjectForLaterUseRequest request, AsyncCallback callback, object asyncState);
        
        DeleteObjectForLaterUseResponse EndDeleteObjectForLaterUse(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/StartApprovalProcess", ReplyAction = "*")]
        IAsyncResult BeginStartApprovalProcess(StartApprovalProcessRequest request, AsyncCallback callback, object asyncState);
        
        StartApprovalProcessResponse EndStartApprovalProcess(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/SaveProcessStatus", ReplyAction = "*")]
        IAsyncResult BeginSaveProcessStatus(SaveProcessStatusRequest request, AsyncCallback callback, object asyncState);
        
        SaveProcessStatusResponse EndSaveProcessStatus(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/UnlockSharedProcess", ReplyAction = "*")]
        IAsyncResult BeginUnlockSharedProcess(UnlockSharedProcessRequest request, AsyncCallback callback, object asyncState);
        
        UnlockSharedProcessResponse EndUnlockSharedProcess(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetProcessStatus", ReplyAction = "*")]
        IAsyncResult BeginGetProcessStatus(GetProcessStatusRequest request, AsyncCallback callback, object asyncState);
        
        GetProcessStatusResponse EndGetProcessStatus(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetSecurityToken", ReplyAction = "*")]
        IAsyncResult BeginGetSecurityToken(GetSecurityTokenRequest request, AsyncCallback callback, object asyncState);
        
        GetSecurityTokenResponse EndGetSecurityToken(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetOnDemandContextData", ReplyAction = "*")]
        IAsyncResult BeginGetOnDemandContextData(GetOnDemandContextDataRequest request, AsyncCallback callback, object asyncState);
        
        GetOnDemandContextDataResponse EndGetOnDemandContextData(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetOnDemandContextDataWithParameter", ReplyAction = "*")]
        IAsyncResult BeginGetOnDemandContextDataWithParameter(GetOnDemandContextDataWithParameterRequest request, AsyncCallback callback, object asyncState);
        
        GetOnDemandContextDataWithParameterResponse EndGetOnDemandContextDataWithParameter(IAsyncResult result);
        
        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetOnDemandContextDataWithInputData", ReplyAction = "*")]
        IAsyncResult BeginGetOnDemandContextDataWithInputData(GetOnDemandContextDataWithInputDataRequest request, AsyncCallback callback, object asyncState);

        GetOnDemandContextDataWithInputDataResponse EndGetOnDemandContextDataWithInputData(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/GetCategories", ReplyAction = "*")]
        IAsyncResult BeginGetCategories(GetCategoriesRequest request, AsyncCallback callback, object asyncState);

        GetCategoriesResponse EndGetCategories(IAsyncResult result);

        [OperationContractAttribute(AsyncPattern = true, Action = "http://tempuri.org/AddCategory", ReplyAction = "*")]
        IAsyncResult BeginAddCategory(AddCategoryRequest request, AsyncCallback callback, object asyncState);

        AddCategoryResponse EndAddCategory(IAsyncResult result);
    }
}
