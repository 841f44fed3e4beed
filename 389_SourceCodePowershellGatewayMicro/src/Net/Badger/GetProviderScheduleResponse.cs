/*
 * Json.NET response model for a provider schedule: a period and whether the schedule is enabled.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using System;
	using Newtonsoft.Json;

	[JsonObject("GetProviderScheduleResponse")]
	public sealed class GetProviderScheduleResponse
	{
		private const string ElementName = "GetProviderScheduleResponse";

		/// <summary>
		/// Json.NET writes a TimeSpan as its constant-format text. For example, one day and two
		/// hours reads as 1.02:00:00.
		/// </summary>
		[JsonProperty(Order = 1, PropertyName = "Period")]
		public TimeSpan Period { get; set; }

		[JsonProperty(Order = 2, PropertyName = "ScheduleEnabled")]
		public bool IsScheduleEnabled { get; set; }

		public GetProviderScheduleResponse()
		{

		}

		internal GetProviderScheduleResponse(TimeSpan period, bool isScheduleEnabled) : this()
        {
            Period = period;
            IsScheduleEnabled = isScheduleEnabled;
        }
	}
}
