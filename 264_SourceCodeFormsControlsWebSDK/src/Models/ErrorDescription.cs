namespace SourceCode.Forms.Controls.Web.SDK.Models
{
	/// <summary>
	/// The error that stopped an install.
	/// </summary>
	public class ErrorDescription
	{
		public ErrorDescription(string message, string detail)
		{
			Message = message;
			Detail = detail;
		}

		public string Message { get; private set; }

		public string Detail { get; private set; }
	}
}
