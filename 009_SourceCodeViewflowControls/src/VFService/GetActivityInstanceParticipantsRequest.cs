/*
 * Wraps the GetActivityInstanceParticipants request body as the SOAP message for that operation.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    /// <summary>
    /// The message is unwrapped, so the GetActivityInstanceParticipants element sits directly in
    /// the SOAP body.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetActivityInstanceParticipantsRequest
    {
        [MessageBodyMember(Name = "GetActivityInstanceParticipants", Namespace = "http://tempuri.org/", Order = 0)]
        public GetActivityInstanceParticipantsRequestBody Body;

        /// <summary>
        /// Body stays null until it is assigned.
        /// </summary>
        public GetActivityInstanceParticipantsRequest()
        {
        }

        public GetActivityInstanceParticipantsRequest(GetActivityInstanceParticipantsRequestBody Body)
        {
            this.Body = Body;
        }
    }
}
