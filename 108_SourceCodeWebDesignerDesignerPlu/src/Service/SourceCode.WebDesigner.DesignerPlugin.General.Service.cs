namespace SourceCode.WebDesigner.DesignerPlugin.General.Service {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getSharepointSiteListRequestBody : object {
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string inputData;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string listType;
        
        public getSharepointSiteListRequestBody() {
        }
        
        public getSharepointSiteListRequestBody(string inputData, string listType) {
            this.inputData = inputData;
            this.listType = listType;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getSharepointSiteListResponseBody : object {
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string getSharepointSiteListResult;
        
        public getSharepointSiteListResponseBody() {
        }
        
        public getSharepointSiteListResponseBody(string getSharepointSiteListResult) {
            this.getSharepointSiteListResult = getSharepointSiteListResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getSharepointSiteListRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getSharepointSiteList", Namespace="http://tempuri.org/", Order=0)]
        public SourceCode.WebDesigner.DesignerPlugin.General.Service.getSharepointSiteListRequestBody Body;
        
        public getSharepointSiteListRequest() {
        }
        
        public getSharepointSiteListRequest(SourceCode.WebDesigner.DesignerPlugin.General.Service.getSharepointSiteListRequestBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getSharepointSiteListResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getSharepointSiteListResponse", Namespace="http://tempuri.org/", Order=0)]
        public SourceCode.WebDesigner.DesignerPlugin.General.Service.getSharepointSiteListResponseBody Body;
        
        public getSharepointSiteListResponse() {
        }
        
        public getSharepointSiteListResponse(SourceCode.WebDesigner.DesignerPlugin.General.Service.getSharepointSiteListResponseBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getSharepointListRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getSharepointList", Namespace="http://tempuri.org/", Order=0)]
        public SourceCode.WebDesigner.DesignerPlugin.General.Service.getSharepointListRequestBody Body;
        
        public getSharepointListRequest() {
        }
        
        public getSharepointListRequest(SourceCode.WebDesigner.DesignerPlugin.General.Service.getSharepointListRequestBody Body) {
            this.Body = Body;
        }
    }
}
