namespace SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.ComponentModel;
    using System.Xml.Schema;
    using System.Xml;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Collections.ObjectModel;
    using SourceCode.WebDesigner.Designer.WebService;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="ArrayOfString", Namespace="http://tempuri.org/", ItemName="string")]
    public class ArrayOfString : System.Collections.ObjectModel.ObservableCollection<string> {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class executeSmartObjectRequest {
        
        [MessageBodyMemberAttribute(Name="executeSmartObject", Namespace="http://tempuri.org/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.executeSmartObjectRequestBody Body;
        
        public executeSmartObjectRequest() {
        }
        
        public executeSmartObjectRequest(SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.executeSmartObjectRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class executeSmartObjectRequestBody {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string connectionString;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string smartObjectName;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string methodName;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string methodType;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.ArrayOfString inputs;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public System.Xml.Linq.XElement returnXml;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string targetControlName;
        
        public executeSmartObjectRequestBody() {
        }
        
        public executeSmartObjectRequestBody(string connectionString, string smartObjectName, string methodName, string methodType, SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.ArrayOfString inputs, System.Xml.Linq.XElement returnXml, string targetControlName) {
            this.connectionString = connectionString;
            this.smartObjectName = smartObjectName;
            this.methodName = methodName;
            this.methodType = methodType;
            this.inputs = inputs;
            this.returnXml = returnXml;
            this.targetControlName = targetControlName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public partial class executeSmartObjectResponse {
        
        [MessageBodyMemberAttribute(Name="executeSmartObjectResponse", Namespace="http://tempuri.org/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.executeSmartObjectResponseBody Body;
        
        public executeSmartObjectResponse() {
        }
        
        public executeSmartObjectResponse(SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.executeSmartObjectResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class executeSmartObjectResponseBody {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string executeSmartObjectResult;
        
        public executeSmartObjectResponseBody() {
        }
        
        public executeSmartObjectResponseBody(string executeSmartObjectResult) {
            this.executeSmartObjectResult = executeSmartObjectResult;
        }
    }
}
