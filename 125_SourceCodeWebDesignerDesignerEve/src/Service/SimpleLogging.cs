using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Windows;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getAdditionalADPropertiesRequestBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string smartObjectServerConnection;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string MethodName;

        public getAdditionalADPropertiesRequestBody()
        {
        }

        public getAdditionalADPropertiesRequestBody(string smartObjectServerConnection, string MethodName)
        {
            this.smartObjectServerConnection = smartObjectServerConnection;
            this.MethodName = MethodName;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getRootADItemsRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]                
        public ADBrowserMode mode;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]           
        public string defaultDomain;        

        public getRootADItemsRequestBody() {
        }        
        
        public getRootADItemsRequestBody(ADBrowserMode mode, string defaultDomain) {
            this.mode = mode;
            this.defaultDomain = defaultDomain;
        }
    }
}
