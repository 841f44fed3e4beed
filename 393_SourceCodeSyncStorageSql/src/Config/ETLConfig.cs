/*
 * Turns the ETL's key/value settings into typed properties and writes its progress back. The
 * DatabaseConfig base calls SetProperties to load the settings and SetEntities to save them. Each
 * property's initializer matches the default passed in SetProperties, so a new instance and one
 * loaded from settings without those keys agree. The two rowversion watermarks are the only values
 * that travel both ways.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SourceCode.Sync.Storage.Sql.Config
{
	/// <summary>
	/// Settings of the identity ETL: its interval, batch sizes, database load limits and the
	/// rowversion watermarks it has reached, kept base64 encoded.
	/// </summary>
	internal class ETLConfig : DatabaseConfig
	{
		/// <summary>
		/// These strings are the keys in the settings dictionary, used for both reading and
		/// writing.
		/// </summary>
		internal const string IntervalSecondsKey = "IntervalSeconds";
		internal const string IdentityStateKey = "IdentityState";
		internal const string MembershipStateKey = "MembershipState";
		internal const string IdentityBatchSizeKey = "IdentityBatchSize";
		internal const string MembershipBatchSizeKey = "MembershipBatchSize";
		internal const string EnableAuditKey = "EnableAudit";
		internal const string DTULimitPercentageKey = "DTULimitPercentage";
		internal const string DTUBackOffIntervalSecondsKey = "DTUBackOffIntervalSeconds";
		internal const string IncludeManagerLabelForAadKey = "IncludeManagerLabelForAad";
		internal const string LegacyPropertyBehaviorKey = "LegacyPropertyBehavior";

		internal ETLConfig(Guid id, string connectionString) : base(id, connectionString)
		{
		}

		internal ETLConfig(Guid id, SyncEngineContext context) : base(id, context)
		{
		}

		public int IntervalSeconds { get; set; } = 60;

		public byte[] IdentityState { get; set; }

		public byte[] MembershipState { get; set; }

		public int IdentityBatchSize { get; set; } = 1000;

		public int MembershipBatchSize { get; set; } = 1000;

		public bool EnableAudit { get; set; }

		public decimal DTULimitPercentage { get; set; } = 95;

		public int DTUBackOffIntervalSeconds { get; set; } = 30;

		public bool IncludeManagerLabelForAad { get; set; }

		/// <summary>
		/// Providers, by name, whose identities keep their own Name property; null when none.
		/// </summary>
		public IEnumerable<string> LegacyPropertyBehavior { get; set; }

		protected override void SetProperties(IDictionary<string, string> configSettings)
		{
			// The base class reads its own settings first; these lines then fill in the
			// ETL-specific ones.
			base.SetProperties(configSettings);

			// int.Parse uses the current culture and throws FormatException on a non-integer
			// value, which stops the load.
			IntervalSeconds = int.Parse(GetValueOrDefault(configSettings, IntervalSecondsKey, "60"));
			// A missing watermark stays null instead of becoming an empty array, and SetEntities
			// relies on that to skip writing it.
			IdentityState = FromBase64(GetValueOrDefault(configSettings, IdentityStateKey, null));
			MembershipState = FromBase64(GetValueOrDefault(configSettings, MembershipStateKey, null));
			IdentityBatchSize = int.Parse(GetValueOrDefault(configSettings, IdentityBatchSizeKey, "1000"));
			MembershipBatchSize = int.Parse(GetValueOrDefault(configSettings, MembershipBatchSizeKey, "1000"));
			// bool.Parse accepts "True" or "false" in any letter case but throws on "1" or "yes".
			EnableAudit = bool.Parse(GetValueOrDefault(configSettings, EnableAuditKey, bool.FalseString));
			// This is the only parse given the invariant culture, so "92.5" reads as 92.5 whatever
			// the machine's locale.
			DTULimitPercentage = decimal.Parse(GetValueOrDefault(configSettings, DTULimitPercentageKey, "95"), CultureInfo.InvariantCulture);
			DTUBackOffIntervalSeconds = int.Parse(GetValueOrDefault(configSettings, DTUBackOffIntervalSecondsKey, "30"));
			IncludeManagerLabelForAad = bool.Parse(GetValueOrDefault(configSettings, IncludeManagerLabelForAadKey, bool.FalseString));
			var legacy = GetValueOrDefault(configSettings, LegacyPropertyBehaviorKey, null);
			// Splits on commas and semicolons and trims each name. "SPO; Aad,,X" gives SPO, Aad
			// and X. A missing key leaves the property null rather than an empty list.
			LegacyPropertyBehavior = legacy?.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim()).ToList();
		}

		/// <summary>
		/// Only the watermarks are written back; the other settings are managed in the database.
		/// </summary>
		protected override void SetEntities(IDictionary<string, string> configSettings)
		{
			// A null watermark writes nothing, so whatever value is already stored for that key is
			// kept.
			if (IdentityState != null)
			{
				configSettings[IdentityStateKey] = Convert.ToBase64String(IdentityState);
			}

			if (MembershipState != null)
			{
				configSettings[MembershipStateKey] = Convert.ToBase64String(MembershipState);
			}
		}

		/// <summary>
		/// Throws FormatException when the stored text is not valid base64.
		/// </summary>
		private static byte[] FromBase64(string value) => value == null ? null : Convert.FromBase64String(value);
	}
}
