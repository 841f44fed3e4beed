/*
 * A mutable participant record that ties a user's names, email, fqn and manager to a process
 * instance id.
 */
namespace SourceCode.Client.Participants
{
    public interface IWorkflowParticipant
    {
        int InstanceId { get; set; }

        string DisplayName { get; set; }

        string Email { get; set; }

        string Fqn { get; set; }

        string Manager { get; set; }

        string Username { get; set; }

    }
}
