namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service {
    using System.Runtime.Serialization;
    using System;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class CheckIfDeployedRequestBody {
        public CheckIfDeployedRequestBody() {
        }
        
        public CheckIfDeployedRequestBody(string activitiesXml, string connectionStr) {
            this.activitiesXml = activitiesXml;
            this.connectionStr = connectionStr;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string activitiesXml;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string connectionStr;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetFormCheckedOutToUserRequestBody {
        public GetFormCheckedOutToUserRequestBody() {
        }
        
        public GetFormCheckedOutToUserRequestBody(string FormId, string FormName, string smartObjectServer) {
            this.FormId = FormId;
            this.FormName = FormName;
            this.smartObjectServer = smartObjectServer;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string FormId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string FormName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string smartObjectServer;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class EnsureFormCheckedOutToCurrentUserRequestBody {
        public EnsureFormCheckedOutToCurrentUserRequestBody() {
        }
        
        public EnsureFormCheckedOutToCurrentUserRequestBody(System.Guid formId, string connectionStr) {
            this.formId = formId;
            this.connectionStr = connectionStr;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Guid formId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string connectionStr;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class CancelFormCheckOutRequestBody {
        public CancelFormCheckOutRequestBody() {
        }
        
        public CancelFormCheckOutRequestBody(string formId, string connectionStr, string modifiedDate) {
            this.formId = formId;
            this.connectionStr = connectionStr;
            this.modifiedDate = modifiedDate;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string formId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string connectionStr;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string modifiedDate;
    }

}
