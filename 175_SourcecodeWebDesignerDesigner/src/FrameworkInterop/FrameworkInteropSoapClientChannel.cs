/*
 * Supplies the client's channel, with one Begin and one End member per contract operation. Each
 * Begin member puts the request message into a one-element argument array and starts the call
 * through the base's BeginInvoke under the operation name. Each End member calls EndInvoke under
 * that same name with an empty array, since these operations have no out values, and casts the
 * returned object to the response message type. Every Begin must be paired with its own End, which
 * receives the IAsyncResult that Begin returned.
 */
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    
    
    public partial class FrameworkInteropSoapClient {
        
        /// <summary>
        /// The client sends every operation through its own channel, which invokes the contract
        /// operation by name.
        /// </summary>
        protected override FrameworkInteropSoap CreateChannel() {
            // ClientBase calls this when it first needs a channel, so base.Channel in the client's
            // members returns this object.
            return new FrameworkInteropSoapClientChannel(this);
        }
        
        private partial class FrameworkInteropSoapClientChannel {
            
            /// <summary>
            /// Passing the client binds the channel to that client, whose endpoint BeginInvoke and
            /// EndInvoke then use.
            /// </summary>
            public FrameworkInteropSoapClientChannel(System.ServiceModel.ClientBase<FrameworkInteropSoap> client) : 
                    base(client) {
            }

            
            /// <summary>
            /// The request is the operation's only in-value, hence the one-slot array; the base
            /// finds the operation by its name string.
            /// </summary>
            public System.IAsyncResult BeginCollectSearchData(CollectSearchDataRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("CollectSearchData", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// An empty array, because nothing comes back as an out value; the object EndInvoke
            /// returns is cast to CollectSearchDataResponse.
            /// </summary>
            public CollectSearchDataResponse EndCollectSearchData(System.IAsyncResult result) {
                object[] _args = new object[0];
                CollectSearchDataResponse _result = ((CollectSearchDataResponse)(base.EndInvoke("CollectSearchData", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// The name is spelled Favorite here but Favourite in GetFavouriteUsers and
            /// SaveFavourites; each string must match its operation's name as the contract has it.
            /// </summary>
            public System.IAsyncResult BeginDeleteFavoriteUser(DeleteFavoriteUserRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("DeleteFavoriteUser", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Must be given the IAsyncResult that BeginDeleteFavoriteUser returned; errors that
            /// occurred during the call are thrown here.
            /// </summary>
            public DeleteFavoriteUserResponse EndDeleteFavoriteUser(System.IAsyncResult result) {
                object[] _args = new object[0];
                DeleteFavoriteUserResponse _result = ((DeleteFavoriteUserResponse)(base.EndInvoke("DeleteFavoriteUser", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// callback and asyncState pass through untouched, so the caller's state comes back in
            /// the AsyncState of the returned IAsyncResult.
            /// </summary>
            public System.IAsyncResult BeginDeleteObjectForLaterUse(DeleteObjectForLaterUseRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("DeleteObjectForLaterUse", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// A reply of any type other than DeleteObjectForLaterUseResponse would make this cast
            /// throw InvalidCastException.
            /// </summary>
            public DeleteObjectForLaterUseResponse EndDeleteObjectForLaterUse(System.IAsyncResult result) {
                object[] _args = new object[0];
                DeleteObjectForLaterUseResponse _result = ((DeleteObjectForLaterUseResponse)(base.EndInvoke("DeleteObjectForLaterUse", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Returns at once with an IAsyncResult; the reply arrives later through callback.
            /// </summary>
            public System.IAsyncResult BeginDeleteProcess(DeleteProcessRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("DeleteProcess", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// The response message is returned whole, and unwrapping it is left to the caller.
            /// </summary>
            public DeleteProcessResponse EndDeleteProcess(System.IAsyncResult result) {
                object[] _args = new object[0];
                DeleteProcessResponse _result = ((DeleteProcessResponse)(base.EndInvoke("DeleteProcess", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// The operation name string and the request type must belong to the same operation,
            /// DeleteProcessTemplate.
            /// </summary>
            public System.IAsyncResult BeginDeleteProcessTemplate(DeleteProcessTemplateRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("DeleteProcessTemplate", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends only the call begun by BeginDeleteProcessTemplate and yields its response
            /// message.
            /// </summary>
            public DeleteProcessTemplateResponse EndDeleteProcessTemplate(System.IAsyncResult result) {
                object[] _args = new object[0];
                DeleteProcessTemplateResponse _result = ((DeleteProcessTemplateResponse)(base.EndInvoke("DeleteProcessTemplate", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts DeployProcess without waiting for the reply; the channel sends the request as
            /// the call's single argument.
            /// </summary>
            public System.IAsyncResult BeginDeployProcess(DeployProcessRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("DeployProcess", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// The _args array would receive out values, but DeployProcess has none, so it stays
            /// empty.
            /// </summary>
            public DeployProcessResponse EndDeployProcess(System.IAsyncResult result) {
                object[] _args = new object[0];
                DeployProcessResponse _result = ((DeployProcessResponse)(base.EndInvoke("DeployProcess", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// A separate operation from DeployProcess, with its own request and response types and
            /// its own name string.
            /// </summary>
            public System.IAsyncResult BeginDeployProcessWithStatus(DeployProcessWithStatusRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("DeployProcessWithStatus", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts to DeployProcessWithStatusResponse, the message type that operation returns.
            /// </summary>
            public DeployProcessWithStatusResponse EndDeployProcessWithStatus(System.IAsyncResult result) {
                object[] _args = new object[0];
                DeployProcessWithStatusResponse _result = ((DeployProcessWithStatusResponse)(base.EndInvoke("DeployProcessWithStatus", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Uses the same one-element array shape as every Begin here; only the name and the
            /// request type change.
            /// </summary>
            public System.IAsyncResult BeginExportProcess(ExportProcessRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("ExportProcess", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Yields the ExportProcessResponse message for the call begun by BeginExportProcess.
            /// </summary>
            public ExportProcessResponse EndExportProcess(System.IAsyncResult result) {
                object[] _args = new object[0];
                ExportProcessResponse _result = ((ExportProcessResponse)(base.EndInvoke("ExportProcess", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// The base matches the name GetContextFields against the contract's operations, so a
            /// misspelling fails the call.
            /// </summary>
            public System.IAsyncResult BeginGetContextFields(GetContextFieldsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetContextFields", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Reads the GetContextFieldsResponse message from EndInvoke; any error from the call
            /// is raised here instead.
            /// </summary>
            public GetContextFieldsResponse EndGetContextFields(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetContextFieldsResponse _result = ((GetContextFieldsResponse)(base.EndInvoke("GetContextFields", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// The request object goes in slot 0, the only slot, because the operation takes one
            /// message argument.
            /// </summary>
            public System.IAsyncResult BeginGetExtendedWizards(GetExtendedWizardsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetExtendedWizards", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns GetExtendedWizardsResponse; the name passed to EndInvoke must match the one
            /// used at Begin.
            /// </summary>
            public GetExtendedWizardsResponse EndGetExtendedWizards(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetExtendedWizardsResponse _result = ((GetExtendedWizardsResponse)(base.EndInvoke("GetExtendedWizards", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Spelled Favourite, unlike DeleteFavoriteUser; the string must keep the contract's
            /// own spelling.
            /// </summary>
            public System.IAsyncResult BeginGetFavouriteUsers(GetFavouriteUsersRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetFavouriteUsers", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts the ended call's result to GetFavouriteUsersResponse, the reply message for
            /// that operation.
            /// </summary>
            public GetFavouriteUsersResponse EndGetFavouriteUsers(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetFavouriteUsersResponse _result = ((GetFavouriteUsersResponse)(base.EndInvoke("GetFavouriteUsers", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Singular GetObjectForLaterUse; the next pair, GetObjectsForLaterUse, is a different
            /// operation with different messages.
            /// </summary>
            public System.IAsyncResult BeginGetObjectForLaterUse(GetObjectForLaterUseRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetObjectForLaterUse", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Pairs only with BeginGetObjectForLaterUse; an IAsyncResult from the plural operation
            /// belongs to EndGetObjectsForLaterUse.
            /// </summary>
            public GetObjectForLaterUseResponse EndGetObjectForLaterUse(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetObjectForLaterUseResponse _result = ((GetObjectForLaterUseResponse)(base.EndInvoke("GetObjectForLaterUse", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// The plural operation; its name string differs from the singular one by a single
            /// letter, so both must stay exact.
            /// </summary>
            public System.IAsyncResult BeginGetObjectsForLaterUse(GetObjectsForLaterUseRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetObjectsForLaterUse", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns the GetObjectsForLaterUseResponse message of the ended call.
            /// </summary>
            public GetObjectsForLaterUseResponse EndGetObjectsForLaterUse(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetObjectsForLaterUseResponse _result = ((GetObjectsForLaterUseResponse)(base.EndInvoke("GetObjectsForLaterUse", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Xml is written in mixed case here, unlike GetProcessXML, and each name string keeps
            /// the casing its operation uses.
            /// </summary>
            public System.IAsyncResult BeginGetOutcomeXml(GetOutcomeXmlRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetOutcomeXml", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// The reply to GetOutcomeXml arrives as a GetOutcomeXmlResponse message, cast from the
            /// object EndInvoke returns.
            /// </summary>
            public GetOutcomeXmlResponse EndGetOutcomeXml(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetOutcomeXmlResponse _result = ((GetOutcomeXmlResponse)(base.EndInvoke("GetOutcomeXml", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts GetOutcomes, which is distinct from GetOutcomeXml above and has its own
            /// request type.
            /// </summary>
            public System.IAsyncResult BeginGetOutcomes(GetOutcomesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetOutcomes", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// No out values, hence the empty array; the cast yields GetOutcomesResponse.
            /// </summary>
            public GetOutcomesResponse EndGetOutcomes(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetOutcomesResponse _result = ((GetOutcomesResponse)(base.EndInvoke("GetOutcomes", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Hands the request to BeginInvoke and returns its IAsyncResult unchanged.
            /// </summary>
            public System.IAsyncResult BeginGetProcessGuides(GetProcessGuidesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcessGuides", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Waits until the call completes if it has not yet, then returns
            /// GetProcessGuidesResponse.
            /// </summary>
            public GetProcessGuidesResponse EndGetProcessGuides(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessGuidesResponse _result = ((GetProcessGuidesResponse)(base.EndInvoke("GetProcessGuides", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Sends the GetProcessRightsFromServerRequest as the call's sole argument, under its
            /// operation's name.
            /// </summary>
            public System.IAsyncResult BeginGetProcessRightsFromServer(GetProcessRightsFromServerRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcessRightsFromServer", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts EndInvoke's result to GetProcessRightsFromServerResponse; errors from the call
            /// surface here.
            /// </summary>
            public GetProcessRightsFromServerResponse EndGetProcessRightsFromServer(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessRightsFromServerResponse _result = ((GetProcessRightsFromServerResponse)(base.EndInvoke("GetProcessRightsFromServer", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts GetProcessShare; callback runs when the call completes, and asyncState is
            /// available from the IAsyncResult.
            /// </summary>
            public System.IAsyncResult BeginGetProcessShare(GetProcessShareRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcessShare", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends the GetProcessShare call and returns its response message as is.
            /// </summary>
            public GetProcessShareResponse EndGetProcessShare(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessShareResponse _result = ((GetProcessShareResponse)(base.EndInvoke("GetProcessShare", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// GetProcessTemplateXml is singular; GetProcessTemplates below is a separate
            /// operation.
            /// </summary>
            public System.IAsyncResult BeginGetProcessTemplateXml(GetProcessTemplateXmlRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcessTemplateXml", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns the GetProcessTemplateXmlResponse message of the finished call.
            /// </summary>
            public GetProcessTemplateXmlResponse EndGetProcessTemplateXml(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessTemplateXmlResponse _result = ((GetProcessTemplateXmlResponse)(base.EndInvoke("GetProcessTemplateXml", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins GetProcessTemplates with its request as the only in-value.
            /// </summary>
            public System.IAsyncResult BeginGetProcessTemplates(GetProcessTemplatesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcessTemplates", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// The array is empty since the operation yields no out values; the result is cast to
            /// GetProcessTemplatesResponse.
            /// </summary>
            public GetProcessTemplatesResponse EndGetProcessTemplates(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessTemplatesResponse _result = ((GetProcessTemplatesResponse)(base.EndInvoke("GetProcessTemplates", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// XML is in upper case in this name and in the three that follow, and the string must
            /// match exactly.
            /// </summary>
            public System.IAsyncResult BeginGetProcessXML(GetProcessXMLRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcessXML", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns GetProcessXMLResponse for the call that BeginGetProcessXML started.
            /// </summary>
            public GetProcessXMLResponse EndGetProcessXML(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessXMLResponse _result = ((GetProcessXMLResponse)(base.EndInvoke("GetProcessXML", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts GetProcessXMLById, a separate operation from GetProcessXML with its own
            /// request type.
            /// </summary>
            public System.IAsyncResult BeginGetProcessXMLById(GetProcessXMLByIdRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcessXMLById", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts the reply to GetProcessXMLByIdResponse; a failed call throws here instead.
            /// </summary>
            public GetProcessXMLByIdResponse EndGetProcessXMLById(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessXMLByIdResponse _result = ((GetProcessXMLByIdResponse)(base.EndInvoke("GetProcessXMLById", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts GetProcessXMLHistoryList; one request message makes up the whole argument
            /// list.
            /// </summary>
            public System.IAsyncResult BeginGetProcessXMLHistoryList(GetProcessXMLHistoryListRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcessXMLHistoryList", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns the GetProcessXMLHistoryListResponse of the ended call.
            /// </summary>
            public GetProcessXMLHistoryListResponse EndGetProcessXMLHistoryList(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessXMLHistoryListResponse _result = ((GetProcessXMLHistoryListResponse)(base.EndInvoke("GetProcessXMLHistoryList", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// The name ends in XML in capitals, matching the contract's GetProcessXMLHistoryXML
            /// operation.
            /// </summary>
            public System.IAsyncResult BeginGetProcessXMLHistoryXML(GetProcessXMLHistoryXMLRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcessXMLHistoryXML", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends GetProcessXMLHistoryXML; the empty array has no out values to receive.
            /// </summary>
            public GetProcessXMLHistoryXMLResponse EndGetProcessXMLHistoryXML(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessXMLHistoryXMLResponse _result = ((GetProcessXMLHistoryXMLResponse)(base.EndInvoke("GetProcessXMLHistoryXML", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts GetProcesses, which is apart from the GetProcessXML family above.
            /// </summary>
            public System.IAsyncResult BeginGetProcesses(GetProcessesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetProcesses", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts to GetProcessesResponse after the call ends; the array stays empty because no
            /// out values exist.
            /// </summary>
            public GetProcessesResponse EndGetProcesses(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetProcessesResponse _result = ((GetProcessesResponse)(base.EndInvoke("GetProcesses", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins GetSmartObjectFields with its request in the single argument slot.
            /// </summary>
            public System.IAsyncResult BeginGetSmartObjectFields(GetSmartObjectFieldsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetSmartObjectFields", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns GetSmartObjectFieldsResponse; call it with the IAsyncResult from
            /// BeginGetSmartObjectFields, not from another operation's Begin.
            /// </summary>
            public GetSmartObjectFieldsResponse EndGetSmartObjectFields(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetSmartObjectFieldsResponse _result = ((GetSmartObjectFieldsResponse)(base.EndInvoke("GetSmartObjectFields", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// GetSmartObjectInputs is a separate operation from GetSmartObjectFields, with its own
            /// messages.
            /// </summary>
            public System.IAsyncResult BeginGetSmartObjectInputs(GetSmartObjectInputsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetSmartObjectInputs", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts EndInvoke's object to GetSmartObjectInputsResponse; errors returned by the
            /// service and transport errors are thrown from here.
            /// </summary>
            public GetSmartObjectInputsResponse EndGetSmartObjectInputs(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetSmartObjectInputsResponse _result = ((GetSmartObjectInputsResponse)(base.EndInvoke("GetSmartObjectInputs", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts GetUsers; GetUsersPerDomain below is a different operation.
            /// </summary>
            public System.IAsyncResult BeginGetUsers(GetUsersRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetUsers", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends GetUsers and returns the GetUsersResponse message, waiting first if the call
            /// has not finished.
            /// </summary>
            public GetUsersResponse EndGetUsers(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetUsersResponse _result = ((GetUsersResponse)(base.EndInvoke("GetUsers", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Sends GetUsersPerDomainRequest as the only argument of that operation.
            /// </summary>
            public System.IAsyncResult BeginGetUsersPerDomain(GetUsersPerDomainRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetUsersPerDomain", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// The reply to GetUsersPerDomain, cast from EndInvoke's result.
            /// </summary>
            public GetUsersPerDomainResponse EndGetUsersPerDomain(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetUsersPerDomainResponse _result = ((GetUsersPerDomainResponse)(base.EndInvoke("GetUsersPerDomain", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// GetWizardXml uses mixed-case Xml, as its contract operation does.
            /// </summary>
            public System.IAsyncResult BeginGetWizardXml(GetWizardXmlRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetWizardXml", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns GetWizardXmlResponse once the call has ended; the name string must match the
            /// one in BeginGetWizardXml.
            /// </summary>
            public GetWizardXmlResponse EndGetWizardXml(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetWizardXmlResponse _result = ((GetWizardXmlResponse)(base.EndInvoke("GetWizardXml", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts GetWizards, which is apart from GetExtendedWizards and GetWizardXml.
            /// </summary>
            public System.IAsyncResult BeginGetWizards(GetWizardsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetWizards", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts to GetWizardsResponse; the name must equal the one BeginGetWizards used.
            /// </summary>
            public GetWizardsResponse EndGetWizards(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetWizardsResponse _result = ((GetWizardsResponse)(base.EndInvoke("GetWizards", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Favourites is spelled with a u, as in GetFavouriteUsers but not as in
            /// DeleteFavoriteUser.
            /// </summary>
            public System.IAsyncResult BeginSaveFavourites(SaveFavouritesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("SaveFavourites", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends SaveFavourites and returns its response message, using the same spelling as at
            /// Begin.
            /// </summary>
            public SaveFavouritesResponse EndSaveFavourites(System.IAsyncResult result) {
                object[] _args = new object[0];
                SaveFavouritesResponse _result = ((SaveFavouritesResponse)(base.EndInvoke("SaveFavourites", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins SaveObjectsForLaterUse with its request as the single argument.
            /// </summary>
            public System.IAsyncResult BeginSaveObjectsForLaterUse(SaveObjectsForLaterUseRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("SaveObjectsForLaterUse", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns SaveObjectsForLaterUseResponse for the ended call, whose IAsyncResult came
            /// from the matching Begin.
            /// </summary>
            public SaveObjectsForLaterUseResponse EndSaveObjectsForLaterUse(System.IAsyncResult result) {
                object[] _args = new object[0];
                SaveObjectsForLaterUseResponse _result = ((SaveObjectsForLaterUseResponse)(base.EndInvoke("SaveObjectsForLaterUse", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts SaveProcessStatus without waiting on the reply.
            /// </summary>
            public System.IAsyncResult BeginSaveProcessStatus(SaveProcessStatusRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("SaveProcessStatus", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts the result to SaveProcessStatusResponse; any error of the call is raised here.
            /// </summary>
            public SaveProcessStatusResponse EndSaveProcessStatus(System.IAsyncResult result) {
                object[] _args = new object[0];
                SaveProcessStatusResponse _result = ((SaveProcessStatusResponse)(base.EndInvoke("SaveProcessStatus", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins SaveProcessTemplate with its request in slot 0.
            /// </summary>
            public System.IAsyncResult BeginSaveProcessTemplate(SaveProcessTemplateRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("SaveProcessTemplate", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns SaveProcessTemplateResponse once the call ends, blocking if it is still
            /// running.
            /// </summary>
            public SaveProcessTemplateResponse EndSaveProcessTemplate(System.IAsyncResult result) {
                object[] _args = new object[0];
                SaveProcessTemplateResponse _result = ((SaveProcessTemplateResponse)(base.EndInvoke("SaveProcessTemplate", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// SaveProcessXML is in upper case, while SaveProcessXmlNoUserName below uses mixed
            /// case, and each string must follow its own operation.
            /// </summary>
            public System.IAsyncResult BeginSaveProcessXML(SaveProcessXMLRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("SaveProcessXML", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts to SaveProcessXMLResponse after EndInvoke, which must receive the same
            /// upper-case name.
            /// </summary>
            public SaveProcessXMLResponse EndSaveProcessXML(System.IAsyncResult result) {
                object[] _args = new object[0];
                SaveProcessXMLResponse _result = ((SaveProcessXMLResponse)(base.EndInvoke("SaveProcessXML", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts SaveProcessXmlNoUserName, spelled with Xml in mixed case.
            /// </summary>
            public System.IAsyncResult BeginSaveProcessXmlNoUserName(SaveProcessXmlNoUserNameRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("SaveProcessXmlNoUserName", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns SaveProcessXmlNoUserNameResponse; the name here keeps the mixed-case Xml of
            /// its Begin.
            /// </summary>
            public SaveProcessXmlNoUserNameResponse EndSaveProcessXmlNoUserName(System.IAsyncResult result) {
                object[] _args = new object[0];
                SaveProcessXmlNoUserNameResponse _result = ((SaveProcessXmlNoUserNameResponse)(base.EndInvoke("SaveProcessXmlNoUserName", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Sends SaveStartRightsRequest as the one argument.
            /// </summary>
            public System.IAsyncResult BeginSaveStartRights(SaveStartRightsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("SaveStartRights", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends SaveStartRights and returns its response, throwing if the call failed.
            /// </summary>
            public SaveStartRightsResponse EndSaveStartRights(System.IAsyncResult result) {
                object[] _args = new object[0];
                SaveStartRightsResponse _result = ((SaveStartRightsResponse)(base.EndInvoke("SaveStartRights", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts ShareProcess; UnlockSharedProcess further down is a separate operation.
            /// </summary>
            public System.IAsyncResult BeginShareProcess(ShareProcessRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("ShareProcess", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns ShareProcessResponse from the ended call, cast from the object EndInvoke
            /// gives back.
            /// </summary>
            public ShareProcessResponse EndShareProcess(System.IAsyncResult result) {
                object[] _args = new object[0];
                ShareProcessResponse _result = ((ShareProcessResponse)(base.EndInvoke("ShareProcess", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins StartApprovalProcess with its request as the single in-value.
            /// </summary>
            public System.IAsyncResult BeginStartApprovalProcess(StartApprovalProcessRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("StartApprovalProcess", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Casts EndInvoke's result to StartApprovalProcessResponse; the empty array means
            /// there are no out values.
            /// </summary>
            public StartApprovalProcessResponse EndStartApprovalProcess(System.IAsyncResult result) {
                object[] _args = new object[0];
                StartApprovalProcessResponse _result = ((StartApprovalProcessResponse)(base.EndInvoke("StartApprovalProcess", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Starts UnlockSharedProcess; the callback fires when the call completes.
            /// </summary>
            public System.IAsyncResult BeginUnlockSharedProcess(UnlockSharedProcessRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("UnlockSharedProcess", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Returns UnlockSharedProcessResponse for the ended call begun by
            /// BeginUnlockSharedProcess.
            /// </summary>
            public UnlockSharedProcessResponse EndUnlockSharedProcess(System.IAsyncResult result) {
                object[] _args = new object[0];
                UnlockSharedProcessResponse _result = ((UnlockSharedProcessResponse)(base.EndInvoke("UnlockSharedProcess", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins ValidateExpression, the last operation the channel exposes.
            /// </summary>
            public System.IAsyncResult BeginValidateExpression(ValidateExpressionRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("ValidateExpression", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends ValidateExpression; an error returned by the service is thrown here as an
            /// exception.
            /// </summary>
            public ValidateExpressionResponse EndValidateExpression(System.IAsyncResult result) {
                object[] _args = new object[0];
                ValidateExpressionResponse _result = ((ValidateExpressionResponse)(base.EndInvoke("ValidateExpression", _args, result)));
                return _result;
            }
        }
    }
}
