namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
	/// <summary>
	/// A method is a call on the endpoint, a serialization helper, or a call open to every caller.
	/// </summary>
	public enum EndpointMethodType
	{
		Method,
		Serialization,
		Everyone,
	}
}
