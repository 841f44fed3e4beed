/*
 * Message contract for the GetActivityInstanceParticipants reply; with IsWrapped false, Body alone
 * is read from the SOAP body under the element name set on its attribute.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class GetActivityInstanceParticipantsResponse
    {
        [MessageBodyMember(Name = "GetActivityInstanceParticipantsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetActivityInstanceParticipantsResponseBody Body;

        public GetActivityInstanceParticipantsResponse()
        {
        }

        public GetActivityInstanceParticipantsResponse(GetActivityInstanceParticipantsResponseBody Body)
        {
            this.Body = Body;
        }
    }
}
