/*
 * Holds one validation outcome. For example, ToString yields "ID:Width - InvalidWidth - Error".
 */
namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors
{
	public class ValidationResult
	{
		public string ID { get; set; }
		public string Message { get; set; }
		public ValidationType Type { get; set; }

		public override string ToString()
		{
			return string.Format("ID:{0} - {1} - {2}", this.ID, this.Message, this.Type);
		}
	}
}
