/*
 * Json.NET model for one listed provider configuration: its name, type, sync period and whether
 * its schedule is enabled.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using System;
	using Newtonsoft.Json;

	[JsonObject("ProviderConfigResponse")]
	public sealed class ListProviderConfigurationResponse
	{
		private const string ElementName = "ProviderConfigResponse";

		[JsonProperty(Order = 1, PropertyName = "ProviderName")]
		public string ProviderName { get; set; }

		[JsonProperty(Order = 2, PropertyName = "ProviderType")]
		public string ProviderType { get; set; }

		/// <summary>
		/// This is written as TimeSpan text, so ninety minutes becomes 01:30:00.
		/// </summary>
		[JsonProperty(Order = 3, PropertyName = "Period")]
		public TimeSpan Period { get; set; }

		[JsonProperty(Order = 4, PropertyName = "ScheduleEnabled")]
		public bool ScheduleEnabled { get; set; }

		public ListProviderConfigurationResponse()
		{

		}

		/// <summary>
		/// This constructor is public, unlike the internal ones on the sibling responses, so code
		/// outside the assembly can build filled instances.
		/// </summary>
		public ListProviderConfigurationResponse(string providerName, string providerType, TimeSpan period, bool scheduleEnabled)
		{
			ProviderName = providerName;
			ProviderType = providerType;
			Period = period;
			ScheduleEnabled = scheduleEnabled;
		}
	}
}
