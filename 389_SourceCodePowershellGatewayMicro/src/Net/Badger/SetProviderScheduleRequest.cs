/*
 * Internal request body with a single TimeSpan period.
 */
namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
	using System;
	using Newtonsoft.Json;

	[JsonObject("SetProviderScheduleRequest")]
	internal struct SetProviderScheduleRequest
	{
		private const string ElementName = "SetProviderScheduleRequest";

		/// <summary>
		/// With only one property, Order has no effect. The period is written as TimeSpan text.
		/// </summary>
		[JsonProperty(Order = 1, PropertyName = "Period")]
		internal TimeSpan Period { get; private set; }

		internal SetProviderScheduleRequest(TimeSpan period) : this()
		{
			Period = period;
		}
	}
}
