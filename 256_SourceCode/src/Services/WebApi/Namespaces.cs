namespace SourceCode.Services.WebApi
{
	/// <summary>
	/// The XML namespaces the REST models serialize under, one per schema, taken from <see cref="Uris"/>.
	/// </summary>
	public static class Namespaces
	{
		public const string WorklistItem = Uris.WorklistItemUri;
		public const string Identity = Uris.IdentityUri;
		public const string Process = Uris.ProcessUri;
		public const string Security = Uris.SecurityUri;
		public const string Version = Uris.VersionUri;
		public const string Setting = Uris.SettingUri;
		public const string Features = Uris.FeaturesUri;
		public const string Workspace = Uris.WorkspaceUri;
	}
}
