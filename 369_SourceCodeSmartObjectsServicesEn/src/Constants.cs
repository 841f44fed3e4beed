namespace SourceCode.SmartObjects.Services.Endpoints.WebService
{
	public static class Constants
	{
		/// <summary>
		/// A static constant defining the service folder which defines the SOAP types
		/// </summary>
		public const string SoapProtocolTypesFolder = "SoapProtocolTypesFolder";

		public const string BrokerName = "WebServiceBroker";
	}
}
