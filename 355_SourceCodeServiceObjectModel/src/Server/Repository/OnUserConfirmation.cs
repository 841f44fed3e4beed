namespace SourceCode.ServiceObjectModel.Server.Repository
{
	/// <summary>
	/// Returns whether the user confirmed the text shown.
	/// </summary>
	public delegate bool OnUserConfirmation(string Text);
}
