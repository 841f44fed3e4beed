namespace SourceCode.Framework.Data
{
	/// <summary>
	/// How a list value of runtime data is shaped or applied; None, the default, marks a single
	/// value.
	/// </summary>
	public enum ListType
	{
		None,
		List,
		Array,
		Collection,
		ICollection,
		IList,
		IDictionary,
		Table,
		Simple,
		Append,
		Replace,
		Select,
		IndividualItem,
		SingleValue,
		MultiValue,
		All,
		Unknown,
		LIST
	}
}
