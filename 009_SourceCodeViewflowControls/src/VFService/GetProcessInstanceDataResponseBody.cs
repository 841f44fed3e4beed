/*
 * Holds the reply's one string, which the client copies into the Completed event's results. A null
 * result is not written, and a reply without the element leaves the field null.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetProcessInstanceDataResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetProcessInstanceDataResult;

        public GetProcessInstanceDataResponseBody()
        {
        }

        public GetProcessInstanceDataResponseBody(string GetProcessInstanceDataResult)
        {
            this.GetProcessInstanceDataResult = GetProcessInstanceDataResult;
        }
    }
}
