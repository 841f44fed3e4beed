/*
 * Data contract carrying the GetActivityInstanceParticipants arguments: the process and activity
 * instance IDs, the view type and the server, serialized in the Order given.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://tempuri.org/")]
    public class GetActivityInstanceParticipantsRequestBody
    {
        [DataMember(Order = 0)]
        public int procInstID;

        [DataMember(Order = 1)]
        public int actInstID;

        /// <summary>
        /// With EmitDefaultValue false, a null viewType or server is left out of the message; the
        /// two IDs are always written, 0 included.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string viewType;

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string server;

        public GetActivityInstanceParticipantsRequestBody()
        {
        }

        public GetActivityInstanceParticipantsRequestBody(int procInstID, int actInstID, string viewType, string server)
        {
            this.procInstID = procInstID;
            this.actInstID = actInstID;
            this.viewType = viewType;
            this.server = server;
        }
    }
}
