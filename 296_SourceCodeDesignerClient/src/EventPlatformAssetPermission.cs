namespace SourceCode.Designer.Client
{
	/// <summary>
	/// What the designer server's CheckKprx answers about saving a process compiled outside the designer: it may be
	/// saved, only read (the existing one is kept), or not created at all.
	/// </summary>
	public static class EventPlatformAssetPermission
	{
		public const int Allowed = 0;
		public const int ReadOnly = 1;
		public const int CreateDenied = 2;
	}
}
