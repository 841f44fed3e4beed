namespace SourceCode.ServiceObjectModel.Server.Runtime.Classes
{
	/// <summary>
	/// The shape of a parameter or property of a service object: a flat value, a structure,
	/// a table, or a collection of them.
	/// </summary>
	public enum ServiceObjectModelTypes
	{
		Flat = 0,
		Structure = 1,
		Table = 2,
		TableStructure = 3,
		Collection = 4,
		Parameter = 5
	}
}
