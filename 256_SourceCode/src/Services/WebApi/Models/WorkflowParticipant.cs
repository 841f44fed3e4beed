/*
 * Participant model serialized under the worklist item namespace, with equality and hashing both
 * keyed on the user's Fqn so hash-based collections treat two participants with the same Fqn as
 * one.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.Services.WebApi.Models
{
    /// <summary>A participant of a task's workflow; equal when they name the same user.</summary>
    [XmlRoot(ElementName = "WorkflowParticipant", Namespace = Namespaces.WorklistItem)]
    [DataContract(Name = "WorkflowParticipant", Namespace = Namespaces.WorklistItem)]
    public class WorkflowParticipant
    {
        [XmlElement(ElementName = "UserDetail", Namespace = Namespaces.Identity), DataMember(Name = "User")]
        public User UserDetail { get; set; }

        public override bool Equals(object obj)
        {
            // Ordinal, case-sensitive comparison; two participants with no user or no Fqn are
            // equal to each other.
            return obj is WorkflowParticipant other && string.Equals(UserDetail?.Fqn, other.UserDetail?.Fqn);
        }

        public override int GetHashCode()
        {
            // A null Fqn hashes to 0, consistent with Equals treating null Fqns as equal.
            return UserDetail?.Fqn?.GetHashCode() ?? 0;
        }
    }

    [XmlRoot(ElementName = "WorkflowParticipantCollection", Namespace = Namespaces.WorklistItem)]
    [CollectionDataContract(Name = "WorkflowParticipantCollection", ItemName = "WorkflowParticipant", Namespace = Namespaces.WorklistItem)]
    public class WorkflowParticipantCollection : Collection<WorkflowParticipant>
    {
    }
}
