namespace SourceCode.Framework
{
	/// <summary>
	/// The development environments named by <see cref="K2LicensedEnvironmentAttribute"/>.
	/// </summary>
	public enum LicensedEnvironments
	{
		Unknown
	}
}
