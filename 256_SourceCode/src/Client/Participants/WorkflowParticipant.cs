/*
 * Carries one user's contact and identity details tied to a process instance, as filled by the
 * participants repository.
 */
namespace SourceCode.Client.Participants
{
    public class WorkflowParticipant : IWorkflowParticipant
    {
        public int  InstanceId { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Fqn { get; set; }
        public string Manager { get; set; }
        public string Username { get; set; }
    }
}
