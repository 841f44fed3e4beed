using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  public class FormsWebServiceSoapClient : System.ServiceModel.ClientBase<FormsWebServiceSoap>, FormsWebServiceSoap {
        
    private BeginOperationDelegate onBeginCheckIfDeployedDelegate;
    
    private EndOperationDelegate onEndCheckIfDeployedDelegate;
    
    private System.Threading.SendOrPostCallback onCheckIfDeployedCompletedDelegate;

    private BeginOperationDelegate onBeginGetFormCheckedOutToUserDelegate;
    
    private EndOperationDelegate onEndGetFormCheckedOutToUserDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormCheckedOutToUserCompletedDelegate;

    private BeginOperationDelegate onBeginEnsureFormCheckedOutToCurrentUserDelegate;
    
    private EndOperationDelegate onEndEnsureFormCheckedOutToCurrentUserDelegate;
    
    private System.Threading.SendOrPostCallback onEnsureFormCheckedOutToCurrentUserCompletedDelegate;

    private BeginOperationDelegate onBeginCancelFormCheckOutDelegate;
    
    private EndOperationDelegate onEndCancelFormCheckOutDelegate;
    
    private System.Threading.SendOrPostCallback onCancelFormCheckOutCompletedDelegate;
    
    private BeginOperationDelegate onBeginDoStateRulesContainWorkflowAllocateForActivityDelegate;
    
    private EndOperationDelegate onEndDoStateRulesContainWorkflowAllocateForActivityDelegate;
    
    private System.Threading.SendOrPostCallback onDoStateRulesContainWorkflowAllocateForActivityCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormStatesXmlDelegate;
    
    private EndOperationDelegate onEndGetFormStatesXmlDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormStatesXmlCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormStateRulesXmlDelegate;
    
    private EndOperationDelegate onEndGetFormStateRulesXmlDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormStateRulesXmlCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormDefaultStateRuleXmlDelegate;
    
    private EndOperationDelegate onEndGetFormDefaultStateRuleXmlDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormDefaultStateRuleXmlCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormStateActionXmlDelegate;
    
    private EndOperationDelegate onEndGetFormStateActionXmlDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormStateActionXmlCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetCurrentFormStateActionXmlDelegate;
    
    private EndOperationDelegate onEndGetCurrentFormStateActionXmlDelegate;
    
    private System.Threading.SendOrPostCallback onGetCurrentFormStateActionXmlCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetRuleHandlersXmlDelegate;
    
    private EndOperationDelegate onEndGetRuleHandlersXmlDelegate;
    
    private System.Threading.SendOrPostCallback onGetRuleHandlersXmlCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetRuleHandlersActivityNameXmlDelegate;
    
    private EndOperationDelegate onEndGetRuleHandlersActivityNameXmlDelegate;
    
    private System.Threading.SendOrPostCallback onGetRuleHandlersActivityNameXmlCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormParametersDelegate;
    
    private EndOperationDelegate onEndGetFormParametersDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormParametersCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormDetailsDelegate;
    
    private EndOperationDelegate onEndGetFormDetailsDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormDetailsCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormViewsActionsDelegate;
    
    private EndOperationDelegate onEndGetFormViewsActionsDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormViewsActionsCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormViewsFieldsXmlDelegate;
    
    private EndOperationDelegate onEndGetFormViewsFieldsXmlDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormViewsFieldsXmlCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormsSmartObjectsDelegate;
    
    private EndOperationDelegate onEndGetFormsSmartObjectsDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormsSmartObjectsCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetSmartObjectDetailsDelegate;
    
    private EndOperationDelegate onEndGetSmartObjectDetailsDelegate;
    
    private System.Threading.SendOrPostCallback onGetSmartObjectDetailsCompletedDelegate;
    
    private BeginOperationDelegate onBeginValidateProcessXmlDelegate;
    
    private EndOperationDelegate onEndValidateProcessXmlDelegate;
    
    private System.Threading.SendOrPostCallback onValidateProcessXmlCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetCategoryFormsDelegate;
    
    private EndOperationDelegate onEndGetCategoryFormsDelegate;
    
    private System.Threading.SendOrPostCallback onGetCategoryFormsCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetCategoryFormsDynamicDelegate;
    
    private EndOperationDelegate onEndGetCategoryFormsDynamicDelegate;
    
    private System.Threading.SendOrPostCallback onGetCategoryFormsDynamicCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetSecondaryItemReferencesDelegate;
    
    private EndOperationDelegate onEndGetSecondaryItemReferencesDelegate;
    
    private System.Threading.SendOrPostCallback onGetSecondaryItemReferencesCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetWorkflowCategoryDelegate;
    
    private EndOperationDelegate onEndGetWorkflowCategoryDelegate;
    
    private System.Threading.SendOrPostCallback onGetWorkflowCategoryCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetFormSmartObjectForItemReferenceDelegate;
    
    private EndOperationDelegate onEndGetFormSmartObjectForItemReferenceDelegate;
    
    private System.Threading.SendOrPostCallback onGetFormSmartObjectForItemReferenceCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetUniqueSMOPropertiesDelegate;
    
    private EndOperationDelegate onEndGetUniqueSMOPropertiesDelegate;
    
    private System.Threading.SendOrPostCallback onGetUniqueSMOPropertiesCompletedDelegate;
    
    private BeginOperationDelegate onBeginCanWizardConfigureFormDelegate;
    
    private EndOperationDelegate onEndCanWizardConfigureFormDelegate;
    
    private System.Threading.SendOrPostCallback onCanWizardConfigureFormCompletedDelegate;
    
    private BeginOperationDelegate onBeginCanWizardConfigureClientEventFormDelegate;
    
    private EndOperationDelegate onEndCanWizardConfigureClientEventFormDelegate;
    
    private System.Threading.SendOrPostCallback onCanWizardConfigureClientEventFormCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetStartFormSettingsDelegate;
    
    private EndOperationDelegate onEndGetStartFormSettingsDelegate;
    
    private System.Threading.SendOrPostCallback onGetStartFormSettingsCompletedDelegate;
    
    private BeginOperationDelegate onBeginGetActivityFormsUserTaskSettingsDelegate;
    
    private EndOperationDelegate onEndGetActivityFormsUserTaskSettingsDelegate;
    
    private System.Threading.SendOrPostCallback onGetActivityFormsUserTaskSettingsCompletedDelegate;
    
    private BeginOperationDelegate onBeginPublishFormChangesDelegate;
    
    private EndOperationDelegate onEndPublishFormChangesDelegate;
    
    private System.Threading.SendOrPostCallback onPublishFormChangesCompletedDelegate;
    
    private BeginOperationDelegate onBeginPublishClientFormChangesDelegate;
    
    private EndOperationDelegate onEndPublishClientFormChangesDelegate;
    
    private System.Threading.SendOrPostCallback onPublishClientFormChangesCompletedDelegate;

    private BeginOperationDelegate onBeginOpenDelegate;

    private EndOperationDelegate onEndOpenDelegate;

    private System.Threading.SendOrPostCallback onOpenCompletedDelegate;

    private BeginOperationDelegate onBeginCloseDelegate;
    
    private EndOperationDelegate onEndCloseDelegate;
    
    private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
    
    public FormsWebServiceSoapClient() {
    }
    
    public FormsWebServiceSoapClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public FormsWebServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public FormsWebServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public FormsWebServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }

        public CookieContainer CookieContainer {
            get {
                var httpCookieContainerManager = InnerChannel.GetProperty<IHttpCookieContainerManager>();
                    
                return httpCookieContainerManager != null 
                           ? httpCookieContainerManager.CookieContainer 
                           : null;
            }
            set {
                var httpCookieContainerManager = InnerChannel.GetProperty<IHttpCookieContainerManager>();
                if (httpCookieContainerManager != null)
                    httpCookieContainerManager.CookieContainer = value;
                else 
                    throw new InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpCookieContainerBindingElement.");
            }
        }

    public event System.EventHandler<CheckIfDeployedCompletedEventArgs> CheckIfDeployedCompleted;
    
    public event System.EventHandler<GetFormCheckedOutToUserCompletedEventArgs> GetFormCheckedOutToUserCompleted;
    
    public event System.EventHandler<EnsureFormCheckedOutToCurrentUserCompletedEventArgs> EnsureFormCheckedOutToCurrentUserCompleted;

    public event System.EventHandler<CancelFormCheckOutCompletedEventArgs> CancelFormCheckOutCompleted;

    public event System.EventHandler<DoStateRulesContainWorkflowAllocateForActivityCompletedEventArgs> DoStateRulesContainWorkflowAllocateForActivityCompleted;
    
    public event System.EventHandler<GetFormStatesXmlCompletedEventArgs> GetFormStatesXmlCompleted;
    
    public event System.EventHandler<GetFormStateRulesXmlCompletedEventArgs> GetFormStateRulesXmlCompleted;
    
    public event System.EventHandler<GetFormDefaultStateRuleXmlCompletedEventArgs> GetFormDefaultStateRuleXmlCompleted;
    
    public event System.EventHandler<GetFormStateActionXmlCompletedEventArgs> GetFormStateActionXmlCompleted;
    
    public event System.EventHandler<GetCurrentFormStateActionXmlCompletedEventArgs> GetCurrentFormStateActionXmlCompleted;
    
    public event System.EventHandler<GetRuleHandlersXmlCompletedEventArgs> GetRuleHandlersXmlCompleted;
    
    public event System.EventHandler<GetRuleHandlersActivityNameXmlCompletedEventArgs> GetRuleHandlersActivityNameXmlCompleted;
    
    public event System.EventHandler<GetFormParametersCompletedEventArgs> GetFormParametersCompleted;
    
    public event System.EventHandler<GetFormDetailsCompletedEventArgs> GetFormDetailsCompleted;
    
    public event System.EventHandler<GetFormViewsActionsCompletedEventArgs> GetFormViewsActionsCompleted;
    
    public event System.EventHandler<GetFormViewsFieldsXmlCompletedEventArgs> GetFormViewsFieldsXmlCompleted;
    
    public event System.EventHandler<GetFormsSmartObjectsCompletedEventArgs> GetFormsSmartObjectsCompleted;
    
    public event System.EventHandler<GetSmartObjectDetailsCompletedEventArgs> GetSmartObjectDetailsCompleted;
    
    public event System.EventHandler<ValidateProcessXmlCompletedEventArgs> ValidateProcessXmlCompleted;
    
    public event System.EventHandler<GetCategoryFormsCompletedEventArgs> GetCategoryFormsCompleted;
    
    public event System.EventHandler<GetCategoryFormsDynamicCompletedEventArgs> GetCategoryFormsDynamicCompleted;
    
    public event System.EventHandler<GetSecondaryItemReferencesCompletedEventArgs> GetSecondaryItemReferencesCompleted;
    
    public event System.EventHandler<GetWorkflowCategoryCompletedEventArgs> GetWorkflowCategoryCompleted;
    
    public event System.EventHandler<GetFormSmartObjectForItemReferenceCompletedEventArgs> GetFormSmartObjectForItemReferenceCompleted;
    
    public event System.EventHandler<GetUniqueSMOPropertiesCompletedEventArgs> GetUniqueSMOPropertiesCompleted;
    
    public event System.EventHandler<CanWizardConfigureFormCompletedEventArgs> CanWizardConfigureFormCompleted;
    
    public event System.EventHandler<CanWizardConfigureClientEventFormCompletedEventArgs> CanWizardConfigureClientEventFormCompleted;
    
    public event System.EventHandler<GetStartFormSettingsCompletedEventArgs> GetStartFormSettingsCompleted;
    
    public event System.EventHandler<GetActivityFormsUserTaskSettingsCompletedEventArgs> GetActivityFormsUserTaskSettingsCompleted;
    
    public event System.EventHandler<PublishFormChangesCompletedEventArgs> PublishFormChangesCompleted;
    
    public event System.EventHandler<PublishClientFormChangesCompletedEventArgs> PublishClientFormChangesCompleted;

    public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;

    public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginCheckIfDeployed(CheckIfDeployedRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginCheckIfDeployed(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginCheckIfDeployed(string activitiesXml, string connectionStr, System.AsyncCallback callback, object asyncState) {
        CheckIfDeployedRequest inValue = new CheckIfDeployedRequest();
        inValue.Body = new CheckIfDeployedRequestBody();
        inValue.Body.activitiesXml = activitiesXml;
        inValue.Body.connectionStr = connectionStr;
        return ((FormsWebServiceSoap)(this)).BeginCheckIfDeployed(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    CheckIfDeployedResponse FormsWebServiceSoap.EndCheckIfDeployed(System.IAsyncResult result) {
        return base.Channel.EndCheckIfDeployed(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndCheckIfDeployed(System.IAsyncResult result) {
        CheckIfDeployedResponse retVal = ((FormsWebServiceSoap)(this)).EndCheckIfDeployed(result);
        return retVal.Body.CheckIfDeployedResult;
    }
    
    private System.IAsyncResult OnBeginCheckIfDeployed(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string activitiesXml = ((string)(inValues[0]));
        string connectionStr = ((string)(inValues[1]));
        return this.BeginCheckIfDeployed(activitiesXml, connectionStr, callback, asyncState);
    }
    
    private object[] OnEndCheckIfDeployed(System.IAsyncResult result) {
        string retVal = this.EndCheckIfDeployed(result);
        return new object[] {
                retVal};
    }
    
    private void OnCheckIfDeployedCompleted(object state) {
        if ((this.CheckIfDeployedCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.CheckIfDeployedCompleted(this, new CheckIfDeployedCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void CheckIfDeployedAsync(string activitiesXml, string connectionStr) {
        this.CheckIfDeployedAsync(activitiesXml, connectionStr, null);
    }
    
    public void CheckIfDeployedAsync(string activitiesXml, string connectionStr, object userState) {
        if ((this.onBeginCheckIfDeployedDelegate == null)) {
            this.onBeginCheckIfDeployedDelegate = new BeginOperationDelegate(this.OnBeginCheckIfDeployed);
        }
        if ((this.onEndCheckIfDeployedDelegate == null)) {
            this.onEndCheckIfDeployedDelegate = new EndOperationDelegate(this.OnEndCheckIfDeployed);
        }
        if ((this.onCheckIfDeployedCompletedDelegate == null)) {
            this.onCheckIfDeployedCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckIfDeployedCompleted);
        }
        base.InvokeAsync(this.onBeginCheckIfDeployedDelegate, new object[] {
                    activitiesXml,
                    connectionStr}, this.onEndCheckIfDeployedDelegate, this.onCheckIfDeployedCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormCheckedOutToUser(GetFormCheckedOutToUserRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormCheckedOutToUser(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormCheckedOutToUser(string FormId, string FormName, string smartObjectServer, System.AsyncCallback callback, object asyncState) {
        GetFormCheckedOutToUserRequest inValue = new GetFormCheckedOutToUserRequest();
        inValue.Body = new GetFormCheckedOutToUserRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.smartObjectServer = smartObjectServer;
        return ((FormsWebServiceSoap)(this)).BeginGetFormCheckedOutToUser(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormCheckedOutToUserResponse FormsWebServiceSoap.EndGetFormCheckedOutToUser(System.IAsyncResult result) {
        return base.Channel.EndGetFormCheckedOutToUser(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormCheckedOutToUser(System.IAsyncResult result) {
        GetFormCheckedOutToUserResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormCheckedOutToUser(result);
        return retVal.Body.GetFormCheckedOutToUserResult;
    }
    
    private System.IAsyncResult OnBeginGetFormCheckedOutToUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string smartObjectServer = ((string)(inValues[2]));
        return this.BeginGetFormCheckedOutToUser(FormId, FormName, smartObjectServer, callback, asyncState);
    }
    
    private object[] OnEndGetFormCheckedOutToUser(System.IAsyncResult result) {
        string retVal = this.EndGetFormCheckedOutToUser(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormCheckedOutToUserCompleted(object state) {
        if ((this.GetFormCheckedOutToUserCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormCheckedOutToUserCompleted(this, new GetFormCheckedOutToUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormCheckedOutToUserAsync(string FormId, string FormName, string smartObjectServer) {
        this.GetFormCheckedOutToUserAsync(FormId, FormName, smartObjectServer, null);
    }
    
    public void GetFormCheckedOutToUserAsync(string FormId, string FormName, string smartObjectServer, object userState) {
        if ((this.onBeginGetFormCheckedOutToUserDelegate == null)) {
            this.onBeginGetFormCheckedOutToUserDelegate = new BeginOperationDelegate(this.OnBeginGetFormCheckedOutToUser);
        }
        if ((this.onEndGetFormCheckedOutToUserDelegate == null)) {
            this.onEndGetFormCheckedOutToUserDelegate = new EndOperationDelegate(this.OnEndGetFormCheckedOutToUser);
        }
        if ((this.onGetFormCheckedOutToUserCompletedDelegate == null)) {
            this.onGetFormCheckedOutToUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormCheckedOutToUserCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormCheckedOutToUserDelegate, new object[] {
                    FormId,
                    FormName,
                    smartObjectServer}, this.onEndGetFormCheckedOutToUserDelegate, this.onGetFormCheckedOutToUserCompletedDelegate, userState);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginEnsureFormCheckedOutToCurrentUser(EnsureFormCheckedOutToCurrentUserRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginEnsureFormCheckedOutToCurrentUser(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginEnsureFormCheckedOutToCurrentUser(System.Guid formId, string connectionStr, System.AsyncCallback callback, object asyncState) {
        EnsureFormCheckedOutToCurrentUserRequest inValue = new EnsureFormCheckedOutToCurrentUserRequest();
        inValue.Body = new EnsureFormCheckedOutToCurrentUserRequestBody();
        inValue.Body.formId = formId;
        inValue.Body.connectionStr = connectionStr;
        return ((FormsWebServiceSoap)(this)).BeginEnsureFormCheckedOutToCurrentUser(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EnsureFormCheckedOutToCurrentUserResponse FormsWebServiceSoap.EndEnsureFormCheckedOutToCurrentUser(System.IAsyncResult result) {
        return base.Channel.EndEnsureFormCheckedOutToCurrentUser(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndEnsureFormCheckedOutToCurrentUser(System.IAsyncResult result) {
        EnsureFormCheckedOutToCurrentUserResponse retVal = ((FormsWebServiceSoap)(this)).EndEnsureFormCheckedOutToCurrentUser(result);
        return retVal.Body.EnsureFormCheckedOutToCurrentUserResult;
    }
    
    private System.IAsyncResult OnBeginEnsureFormCheckedOutToCurrentUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
        System.Guid formId = ((System.Guid)(inValues[0]));
        string connectionStr = ((string)(inValues[1]));
        return this.BeginEnsureFormCheckedOutToCurrentUser(formId, connectionStr, callback, asyncState);
    }
    
    private object[] OnEndEnsureFormCheckedOutToCurrentUser(System.IAsyncResult result) {
        string retVal = this.EndEnsureFormCheckedOutToCurrentUser(result);
        return new object[] {
                retVal};
    }
    
    private void OnEnsureFormCheckedOutToCurrentUserCompleted(object state) {
        if ((this.EnsureFormCheckedOutToCurrentUserCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.EnsureFormCheckedOutToCurrentUserCompleted(this, new EnsureFormCheckedOutToCurrentUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void EnsureFormCheckedOutToCurrentUserAsync(System.Guid formId, string connectionStr) {
        this.EnsureFormCheckedOutToCurrentUserAsync(formId, connectionStr, null);
    }
    
    public void EnsureFormCheckedOutToCurrentUserAsync(System.Guid formId, string connectionStr, object userState) {
        if ((this.onBeginEnsureFormCheckedOutToCurrentUserDelegate == null)) {
            this.onBeginEnsureFormCheckedOutToCurrentUserDelegate = new BeginOperationDelegate(this.OnBeginEnsureFormCheckedOutToCurrentUser);
        }
        if ((this.onEndEnsureFormCheckedOutToCurrentUserDelegate == null)) {
            this.onEndEnsureFormCheckedOutToCurrentUserDelegate = new EndOperationDelegate(this.OnEndEnsureFormCheckedOutToCurrentUser);
        }
        if ((this.onEnsureFormCheckedOutToCurrentUserCompletedDelegate == null)) {
            this.onEnsureFormCheckedOutToCurrentUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnEnsureFormCheckedOutToCurrentUserCompleted);
        }
        base.InvokeAsync(this.onBeginEnsureFormCheckedOutToCurrentUserDelegate, new object[] {
                    formId,
                    connectionStr}, this.onEndEnsureFormCheckedOutToCurrentUserDelegate, this.onEnsureFormCheckedOutToCurrentUserCompletedDelegate, userState);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginCancelFormCheckOut(CancelFormCheckOutRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginCancelFormCheckOut(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginCancelFormCheckOut(string formId, string connectionStr, string modifiedDate, System.AsyncCallback callback, object asyncState) {
        CancelFormCheckOutRequest inValue = new CancelFormCheckOutRequest();
        inValue.Body = new CancelFormCheckOutRequestBody();
        inValue.Body.formId = formId;
        inValue.Body.connectionStr = connectionStr;
        inValue.Body.modifiedDate = modifiedDate;
        return ((FormsWebServiceSoap)(this)).BeginCancelFormCheckOut(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    CancelFormCheckOutResponse FormsWebServiceSoap.EndCancelFormCheckOut(System.IAsyncResult result) {
        return base.Channel.EndCancelFormCheckOut(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndCancelFormCheckOut(System.IAsyncResult result) {
        CancelFormCheckOutResponse retVal = ((FormsWebServiceSoap)(this)).EndCancelFormCheckOut(result);
        return retVal.Body.CancelFormCheckOutResult;
    }
    
    private System.IAsyncResult OnBeginCancelFormCheckOut(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string formId = ((string)(inValues[0]));
        string connectionStr = ((string)(inValues[1]));
        string modifiedDate = ((string)(inValues[2]));
        return this.BeginCancelFormCheckOut(formId, connectionStr, modifiedDate, callback, asyncState);
    }
    
    private object[] OnEndCancelFormCheckOut(System.IAsyncResult result) {
        string retVal = this.EndCancelFormCheckOut(result);
        return new object[] {
                retVal};
    }
    
    private void OnCancelFormCheckOutCompleted(object state) {
        if ((this.CancelFormCheckOutCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.CancelFormCheckOutCompleted(this, new CancelFormCheckOutCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void CancelFormCheckOutAsync(string formId, string connectionStr, string modifiedDate) {
        this.CancelFormCheckOutAsync(formId, connectionStr, modifiedDate, null);
    }
    
    public void CancelFormCheckOutAsync(string formId, string connectionStr, string modifiedDate, object userState) {
        if ((this.onBeginCancelFormCheckOutDelegate == null)) {
            this.onBeginCancelFormCheckOutDelegate = new BeginOperationDelegate(this.OnBeginCancelFormCheckOut);
        }
        if ((this.onEndCancelFormCheckOutDelegate == null)) {
            this.onEndCancelFormCheckOutDelegate = new EndOperationDelegate(this.OnEndCancelFormCheckOut);
        }
        if ((this.onCancelFormCheckOutCompletedDelegate == null)) {
            this.onCancelFormCheckOutCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCancelFormCheckOutCompleted);
        }
        base.InvokeAsync(this.onBeginCancelFormCheckOutDelegate, new object[] {
                    formId,
                    connectionStr,
                    modifiedDate}, this.onEndCancelFormCheckOutDelegate, this.onCancelFormCheckOutCompletedDelegate, userState);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginDoStateRulesContainWorkflowAllocateForActivity(DoStateRulesContainWorkflowAllocateForActivityRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginDoStateRulesContainWorkflowAllocateForActivity(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginDoStateRulesContainWorkflowAllocateForActivity(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, string ActivityName, System.AsyncCallback callback, object asyncState) {
        DoStateRulesContainWorkflowAllocateForActivityRequest inValue = new DoStateRulesContainWorkflowAllocateForActivityRequest();
        inValue.Body = new DoStateRulesContainWorkflowAllocateForActivityRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.StateGuid = StateGuid;
        inValue.Body.StateName = StateName;
        inValue.Body.SmartObjectService = SmartObjectService;
        inValue.Body.ActivityName = ActivityName;
        return ((FormsWebServiceSoap)(this)).BeginDoStateRulesContainWorkflowAllocateForActivity(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    DoStateRulesContainWorkflowAllocateForActivityResponse FormsWebServiceSoap.EndDoStateRulesContainWorkflowAllocateForActivity(System.IAsyncResult result) {
        return base.Channel.EndDoStateRulesContainWorkflowAllocateForActivity(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndDoStateRulesContainWorkflowAllocateForActivity(System.IAsyncResult result) {
        DoStateRulesContainWorkflowAllocateForActivityResponse retVal = ((FormsWebServiceSoap)(this)).EndDoStateRulesContainWorkflowAllocateForActivity(result);
        return retVal.Body.DoStateRulesContainWorkflowAllocateForActivityResult;
    }
    
    private System.IAsyncResult OnBeginDoStateRulesContainWorkflowAllocateForActivity(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string StateGuid = ((string)(inValues[2]));
        string StateName = ((string)(inValues[3]));
        string SmartObjectService = ((string)(inValues[4]));
        string ActivityName = ((string)(inValues[5]));
        return this.BeginDoStateRulesContainWorkflowAllocateForActivity(FormId, FormName, StateGuid, StateName, SmartObjectService, ActivityName, callback, asyncState);
    }
    
    private object[] OnEndDoStateRulesContainWorkflowAllocateForActivity(System.IAsyncResult result) {
        string retVal = this.EndDoStateRulesContainWorkflowAllocateForActivity(result);
        return new object[] {
                retVal};
    }
    
    private void OnDoStateRulesContainWorkflowAllocateForActivityCompleted(object state) {
        if ((this.DoStateRulesContainWorkflowAllocateForActivityCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.DoStateRulesContainWorkflowAllocateForActivityCompleted(this, new DoStateRulesContainWorkflowAllocateForActivityCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void DoStateRulesContainWorkflowAllocateForActivityAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, string ActivityName) {
        this.DoStateRulesContainWorkflowAllocateForActivityAsync(FormId, FormName, StateGuid, StateName, SmartObjectService, ActivityName, null);
    }
    
    public void DoStateRulesContainWorkflowAllocateForActivityAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, string ActivityName, object userState) {
        if ((this.onBeginDoStateRulesContainWorkflowAllocateForActivityDelegate == null)) {
            this.onBeginDoStateRulesContainWorkflowAllocateForActivityDelegate = new BeginOperationDelegate(this.OnBeginDoStateRulesContainWorkflowAllocateForActivity);
        }
        if ((this.onEndDoStateRulesContainWorkflowAllocateForActivityDelegate == null)) {
            this.onEndDoStateRulesContainWorkflowAllocateForActivityDelegate = new EndOperationDelegate(this.OnEndDoStateRulesContainWorkflowAllocateForActivity);
        }
        if ((this.onDoStateRulesContainWorkflowAllocateForActivityCompletedDelegate == null)) {
            this.onDoStateRulesContainWorkflowAllocateForActivityCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDoStateRulesContainWorkflowAllocateForActivityCompleted);
        }
        base.InvokeAsync(this.onBeginDoStateRulesContainWorkflowAllocateForActivityDelegate, new object[] {
                    FormId,
                    FormName,
                    StateGuid,
                    StateName,
                    SmartObjectService,
                    ActivityName}, this.onEndDoStateRulesContainWorkflowAllocateForActivityDelegate, this.onDoStateRulesContainWorkflowAllocateForActivityCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormStatesXml(GetFormStatesXmlRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormStatesXml(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormStatesXml(string FormId, string FormName, string SmartObjectService, System.AsyncCallback callback, object asyncState) {
        GetFormStatesXmlRequest inValue = new GetFormStatesXmlRequest();
        inValue.Body = new GetFormStatesXmlRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.SmartObjectService = SmartObjectService;
        return ((FormsWebServiceSoap)(this)).BeginGetFormStatesXml(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormStatesXmlResponse FormsWebServiceSoap.EndGetFormStatesXml(System.IAsyncResult result) {
        return base.Channel.EndGetFormStatesXml(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormStatesXml(System.IAsyncResult result) {
        GetFormStatesXmlResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormStatesXml(result);
        return retVal.Body.GetFormStatesXmlResult;
    }
    
    private System.IAsyncResult OnBeginGetFormStatesXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string SmartObjectService = ((string)(inValues[2]));
        return this.BeginGetFormStatesXml(FormId, FormName, SmartObjectService, callback, asyncState);
    }
    
    private object[] OnEndGetFormStatesXml(System.IAsyncResult result) {
        string retVal = this.EndGetFormStatesXml(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormStatesXmlCompleted(object state) {
        if ((this.GetFormStatesXmlCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormStatesXmlCompleted(this, new GetFormStatesXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormStatesXmlAsync(string FormId, string FormName, string SmartObjectService) {
        this.GetFormStatesXmlAsync(FormId, FormName, SmartObjectService, null);
    }
    
    public void GetFormStatesXmlAsync(string FormId, string FormName, string SmartObjectService, object userState) {
        if ((this.onBeginGetFormStatesXmlDelegate == null)) {
            this.onBeginGetFormStatesXmlDelegate = new BeginOperationDelegate(this.OnBeginGetFormStatesXml);
        }
        if ((this.onEndGetFormStatesXmlDelegate == null)) {
            this.onEndGetFormStatesXmlDelegate = new EndOperationDelegate(this.OnEndGetFormStatesXml);
        }
        if ((this.onGetFormStatesXmlCompletedDelegate == null)) {
            this.onGetFormStatesXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormStatesXmlCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormStatesXmlDelegate, new object[] {
                    FormId,
                    FormName,
                    SmartObjectService}, this.onEndGetFormStatesXmlDelegate, this.onGetFormStatesXmlCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormStateRulesXml(GetFormStateRulesXmlRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormStateRulesXml(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormStateRulesXml(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, bool IsStartForm, System.AsyncCallback callback, object asyncState) {
        GetFormStateRulesXmlRequest inValue = new GetFormStateRulesXmlRequest();
        inValue.Body = new GetFormStateRulesXmlRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.StateGuid = StateGuid;
        inValue.Body.StateName = StateName;
        inValue.Body.SmartObjectService = SmartObjectService;
        inValue.Body.IsStartForm = IsStartForm;
        return ((FormsWebServiceSoap)(this)).BeginGetFormStateRulesXml(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormStateRulesXmlResponse FormsWebServiceSoap.EndGetFormStateRulesXml(System.IAsyncResult result) {
        return base.Channel.EndGetFormStateRulesXml(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormStateRulesXml(System.IAsyncResult result) {
        GetFormStateRulesXmlResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormStateRulesXml(result);
        return retVal.Body.GetFormStateRulesXmlResult;
    }
    
    private System.IAsyncResult OnBeginGetFormStateRulesXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string StateGuid = ((string)(inValues[2]));
        string StateName = ((string)(inValues[3]));
        string SmartObjectService = ((string)(inValues[4]));
        bool IsStartForm = ((bool)(inValues[5]));
        return this.BeginGetFormStateRulesXml(FormId, FormName, StateGuid, StateName, SmartObjectService, IsStartForm, callback, asyncState);
    }
    
    private object[] OnEndGetFormStateRulesXml(System.IAsyncResult result) {
        string retVal = this.EndGetFormStateRulesXml(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormStateRulesXmlCompleted(object state) {
        if ((this.GetFormStateRulesXmlCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormStateRulesXmlCompleted(this, new GetFormStateRulesXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormStateRulesXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, bool IsStartForm) {
        this.GetFormStateRulesXmlAsync(FormId, FormName, StateGuid, StateName, SmartObjectService, IsStartForm, null);
    }
    
    public void GetFormStateRulesXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, bool IsStartForm, object userState) {
        if ((this.onBeginGetFormStateRulesXmlDelegate == null)) {
            this.onBeginGetFormStateRulesXmlDelegate = new BeginOperationDelegate(this.OnBeginGetFormStateRulesXml);
        }
        if ((this.onEndGetFormStateRulesXmlDelegate == null)) {
            this.onEndGetFormStateRulesXmlDelegate = new EndOperationDelegate(this.OnEndGetFormStateRulesXml);
        }
        if ((this.onGetFormStateRulesXmlCompletedDelegate == null)) {
            this.onGetFormStateRulesXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormStateRulesXmlCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormStateRulesXmlDelegate, new object[] {
                    FormId,
                    FormName,
                    StateGuid,
                    StateName,
                    SmartObjectService,
                    IsStartForm}, this.onEndGetFormStateRulesXmlDelegate, this.onGetFormStateRulesXmlCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormDefaultStateRuleXml(GetFormDefaultStateRuleXmlRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormDefaultStateRuleXml(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormDefaultStateRuleXml(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, bool IsStartForm, System.AsyncCallback callback, object asyncState) {
        GetFormDefaultStateRuleXmlRequest inValue = new GetFormDefaultStateRuleXmlRequest();
        inValue.Body = new GetFormDefaultStateRuleXmlRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.StateGuid = StateGuid;
        inValue.Body.StateName = StateName;
        inValue.Body.SmartObjectService = SmartObjectService;
        inValue.Body.IsStartForm = IsStartForm;
        return ((FormsWebServiceSoap)(this)).BeginGetFormDefaultStateRuleXml(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormDefaultStateRuleXmlResponse FormsWebServiceSoap.EndGetFormDefaultStateRuleXml(System.IAsyncResult result) {
        return base.Channel.EndGetFormDefaultStateRuleXml(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormDefaultStateRuleXml(System.IAsyncResult result) {
        GetFormDefaultStateRuleXmlResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormDefaultStateRuleXml(result);
        return retVal.Body.GetFormDefaultStateRuleXmlResult;
    }
    
    private System.IAsyncResult OnBeginGetFormDefaultStateRuleXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string StateGuid = ((string)(inValues[2]));
        string StateName = ((string)(inValues[3]));
        string SmartObjectService = ((string)(inValues[4]));
        bool IsStartForm = ((bool)(inValues[5]));
        return this.BeginGetFormDefaultStateRuleXml(FormId, FormName, StateGuid, StateName, SmartObjectService, IsStartForm, callback, asyncState);
    }
    
    private object[] OnEndGetFormDefaultStateRuleXml(System.IAsyncResult result) {
        string retVal = this.EndGetFormDefaultStateRuleXml(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormDefaultStateRuleXmlCompleted(object state) {
        if ((this.GetFormDefaultStateRuleXmlCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormDefaultStateRuleXmlCompleted(this, new GetFormDefaultStateRuleXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormDefaultStateRuleXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, bool IsStartForm) {
        this.GetFormDefaultStateRuleXmlAsync(FormId, FormName, StateGuid, StateName, SmartObjectService, IsStartForm, null);
    }
    
    public void GetFormDefaultStateRuleXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, bool IsStartForm, object userState) {
        if ((this.onBeginGetFormDefaultStateRuleXmlDelegate == null)) {
            this.onBeginGetFormDefaultStateRuleXmlDelegate = new BeginOperationDelegate(this.OnBeginGetFormDefaultStateRuleXml);
        }
        if ((this.onEndGetFormDefaultStateRuleXmlDelegate == null)) {
            this.onEndGetFormDefaultStateRuleXmlDelegate = new EndOperationDelegate(this.OnEndGetFormDefaultStateRuleXml);
        }
        if ((this.onGetFormDefaultStateRuleXmlCompletedDelegate == null)) {
            this.onGetFormDefaultStateRuleXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormDefaultStateRuleXmlCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormDefaultStateRuleXmlDelegate, new object[] {
                    FormId,
                    FormName,
                    StateGuid,
                    StateName,
                    SmartObjectService,
                    IsStartForm}, this.onEndGetFormDefaultStateRuleXmlDelegate, this.onGetFormDefaultStateRuleXmlCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormStateActionXml(GetFormStateActionXmlRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormStateActionXml(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormStateActionXml(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, System.DateTime ModifiedDate, string ActivityName, System.AsyncCallback callback, object asyncState) {
        GetFormStateActionXmlRequest inValue = new GetFormStateActionXmlRequest();
        inValue.Body = new GetFormStateActionXmlRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.StateGuid = StateGuid;
        inValue.Body.StateName = StateName;
        inValue.Body.SmartObjectService = SmartObjectService;
        inValue.Body.ModifiedDate = ModifiedDate;
        inValue.Body.ActivityName = ActivityName;
        return ((FormsWebServiceSoap)(this)).BeginGetFormStateActionXml(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormStateActionXmlResponse FormsWebServiceSoap.EndGetFormStateActionXml(System.IAsyncResult result) {
        return base.Channel.EndGetFormStateActionXml(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormStateActionXml(System.IAsyncResult result) {
        GetFormStateActionXmlResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormStateActionXml(result);
        return retVal.Body.GetFormStateActionXmlResult;
    }
    
    private System.IAsyncResult OnBeginGetFormStateActionXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string StateGuid = ((string)(inValues[2]));
        string StateName = ((string)(inValues[3]));
        string SmartObjectService = ((string)(inValues[4]));
        System.DateTime ModifiedDate = ((System.DateTime)(inValues[5]));
        string ActivityName = ((string)(inValues[6]));
        return this.BeginGetFormStateActionXml(FormId, FormName, StateGuid, StateName, SmartObjectService, ModifiedDate, ActivityName, callback, asyncState);
    }
    
    private object[] OnEndGetFormStateActionXml(System.IAsyncResult result) {
        string retVal = this.EndGetFormStateActionXml(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormStateActionXmlCompleted(object state) {
        if ((this.GetFormStateActionXmlCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormStateActionXmlCompleted(this, new GetFormStateActionXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormStateActionXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, System.DateTime ModifiedDate, string ActivityName) {
        this.GetFormStateActionXmlAsync(FormId, FormName, StateGuid, StateName, SmartObjectService, ModifiedDate, ActivityName, null);
    }
    
    public void GetFormStateActionXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, System.DateTime ModifiedDate, string ActivityName, object userState) {
        if ((this.onBeginGetFormStateActionXmlDelegate == null)) {
            this.onBeginGetFormStateActionXmlDelegate = new BeginOperationDelegate(this.OnBeginGetFormStateActionXml);
        }
        if ((this.onEndGetFormStateActionXmlDelegate == null)) {
            this.onEndGetFormStateActionXmlDelegate = new EndOperationDelegate(this.OnEndGetFormStateActionXml);
        }
        if ((this.onGetFormStateActionXmlCompletedDelegate == null)) {
            this.onGetFormStateActionXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormStateActionXmlCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormStateActionXmlDelegate, new object[] {
                    FormId,
                    FormName,
                    StateGuid,
                    StateName,
                    SmartObjectService,
                    ModifiedDate,
                    ActivityName}, this.onEndGetFormStateActionXmlDelegate, this.onGetFormStateActionXmlCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetCurrentFormStateActionXml(GetCurrentFormStateActionXmlRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetCurrentFormStateActionXml(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetCurrentFormStateActionXml(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, string ActivityName, System.AsyncCallback callback, object asyncState) {
        GetCurrentFormStateActionXmlRequest inValue = new GetCurrentFormStateActionXmlRequest();
        inValue.Body = new GetCurrentFormStateActionXmlRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.StateGuid = StateGuid;
        inValue.Body.StateName = StateName;
        inValue.Body.SmartObjectService = SmartObjectService;
        inValue.Body.ActivityName = ActivityName;
        return ((FormsWebServiceSoap)(this)).BeginGetCurrentFormStateActionXml(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetCurrentFormStateActionXmlResponse FormsWebServiceSoap.EndGetCurrentFormStateActionXml(System.IAsyncResult result) {
        return base.Channel.EndGetCurrentFormStateActionXml(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetCurrentFormStateActionXml(System.IAsyncResult result) {
        GetCurrentFormStateActionXmlResponse retVal = ((FormsWebServiceSoap)(this)).EndGetCurrentFormStateActionXml(result);
        return retVal.Body.GetCurrentFormStateActionXmlResult;
    }
    
    private System.IAsyncResult OnBeginGetCurrentFormStateActionXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string StateGuid = ((string)(inValues[2]));
        string StateName = ((string)(inValues[3]));
        string SmartObjectService = ((string)(inValues[4]));
        string ActivityName = ((string)(inValues[5]));
        return this.BeginGetCurrentFormStateActionXml(FormId, FormName, StateGuid, StateName, SmartObjectService, ActivityName, callback, asyncState);
    }
    
    private object[] OnEndGetCurrentFormStateActionXml(System.IAsyncResult result) {
        string retVal = this.EndGetCurrentFormStateActionXml(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetCurrentFormStateActionXmlCompleted(object state) {
        if ((this.GetCurrentFormStateActionXmlCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetCurrentFormStateActionXmlCompleted(this, new GetCurrentFormStateActionXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetCurrentFormStateActionXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, string ActivityName) {
        this.GetCurrentFormStateActionXmlAsync(FormId, FormName, StateGuid, StateName, SmartObjectService, ActivityName, null);
    }
    
    public void GetCurrentFormStateActionXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, string ActivityName, object userState) {
        if ((this.onBeginGetCurrentFormStateActionXmlDelegate == null)) {
            this.onBeginGetCurrentFormStateActionXmlDelegate = new BeginOperationDelegate(this.OnBeginGetCurrentFormStateActionXml);
        }
        if ((this.onEndGetCurrentFormStateActionXmlDelegate == null)) {
            this.onEndGetCurrentFormStateActionXmlDelegate = new EndOperationDelegate(this.OnEndGetCurrentFormStateActionXml);
        }
        if ((this.onGetCurrentFormStateActionXmlCompletedDelegate == null)) {
            this.onGetCurrentFormStateActionXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCurrentFormStateActionXmlCompleted);
        }
        base.InvokeAsync(this.onBeginGetCurrentFormStateActionXmlDelegate, new object[] {
                    FormId,
                    FormName,
                    StateGuid,
                    StateName,
                    SmartObjectService,
                    ActivityName}, this.onEndGetCurrentFormStateActionXmlDelegate, this.onGetCurrentFormStateActionXmlCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetRuleHandlersXml(GetRuleHandlersXmlRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetRuleHandlersXml(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetRuleHandlersXml(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, string RuleName, string InstanceGuid, string SmartObjectService, string ProcessFQN, System.AsyncCallback callback, object asyncState) {
        GetRuleHandlersXmlRequest inValue = new GetRuleHandlersXmlRequest();
        inValue.Body = new GetRuleHandlersXmlRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.StateGuid = StateGuid;
        inValue.Body.StateName = StateName;
        inValue.Body.RuleGuid = RuleGuid;
        inValue.Body.RuleName = RuleName;
        inValue.Body.InstanceGuid = InstanceGuid;
        inValue.Body.SmartObjectService = SmartObjectService;
        inValue.Body.ProcessFQN = ProcessFQN;
        return ((FormsWebServiceSoap)(this)).BeginGetRuleHandlersXml(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetRuleHandlersXmlResponse FormsWebServiceSoap.EndGetRuleHandlersXml(System.IAsyncResult result) {
        return base.Channel.EndGetRuleHandlersXml(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetRuleHandlersXml(System.IAsyncResult result) {
        GetRuleHandlersXmlResponse retVal = ((FormsWebServiceSoap)(this)).EndGetRuleHandlersXml(result);
        return retVal.Body.GetRuleHandlersXmlResult;
    }
    
    private System.IAsyncResult OnBeginGetRuleHandlersXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string StateGuid = ((string)(inValues[2]));
        string StateName = ((string)(inValues[3]));
        string RuleGuid = ((string)(inValues[4]));
        string RuleName = ((string)(inValues[5]));
        string InstanceGuid = ((string)(inValues[6]));
        string SmartObjectService = ((string)(inValues[7]));
        string ProcessFQN = ((string)(inValues[8]));
        return this.BeginGetRuleHandlersXml(FormId, FormName, StateGuid, StateName, RuleGuid, RuleName, InstanceGuid, SmartObjectService, ProcessFQN, callback, asyncState);
    }
    
    private object[] OnEndGetRuleHandlersXml(System.IAsyncResult result) {
        string retVal = this.EndGetRuleHandlersXml(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetRuleHandlersXmlCompleted(object state) {
        if ((this.GetRuleHandlersXmlCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetRuleHandlersXmlCompleted(this, new GetRuleHandlersXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetRuleHandlersXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, string RuleName, string InstanceGuid, string SmartObjectService, string ProcessFQN) {
        this.GetRuleHandlersXmlAsync(FormId, FormName, StateGuid, StateName, RuleGuid, RuleName, InstanceGuid, SmartObjectService, ProcessFQN, null);
    }
    
    public void GetRuleHandlersXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, string RuleName, string InstanceGuid, string SmartObjectService, string ProcessFQN, object userState) {
        if ((this.onBeginGetRuleHandlersXmlDelegate == null)) {
            this.onBeginGetRuleHandlersXmlDelegate = new BeginOperationDelegate(this.OnBeginGetRuleHandlersXml);
        }
        if ((this.onEndGetRuleHandlersXmlDelegate == null)) {
            this.onEndGetRuleHandlersXmlDelegate = new EndOperationDelegate(this.OnEndGetRuleHandlersXml);
        }
        if ((this.onGetRuleHandlersXmlCompletedDelegate == null)) {
            this.onGetRuleHandlersXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetRuleHandlersXmlCompleted);
        }
        base.InvokeAsync(this.onBeginGetRuleHandlersXmlDelegate, new object[] {
                    FormId,
                    FormName,
                    StateGuid,
                    StateName,
                    RuleGuid,
                    RuleName,
                    InstanceGuid,
                    SmartObjectService,
                    ProcessFQN}, this.onEndGetRuleHandlersXmlDelegate, this.onGetRuleHandlersXmlCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetRuleHandlersActivityNameXml(GetRuleHandlersActivityNameXmlRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetRuleHandlersActivityNameXml(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetRuleHandlersActivityNameXml(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, string RuleName, string InstanceGuid, string SmartObjectService, string FQN, string activityDisplayName, System.AsyncCallback callback, object asyncState) {
        GetRuleHandlersActivityNameXmlRequest inValue = new GetRuleHandlersActivityNameXmlRequest();
        inValue.Body = new GetRuleHandlersActivityNameXmlRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.StateGuid = StateGuid;
        inValue.Body.StateName = StateName;
        inValue.Body.RuleGuid = RuleGuid;
        inValue.Body.RuleName = RuleName;
        inValue.Body.InstanceGuid = InstanceGuid;
        inValue.Body.SmartObjectService = SmartObjectService;
        inValue.Body.FQN = FQN;
        inValue.Body.activityDisplayName = activityDisplayName;
        return ((FormsWebServiceSoap)(this)).BeginGetRuleHandlersActivityNameXml(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetRuleHandlersActivityNameXmlResponse FormsWebServiceSoap.EndGetRuleHandlersActivityNameXml(System.IAsyncResult result) {
        return base.Channel.EndGetRuleHandlersActivityNameXml(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetRuleHandlersActivityNameXml(System.IAsyncResult result) {
        GetRuleHandlersActivityNameXmlResponse retVal = ((FormsWebServiceSoap)(this)).EndGetRuleHandlersActivityNameXml(result);
        return retVal.Body.GetRuleHandlersActivityNameXmlResult;
    }
    
    private System.IAsyncResult OnBeginGetRuleHandlersActivityNameXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string StateGuid = ((string)(inValues[2]));
        string StateName = ((string)(inValues[3]));
        string RuleGuid = ((string)(inValues[4]));
        string RuleName = ((string)(inValues[5]));
        string InstanceGuid = ((string)(inValues[6]));
        string SmartObjectService = ((string)(inValues[7]));
        string FQN = ((string)(inValues[8]));
        string activityDisplayName = ((string)(inValues[9]));
        return this.BeginGetRuleHandlersActivityNameXml(FormId, FormName, StateGuid, StateName, RuleGuid, RuleName, InstanceGuid, SmartObjectService, FQN, activityDisplayName, callback, asyncState);
    }
    
    private object[] OnEndGetRuleHandlersActivityNameXml(System.IAsyncResult result) {
        string retVal = this.EndGetRuleHandlersActivityNameXml(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetRuleHandlersActivityNameXmlCompleted(object state) {
        if ((this.GetRuleHandlersActivityNameXmlCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetRuleHandlersActivityNameXmlCompleted(this, new GetRuleHandlersActivityNameXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetRuleHandlersActivityNameXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, string RuleName, string InstanceGuid, string SmartObjectService, string FQN, string activityDisplayName) {
        this.GetRuleHandlersActivityNameXmlAsync(FormId, FormName, StateGuid, StateName, RuleGuid, RuleName, InstanceGuid, SmartObjectService, FQN, activityDisplayName, null);
    }
    
    public void GetRuleHandlersActivityNameXmlAsync(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, string RuleName, string InstanceGuid, string SmartObjectService, string FQN, string activityDisplayName, object userState) {
        if ((this.onBeginGetRuleHandlersActivityNameXmlDelegate == null)) {
            this.onBeginGetRuleHandlersActivityNameXmlDelegate = new BeginOperationDelegate(this.OnBeginGetRuleHandlersActivityNameXml);
        }
        if ((this.onEndGetRuleHandlersActivityNameXmlDelegate == null)) {
            this.onEndGetRuleHandlersActivityNameXmlDelegate = new EndOperationDelegate(this.OnEndGetRuleHandlersActivityNameXml);
        }
        if ((this.onGetRuleHandlersActivityNameXmlCompletedDelegate == null)) {
            this.onGetRuleHandlersActivityNameXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetRuleHandlersActivityNameXmlCompleted);
        }
        base.InvokeAsync(this.onBeginGetRuleHandlersActivityNameXmlDelegate, new object[] {
                    FormId,
                    FormName,
                    StateGuid,
                    StateName,
                    RuleGuid,
                    RuleName,
                    InstanceGuid,
                    SmartObjectService,
                    FQN,
                    activityDisplayName}, this.onEndGetRuleHandlersActivityNameXmlDelegate, this.onGetRuleHandlersActivityNameXmlCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormParameters(GetFormParametersRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormParameters(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormParameters(string FormId, string FormName, string SmartObjectService, System.AsyncCallback callback, object asyncState) {
        GetFormParametersRequest inValue = new GetFormParametersRequest();
        inValue.Body = new GetFormParametersRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.SmartObjectService = SmartObjectService;
        return ((FormsWebServiceSoap)(this)).BeginGetFormParameters(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormParametersResponse FormsWebServiceSoap.EndGetFormParameters(System.IAsyncResult result) {
        return base.Channel.EndGetFormParameters(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormParameters(System.IAsyncResult result) {
        GetFormParametersResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormParameters(result);
        return retVal.Body.GetFormParametersResult;
    }
    
    private System.IAsyncResult OnBeginGetFormParameters(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string SmartObjectService = ((string)(inValues[2]));
        return this.BeginGetFormParameters(FormId, FormName, SmartObjectService, callback, asyncState);
    }
    
    private object[] OnEndGetFormParameters(System.IAsyncResult result) {
        string retVal = this.EndGetFormParameters(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormParametersCompleted(object state) {
        if ((this.GetFormParametersCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormParametersCompleted(this, new GetFormParametersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormParametersAsync(string FormId, string FormName, string SmartObjectService) {
        this.GetFormParametersAsync(FormId, FormName, SmartObjectService, null);
    }
    
    public void GetFormParametersAsync(string FormId, string FormName, string SmartObjectService, object userState) {
        if ((this.onBeginGetFormParametersDelegate == null)) {
            this.onBeginGetFormParametersDelegate = new BeginOperationDelegate(this.OnBeginGetFormParameters);
        }
        if ((this.onEndGetFormParametersDelegate == null)) {
            this.onEndGetFormParametersDelegate = new EndOperationDelegate(this.OnEndGetFormParameters);
        }
        if ((this.onGetFormParametersCompletedDelegate == null)) {
            this.onGetFormParametersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormParametersCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormParametersDelegate, new object[] {
                    FormId,
                    FormName,
                    SmartObjectService}, this.onEndGetFormParametersDelegate, this.onGetFormParametersCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormDetails(GetFormDetailsRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormDetails(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormDetails(string FormId, string FormName, string SmartObjectService, System.AsyncCallback callback, object asyncState) {
        GetFormDetailsRequest inValue = new GetFormDetailsRequest();
        inValue.Body = new GetFormDetailsRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.SmartObjectService = SmartObjectService;
        return ((FormsWebServiceSoap)(this)).BeginGetFormDetails(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormDetailsResponse FormsWebServiceSoap.EndGetFormDetails(System.IAsyncResult result) {
        return base.Channel.EndGetFormDetails(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormDetails(System.IAsyncResult result) {
        GetFormDetailsResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormDetails(result);
        return retVal.Body.GetFormDetailsResult;
    }
    
    private System.IAsyncResult OnBeginGetFormDetails(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string SmartObjectService = ((string)(inValues[2]));
        return this.BeginGetFormDetails(FormId, FormName, SmartObjectService, callback, asyncState);
    }
    
    private object[] OnEndGetFormDetails(System.IAsyncResult result) {
        string retVal = this.EndGetFormDetails(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormDetailsCompleted(object state) {
        if ((this.GetFormDetailsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormDetailsCompleted(this, new GetFormDetailsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormDetailsAsync(string FormId, string FormName, string SmartObjectService) {
        this.GetFormDetailsAsync(FormId, FormName, SmartObjectService, null);
    }
    
    public void GetFormDetailsAsync(string FormId, string FormName, string SmartObjectService, object userState) {
        if ((this.onBeginGetFormDetailsDelegate == null)) {
            this.onBeginGetFormDetailsDelegate = new BeginOperationDelegate(this.OnBeginGetFormDetails);
        }
        if ((this.onEndGetFormDetailsDelegate == null)) {
            this.onEndGetFormDetailsDelegate = new EndOperationDelegate(this.OnEndGetFormDetails);
        }
        if ((this.onGetFormDetailsCompletedDelegate == null)) {
            this.onGetFormDetailsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormDetailsCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormDetailsDelegate, new object[] {
                    FormId,
                    FormName,
                    SmartObjectService}, this.onEndGetFormDetailsDelegate, this.onGetFormDetailsCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormViewsActions(GetFormViewsActionsRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormViewsActions(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormViewsActions(string FormId, string FormName, string SmartObjectService, System.AsyncCallback callback, object asyncState) {
        GetFormViewsActionsRequest inValue = new GetFormViewsActionsRequest();
        inValue.Body = new GetFormViewsActionsRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.SmartObjectService = SmartObjectService;
        return ((FormsWebServiceSoap)(this)).BeginGetFormViewsActions(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormViewsActionsResponse FormsWebServiceSoap.EndGetFormViewsActions(System.IAsyncResult result) {
        return base.Channel.EndGetFormViewsActions(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormViewsActions(System.IAsyncResult result) {
        GetFormViewsActionsResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormViewsActions(result);
        return retVal.Body.GetFormViewsActionsResult;
    }
    
    private System.IAsyncResult OnBeginGetFormViewsActions(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string SmartObjectService = ((string)(inValues[2]));
        return this.BeginGetFormViewsActions(FormId, FormName, SmartObjectService, callback, asyncState);
    }
    
    private object[] OnEndGetFormViewsActions(System.IAsyncResult result) {
        string retVal = this.EndGetFormViewsActions(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormViewsActionsCompleted(object state) {
        if ((this.GetFormViewsActionsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormViewsActionsCompleted(this, new GetFormViewsActionsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormViewsActionsAsync(string FormId, string FormName, string SmartObjectService) {
        this.GetFormViewsActionsAsync(FormId, FormName, SmartObjectService, null);
    }
    
    public void GetFormViewsActionsAsync(string FormId, string FormName, string SmartObjectService, object userState) {
        if ((this.onBeginGetFormViewsActionsDelegate == null)) {
            this.onBeginGetFormViewsActionsDelegate = new BeginOperationDelegate(this.OnBeginGetFormViewsActions);
        }
        if ((this.onEndGetFormViewsActionsDelegate == null)) {
            this.onEndGetFormViewsActionsDelegate = new EndOperationDelegate(this.OnEndGetFormViewsActions);
        }
        if ((this.onGetFormViewsActionsCompletedDelegate == null)) {
            this.onGetFormViewsActionsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormViewsActionsCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormViewsActionsDelegate, new object[] {
                    FormId,
                    FormName,
                    SmartObjectService}, this.onEndGetFormViewsActionsDelegate, this.onGetFormViewsActionsCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormViewsFieldsXml(GetFormViewsFieldsXmlRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormViewsFieldsXml(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormViewsFieldsXml(string FormId, string FormName, string fieldNameFilter, string viewIdFilter, string SmartObjectService, System.AsyncCallback callback, object asyncState) {
        GetFormViewsFieldsXmlRequest inValue = new GetFormViewsFieldsXmlRequest();
        inValue.Body = new GetFormViewsFieldsXmlRequestBody();
        inValue.Body.FormId = FormId;
        inValue.Body.FormName = FormName;
        inValue.Body.fieldNameFilter = fieldNameFilter;
        inValue.Body.viewIdFilter = viewIdFilter;
        inValue.Body.SmartObjectService = SmartObjectService;
        return ((FormsWebServiceSoap)(this)).BeginGetFormViewsFieldsXml(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormViewsFieldsXmlResponse FormsWebServiceSoap.EndGetFormViewsFieldsXml(System.IAsyncResult result) {
        return base.Channel.EndGetFormViewsFieldsXml(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormViewsFieldsXml(System.IAsyncResult result) {
        GetFormViewsFieldsXmlResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormViewsFieldsXml(result);
        return retVal.Body.GetFormViewsFieldsXmlResult;
    }
    
    private System.IAsyncResult OnBeginGetFormViewsFieldsXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormId = ((string)(inValues[0]));
        string FormName = ((string)(inValues[1]));
        string fieldNameFilter = ((string)(inValues[2]));
        string viewIdFilter = ((string)(inValues[3]));
        string SmartObjectService = ((string)(inValues[4]));
        return this.BeginGetFormViewsFieldsXml(FormId, FormName, fieldNameFilter, viewIdFilter, SmartObjectService, callback, asyncState);
    }
    
    private object[] OnEndGetFormViewsFieldsXml(System.IAsyncResult result) {
        string retVal = this.EndGetFormViewsFieldsXml(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormViewsFieldsXmlCompleted(object state) {
        if ((this.GetFormViewsFieldsXmlCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormViewsFieldsXmlCompleted(this, new GetFormViewsFieldsXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormViewsFieldsXmlAsync(string FormId, string FormName, string fieldNameFilter, string viewIdFilter, string SmartObjectService) {
        this.GetFormViewsFieldsXmlAsync(FormId, FormName, fieldNameFilter, viewIdFilter, SmartObjectService, null);
    }
    
    public void GetFormViewsFieldsXmlAsync(string FormId, string FormName, string fieldNameFilter, string viewIdFilter, string SmartObjectService, object userState) {
        if ((this.onBeginGetFormViewsFieldsXmlDelegate == null)) {
            this.onBeginGetFormViewsFieldsXmlDelegate = new BeginOperationDelegate(this.OnBeginGetFormViewsFieldsXml);
        }
        if ((this.onEndGetFormViewsFieldsXmlDelegate == null)) {
            this.onEndGetFormViewsFieldsXmlDelegate = new EndOperationDelegate(this.OnEndGetFormViewsFieldsXml);
        }
        if ((this.onGetFormViewsFieldsXmlCompletedDelegate == null)) {
            this.onGetFormViewsFieldsXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormViewsFieldsXmlCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormViewsFieldsXmlDelegate, new object[] {
                    FormId,
                    FormName,
                    fieldNameFilter,
                    viewIdFilter,
                    SmartObjectService}, this.onEndGetFormViewsFieldsXmlDelegate, this.onGetFormViewsFieldsXmlCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormsSmartObjects(GetFormsSmartObjectsRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormsSmartObjects(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormsSmartObjects(string FormIds, string SmartObjectService, System.AsyncCallback callback, object asyncState) {
        GetFormsSmartObjectsRequest inValue = new GetFormsSmartObjectsRequest();
        inValue.Body = new GetFormsSmartObjectsRequestBody();
        inValue.Body.FormIds = FormIds;
        inValue.Body.SmartObjectService = SmartObjectService;
        return ((FormsWebServiceSoap)(this)).BeginGetFormsSmartObjects(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormsSmartObjectsResponse FormsWebServiceSoap.EndGetFormsSmartObjects(System.IAsyncResult result) {
        return base.Channel.EndGetFormsSmartObjects(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormsSmartObjects(System.IAsyncResult result) {
        GetFormsSmartObjectsResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormsSmartObjects(result);
        return retVal.Body.GetFormsSmartObjectsResult;
    }
    
    private System.IAsyncResult OnBeginGetFormsSmartObjects(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string FormIds = ((string)(inValues[0]));
        string SmartObjectService = ((string)(inValues[1]));
        return this.BeginGetFormsSmartObjects(FormIds, SmartObjectService, callback, asyncState);
    }
    
    private object[] OnEndGetFormsSmartObjects(System.IAsyncResult result) {
        string retVal = this.EndGetFormsSmartObjects(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormsSmartObjectsCompleted(object state) {
        if ((this.GetFormsSmartObjectsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormsSmartObjectsCompleted(this, new GetFormsSmartObjectsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormsSmartObjectsAsync(string FormIds, string SmartObjectService) {
        this.GetFormsSmartObjectsAsync(FormIds, SmartObjectService, null);
    }
    
    public void GetFormsSmartObjectsAsync(string FormIds, string SmartObjectService, object userState) {
        if ((this.onBeginGetFormsSmartObjectsDelegate == null)) {
            this.onBeginGetFormsSmartObjectsDelegate = new BeginOperationDelegate(this.OnBeginGetFormsSmartObjects);
        }
        if ((this.onEndGetFormsSmartObjectsDelegate == null)) {
            this.onEndGetFormsSmartObjectsDelegate = new EndOperationDelegate(this.OnEndGetFormsSmartObjects);
        }
        if ((this.onGetFormsSmartObjectsCompletedDelegate == null)) {
            this.onGetFormsSmartObjectsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormsSmartObjectsCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormsSmartObjectsDelegate, new object[] {
                    FormIds,
                    SmartObjectService}, this.onEndGetFormsSmartObjectsDelegate, this.onGetFormsSmartObjectsCompletedDelegate, userState);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetSmartObjectDetails(GetSmartObjectDetailsRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetSmartObjectDetails(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetSmartObjectDetails(string SmartObjectGuid, string MethodName, string SmartObjectServer, System.AsyncCallback callback, object asyncState) {
        GetSmartObjectDetailsRequest inValue = new GetSmartObjectDetailsRequest();
        inValue.Body = new GetSmartObjectDetailsRequestBody();
        inValue.Body.SmartObjectGuid = SmartObjectGuid;
        inValue.Body.MethodName = MethodName;
        inValue.Body.SmartObjectServer = SmartObjectServer;
        return ((FormsWebServiceSoap)(this)).BeginGetSmartObjectDetails(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetSmartObjectDetailsResponse FormsWebServiceSoap.EndGetSmartObjectDetails(System.IAsyncResult result) {
        return base.Channel.EndGetSmartObjectDetails(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetSmartObjectDetails(System.IAsyncResult result) {
        GetSmartObjectDetailsResponse retVal = ((FormsWebServiceSoap)(this)).EndGetSmartObjectDetails(result);
        return retVal.Body.GetSmartObjectDetailsResult;
    }
    
    private System.IAsyncResult OnBeginGetSmartObjectDetails(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string SmartObjectGuid = ((string)(inValues[0]));
        string MethodName = ((string)(inValues[1]));
        string SmartObjectServer = ((string)(inValues[2]));
        return this.BeginGetSmartObjectDetails(SmartObjectGuid, MethodName, SmartObjectServer, callback, asyncState);
    }
    
    private object[] OnEndGetSmartObjectDetails(System.IAsyncResult result) {
        string retVal = this.EndGetSmartObjectDetails(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetSmartObjectDetailsCompleted(object state) {
        if ((this.GetSmartObjectDetailsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetSmartObjectDetailsCompleted(this, new GetSmartObjectDetailsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetSmartObjectDetailsAsync(string SmartObjectGuid, string MethodName, string SmartObjectServer) {
        this.GetSmartObjectDetailsAsync(SmartObjectGuid, MethodName, SmartObjectServer, null);
    }
    
    public void GetSmartObjectDetailsAsync(string SmartObjectGuid, string MethodName, string SmartObjectServer, object userState) {
        if ((this.onBeginGetSmartObjectDetailsDelegate == null)) {
            this.onBeginGetSmartObjectDetailsDelegate = new BeginOperationDelegate(this.OnBeginGetSmartObjectDetails);
        }
        if ((this.onEndGetSmartObjectDetailsDelegate == null)) {
            this.onEndGetSmartObjectDetailsDelegate = new EndOperationDelegate(this.OnEndGetSmartObjectDetails);
        }
        if ((this.onGetSmartObjectDetailsCompletedDelegate == null)) {
            this.onGetSmartObjectDetailsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSmartObjectDetailsCompleted);
        }
        base.InvokeAsync(this.onBeginGetSmartObjectDetailsDelegate, new object[] {
                    SmartObjectGuid,
                    MethodName,
                    SmartObjectServer}, this.onEndGetSmartObjectDetailsDelegate, this.onGetSmartObjectDetailsCompletedDelegate, userState);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginValidateProcessXml(ValidateProcessXmlRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginValidateProcessXml(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginValidateProcessXml(System.Xml.Linq.XElement ProcessValidationElement, string SmartObjectServer, System.AsyncCallback callback, object asyncState) {
        ValidateProcessXmlRequest inValue = new ValidateProcessXmlRequest();
        inValue.Body = new ValidateProcessXmlRequestBody();
        inValue.Body.ProcessValidationElement = ProcessValidationElement;
        inValue.Body.SmartObjectServer = SmartObjectServer;
        return ((FormsWebServiceSoap)(this)).BeginValidateProcessXml(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    ValidateProcessXmlResponse FormsWebServiceSoap.EndValidateProcessXml(System.IAsyncResult result) {
        return base.Channel.EndValidateProcessXml(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndValidateProcessXml(System.IAsyncResult result) {
        ValidateProcessXmlResponse retVal = ((FormsWebServiceSoap)(this)).EndValidateProcessXml(result);
        return retVal.Body.ValidateProcessXmlResult;
    }
    
    private System.IAsyncResult OnBeginValidateProcessXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
        XElement ProcessValidationElement = (XElement)inValues[0];
        string SmartObjectServer = ((string)(inValues[1]));
        return this.BeginValidateProcessXml(ProcessValidationElement, SmartObjectServer, callback, asyncState);
    }
    
    private object[] OnEndValidateProcessXml(System.IAsyncResult result) {
        string retVal = this.EndValidateProcessXml(result);
        return new object[] {
                retVal};
    }
    
    private void OnValidateProcessXmlCompleted(object state) {
        if ((this.ValidateProcessXmlCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.ValidateProcessXmlCompleted(this, new ValidateProcessXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void ValidateProcessXmlAsync(System.Xml.Linq.XElement ProcessValidationElement, string SmartObjectServer) {
        this.ValidateProcessXmlAsync(ProcessValidationElement, SmartObjectServer, null);
    }
    
    public void ValidateProcessXmlAsync(System.Xml.Linq.XElement ProcessValidationElement, string SmartObjectServer, object userState) {
        if ((this.onBeginValidateProcessXmlDelegate == null)) {
            this.onBeginValidateProcessXmlDelegate = new BeginOperationDelegate(this.OnBeginValidateProcessXml);
        }
        if ((this.onEndValidateProcessXmlDelegate == null)) {
            this.onEndValidateProcessXmlDelegate = new EndOperationDelegate(this.OnEndValidateProcessXml);
        }
        if ((this.onValidateProcessXmlCompletedDelegate == null)) {
            this.onValidateProcessXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnValidateProcessXmlCompleted);
        }
        base.InvokeAsync(this.onBeginValidateProcessXmlDelegate, new object[] {
                    ProcessValidationElement,
                    SmartObjectServer}, this.onEndValidateProcessXmlDelegate, this.onValidateProcessXmlCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetCategoryForms(GetCategoryFormsRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetCategoryForms(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetCategoryForms(string ConnectionString, System.AsyncCallback callback, object asyncState) {
        GetCategoryFormsRequest inValue = new GetCategoryFormsRequest();
        inValue.Body = new GetCategoryFormsRequestBody();
        inValue.Body.ConnectionString = ConnectionString;
        return ((FormsWebServiceSoap)(this)).BeginGetCategoryForms(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetCategoryFormsResponse FormsWebServiceSoap.EndGetCategoryForms(System.IAsyncResult result) {
        return base.Channel.EndGetCategoryForms(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetCategoryForms(System.IAsyncResult result) {
        GetCategoryFormsResponse retVal = ((FormsWebServiceSoap)(this)).EndGetCategoryForms(result);
        return retVal.Body.GetCategoryFormsResult;
    }
    
    private System.IAsyncResult OnBeginGetCategoryForms(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string ConnectionString = ((string)(inValues[0]));
        return this.BeginGetCategoryForms(ConnectionString, callback, asyncState);
    }
    
    private object[] OnEndGetCategoryForms(System.IAsyncResult result) {
        string retVal = this.EndGetCategoryForms(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetCategoryFormsCompleted(object state) {
        if ((this.GetCategoryFormsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetCategoryFormsCompleted(this, new GetCategoryFormsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetCategoryFormsAsync(string ConnectionString) {
        this.GetCategoryFormsAsync(ConnectionString, null);
    }
    
    public void GetCategoryFormsAsync(string ConnectionString, object userState) {
        if ((this.onBeginGetCategoryFormsDelegate == null)) {
            this.onBeginGetCategoryFormsDelegate = new BeginOperationDelegate(this.OnBeginGetCategoryForms);
        }
        if ((this.onEndGetCategoryFormsDelegate == null)) {
            this.onEndGetCategoryFormsDelegate = new EndOperationDelegate(this.OnEndGetCategoryForms);
        }
        if ((this.onGetCategoryFormsCompletedDelegate == null)) {
            this.onGetCategoryFormsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCategoryFormsCompleted);
        }
        base.InvokeAsync(this.onBeginGetCategoryFormsDelegate, new object[] {
                    ConnectionString}, this.onEndGetCategoryFormsDelegate, this.onGetCategoryFormsCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetCategoryFormsDynamic(GetCategoryFormsDynamicRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetCategoryFormsDynamic(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetCategoryFormsDynamic(string ConnectionString, int categoryID, string formID, int selectedCategory, System.AsyncCallback callback, object asyncState) {
        GetCategoryFormsDynamicRequest inValue = new GetCategoryFormsDynamicRequest();
        inValue.Body = new GetCategoryFormsDynamicRequestBody();
        inValue.Body.ConnectionString = ConnectionString;
        inValue.Body.categoryID = categoryID;
        inValue.Body.formID = formID;
        inValue.Body.selectedCategory = selectedCategory;
        return ((FormsWebServiceSoap)(this)).BeginGetCategoryFormsDynamic(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetCategoryFormsDynamicResponse FormsWebServiceSoap.EndGetCategoryFormsDynamic(System.IAsyncResult result) {
        return base.Channel.EndGetCategoryFormsDynamic(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetCategoryFormsDynamic(System.IAsyncResult result) {
        GetCategoryFormsDynamicResponse retVal = ((FormsWebServiceSoap)(this)).EndGetCategoryFormsDynamic(result);
        return retVal.Body.GetCategoryFormsDynamicResult;
    }
    
    private System.IAsyncResult OnBeginGetCategoryFormsDynamic(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string ConnectionString = ((string)(inValues[0]));
        int categoryID = ((int)(inValues[1]));
        string formID = ((string)(inValues[2]));
        int selectedCategory = ((int)(inValues[3]));
        return this.BeginGetCategoryFormsDynamic(ConnectionString, categoryID, formID, selectedCategory, callback, asyncState);
    }
    
    private object[] OnEndGetCategoryFormsDynamic(System.IAsyncResult result) {
        string retVal = this.EndGetCategoryFormsDynamic(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetCategoryFormsDynamicCompleted(object state) {
        if ((this.GetCategoryFormsDynamicCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetCategoryFormsDynamicCompleted(this, new GetCategoryFormsDynamicCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetCategoryFormsDynamicAsync(string ConnectionString, int categoryID, string formID, int selectedCategory) {
        this.GetCategoryFormsDynamicAsync(ConnectionString, categoryID, formID, selectedCategory, null);
    }
    
    public void GetCategoryFormsDynamicAsync(string ConnectionString, int categoryID, string formID, int selectedCategory, object userState) {
        if ((this.onBeginGetCategoryFormsDynamicDelegate == null)) {
            this.onBeginGetCategoryFormsDynamicDelegate = new BeginOperationDelegate(this.OnBeginGetCategoryFormsDynamic);
        }
        if ((this.onEndGetCategoryFormsDynamicDelegate == null)) {
            this.onEndGetCategoryFormsDynamicDelegate = new EndOperationDelegate(this.OnEndGetCategoryFormsDynamic);
        }
        if ((this.onGetCategoryFormsDynamicCompletedDelegate == null)) {
            this.onGetCategoryFormsDynamicCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCategoryFormsDynamicCompleted);
        }
        base.InvokeAsync(this.onBeginGetCategoryFormsDynamicDelegate, new object[] {
                    ConnectionString,
                    categoryID,
                    formID,
                    selectedCategory}, this.onEndGetCategoryFormsDynamicDelegate, this.onGetCategoryFormsDynamicCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetSecondaryItemReferences(GetSecondaryItemReferencesRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetSecondaryItemReferences(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetSecondaryItemReferences(string ConnectionString, string formId, System.AsyncCallback callback, object asyncState) {
        GetSecondaryItemReferencesRequest inValue = new GetSecondaryItemReferencesRequest();
        inValue.Body = new GetSecondaryItemReferencesRequestBody();
        inValue.Body.ConnectionString = ConnectionString;
        inValue.Body.formId = formId;
        return ((FormsWebServiceSoap)(this)).BeginGetSecondaryItemReferences(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetSecondaryItemReferencesResponse FormsWebServiceSoap.EndGetSecondaryItemReferences(System.IAsyncResult result) {
        return base.Channel.EndGetSecondaryItemReferences(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetSecondaryItemReferences(System.IAsyncResult result) {
        GetSecondaryItemReferencesResponse retVal = ((FormsWebServiceSoap)(this)).EndGetSecondaryItemReferences(result);
        return retVal.Body.GetSecondaryItemReferencesResult;
    }
    
    private System.IAsyncResult OnBeginGetSecondaryItemReferences(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string ConnectionString = ((string)(inValues[0]));
        string formId = ((string)(inValues[1]));
        return this.BeginGetSecondaryItemReferences(ConnectionString, formId, callback, asyncState);
    }
    
    private object[] OnEndGetSecondaryItemReferences(System.IAsyncResult result) {
        string retVal = this.EndGetSecondaryItemReferences(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetSecondaryItemReferencesCompleted(object state) {
        if ((this.GetSecondaryItemReferencesCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetSecondaryItemReferencesCompleted(this, new GetSecondaryItemReferencesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetSecondaryItemReferencesAsync(string ConnectionString, string formId) {
        this.GetSecondaryItemReferencesAsync(ConnectionString, formId, null);
    }
    
    public void GetSecondaryItemReferencesAsync(string ConnectionString, string formId, object userState) {
        if ((this.onBeginGetSecondaryItemReferencesDelegate == null)) {
            this.onBeginGetSecondaryItemReferencesDelegate = new BeginOperationDelegate(this.OnBeginGetSecondaryItemReferences);
        }
        if ((this.onEndGetSecondaryItemReferencesDelegate == null)) {
            this.onEndGetSecondaryItemReferencesDelegate = new EndOperationDelegate(this.OnEndGetSecondaryItemReferences);
        }
        if ((this.onGetSecondaryItemReferencesCompletedDelegate == null)) {
            this.onGetSecondaryItemReferencesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSecondaryItemReferencesCompleted);
        }
        base.InvokeAsync(this.onBeginGetSecondaryItemReferencesDelegate, new object[] {
                    ConnectionString,
                    formId}, this.onEndGetSecondaryItemReferencesDelegate, this.onGetSecondaryItemReferencesCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetWorkflowCategory(GetWorkflowCategoryRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetWorkflowCategory(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetWorkflowCategory(string ConnectionString, int ProcessID, System.AsyncCallback callback, object asyncState) {
        GetWorkflowCategoryRequest inValue = new GetWorkflowCategoryRequest();
        inValue.Body = new GetWorkflowCategoryRequestBody();
        inValue.Body.ConnectionString = ConnectionString;
        inValue.Body.ProcessID = ProcessID;
        return ((FormsWebServiceSoap)(this)).BeginGetWorkflowCategory(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetWorkflowCategoryResponse FormsWebServiceSoap.EndGetWorkflowCategory(System.IAsyncResult result) {
        return base.Channel.EndGetWorkflowCategory(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetWorkflowCategory(System.IAsyncResult result) {
        GetWorkflowCategoryResponse retVal = ((FormsWebServiceSoap)(this)).EndGetWorkflowCategory(result);
        return retVal.Body.GetWorkflowCategoryResult;
    }
    
    private System.IAsyncResult OnBeginGetWorkflowCategory(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string ConnectionString = ((string)(inValues[0]));
        int ProcessID = ((int)(inValues[1]));
        return this.BeginGetWorkflowCategory(ConnectionString, ProcessID, callback, asyncState);
    }
    
    private object[] OnEndGetWorkflowCategory(System.IAsyncResult result) {
        string retVal = this.EndGetWorkflowCategory(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetWorkflowCategoryCompleted(object state) {
        if ((this.GetWorkflowCategoryCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetWorkflowCategoryCompleted(this, new GetWorkflowCategoryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetWorkflowCategoryAsync(string ConnectionString, int ProcessID) {
        this.GetWorkflowCategoryAsync(ConnectionString, ProcessID, null);
    }
    
    public void GetWorkflowCategoryAsync(string ConnectionString, int ProcessID, object userState) {
        if ((this.onBeginGetWorkflowCategoryDelegate == null)) {
            this.onBeginGetWorkflowCategoryDelegate = new BeginOperationDelegate(this.OnBeginGetWorkflowCategory);
        }
        if ((this.onEndGetWorkflowCategoryDelegate == null)) {
            this.onEndGetWorkflowCategoryDelegate = new EndOperationDelegate(this.OnEndGetWorkflowCategory);
        }
        if ((this.onGetWorkflowCategoryCompletedDelegate == null)) {
            this.onGetWorkflowCategoryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetWorkflowCategoryCompleted);
        }
        base.InvokeAsync(this.onBeginGetWorkflowCategoryDelegate, new object[] {
                    ConnectionString,
                    ProcessID}, this.onEndGetWorkflowCategoryDelegate, this.onGetWorkflowCategoryCompletedDelegate, userState);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetFormSmartObjectForItemReference(GetFormSmartObjectForItemReferenceRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetFormSmartObjectForItemReference(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetFormSmartObjectForItemReference(string ConnectionString, string FormID, string FormName, System.AsyncCallback callback, object asyncState) {
        GetFormSmartObjectForItemReferenceRequest inValue = new GetFormSmartObjectForItemReferenceRequest();
        inValue.Body = new GetFormSmartObjectForItemReferenceRequestBody();
        inValue.Body.ConnectionString = ConnectionString;
        inValue.Body.FormID = FormID;
        inValue.Body.FormName = FormName;
        return ((FormsWebServiceSoap)(this)).BeginGetFormSmartObjectForItemReference(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetFormSmartObjectForItemReferenceResponse FormsWebServiceSoap.EndGetFormSmartObjectForItemReference(System.IAsyncResult result) {
        return base.Channel.EndGetFormSmartObjectForItemReference(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetFormSmartObjectForItemReference(System.IAsyncResult result) {
        GetFormSmartObjectForItemReferenceResponse retVal = ((FormsWebServiceSoap)(this)).EndGetFormSmartObjectForItemReference(result);
        return retVal.Body.GetFormSmartObjectForItemReferenceResult;
    }
    
    private System.IAsyncResult OnBeginGetFormSmartObjectForItemReference(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string ConnectionString = ((string)(inValues[0]));
        string FormID = ((string)(inValues[1]));
        string FormName = ((string)(inValues[2]));
        return this.BeginGetFormSmartObjectForItemReference(ConnectionString, FormID, FormName, callback, asyncState);
    }
    
    private object[] OnEndGetFormSmartObjectForItemReference(System.IAsyncResult result) {
        string retVal = this.EndGetFormSmartObjectForItemReference(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetFormSmartObjectForItemReferenceCompleted(object state) {
        if ((this.GetFormSmartObjectForItemReferenceCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetFormSmartObjectForItemReferenceCompleted(this, new GetFormSmartObjectForItemReferenceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetFormSmartObjectForItemReferenceAsync(string ConnectionString, string FormID, string FormName) {
        this.GetFormSmartObjectForItemReferenceAsync(ConnectionString, FormID, FormName, null);
    }
    
    public void GetFormSmartObjectForItemReferenceAsync(string ConnectionString, string FormID, string FormName, object userState) {
        if ((this.onBeginGetFormSmartObjectForItemReferenceDelegate == null)) {
            this.onBeginGetFormSmartObjectForItemReferenceDelegate = new BeginOperationDelegate(this.OnBeginGetFormSmartObjectForItemReference);
        }
        if ((this.onEndGetFormSmartObjectForItemReferenceDelegate == null)) {
            this.onEndGetFormSmartObjectForItemReferenceDelegate = new EndOperationDelegate(this.OnEndGetFormSmartObjectForItemReference);
        }
        if ((this.onGetFormSmartObjectForItemReferenceCompletedDelegate == null)) {
            this.onGetFormSmartObjectForItemReferenceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFormSmartObjectForItemReferenceCompleted);
        }
        base.InvokeAsync(this.onBeginGetFormSmartObjectForItemReferenceDelegate, new object[] {
                    ConnectionString,
                    FormID,
                    FormName}, this.onEndGetFormSmartObjectForItemReferenceDelegate, this.onGetFormSmartObjectForItemReferenceCompletedDelegate, userState);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetUniqueSMOProperties(GetUniqueSMOPropertiesRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetUniqueSMOProperties(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetUniqueSMOProperties(string SmartObjectID, string SmartObjectMethod, string SmartObjectMethodType, string ConnectionString, System.AsyncCallback callback, object asyncState) {
        GetUniqueSMOPropertiesRequest inValue = new GetUniqueSMOPropertiesRequest();
        inValue.Body = new GetUniqueSMOPropertiesRequestBody();
        inValue.Body.SmartObjectID = SmartObjectID;
        inValue.Body.SmartObjectMethod = SmartObjectMethod;
        inValue.Body.SmartObjectMethodType = SmartObjectMethodType;
        inValue.Body.ConnectionString = ConnectionString;
        return ((FormsWebServiceSoap)(this)).BeginGetUniqueSMOProperties(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetUniqueSMOPropertiesResponse FormsWebServiceSoap.EndGetUniqueSMOProperties(System.IAsyncResult result) {
        return base.Channel.EndGetUniqueSMOProperties(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetUniqueSMOProperties(System.IAsyncResult result) {
        GetUniqueSMOPropertiesResponse retVal = ((FormsWebServiceSoap)(this)).EndGetUniqueSMOProperties(result);
        return retVal.Body.GetUniqueSMOPropertiesResult;
    }
    
    private System.IAsyncResult OnBeginGetUniqueSMOProperties(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string SmartObjectID = ((string)(inValues[0]));
        string SmartObjectMethod = ((string)(inValues[1]));
        string SmartObjectMethodType = ((string)(inValues[2]));
        string ConnectionString = ((string)(inValues[3]));
        return this.BeginGetUniqueSMOProperties(SmartObjectID, SmartObjectMethod, SmartObjectMethodType, ConnectionString, callback, asyncState);
    }
    
    private object[] OnEndGetUniqueSMOProperties(System.IAsyncResult result) {
        string retVal = this.EndGetUniqueSMOProperties(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetUniqueSMOPropertiesCompleted(object state) {
        if ((this.GetUniqueSMOPropertiesCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetUniqueSMOPropertiesCompleted(this, new GetUniqueSMOPropertiesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetUniqueSMOPropertiesAsync(string SmartObjectID, string SmartObjectMethod, string SmartObjectMethodType, string ConnectionString) {
        this.GetUniqueSMOPropertiesAsync(SmartObjectID, SmartObjectMethod, SmartObjectMethodType, ConnectionString, null);
    }
    
    public void GetUniqueSMOPropertiesAsync(string SmartObjectID, string SmartObjectMethod, string SmartObjectMethodType, string ConnectionString, object userState) {
        if ((this.onBeginGetUniqueSMOPropertiesDelegate == null)) {
            this.onBeginGetUniqueSMOPropertiesDelegate = new BeginOperationDelegate(this.OnBeginGetUniqueSMOProperties);
        }
        if ((this.onEndGetUniqueSMOPropertiesDelegate == null)) {
            this.onEndGetUniqueSMOPropertiesDelegate = new EndOperationDelegate(this.OnEndGetUniqueSMOProperties);
        }
        if ((this.onGetUniqueSMOPropertiesCompletedDelegate == null)) {
            this.onGetUniqueSMOPropertiesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUniqueSMOPropertiesCompleted);
        }
        base.InvokeAsync(this.onBeginGetUniqueSMOPropertiesDelegate, new object[] {
                    SmartObjectID,
                    SmartObjectMethod,
                    SmartObjectMethodType,
                    ConnectionString}, this.onEndGetUniqueSMOPropertiesDelegate, this.onGetUniqueSMOPropertiesCompletedDelegate, userState);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginCanWizardConfigureForm(CanWizardConfigureFormRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginCanWizardConfigureForm(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginCanWizardConfigureForm(string workflowName, string formGuid, string connectionString, System.AsyncCallback callback, object asyncState) {
        CanWizardConfigureFormRequest inValue = new CanWizardConfigureFormRequest();
        inValue.Body = new CanWizardConfigureFormRequestBody();
        inValue.Body.workflowName = workflowName;
        inValue.Body.formGuid = formGuid;
        inValue.Body.connectionString = connectionString;
        return ((FormsWebServiceSoap)(this)).BeginCanWizardConfigureForm(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    CanWizardConfigureFormResponse FormsWebServiceSoap.EndCanWizardConfigureForm(System.IAsyncResult result) {
        return base.Channel.EndCanWizardConfigureForm(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndCanWizardConfigureForm(System.IAsyncResult result) {
        CanWizardConfigureFormResponse retVal = ((FormsWebServiceSoap)(this)).EndCanWizardConfigureForm(result);
        return retVal.Body.CanWizardConfigureFormResult;
    }
    
    private System.IAsyncResult OnBeginCanWizardConfigureForm(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string workflowName = ((string)(inValues[0]));
        string formGuid = ((string)(inValues[1]));
        string connectionString = ((string)(inValues[2]));
        return this.BeginCanWizardConfigureForm(workflowName, formGuid, connectionString, callback, asyncState);
    }
    
    private object[] OnEndCanWizardConfigureForm(System.IAsyncResult result) {
        string retVal = this.EndCanWizardConfigureForm(result);
        return new object[] {
                retVal};
    }
    
    private void OnCanWizardConfigureFormCompleted(object state) {
        if ((this.CanWizardConfigureFormCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.CanWizardConfigureFormCompleted(this, new CanWizardConfigureFormCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void CanWizardConfigureFormAsync(string workflowName, string formGuid, string connectionString) {
        this.CanWizardConfigureFormAsync(workflowName, formGuid, connectionString, null);
    }
    
    public void CanWizardConfigureFormAsync(string workflowName, string formGuid, string connectionString, object userState) {
        if ((this.onBeginCanWizardConfigureFormDelegate == null)) {
            this.onBeginCanWizardConfigureFormDelegate = new BeginOperationDelegate(this.OnBeginCanWizardConfigureForm);
        }
        if ((this.onEndCanWizardConfigureFormDelegate == null)) {
            this.onEndCanWizardConfigureFormDelegate = new EndOperationDelegate(this.OnEndCanWizardConfigureForm);
        }
        if ((this.onCanWizardConfigureFormCompletedDelegate == null)) {
            this.onCanWizardConfigureFormCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCanWizardConfigureFormCompleted);
        }
        base.InvokeAsync(this.onBeginCanWizardConfigureFormDelegate, new object[] {
                    workflowName,
                    formGuid,
                    connectionString}, this.onEndCanWizardConfigureFormDelegate, this.onCanWizardConfigureFormCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginCanWizardConfigureClientEventForm(CanWizardConfigureClientEventFormRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginCanWizardConfigureClientEventForm(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginCanWizardConfigureClientEventForm(string processFQN, string activityFQN, string formGuid, string connectionString, System.AsyncCallback callback, object asyncState) {
        CanWizardConfigureClientEventFormRequest inValue = new CanWizardConfigureClientEventFormRequest();
        inValue.Body = new CanWizardConfigureClientEventFormRequestBody();
        inValue.Body.processFQN = processFQN;
        inValue.Body.activityFQN = activityFQN;
        inValue.Body.formGuid = formGuid;
        inValue.Body.connectionString = connectionString;
        return ((FormsWebServiceSoap)(this)).BeginCanWizardConfigureClientEventForm(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    CanWizardConfigureClientEventFormResponse FormsWebServiceSoap.EndCanWizardConfigureClientEventForm(System.IAsyncResult result) {
        return base.Channel.EndCanWizardConfigureClientEventForm(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndCanWizardConfigureClientEventForm(System.IAsyncResult result) {
        CanWizardConfigureClientEventFormResponse retVal = ((FormsWebServiceSoap)(this)).EndCanWizardConfigureClientEventForm(result);
        return retVal.Body.CanWizardConfigureClientEventFormResult;
    }
    
    private System.IAsyncResult OnBeginCanWizardConfigureClientEventForm(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string processFQN = ((string)(inValues[0]));
        string activityFQN = ((string)(inValues[1]));
        string formGuid = ((string)(inValues[2]));
        string connectionString = ((string)(inValues[3]));
        return this.BeginCanWizardConfigureClientEventForm(processFQN, activityFQN, formGuid, connectionString, callback, asyncState);
    }
    
    private object[] OnEndCanWizardConfigureClientEventForm(System.IAsyncResult result) {
        string retVal = this.EndCanWizardConfigureClientEventForm(result);
        return new object[] {
                retVal};
    }
    
    private void OnCanWizardConfigureClientEventFormCompleted(object state) {
        if ((this.CanWizardConfigureClientEventFormCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.CanWizardConfigureClientEventFormCompleted(this, new CanWizardConfigureClientEventFormCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void CanWizardConfigureClientEventFormAsync(string processFQN, string activityFQN, string formGuid, string connectionString) {
        this.CanWizardConfigureClientEventFormAsync(processFQN, activityFQN, formGuid, connectionString, null);
    }
    
    public void CanWizardConfigureClientEventFormAsync(string processFQN, string activityFQN, string formGuid, string connectionString, object userState) {
        if ((this.onBeginCanWizardConfigureClientEventFormDelegate == null)) {
            this.onBeginCanWizardConfigureClientEventFormDelegate = new BeginOperationDelegate(this.OnBeginCanWizardConfigureClientEventForm);
        }
        if ((this.onEndCanWizardConfigureClientEventFormDelegate == null)) {
            this.onEndCanWizardConfigureClientEventFormDelegate = new EndOperationDelegate(this.OnEndCanWizardConfigureClientEventForm);
        }
        if ((this.onCanWizardConfigureClientEventFormCompletedDelegate == null)) {
            this.onCanWizardConfigureClientEventFormCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCanWizardConfigureClientEventFormCompleted);
        }
        base.InvokeAsync(this.onBeginCanWizardConfigureClientEventFormDelegate, new object[] {
                    processFQN,
                    activityFQN,
                    formGuid,
                    connectionString}, this.onEndCanWizardConfigureClientEventFormDelegate, this.onCanWizardConfigureClientEventFormCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetStartFormSettings(GetStartFormSettingsRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetStartFormSettings(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetStartFormSettings(string workflowName, string formGuid, string connectionString, System.AsyncCallback callback, object asyncState) {
        GetStartFormSettingsRequest inValue = new GetStartFormSettingsRequest();
        inValue.Body = new GetStartFormSettingsRequestBody();
        inValue.Body.workflowName = workflowName;
        inValue.Body.formGuid = formGuid;
        inValue.Body.connectionString = connectionString;
        return ((FormsWebServiceSoap)(this)).BeginGetStartFormSettings(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetStartFormSettingsResponse FormsWebServiceSoap.EndGetStartFormSettings(System.IAsyncResult result) {
        return base.Channel.EndGetStartFormSettings(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetStartFormSettings(System.IAsyncResult result) {
        GetStartFormSettingsResponse retVal = ((FormsWebServiceSoap)(this)).EndGetStartFormSettings(result);
        return retVal.Body.GetStartFormSettingsResult;
    }
    
    private System.IAsyncResult OnBeginGetStartFormSettings(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string workflowName = ((string)(inValues[0]));
        string formGuid = ((string)(inValues[1]));
        string connectionString = ((string)(inValues[2]));
        return this.BeginGetStartFormSettings(workflowName, formGuid, connectionString, callback, asyncState);
    }
    
    private object[] OnEndGetStartFormSettings(System.IAsyncResult result) {
        string retVal = this.EndGetStartFormSettings(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetStartFormSettingsCompleted(object state) {
        if ((this.GetStartFormSettingsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetStartFormSettingsCompleted(this, new GetStartFormSettingsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetStartFormSettingsAsync(string workflowName, string formGuid, string connectionString) {
        this.GetStartFormSettingsAsync(workflowName, formGuid, connectionString, null);
    }
    
    public void GetStartFormSettingsAsync(string workflowName, string formGuid, string connectionString, object userState) {
        if ((this.onBeginGetStartFormSettingsDelegate == null)) {
            this.onBeginGetStartFormSettingsDelegate = new BeginOperationDelegate(this.OnBeginGetStartFormSettings);
        }
        if ((this.onEndGetStartFormSettingsDelegate == null)) {
            this.onEndGetStartFormSettingsDelegate = new EndOperationDelegate(this.OnEndGetStartFormSettings);
        }
        if ((this.onGetStartFormSettingsCompletedDelegate == null)) {
            this.onGetStartFormSettingsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetStartFormSettingsCompleted);
        }
        base.InvokeAsync(this.onBeginGetStartFormSettingsDelegate, new object[] {
                    workflowName,
                    formGuid,
                    connectionString}, this.onEndGetStartFormSettingsDelegate, this.onGetStartFormSettingsCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginGetActivityFormsUserTaskSettings(GetActivityFormsUserTaskSettingsRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginGetActivityFormsUserTaskSettings(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginGetActivityFormsUserTaskSettings(string workflowName, string activityName, string formGuid, string connectionString, System.AsyncCallback callback, object asyncState) {
        GetActivityFormsUserTaskSettingsRequest inValue = new GetActivityFormsUserTaskSettingsRequest();
        inValue.Body = new GetActivityFormsUserTaskSettingsRequestBody();
        inValue.Body.workflowName = workflowName;
        inValue.Body.activityName = activityName;
        inValue.Body.formGuid = formGuid;
        inValue.Body.connectionString = connectionString;
        return ((FormsWebServiceSoap)(this)).BeginGetActivityFormsUserTaskSettings(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetActivityFormsUserTaskSettingsResponse FormsWebServiceSoap.EndGetActivityFormsUserTaskSettings(System.IAsyncResult result) {
        return base.Channel.EndGetActivityFormsUserTaskSettings(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndGetActivityFormsUserTaskSettings(System.IAsyncResult result) {
        GetActivityFormsUserTaskSettingsResponse retVal = ((FormsWebServiceSoap)(this)).EndGetActivityFormsUserTaskSettings(result);
        return retVal.Body.GetActivityFormsUserTaskSettingsResult;
    }
    
    private System.IAsyncResult OnBeginGetActivityFormsUserTaskSettings(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string workflowName = ((string)(inValues[0]));
        string activityName = ((string)(inValues[1]));
        string formGuid = ((string)(inValues[2]));
        string connectionString = ((string)(inValues[3]));
        return this.BeginGetActivityFormsUserTaskSettings(workflowName, activityName, formGuid, connectionString, callback, asyncState);
    }
    
    private object[] OnEndGetActivityFormsUserTaskSettings(System.IAsyncResult result) {
        string retVal = this.EndGetActivityFormsUserTaskSettings(result);
        return new object[] {
                retVal};
    }
    
    private void OnGetActivityFormsUserTaskSettingsCompleted(object state) {
        if ((this.GetActivityFormsUserTaskSettingsCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.GetActivityFormsUserTaskSettingsCompleted(this, new GetActivityFormsUserTaskSettingsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void GetActivityFormsUserTaskSettingsAsync(string workflowName, string activityName, string formGuid, string connectionString) {
        this.GetActivityFormsUserTaskSettingsAsync(workflowName, activityName, formGuid, connectionString, null);
    }
    
    public void GetActivityFormsUserTaskSettingsAsync(string workflowName, string activityName, string formGuid, string connectionString, object userState) {
        if ((this.onBeginGetActivityFormsUserTaskSettingsDelegate == null)) {
            this.onBeginGetActivityFormsUserTaskSettingsDelegate = new BeginOperationDelegate(this.OnBeginGetActivityFormsUserTaskSettings);
        }
        if ((this.onEndGetActivityFormsUserTaskSettingsDelegate == null)) {
            this.onEndGetActivityFormsUserTaskSettingsDelegate = new EndOperationDelegate(this.OnEndGetActivityFormsUserTaskSettings);
        }
        if ((this.onGetActivityFormsUserTaskSettingsCompletedDelegate == null)) {
            this.onGetActivityFormsUserTaskSettingsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetActivityFormsUserTaskSettingsCompleted);
        }
        base.InvokeAsync(this.onBeginGetActivityFormsUserTaskSettingsDelegate, new object[] {
                    workflowName,
                    activityName,
                    formGuid,
                    connectionString}, this.onEndGetActivityFormsUserTaskSettingsDelegate, this.onGetActivityFormsUserTaskSettingsCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginPublishFormChanges(PublishFormChangesRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginPublishFormChanges(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginPublishFormChanges(string configuredValues, string connectionString, System.AsyncCallback callback, object asyncState) {
        PublishFormChangesRequest inValue = new PublishFormChangesRequest();
        inValue.Body = new PublishFormChangesRequestBody();
        inValue.Body.configuredValues = configuredValues;
        inValue.Body.connectionString = connectionString;
        return ((FormsWebServiceSoap)(this)).BeginPublishFormChanges(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    PublishFormChangesResponse FormsWebServiceSoap.EndPublishFormChanges(System.IAsyncResult result) {
        return base.Channel.EndPublishFormChanges(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndPublishFormChanges(System.IAsyncResult result) {
        PublishFormChangesResponse retVal = ((FormsWebServiceSoap)(this)).EndPublishFormChanges(result);
        return retVal.Body.PublishFormChangesResult;
    }
    
    private System.IAsyncResult OnBeginPublishFormChanges(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string configuredValues = ((string)(inValues[0]));
        string connectionString = ((string)(inValues[1]));
        return this.BeginPublishFormChanges(configuredValues, connectionString, callback, asyncState);
    }
    
    private object[] OnEndPublishFormChanges(System.IAsyncResult result) {
        string retVal = this.EndPublishFormChanges(result);
        return new object[] {
                retVal};
    }
    
    private void OnPublishFormChangesCompleted(object state) {
        if ((this.PublishFormChangesCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.PublishFormChangesCompleted(this, new PublishFormChangesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void PublishFormChangesAsync(string configuredValues, string connectionString) {
        this.PublishFormChangesAsync(configuredValues, connectionString, null);
    }
    
    public void PublishFormChangesAsync(string configuredValues, string connectionString, object userState) {
        if ((this.onBeginPublishFormChangesDelegate == null)) {
            this.onBeginPublishFormChangesDelegate = new BeginOperationDelegate(this.OnBeginPublishFormChanges);
        }
        if ((this.onEndPublishFormChangesDelegate == null)) {
            this.onEndPublishFormChangesDelegate = new EndOperationDelegate(this.OnEndPublishFormChanges);
        }
        if ((this.onPublishFormChangesCompletedDelegate == null)) {
            this.onPublishFormChangesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPublishFormChangesCompleted);
        }
        base.InvokeAsync(this.onBeginPublishFormChangesDelegate, new object[] {
                    configuredValues,
                    connectionString}, this.onEndPublishFormChangesDelegate, this.onPublishFormChangesCompletedDelegate, userState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult FormsWebServiceSoap.BeginPublishClientFormChanges(PublishClientFormChangesRequest request, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginPublishClientFormChanges(request, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private System.IAsyncResult BeginPublishClientFormChanges(string configuredValues, string connectionString, System.AsyncCallback callback, object asyncState) {
        PublishClientFormChangesRequest inValue = new PublishClientFormChangesRequest();
        inValue.Body = new PublishClientFormChangesRequestBody();
        inValue.Body.configuredValues = configuredValues;
        inValue.Body.connectionString = connectionString;
        return ((FormsWebServiceSoap)(this)).BeginPublishClientFormChanges(inValue, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    PublishClientFormChangesResponse FormsWebServiceSoap.EndPublishClientFormChanges(System.IAsyncResult result) {
        return base.Channel.EndPublishClientFormChanges(result);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    private string EndPublishClientFormChanges(System.IAsyncResult result) {
        PublishClientFormChangesResponse retVal = ((FormsWebServiceSoap)(this)).EndPublishClientFormChanges(result);
        return retVal.Body.PublishClientFormChangesResult;
    }
    
    private System.IAsyncResult OnBeginPublishClientFormChanges(object[] inValues, System.AsyncCallback callback, object asyncState) {
        string configuredValues = ((string)(inValues[0]));
        string connectionString = ((string)(inValues[1]));
        return this.BeginPublishClientFormChanges(configuredValues, connectionString, callback, asyncState);
    }
    
    private object[] OnEndPublishClientFormChanges(System.IAsyncResult result) {
        string retVal = this.EndPublishClientFormChanges(result);
        return new object[] {
                retVal};
    }
    
    private void OnPublishClientFormChangesCompleted(object state) {
        if ((this.PublishClientFormChangesCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.PublishClientFormChangesCompleted(this, new PublishClientFormChangesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void PublishClientFormChangesAsync(string configuredValues, string connectionString) {
        this.PublishClientFormChangesAsync(configuredValues, connectionString, null);
    }
    
    public void PublishClientFormChangesAsync(string configuredValues, string connectionString, object userState) {
        if ((this.onBeginPublishClientFormChangesDelegate == null)) {
            this.onBeginPublishClientFormChangesDelegate = new BeginOperationDelegate(this.OnBeginPublishClientFormChanges);
        }
        if ((this.onEndPublishClientFormChangesDelegate == null)) {
            this.onEndPublishClientFormChangesDelegate = new EndOperationDelegate(this.OnEndPublishClientFormChanges);
        }
        if ((this.onPublishClientFormChangesCompletedDelegate == null)) {
            this.onPublishClientFormChangesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPublishClientFormChangesCompleted);
        }
        base.InvokeAsync(this.onBeginPublishClientFormChangesDelegate, new object[] {
                    configuredValues,
                    connectionString}, this.onEndPublishClientFormChangesDelegate, this.onPublishClientFormChangesCompletedDelegate, userState);
    }

    private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
        return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
    }

    private object[] OnEndOpen(System.IAsyncResult result) {
        ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
        return null;
    }

    private void OnOpenCompleted(object state) {
        if ((this.OpenCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
        }
    }

    public void OpenAsync() {
        this.OpenAsync(null);
    }

    public void OpenAsync(object userState) {
        if ((this.onBeginOpenDelegate == null)) {
            this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
        }
        if ((this.onEndOpenDelegate == null)) {
            this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
        }
        if ((this.onOpenCompletedDelegate == null)) {
            this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
        }
        base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
    }

    private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
        return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
    }

    private object[] OnEndClose(System.IAsyncResult result) {
        ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
        return null;
    }

    private void OnCloseCompleted(object state) {
        if ((this.CloseCompleted != null)) {
            InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
            this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
        }
    }

    public void CloseAsync() {
        this.CloseAsync(null);
    }

    public void CloseAsync(object userState) {
        if ((this.onBeginCloseDelegate == null)) {
            this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
        }
        if ((this.onEndCloseDelegate == null)) {
            this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
        }
        if ((this.onCloseCompletedDelegate == null)) {
            this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
        }
        base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
    }
    
    protected override FormsWebServiceSoap CreateChannel() {
        return new FormsWebServiceSoapClientChannel(this);
    }
    
    private class FormsWebServiceSoapClientChannel : System.ServiceModel.ClientBase<FormsWebServiceSoap>.ChannelBase<FormsWebServiceSoap>, FormsWebServiceSoap {
        
        public FormsWebServiceSoapClientChannel(System.ServiceModel.ClientBase<FormsWebServiceSoap> client) : 
                base(client) {
        }
        
        public System.IAsyncResult BeginCheckIfDeployed(CheckIfDeployedRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("CheckIfDeployed", _args, callback, asyncState);
        }
        
        public CheckIfDeployedResponse EndCheckIfDeployed(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((CheckIfDeployedResponse)(base.EndInvoke("CheckIfDeployed", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormCheckedOutToUser(GetFormCheckedOutToUserRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormCheckedOutToUser", _args, callback, asyncState);
        }
        
        public GetFormCheckedOutToUserResponse EndGetFormCheckedOutToUser(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormCheckedOutToUserResponse)(base.EndInvoke("GetFormCheckedOutToUser", _args, result)));
        }
        
        public System.IAsyncResult BeginEnsureFormCheckedOutToCurrentUser(EnsureFormCheckedOutToCurrentUserRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("EnsureFormCheckedOutToCurrentUser", _args, callback, asyncState);
        }
        
        public EnsureFormCheckedOutToCurrentUserResponse EndEnsureFormCheckedOutToCurrentUser(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((EnsureFormCheckedOutToCurrentUserResponse)(base.EndInvoke("EnsureFormCheckedOutToCurrentUser", _args, result)));
        }
        
        public System.IAsyncResult BeginCancelFormCheckOut(CancelFormCheckOutRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("CancelFormCheckOut", _args, callback, asyncState);
        }
        
        public CancelFormCheckOutResponse EndCancelFormCheckOut(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((CancelFormCheckOutResponse)(base.EndInvoke("CancelFormCheckOut", _args, result)));
        }
        
        public System.IAsyncResult BeginDoStateRulesContainWorkflowAllocateForActivity(DoStateRulesContainWorkflowAllocateForActivityRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("DoStateRulesContainWorkflowAllocateForActivity", _args, callback, asyncState);
        }
        
        public DoStateRulesContainWorkflowAllocateForActivityResponse EndDoStateRulesContainWorkflowAllocateForActivity(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((DoStateRulesContainWorkflowAllocateForActivityResponse)(base.EndInvoke("DoStateRulesContainWorkflowAllocateForActivity", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormStatesXml(GetFormStatesXmlRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormStatesXml", _args, callback, asyncState);
        }
        
        public GetFormStatesXmlResponse EndGetFormStatesXml(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormStatesXmlResponse)(base.EndInvoke("GetFormStatesXml", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormStateRulesXml(GetFormStateRulesXmlRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormStateRulesXml", _args, callback, asyncState);
        }
        
        public GetFormStateRulesXmlResponse EndGetFormStateRulesXml(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormStateRulesXmlResponse)(base.EndInvoke("GetFormStateRulesXml", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormDefaultStateRuleXml(GetFormDefaultStateRuleXmlRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormDefaultStateRuleXml", _args, callback, asyncState);
        }
        
        public GetFormDefaultStateRuleXmlResponse EndGetFormDefaultStateRuleXml(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormDefaultStateRuleXmlResponse)(base.EndInvoke("GetFormDefaultStateRuleXml", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormStateActionXml(GetFormStateActionXmlRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormStateActionXml", _args, callback, asyncState);
        }
        
        public GetFormStateActionXmlResponse EndGetFormStateActionXml(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormStateActionXmlResponse)(base.EndInvoke("GetFormStateActionXml", _args, result)));
        }
        
        public System.IAsyncResult BeginGetCurrentFormStateActionXml(GetCurrentFormStateActionXmlRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetCurrentFormStateActionXml", _args, callback, asyncState);
        }
        
        public GetCurrentFormStateActionXmlResponse EndGetCurrentFormStateActionXml(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetCurrentFormStateActionXmlResponse)(base.EndInvoke("GetCurrentFormStateActionXml", _args, result)));
        }
        
        public System.IAsyncResult BeginGetRuleHandlersXml(GetRuleHandlersXmlRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetRuleHandlersXml", _args, callback, asyncState);
        }
        
        public GetRuleHandlersXmlResponse EndGetRuleHandlersXml(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetRuleHandlersXmlResponse)(base.EndInvoke("GetRuleHandlersXml", _args, result)));
        }
        
        public System.IAsyncResult BeginGetRuleHandlersActivityNameXml(GetRuleHandlersActivityNameXmlRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetRuleHandlersActivityNameXml", _args, callback, asyncState);
        }
        
        public GetRuleHandlersActivityNameXmlResponse EndGetRuleHandlersActivityNameXml(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetRuleHandlersActivityNameXmlResponse)(base.EndInvoke("GetRuleHandlersActivityNameXml", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormParameters(GetFormParametersRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormParameters", _args, callback, asyncState);
        }
        
        public GetFormParametersResponse EndGetFormParameters(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormParametersResponse)(base.EndInvoke("GetFormParameters", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormDetails(GetFormDetailsRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormDetails", _args, callback, asyncState);
        }
        
        public GetFormDetailsResponse EndGetFormDetails(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormDetailsResponse)(base.EndInvoke("GetFormDetails", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormViewsActions(GetFormViewsActionsRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormViewsActions", _args, callback, asyncState);
        }
        
        public GetFormViewsActionsResponse EndGetFormViewsActions(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormViewsActionsResponse)(base.EndInvoke("GetFormViewsActions", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormViewsFieldsXml(GetFormViewsFieldsXmlRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormViewsFieldsXml", _args, callback, asyncState);
        }
        
        public GetFormViewsFieldsXmlResponse EndGetFormViewsFieldsXml(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormViewsFieldsXmlResponse)(base.EndInvoke("GetFormViewsFieldsXml", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormsSmartObjects(GetFormsSmartObjectsRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormsSmartObjects", _args, callback, asyncState);
        }
        
        public GetFormsSmartObjectsResponse EndGetFormsSmartObjects(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormsSmartObjectsResponse)(base.EndInvoke("GetFormsSmartObjects", _args, result)));
        }
        
        public System.IAsyncResult BeginGetSmartObjectDetails(GetSmartObjectDetailsRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetSmartObjectDetails", _args, callback, asyncState);
        }
        
        public GetSmartObjectDetailsResponse EndGetSmartObjectDetails(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetSmartObjectDetailsResponse)(base.EndInvoke("GetSmartObjectDetails", _args, result)));
        }
        
        public System.IAsyncResult BeginValidateProcessXml(ValidateProcessXmlRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("ValidateProcessXml", _args, callback, asyncState);
        }
        
        public ValidateProcessXmlResponse EndValidateProcessXml(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((ValidateProcessXmlResponse)(base.EndInvoke("ValidateProcessXml", _args, result)));
        }
        
        public System.IAsyncResult BeginGetCategoryForms(GetCategoryFormsRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetCategoryForms", _args, callback, asyncState);
        }
        
        public GetCategoryFormsResponse EndGetCategoryForms(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetCategoryFormsResponse)(base.EndInvoke("GetCategoryForms", _args, result)));
        }
        
        public System.IAsyncResult BeginGetCategoryFormsDynamic(GetCategoryFormsDynamicRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetCategoryFormsDynamic", _args, callback, asyncState);
        }
        
        public GetCategoryFormsDynamicResponse EndGetCategoryFormsDynamic(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetCategoryFormsDynamicResponse)(base.EndInvoke("GetCategoryFormsDynamic", _args, result)));
        }
        
        public System.IAsyncResult BeginGetSecondaryItemReferences(GetSecondaryItemReferencesRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetSecondaryItemReferences", _args, callback, asyncState);
        }
        
        public GetSecondaryItemReferencesResponse EndGetSecondaryItemReferences(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetSecondaryItemReferencesResponse)(base.EndInvoke("GetSecondaryItemReferences", _args, result)));
        }
        
        public System.IAsyncResult BeginGetWorkflowCategory(GetWorkflowCategoryRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetWorkflowCategory", _args, callback, asyncState);
        }
        
        public GetWorkflowCategoryResponse EndGetWorkflowCategory(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetWorkflowCategoryResponse)(base.EndInvoke("GetWorkflowCategory", _args, result)));
        }
        
        public System.IAsyncResult BeginGetFormSmartObjectForItemReference(GetFormSmartObjectForItemReferenceRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetFormSmartObjectForItemReference", _args, callback, asyncState);
        }
        
        public GetFormSmartObjectForItemReferenceResponse EndGetFormSmartObjectForItemReference(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetFormSmartObjectForItemReferenceResponse)(base.EndInvoke("GetFormSmartObjectForItemReference", _args, result)));
        }
        
        public System.IAsyncResult BeginGetUniqueSMOProperties(GetUniqueSMOPropertiesRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetUniqueSMOProperties", _args, callback, asyncState);
        }
        
        public GetUniqueSMOPropertiesResponse EndGetUniqueSMOProperties(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetUniqueSMOPropertiesResponse)(base.EndInvoke("GetUniqueSMOProperties", _args, result)));
        }
        
        public System.IAsyncResult BeginCanWizardConfigureForm(CanWizardConfigureFormRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("CanWizardConfigureForm", _args, callback, asyncState);
        }
        
        public CanWizardConfigureFormResponse EndCanWizardConfigureForm(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((CanWizardConfigureFormResponse)(base.EndInvoke("CanWizardConfigureForm", _args, result)));
        }
        
        public System.IAsyncResult BeginCanWizardConfigureClientEventForm(CanWizardConfigureClientEventFormRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("CanWizardConfigureClientEventForm", _args, callback, asyncState);
        }
        
        public CanWizardConfigureClientEventFormResponse EndCanWizardConfigureClientEventForm(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((CanWizardConfigureClientEventFormResponse)(base.EndInvoke("CanWizardConfigureClientEventForm", _args, result)));
        }
        
        public System.IAsyncResult BeginGetStartFormSettings(GetStartFormSettingsRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetStartFormSettings", _args, callback, asyncState);
        }
        
        public GetStartFormSettingsResponse EndGetStartFormSettings(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetStartFormSettingsResponse)(base.EndInvoke("GetStartFormSettings", _args, result)));
        }
        
        public System.IAsyncResult BeginGetActivityFormsUserTaskSettings(GetActivityFormsUserTaskSettingsRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("GetActivityFormsUserTaskSettings", _args, callback, asyncState);
        }
        
        public GetActivityFormsUserTaskSettingsResponse EndGetActivityFormsUserTaskSettings(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((GetActivityFormsUserTaskSettingsResponse)(base.EndInvoke("GetActivityFormsUserTaskSettings", _args, result)));
        }
        
        public System.IAsyncResult BeginPublishFormChanges(PublishFormChangesRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("PublishFormChanges", _args, callback, asyncState);
        }
        
        public PublishFormChangesResponse EndPublishFormChanges(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((PublishFormChangesResponse)(base.EndInvoke("PublishFormChanges", _args, result)));
        }
        
        public System.IAsyncResult BeginPublishClientFormChanges(PublishClientFormChangesRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            return base.BeginInvoke("PublishClientFormChanges", _args, callback, asyncState);
        }
        
        public PublishClientFormChangesResponse EndPublishClientFormChanges(System.IAsyncResult result) {
            object[] _args = new object[0];
            return ((PublishClientFormChangesResponse)(base.EndInvoke("PublishClientFormChanges", _args, result)));
        }
    }
}
}
