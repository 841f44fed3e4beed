/*
 * Holds the string answer of GetActivityInstanceData as read from the reply.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetActivityInstanceDataResponseBody
    {
        /// <summary>
        /// A null result is not written, and a reply without this element leaves the field null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetActivityInstanceDataResult;

        public GetActivityInstanceDataResponseBody()
        {
        }

        public GetActivityInstanceDataResponseBody(string GetActivityInstanceDataResult)
        {
            this.GetActivityInstanceDataResult = GetActivityInstanceDataResult;
        }
    }
}
