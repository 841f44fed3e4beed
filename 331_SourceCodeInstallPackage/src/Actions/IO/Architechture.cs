namespace SourceCode.Install.Package.Actions.IO
{
	/// <summary>
	/// Architechture specifies the architechture of the paths that can be specified as Source and Destination.
	/// </summary>
	public enum Architechture
	{
		/// <summary>
		/// MSIL Independent Architechture will not replace Program Files with Program Files (x86) while executing the action.
		/// </summary>
		MSIL,
		/// <summary>
		/// x86 This is a 32bit path and will always be changed to the 32 bit path regardless of operating system architecture.
		/// </summary>
		x86,
		/// <summary>
		/// x64 This is a 64bit path and will always be changed to the 64 bit path regardless of operating system architecture.
		/// </summary>
		x64,
	}
}
