namespace SourceCode.Install.Package
{
	/// <summary>
	/// AddRemoveProgramsLevel says how many times the package must be included in the list of programs in the Add Remove Programs window.
	/// </summary>
	public enum AddRemoveProgramsLevel
	{
		/// <summary>
		/// Component will be include one time per component that is being installed.
		/// </summary>
		Component,
		/// <summary>
		/// None will not create an entry into Add Remove program.
		/// </summary>
		None,
	}
}
