namespace SourceCode.ProjectSystem
{
	/// <summary>
	/// The MSBuild item types a project file is kept under; each name is the item type.
	/// </summary>
	public enum FileTypes
	{
		Content,
		Compile,
		Resource,
		EmbeddedResource,
		None,
		File,
		DependentUpon
	}
}
