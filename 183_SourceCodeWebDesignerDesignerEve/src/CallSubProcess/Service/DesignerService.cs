using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.WebDesigner.Designer.Events.CallSubProcess.Service
{
    #region Message Contracts

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class getIPCProcessesOnDemandRequestBody
    {

        /// <remarks/>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string hostserverConnectionString;

        /// <remarks/>
        [DataMember(Order = 1)]
        public bool onDemand;

        /// <remarks/>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string context;

        /// <remarks/>
        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string username;

        /// <remarks/>
        public getIPCProcessesOnDemandRequestBody()
        {
        }

        /// <remarks/>
        public getIPCProcessesOnDemandRequestBody(string hostserverConnectionString, bool onDemand, string context, string username)
        {
            this.hostserverConnectionString = hostserverConnectionString;
            this.onDemand = onDemand;
            this.context = context;
            this.username = username;
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class getIPCProcessFieldsRequestBody
    {

        /// <remarks/>
        [DataMember(Order = 0)]
        public int processSetId;

        /// <remarks/>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string hostserverConnectionString;

        /// <remarks/>
        public getIPCProcessFieldsRequestBody()
        {
        }

        /// <remarks/>
        public getIPCProcessFieldsRequestBody(int processSetId, string hostserverConnectionString)
        {
            this.processSetId = processSetId;
            this.hostserverConnectionString = hostserverConnectionString;
        }
    }
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class getIPCProcessFieldsOnDemandRequestBody
    {

        /// <remarks/>
        [DataMember(Order = 0)]
        public int processSetId;

        /// <remarks/>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string hostserverConnectionString;

        /// <remarks/>
        [DataMember(Order = 2)]
        public bool onDemand;

        /// <remarks/>
        public getIPCProcessFieldsOnDemandRequestBody()
        {
        }

        /// <remarks/>
        public getIPCProcessFieldsOnDemandRequestBody(int processSetId, string hostserverConnectionString, bool onDemand)
        {
            this.processSetId = processSetId;
            this.hostserverConnectionString = hostserverConnectionString;
            this.onDemand = onDemand;
        }
    }

    #endregion
}
