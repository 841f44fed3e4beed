namespace SourceCode.Forms.Runtime.Eventing
{
	/// <remarks />
    public enum RenderMode
	{
		/// <remarks />
		Normal,
		/// <remarks />
        Offline
	}
}
