/*
 * Request body made of five action flags plus an optional period. Json.NET writes them in a fixed
 * order from CancelSync to Period.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using System;
	using Newtonsoft.Json;

	[JsonObject("SetEnvironmentProvidersRequest")]
	public struct SetEnvironmentProvidersRequest
	{
		private const string ElementName = "SetEnvironmentProvidersRequest";

		/// <summary>
		/// The setters are internal, so code outside this assembly can set the flags only through
		/// the constructor.
		/// </summary>
		[JsonProperty(Order = 0, PropertyName = "CancelSync")]
		public bool CancelSync { get; internal set; }
		[JsonProperty(Order = 1, PropertyName = "ClearWatermark")]
		public bool ClearWatermark { get; internal set; }
		[JsonProperty(Order = 2, PropertyName = "DisableSchedule")]
		public bool DisableSchedule { get; internal set; }
		[JsonProperty(Order = 3, PropertyName = "EnableSchedule")]
		public bool EnableSchedule { get; internal set; }
		[JsonProperty(Order = 4, PropertyName = "StartSync")]
		public bool StartSync { get; internal set; }
		/// <summary>
		/// When the period is null, the Period key is left out of the JSON entirely. A value such
		/// as two hours is written as 02:00:00. The property is internal but is still serialized
		/// because of the attribute.
		/// </summary>
		[JsonProperty(Order = 5, PropertyName = "Period", NullValueHandling = NullValueHandling.Ignore)]
		internal TimeSpan? Period { get; private set; }

		public SetEnvironmentProvidersRequest(bool cancelSync, bool clearWatermark, bool disableSchedule, bool enableSchedule, bool startSync, TimeSpan? period)
		{
			CancelSync = cancelSync;
			ClearWatermark = clearWatermark;
			DisableSchedule = disableSchedule;
			EnableSchedule = enableSchedule;
			StartSync = startSync;
			Period = period;
		}
	}
}
