namespace SourceCode.Configuration
{
	/// <summary>
	/// The kind of licensed component a configuration name belongs to; it picks the license
	/// check that runs before the component is created.
	/// </summary>
	public enum LicensedComponentType
	{
		None,
		Nothing,
		Basic,
		Design,
		DirectoryDesigner,
		Integration,
		Other,
		Plugin,
		PropertyWizard,
		Run,
		Server,
		Wizard
	}
}
