using System.Diagnostics;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    public class GetLayoutXMLRequest
    {
        [MessageBodyMemberAttribute(Name="GetLayoutXML", Namespace="http://tempuri.org/", Order=0)]
        public SourceCode.Viewflow.Controls.VFService.GetLayoutXMLRequestBody Body;

        public GetLayoutXMLRequest()
        {
        }

        public GetLayoutXMLRequest(SourceCode.Viewflow.Controls.VFService.GetLayoutXMLRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetLayoutXMLRequestBody
    {
        [DataMemberAttribute(Order=0)]
        public int procInstID;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string viewType;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string server;

        public GetLayoutXMLRequestBody()
        {
        }

        public GetLayoutXMLRequestBody(int procInstID, string viewType, string server)
        {
            this.procInstID = procInstID;
            this.viewType = viewType;
            this.server = server;
        }
    }
}
