namespace SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getSmartObjectInputsRequestBody : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string connectionString;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string smartObjectName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string methodName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string methodType;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string targetControlName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public bool isLoadReference;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string referenceMethod;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string referenceName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string referenceSmartObject;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public System.Xml.Linq.XElement definitionXml;
        
        public getSmartObjectInputsRequestBody() {
        }
        
        public getSmartObjectInputsRequestBody(string connectionString, string smartObjectName, string methodName, string methodType, string targetControlName, bool isLoadReference, string referenceMethod, string referenceName, string referenceSmartObject, System.Xml.Linq.XElement definitionXml) {
            this.connectionString = connectionString;
            this.smartObjectName = smartObjectName;
            this.methodName = methodName;
            this.methodType = methodType;
            this.targetControlName = targetControlName;
            this.isLoadReference = isLoadReference;
            this.referenceMethod = referenceMethod;
            this.referenceName = referenceName;
            this.referenceSmartObject = referenceSmartObject;
            this.definitionXml = definitionXml;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getSmartObjectReturnsRequestBody : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string connectionString;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string smartObjectName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string methodName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string methodType;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string targetControlName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public System.Xml.Linq.XElement definitionXml;
        
        public getSmartObjectReturnsRequestBody() {
        }
        
        public getSmartObjectReturnsRequestBody(string connectionString, string smartObjectName, string methodName, string methodType, string targetControlName, System.Xml.Linq.XElement definitionXml) {
            this.connectionString = connectionString;
            this.smartObjectName = smartObjectName;
            this.methodName = methodName;
            this.methodType = methodType;
            this.targetControlName = targetControlName;
            this.definitionXml = definitionXml;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getSmartObjectTypesRequestBody : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string connectionString;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public ArrayOfString smartObjectNames;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string targetControlName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public ArrayOfString methodNames;
        
        public getSmartObjectTypesRequestBody() {
        }
        
        public getSmartObjectTypesRequestBody(string connectionString, ArrayOfString smartObjectNames, string targetControlName, ArrayOfString methodNames) {
            this.connectionString = connectionString;
            this.smartObjectNames = smartObjectNames;
            this.targetControlName = targetControlName;
            this.methodNames = methodNames;
        }
    }
}
