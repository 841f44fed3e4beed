/*
 * Sends seven SOAP operations through a WCF client channel using the asynchronous Begin/End
 * pattern: process status, security token, three on-demand context data variants, reading
 * categories and adding a category. Each Begin method wraps its single request message in an
 * argument array and hands it, with the operation name, callback and state object, to
 * ChannelBase.BeginInvoke, which starts the call and returns an IAsyncResult. The matching End
 * method passes that IAsyncResult to ChannelBase.EndInvoke and casts the returned object to the
 * typed response. Callers must pair every Begin with the End of the same operation.
 */
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    using System.ServiceModel;
    
    
    public partial class FrameworkInteropSoapClient : System.ServiceModel.ClientBase<FrameworkInteropSoap>, FrameworkInteropSoap {
        
        private partial class FrameworkInteropSoapClientChannel : System.ServiceModel.ClientBase<FrameworkInteropSoap>.ChannelBase<FrameworkInteropSoap>, FrameworkInteropSoap {
            
            /// <summary>
            /// Returns immediately; the callback, if given, runs when the reply arrives, and
            /// asyncState is handed back through the IAsyncResult so the caller can recover its
            /// context.
            /// </summary>
            public System.IAsyncResult BeginGetProcessStatus(GetProcessStatusRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                // ChannelBase finds the contract operation by this string, so renaming the
                // operation without updating the literal breaks the call.
                System.IAsyncResult _result = base.BeginInvoke("GetProcessStatus", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Must get the IAsyncResult returned by BeginGetProcessStatus; it waits for the call
            /// if it has not finished, and a fault or communication error from the service is
            /// thrown here rather than from the Begin method.
            /// </summary>
            public GetProcessStatusResponse EndGetProcessStatus(System.IAsyncResult result) {
                // Empty because the operation has no out or ref parameters for EndInvoke to fill.
                object[] _args = new object[0];
                // EndInvoke returns the reply as object, so it is cast back to this operation's
                // response type.
                GetProcessStatusResponse _result = ((GetProcessStatusResponse)(base.EndInvoke("GetProcessStatus", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetSecurityToken(GetSecurityTokenRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetSecurityToken", _args, callback, asyncState);
                return _result;
            }
            
            /// <summary>
            /// Same pairing rule as EndGetProcessStatus: pass the result of BeginGetSecurityToken.
            /// </summary>
            public GetSecurityTokenResponse EndGetSecurityToken(System.IAsyncResult result) {
                object[] _args = new object[0];
                GetSecurityTokenResponse _result = ((GetSecurityTokenResponse)(base.EndInvoke("GetSecurityToken", _args, result)));
                return _result;
            }
            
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
            /// The three on-demand context data operations differ only in their request and
            /// response message types and in the operation name sent to the channel.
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
            /// Same one-element packing as the other Begin methods; the AddCategoryRequest travels
            /// as the sole argument.
            /// </summary>
            public System.IAsyncResult BeginAddCategory(AddCategoryRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("AddCategory", _args, callback, asyncState);
                return _result;
            }
            
            public AddCategoryResponse EndAddCategory(System.IAsyncResult result) {
                object[] _args = new object[0];
                // The string here must match the one in BeginAddCategory so EndInvoke resolves the
                // same operation.
                AddCategoryResponse _result = ((AddCategoryResponse)(base.EndInvoke("AddCategory", _args, result)));
                return _result;
            }
        }
    }
}
