/*
 * Data contract holding the GetDefaultViewType result as one string; a null result is left out of
 * the message and reads back as null.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetDefaultViewTypeResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetDefaultViewTypeResult;

        public GetDefaultViewTypeResponseBody()
        {
        }

        public GetDefaultViewTypeResponseBody(string GetDefaultViewTypeResult)
        {
            this.GetDefaultViewTypeResult = GetDefaultViewTypeResult;
        }
    }
}
