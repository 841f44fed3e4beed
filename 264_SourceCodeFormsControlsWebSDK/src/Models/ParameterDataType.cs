/*
 * The data types a method parameter can take: text, boolean, date-time or number.
 */
namespace SourceCode.Forms.Controls.Web.SDK.Models
{
	public enum ParameterDataType
	{
		Text,
		Boolean,
		DateTime,
		Number
	}
}
