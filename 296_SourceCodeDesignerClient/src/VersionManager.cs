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
		/// The model versions the upgrades step through; a step is named by its number or by what it brought.
		/// </summary>
		public enum Version
		{
			V1 = 1,
			V4 = 4,
			Version5 = 5,
			Version6 = 6,
			Seven = 7,
			Eight = 8,
			V8 = 8,
			V9 = 9,
			Version10 = 10,
			SmartObjectEventBuilderPublishParamsUpgraded = 10,
			Version11 = 11,
			ViewMigrationAndImprovement = 11,
			V13 = 13,
			V14 = 14
		}

		/// <summary>
		/// The version the designer saves its processes under.
		/// </summary>
		public static int GetCurrentVersion()
		{
			return CurrentVersion;
		}
	}
}
