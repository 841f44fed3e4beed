namespace SourceCode.Designer.Client
{
	/// <summary>
	/// The version of the designer's process model. A process saved by an older designer is upgraded step by step
	/// (the designer site's V1 to V14 upgrades) up to this one, and the designer saves its processes under it.
	/// </summary>
	public static class VersionManager
	{
		private const int CurrentVersion = 14;

		/// <summary>
		/// The version the designer saves its processes under.
		/// </summary>
		public static int GetCurrentVersion()
		{
			return CurrentVersion;
		}
	}
}
