namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represent the various ways a form can be generated/defined.
	/// </summary>
	public enum CreationMethod { Unknown, Generated, UserModified }
}
