namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class SaveObjectsForLaterUseRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Name;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Description;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string ThinClientData;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string queryString;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int Type;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string Client;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string Icon;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string ReturnType;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string SecurityLabel;
        
        public SaveObjectsForLaterUseRequestBody() {
        }
        
        public SaveObjectsForLaterUseRequestBody(string Name, string Description, string ThinClientData, string queryString, int Type, string Client, string Icon, string ReturnType, string SecurityLabel) {
            this.Name = Name;
            this.Description = Description;
            this.ThinClientData = ThinClientData;
            this.queryString = queryString;
            this.Type = Type;
            this.Client = Client;
            this.Icon = Icon;
            this.ReturnType = ReturnType;
            this.SecurityLabel = SecurityLabel;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetObjectsForLaterUseRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string queryString;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int Type;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Client;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string SecurityLabel;
        
        public GetObjectsForLaterUseRequestBody() {
        }
        
        public GetObjectsForLaterUseRequestBody(string queryString, int Type, string Client, string SecurityLabel) {
            this.queryString = queryString;
            this.Type = Type;
            this.Client = Client;
            this.SecurityLabel = SecurityLabel;
        }
    }
}
