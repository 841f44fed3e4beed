/*
 * Implements the asynchronous side of the FrameworkInterop SOAP contract on a private channel
 * class nested inside the client, using the Begin/End pattern from WCF's ChannelBase. Each
 * operation has a Begin method that packs its single request message into an argument array and
 * starts the call by operation name, and a matching End method that takes the IAsyncResult from
 * that Begin and returns the typed response. Calls must be paired: End is called with the exact
 * IAsyncResult its Begin returned, after completion or from the callback. The channel holds no
 * state of its own; the base class tracks each pending call.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.FrameworkInterop {
    using System;
    
    
    public partial class FrameworkInteropSoapClient : System.ServiceModel.ClientBase<FrameworkInteropSoap>, FrameworkInteropSoap {
        private partial class FrameworkInteropSoapClientChannel : System.ServiceModel.ClientBase<FrameworkInteropSoap>.ChannelBase<FrameworkInteropSoap>, FrameworkInteropSoap {
            
            /// <summary>
            /// Starts GetProcessStatus without blocking; the request becomes the only element of
            /// the argument array, matching the contract's one-parameter operation.
            /// </summary>
            public System.IAsyncResult BeginGetProcessStatus(GetProcessStatusRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                // The string must equal the contract's operation name exactly, because the base
                // channel looks up the operation by this name.
                System.IAsyncResult _result = base.BeginInvoke("GetProcessStatus", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Completes a call begun by BeginGetProcessStatus; if the result belongs to another
            /// call or another operation, the base EndInvoke is left to reject it.
            /// </summary>
            public GetProcessStatusResponse EndGetProcessStatus(System.IAsyncResult result) {
                // An empty array is passed because the operation has no out or ref parameters for
                // EndInvoke to fill.
                object[] _args = new object[0];
                // EndInvoke returns the reply as object, so it is cast to the response type this
                // operation declares; a fault from the service comes out of this call as an
                // exception.
                GetProcessStatusResponse _result = ((GetProcessStatusResponse)(base.EndInvoke("GetProcessStatus", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins the security token request in the same way, one request message per call.
            /// </summary>
            public System.IAsyncResult BeginGetSecurityToken(GetSecurityTokenRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetSecurityToken", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends a GetSecurityToken call and casts the reply to its response type.
            /// </summary>
            public GetSecurityTokenResponse EndGetSecurityToken(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetSecurityTokenResponse _result = ((GetSecurityTokenResponse)(base.EndInvoke("GetSecurityToken", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins the plain on-demand context data request.
            /// </summary>
            public System.IAsyncResult BeginGetOnDemandContextData(GetOnDemandContextDataRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetOnDemandContextData", _args, callback, asyncState);
                return _result;
            }
            
            public GetOnDemandContextDataResponse EndGetOnDemandContextData(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetOnDemandContextDataResponse _result = ((GetOnDemandContextDataResponse)(base.EndInvoke("GetOnDemandContextData", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Variant of the on-demand context data call whose request message carries a
            /// parameter.
            /// </summary>
            public System.IAsyncResult BeginGetOnDemandContextDataWithParameter(GetOnDemandContextDataWithParameterRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetOnDemandContextDataWithParameter", _args, callback, asyncState);
                return _result;
            }
            
            public GetOnDemandContextDataWithParameterResponse EndGetOnDemandContextDataWithParameter(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetOnDemandContextDataWithParameterResponse _result = ((GetOnDemandContextDataWithParameterResponse)(base.EndInvoke("GetOnDemandContextDataWithParameter", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Variant of the on-demand context data call whose request message carries input data.
            /// </summary>
            public System.IAsyncResult BeginGetOnDemandContextDataWithInputData(GetOnDemandContextDataWithInputDataRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetOnDemandContextDataWithInputData", _args, callback, asyncState);
                return _result;
            }
            
            public GetOnDemandContextDataWithInputDataResponse EndGetOnDemandContextDataWithInputData(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetOnDemandContextDataWithInputDataResponse _result = ((GetOnDemandContextDataWithInputDataResponse)(base.EndInvoke("GetOnDemandContextDataWithInputData", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins fetching categories; the result is available only through EndGetCategories.
            /// </summary>
            public System.IAsyncResult BeginGetCategories(GetCategoriesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetCategories", _args, callback, asyncState);
                return _result;
            }
            
            public GetCategoriesResponse EndGetCategories(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetCategoriesResponse _result = ((GetCategoriesResponse)(base.EndInvoke("GetCategories", _args, result)));
                return _result;
            }
            
            /// <summary>
            /// Begins adding a category; the same Begin/End pairing applies.
            /// </summary>
            public System.IAsyncResult BeginAddCategory(AddCategoryRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("AddCategory", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Ends an AddCategory call and casts the reply to AddCategoryResponse.
            /// </summary>
            public AddCategoryResponse EndAddCategory(System.IAsyncResult result) {
                object[] _args = new object[0];
                AddCategoryResponse _result = ((AddCategoryResponse)(base.EndInvoke("AddCategory", _args, result)));
                return _result;
            }
        }
    }
}
