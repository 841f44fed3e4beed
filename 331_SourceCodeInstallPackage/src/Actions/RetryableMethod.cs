using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// The work of a RetryableAction on one target; false or an exception asks for a retry.
	/// </summary>
	public delegate bool RetryableMethod(Target target);
}
