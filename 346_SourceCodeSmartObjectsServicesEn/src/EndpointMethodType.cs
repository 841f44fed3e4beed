namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
	/// <summary>
	/// A method is either a call on the endpoint or a serialization helper.
	/// </summary>
	public enum EndpointMethodType
	{
		Method,
		Serialization,
	}
}
