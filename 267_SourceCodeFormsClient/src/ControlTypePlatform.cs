/*
 * Lists the two platforms a control type can use, with fixed numeric values.
 */
namespace SourceCode.Forms.Client
{
	public enum ControlTypePlatform
	{
		ASPNET = 0,
		CustomControl = 1
	}
}
