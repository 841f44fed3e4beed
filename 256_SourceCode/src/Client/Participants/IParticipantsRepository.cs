/*
 * Returns the workflow participants for one process instance or for several at once. Each
 * participant carries its own InstanceId, so the flat results of the multi-instance form can be
 * grouped back by instance.
 */
namespace SourceCode.Client.Participants
{
    /// <summary>
    /// Gets the list of participants for a process instance.
    /// This uses a range of APIs and stored procedures to get the participants from the db.
    /// <remarks>The order that participants are returned is not defined. You could implement this as a sequence, but don't rely on that.</remarks>
    /// </summary>
    public interface IParticipantsRepository
    {
        System.Collections.Generic.IEnumerable<IWorkflowParticipant> GetParticipants(int instanceId);

        /// <summary>
        /// Takes several instance ids in one call and yields a single flat sequence, not one group
        /// per id.
        /// </summary>
        System.Collections.Generic.IEnumerable<IWorkflowParticipant> GetParticipants(System.Collections.Generic.List<int> instanceId);
    }
}
