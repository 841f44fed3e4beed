/*
 * Holds the string answer of GetIPCDestinationProcInfo as read from the reply.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetIPCDestinationProcInfoResponseBody
    {
        /// <summary>
        /// A null result is not written, and a reply without this element leaves the field null, so
        /// readers must allow for null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetIPCDestinationProcInfoResult;

        public GetIPCDestinationProcInfoResponseBody()
        {
        }

        public GetIPCDestinationProcInfoResponseBody(string GetIPCDestinationProcInfoResult)
        {
            this.GetIPCDestinationProcInfoResult = GetIPCDestinationProcInfoResult;
        }
    }
}
