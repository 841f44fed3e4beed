namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// What a visit of a form or view definition does: collect its references, build the items a
	/// reference resolves to, or one of the design passes the control analyzers tell apart.
	/// </summary>
	public enum VisitorMode
	{
		None,
		GetReferences,
		ResolveReferences,
		Annotate,
		CleanupReferences,
		Configure,
		DesignReference,
		DesignTime
	}
}
