namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// The requests an IgnoreAntiXSRFTokenValidation attribute lets through: a query string parameter with its value and an
	/// HTTP method; an empty part matches any request.
	/// </summary>
	public class IgnoreItemCriteria
	{
		public IgnoreItemCriteria(string queryStringParameterName, string queryStringParameterValue, string httpMethod)
		{
			QueryStringParameterName = queryStringParameterName;
			QueryStringParameterValue = queryStringParameterValue;
			HttpMethod = httpMethod;
		}

		public string QueryStringParameterName { get; }

		public string QueryStringParameterValue { get; }

		public string HttpMethod { get; }
	}
}
