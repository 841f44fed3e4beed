namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetFormStateActionXmlRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string FormId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string FormName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string StateGuid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string StateName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string SmartObjectService;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public System.DateTime ModifiedDate;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string ActivityName;
        
        public GetFormStateActionXmlRequestBody() {
        }
        
        public GetFormStateActionXmlRequestBody(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, System.DateTime ModifiedDate, string ActivityName) {
            this.FormId = FormId;
            this.FormName = FormName;
            this.StateGuid = StateGuid;
            this.StateName = StateName;
            this.SmartObjectService = SmartObjectService;
            this.ModifiedDate = ModifiedDate;
            this.ActivityName = ActivityName;
        }
    }
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetCurrentFormStateActionXmlRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string FormId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string FormName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string StateGuid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string StateName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string SmartObjectService;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string ActivityName;
        
        public GetCurrentFormStateActionXmlRequestBody() {
        }
        
        public GetCurrentFormStateActionXmlRequestBody(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, string ActivityName) {
            this.FormId = FormId;
            this.FormName = FormName;
            this.StateGuid = StateGuid;
            this.StateName = StateName;
            this.SmartObjectService = SmartObjectService;
            this.ActivityName = ActivityName;
        }
    }
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetRuleHandlersXmlRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string FormId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string FormName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string StateGuid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string StateName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string RuleGuid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string RuleName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string InstanceGuid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string SmartObjectService;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string ProcessFQN;
        
        public GetRuleHandlersXmlRequestBody() {
        }
        
        public GetRuleHandlersXmlRequestBody(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, string RuleName, string InstanceGuid, string SmartObjectService, string ProcessFQN) {
            this.FormId = FormId;
            this.FormName = FormName;
            this.StateGuid = StateGuid;
            this.StateName = StateName;
            this.RuleGuid = RuleGuid;
            this.RuleName = RuleName;
            this.InstanceGuid = InstanceGuid;
            this.SmartObjectService = SmartObjectService;
            this.ProcessFQN = ProcessFQN;
        }
    }
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetRuleHandlersActivityNameXmlRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string FormId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string FormName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string StateGuid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string StateName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string RuleGuid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string RuleName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string InstanceGuid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string SmartObjectService;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string FQN;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string activityDisplayName;
        
        public GetRuleHandlersActivityNameXmlRequestBody() {
        }
        
        public GetRuleHandlersActivityNameXmlRequestBody(string FormId, string FormName, string StateGuid, string StateName, string RuleGuid, string RuleName, string InstanceGuid, string SmartObjectService, string FQN, string activityDisplayName) {
            this.FormId = FormId;
            this.FormName = FormName;
            this.StateGuid = StateGuid;
            this.StateName = StateName;
            this.RuleGuid = RuleGuid;
            this.RuleName = RuleName;
            this.InstanceGuid = InstanceGuid;
            this.SmartObjectService = SmartObjectService;
            this.FQN = FQN;
            this.activityDisplayName = activityDisplayName;
        }
    }
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetFormParametersRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string FormId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string FormName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string SmartObjectService;
        
        public GetFormParametersRequestBody() {
        }
        
        public GetFormParametersRequestBody(string FormId, string FormName, string SmartObjectService) {
            this.FormId = FormId;
            this.FormName = FormName;
            this.SmartObjectService = SmartObjectService;
        }
    }
}
