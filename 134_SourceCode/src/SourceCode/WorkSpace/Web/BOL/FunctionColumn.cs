/*
 * Column kinds: none, check or radio; numbering starts at one.
 */
namespace SourceCode.WorkSpace.Web.BOL
{
	/// <summary>
	/// Function Column hold the column that need to be read and it's propertie
	/// </summary>
	public enum FunctionColumn
	{
		None = 1,
		Check,
		Radio
	}
}
