using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
	/// <summary>
	/// User details: names, label, fully qualified name, email and manager, plus the groups and
	/// users this user manages.
	/// </summary>
	public interface IUser
	{
		string Description { get; }
		string DisplayName { get; }
		string Email { get; }
		string FQN { get; }
		GroupList ManagedGroups { get; }
		UserList ManagedUsers { get; }
		string Manager { get; }
		string Name { get; }
		string UserLabel { get; }
	}
}
