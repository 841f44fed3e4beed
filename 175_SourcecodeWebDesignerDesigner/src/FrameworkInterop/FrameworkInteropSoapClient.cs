using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
	[DebuggerStepThrough]
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	public partial class FrameworkInteropSoapClient : ClientBase<FrameworkInteropSoap>, FrameworkInteropSoap
	{
		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginDeleteProcessDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndDeleteProcessDelegate;

		SendOrPostCallback onDeleteProcessCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetUsersDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetUsersDelegate;

		SendOrPostCallback onGetUsersCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetUsersPerDomainDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetUsersPerDomainDelegate;

		SendOrPostCallback onGetUsersPerDomainCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginDeleteFavoriteUserDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndDeleteFavoriteUserDelegate;

		SendOrPostCallback onDeleteFavoriteUserCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginDeleteProcessTemplateDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndDeleteProcessTemplateDelegate;

		SendOrPostCallback onDeleteProcessTemplateCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetOutcomeXmlDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetOutcomeXmlDelegate;

		SendOrPostCallback onGetOutcomeXmlCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetOutcomesDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetOutcomesDelegate;

		SendOrPostCallback onGetOutcomesCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetContextFieldsDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetContextFieldsDelegate;

		SendOrPostCallback onGetContextFieldsCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessesDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessesDelegate;

		SendOrPostCallback onGetProcessesCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessXMLHistoryListDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessXMLHistoryListDelegate;

		SendOrPostCallback onGetProcessXMLHistoryListCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessXMLHistoryXMLDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessXMLHistoryXMLDelegate;

		SendOrPostCallback onGetProcessXMLHistoryXMLCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessXMLDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessXMLDelegate;

		SendOrPostCallback onGetProcessXMLCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessXMLByIdDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessXMLByIdDelegate;

		SendOrPostCallback onGetProcessXMLByIdCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginSaveProcessXMLDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndSaveProcessXMLDelegate;

		SendOrPostCallback onSaveProcessXMLCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginSaveProcessXmlNoUserNameDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndSaveProcessXmlNoUserNameDelegate;

		SendOrPostCallback onSaveProcessXmlNoUserNameCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetWizardsDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetWizardsDelegate;

		SendOrPostCallback onGetWizardsCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetWizardXmlDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetWizardXmlDelegate;

		SendOrPostCallback onGetWizardXmlCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetExtendedWizardsDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetExtendedWizardsDelegate;

		SendOrPostCallback onGetExtendedWizardsCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessTemplateXmlDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessTemplateXmlDelegate;

		SendOrPostCallback onGetProcessTemplateXmlCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessTemplatesDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessTemplatesDelegate;

		SendOrPostCallback onGetProcessTemplatesCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginDeployProcessDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndDeployProcessDelegate;

		SendOrPostCallback onDeployProcessCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginDeployProcessWithStatusDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndDeployProcessWithStatusDelegate;

		SendOrPostCallback onDeployProcessWithStatusCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginExportProcessDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndExportProcessDelegate;

		SendOrPostCallback onExportProcessCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginSaveProcessTemplateDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndSaveProcessTemplateDelegate;

		SendOrPostCallback onSaveProcessTemplateCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginShareProcessDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndShareProcessDelegate;

		SendOrPostCallback onShareProcessCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessShareDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessShareDelegate;

		SendOrPostCallback onGetProcessShareCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetFavouriteUsersDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetFavouriteUsersDelegate;

		SendOrPostCallback onGetFavouriteUsersCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginCollectSearchDataDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndCollectSearchDataDelegate;

		SendOrPostCallback onCollectSearchDataCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessGuidesDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessGuidesDelegate;

		SendOrPostCallback onGetProcessGuidesCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginSaveFavouritesDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndSaveFavouritesDelegate;

		SendOrPostCallback onSaveFavouritesCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetSmartObjectInputsDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetSmartObjectInputsDelegate;

		SendOrPostCallback onGetSmartObjectInputsCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetSmartObjectFieldsDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetSmartObjectFieldsDelegate;

		SendOrPostCallback onGetSmartObjectFieldsCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginValidateExpressionDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndValidateExpressionDelegate;

		SendOrPostCallback onValidateExpressionCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginSaveStartRightsDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndSaveStartRightsDelegate;

		SendOrPostCallback onSaveStartRightsCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessRightsFromServerDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessRightsFromServerDelegate;

		SendOrPostCallback onGetProcessRightsFromServerCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginSaveObjectsForLaterUseDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndSaveObjectsForLaterUseDelegate;

		SendOrPostCallback onSaveObjectsForLaterUseCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetObjectsForLaterUseDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetObjectsForLaterUseDelegate;

		SendOrPostCallback onGetObjectsForLaterUseCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetObjectForLaterUseDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetObjectForLaterUseDelegate;

		SendOrPostCallback onGetObjectForLaterUseCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginDeleteObjectForLaterUseDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndDeleteObjectForLaterUseDelegate;

		SendOrPostCallback onDeleteObjectForLaterUseCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginStartApprovalProcessDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndStartApprovalProcessDelegate;

		SendOrPostCallback onStartApprovalProcessCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginSaveProcessStatusDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndSaveProcessStatusDelegate;

		SendOrPostCallback onSaveProcessStatusCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginUnlockSharedProcessDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndUnlockSharedProcessDelegate;

		SendOrPostCallback onUnlockSharedProcessCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetProcessStatusDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetProcessStatusDelegate;

		SendOrPostCallback onGetProcessStatusCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetSecurityTokenDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetSecurityTokenDelegate;

		SendOrPostCallback onGetSecurityTokenCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetOnDemandContextDataDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetOnDemandContextDataDelegate;

		SendOrPostCallback onGetOnDemandContextDataCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetOnDemandContextDataWithParameterDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetOnDemandContextDataWithParameterDelegate;

		SendOrPostCallback onGetOnDemandContextDataWithParameterCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetOnDemandContextDataWithInputDataDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetOnDemandContextDataWithInputDataDelegate;

		SendOrPostCallback onGetOnDemandContextDataWithInputDataCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginGetCategoriesDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndGetCategoriesDelegate;

		SendOrPostCallback onGetCategoriesCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginAddCategoryDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndAddCategoryDelegate;

		SendOrPostCallback onAddCategoryCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginOpenDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndOpenDelegate;

		SendOrPostCallback onOpenCompletedDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate onBeginCloseDelegate;

		System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate onEndCloseDelegate;

		SendOrPostCallback onCloseCompletedDelegate;

		public event EventHandler<DeleteProcessCompletedEventArgs> DeleteProcessCompleted;

		public event EventHandler<GetUsersCompletedEventArgs> GetUsersCompleted;

		public event EventHandler<GetUsersPerDomainCompletedEventArgs> GetUsersPerDomainCompleted;

		public event EventHandler<DeleteFavoriteUserCompletedEventArgs> DeleteFavoriteUserCompleted;

		public event EventHandler<DeleteProcessTemplateCompletedEventArgs> DeleteProcessTemplateCompleted;

		public event EventHandler<GetOutcomeXmlCompletedEventArgs> GetOutcomeXmlCompleted;

		public event EventHandler<GetOutcomesCompletedEventArgs> GetOutcomesCompleted;

		public event EventHandler<GetContextFieldsCompletedEventArgs> GetContextFieldsCompleted;

		public event EventHandler<GetProcessesCompletedEventArgs> GetProcessesCompleted;

		public event EventHandler<GetProcessXMLHistoryListCompletedEventArgs> GetProcessXMLHistoryListCompleted;

		public event EventHandler<GetProcessXMLHistoryXMLCompletedEventArgs> GetProcessXMLHistoryXMLCompleted;

		public event EventHandler<GetProcessXMLCompletedEventArgs> GetProcessXMLCompleted;

		public event EventHandler<GetProcessXMLByIdCompletedEventArgs> GetProcessXMLByIdCompleted;

		public event EventHandler<SaveProcessXMLCompletedEventArgs> SaveProcessXMLCompleted;

		public event EventHandler<SaveProcessXmlNoUserNameCompletedEventArgs> SaveProcessXmlNoUserNameCompleted;

		public event EventHandler<GetWizardsCompletedEventArgs> GetWizardsCompleted;

		public event EventHandler<GetWizardXmlCompletedEventArgs> GetWizardXmlCompleted;

		public event EventHandler<GetExtendedWizardsCompletedEventArgs> GetExtendedWizardsCompleted;

		public event EventHandler<GetProcessTemplateXmlCompletedEventArgs> GetProcessTemplateXmlCompleted;

		public event EventHandler<GetProcessTemplatesCompletedEventArgs> GetProcessTemplatesCompleted;

		public event EventHandler<DeployProcessCompletedEventArgs> DeployProcessCompleted;

		public event EventHandler<DeployProcessWithStatusCompletedEventArgs> DeployProcessWithStatusCompleted;

		public event EventHandler<ExportProcessCompletedEventArgs> ExportProcessCompleted;

		public event EventHandler<SaveProcessTemplateCompletedEventArgs> SaveProcessTemplateCompleted;

		public event EventHandler<ShareProcessCompletedEventArgs> ShareProcessCompleted;

		public event EventHandler<GetProcessShareCompletedEventArgs> GetProcessShareCompleted;

		public event EventHandler<GetFavouriteUsersCompletedEventArgs> GetFavouriteUsersCompleted;

		public event EventHandler<CollectSearchDataCompletedEventArgs> CollectSearchDataCompleted;

		public event EventHandler<GetProcessGuidesCompletedEventArgs> GetProcessGuidesCompleted;

		public event EventHandler<SaveFavouritesCompletedEventArgs> SaveFavouritesCompleted;

		public event EventHandler<GetSmartObjectInputsCompletedEventArgs> GetSmartObjectInputsCompleted;

		public event EventHandler<GetSmartObjectFieldsCompletedEventArgs> GetSmartObjectFieldsCompleted;

		public event EventHandler<ValidateExpressionCompletedEventArgs> ValidateExpressionCompleted;

		public event EventHandler<SaveStartRightsCompletedEventArgs> SaveStartRightsCompleted;

		public event EventHandler<GetProcessRightsFromServerCompletedEventArgs> GetProcessRightsFromServerCompleted;

		public event EventHandler<SaveObjectsForLaterUseCompletedEventArgs> SaveObjectsForLaterUseCompleted;

		public event EventHandler<GetObjectsForLaterUseCompletedEventArgs> GetObjectsForLaterUseCompleted;

		public event EventHandler<GetObjectForLaterUseCompletedEventArgs> GetObjectForLaterUseCompleted;

		public event EventHandler<DeleteObjectForLaterUseCompletedEventArgs> DeleteObjectForLaterUseCompleted;

		public event EventHandler<StartApprovalProcessCompletedEventArgs> StartApprovalProcessCompleted;

		public event EventHandler<SaveProcessStatusCompletedEventArgs> SaveProcessStatusCompleted;

		public event EventHandler<UnlockSharedProcessCompletedEventArgs> UnlockSharedProcessCompleted;

		public event EventHandler<GetProcessStatusCompletedEventArgs> GetProcessStatusCompleted;

		public event EventHandler<GetSecurityTokenCompletedEventArgs> GetSecurityTokenCompleted;

		public event EventHandler<GetOnDemandContextDataCompletedEventArgs> GetOnDemandContextDataCompleted;

		public event EventHandler<GetOnDemandContextDataWithParameterCompletedEventArgs> GetOnDemandContextDataWithParameterCompleted;

		public event EventHandler<GetOnDemandContextDataWithInputDataCompletedEventArgs> GetOnDemandContextDataWithInputDataCompleted;

		public event EventHandler<GetCategoriesCompletedEventArgs> GetCategoriesCompleted;

		public event EventHandler<AddCategoryCompletedEventArgs> AddCategoryCompleted;

		public event EventHandler<AsyncCompletedEventArgs> OpenCompleted;

		public event EventHandler<AsyncCompletedEventArgs> CloseCompleted;

		public FrameworkInteropSoapClient()
		{
		}

		public FrameworkInteropSoapClient(string endpointConfigurationName) : base(endpointConfigurationName)
		{
		}

		public FrameworkInteropSoapClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
		{
		}

		public FrameworkInteropSoapClient(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
		{
		}

		public FrameworkInteropSoapClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}

		public CookieContainer CookieContainer
		{
			get
			{
				IHttpCookieContainerManager innerChannel = base.InnerChannel.GetProperty<IHttpCookieContainerManager>();
				if (innerChannel != null)
				{
					return innerChannel.CookieContainer;
				}
				return null;
			}
			set
			{
				IHttpCookieContainerManager innerChannel = base.InnerChannel.GetProperty<IHttpCookieContainerManager>();
				if (innerChannel != null)
				{
					innerChannel.CookieContainer = value;
					return;
				}
				throw new InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpCookieContainerBindingElement.");
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		IAsyncResult FrameworkInteropSoap.BeginDeleteProcess(DeleteProcessRequest request, AsyncCallback callback, object asyncState)
		{
			return this.Channel.BeginDeleteProcess(request, callback, asyncState);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		IAsyncResult BeginDeleteProcess(int processId, string QueryString, AsyncCallback callback, object asyncState)
		{
			DeleteProcessRequest request = new DeleteProcessRequest();
			request.Body = new DeleteProcessRequestBody();
			request.Body.processId = processId;
			request.Body.QueryString = QueryString;
			return ((FrameworkInteropSoap)this).BeginDeleteProcess(request, callback, asyncState);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		DeleteProcessResponse FrameworkInteropSoap.EndDeleteProcess(IAsyncResult result)
		{
			return base.Channel.EndDeleteProcess(result);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		string EndDeleteProcess(IAsyncResult result)
		{
			return ((FrameworkInteropSoap)this).EndDeleteProcess(result).Body.DeleteProcessResult;
		}

		IAsyncResult OnBeginDeleteProcess(object[] inValues, AsyncCallback callback, object asyncState)
		{
			int processId = ((int)(inValues[0]));
			string QueryString = ((string)(inValues[1]));
			return this.BeginDeleteProcess(processId, QueryString, callback, asyncState);
		}

		object[] OnEndDeleteProcess(IAsyncResult result)
		{
			string retVal = this.EndDeleteProcess(result);
			return new object[] {
					retVal};
		}

		private void OnDeleteProcessCompleted(object state)
		{
			if ((this.DeleteProcessCompleted != null))
			{
				InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
				this.DeleteProcessCompleted(this, new DeleteProcessCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
			}
		}

		public void DeleteProcessAsync(int processId, string QueryString)
		{
			this.DeleteProcessAsync(processId, QueryString, null);
		}

		public void DeleteProcessAsync(int processId, string QueryString, object userState)
		{
			if ((this.onBeginDeleteProcessDelegate == null))
			{
				this.onBeginDeleteProcessDelegate = new BeginOperationDelegate(this.OnBeginDeleteProcess);
			}
			if ((this.onEndDeleteProcessDelegate == null))
			{
				this.onEndDeleteProcessDelegate = new EndOperationDelegate(this.OnEndDeleteProcess);
			}
			if ((this.onDeleteProcessCompletedDelegate == null))
			{
				this.onDeleteProcessCompletedDelegate = new SendOrPostCallback(this.OnDeleteProcessCompleted);
			}
			base.InvokeAsync(this.onBeginDeleteProcessDelegate, new object[] {
                        processId,
                        QueryString}, this.onEndDeleteProcessDelegate, this.onDeleteProcessCompletedDelegate, userState);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		IAsyncResult FrameworkInteropSoap.BeginGetUsers(GetUsersRequest request, AsyncCallback callback, object asyncState)
		{
			return this.Channel.BeginGetUsers(request, callback, asyncState);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		IAsyncResult BeginGetUsers(string searchValue, string searchType, string label, string extraData, string QueryString, AsyncCallback callback, object asyncState)
		{
			GetUsersRequest request = new GetUsersRequest();
			request.Body = new GetUsersRequestBody();
			request.Body.searchValue = searchValue;
			request.Body.searchType = searchType;
			request.Body.label = label;
			request.Body.extraData = extraData;
			request.Body.QueryString = QueryString;
			return ((FrameworkInteropSoap)this).BeginGetUsers(request, callback, asyncState);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		GetUsersResponse FrameworkInteropSoap.EndGetUsers(IAsyncResult result)
		{
			return base.Channel.EndGetUsers(result);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		string EndGetUsers(IAsyncResult result)
		{
			return ((FrameworkInteropSoap)this).EndGetUsers(result).Body.GetUsersResult;
		}

		IAsyncResult OnBeginGetUsers(object[] inValues, AsyncCallback callback, object asyncState)
		{
			string searchValue = ((string)(inValues[0]));
			string searchType = ((string)(inValues[1]));
			string label = ((string)(inValues[2]));
			string extraData = ((string)(inValues[3]));
			string QueryString = ((string)(inValues[4]));
			return this.BeginGetUsers(searchValue, searchType, label, extraData, QueryString, callback, asyncState);
		}

	}
}
