namespace SourceCode.WebDesigner.Designer.Events.Exchange.ExchangeManagementService {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://localhost/ExchangeService")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetMailboxDatabasesRequestBody : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string server;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string storageGroup;
        
        public GetMailboxDatabasesRequestBody() {
        }
        
        public GetMailboxDatabasesRequestBody(string server, string storageGroup) {
            this.server = server;
            this.storageGroup = storageGroup;
        }
    }
}
