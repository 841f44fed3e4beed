namespace SourceCode.ServiceObjectModel.Server.Repository
{
	/// <summary>
	/// Asks the user of a remote client to confirm a step of the repository, such as replacing an
	/// uploaded template.
	/// </summary>
	public interface IConfirmationRecognizer
	{
		bool Confirm(string Text);
	}
}
