/*
 * Holds the string answer of GetActivityInstanceParticipants as read from the reply.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetActivityInstanceParticipantsResponseBody
    {
        /// <summary>
        /// A null result is not written, and a reply lacking this element leaves the field null, so
        /// readers must allow for null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetActivityInstanceParticipantsResult;

        public GetActivityInstanceParticipantsResponseBody()
        {
        }

        public GetActivityInstanceParticipantsResponseBody(string GetActivityInstanceParticipantsResult)
        {
            this.GetActivityInstanceParticipantsResult = GetActivityInstanceParticipantsResult;
        }
    }
}
