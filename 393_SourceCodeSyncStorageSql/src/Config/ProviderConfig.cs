/*
 * Holds sync provider tuning settings on top of the database config and converts them between a
 * string dictionary and typed properties. SetProperties reads each key, falls back to the same
 * defaults as the property initializers, and parses the value; SetEntities writes the current
 * values back as strings under the same keys. Both call the base method first, so database
 * settings are handled before these.
 */
using System;
using System.Collections.Generic;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Config
{
	/// <summary>
	/// This class will hold config info
	/// </summary>
	internal class ProviderConfig : DatabaseConfig, ISyncProviderConfig
	{
		/// <summary>
		/// SetProperties and SetEntities both use these key names, so renaming one changes the read
		/// side and the write side together.
		/// </summary>
		internal const string SyncBatchSizeKey = "SyncBatchSize";

		internal const string SyncProviderSlotsKey = "SyncProviderSlots";

		internal const string SyncProviderInstructionPageSizeKey = "SyncProviderInstructionPageSize";

		internal const string SyncProviderInstanceDefaultIntervalMinutesKey = "SyncProviderInstanceDefaultIntervalMinutes";

		internal const string SyncProviderUseMSGraphProviderTypeKey = "SyncProviderUseMSGraphProviderType";

		internal const bool SyncProviderUseMSGraphProviderTypeDefaultValue = false;

		/// <summary>
		/// Known identifier of this config
		/// </summary>
		internal static readonly Guid ConfigGuid = new Guid("bb31888e-7115-4ee0-895e-5a0e89336a2f");

		public bool SyncProviderUseMSGraphProviderType { get; set; }

		/// <summary>
		/// Base Constructor
		/// </summary>
		internal ProviderConfig() : base(ConfigGuid)
		{
		}

		/// <summary>
		/// Constructor with Connection String
		/// </summary>
		/// <param name="connectionString">Db connection string</param>
		internal ProviderConfig(string connectionString) : base(ConfigGuid, connectionString)
		{
		}

		/// <summary>
		/// Constructor with SyncEngineContext
		/// </summary>
		/// <param name="context"></param>
		internal ProviderConfig(SyncEngineContext context) : base(ConfigGuid, context)
		{
		}

		/// <summary>
		/// This initializer default matches the "1000" fallback in SetProperties; change both
		/// together, or a new object and a loaded one that lacks the key will disagree.
		/// </summary>
		public int SyncBatchSize { get; set; } = 1000;

		public int SyncProviderSlots { get; set; } = 2;

		public int SyncProviderInstructionPageSize { get; set; } = 500;

		public int SyncProviderInstanceDefaultIntervalMinutes { get; set; } = 15;

		protected override void SetProperties(IDictionary<string, string> configSettings)
		{
			base.SetProperties(configSettings);

			// int.Parse throws FormatException on a non-numeric stored value such as "abc". A
			// missing key yields "1000", which parses to 1000. Zero or negative values pass
			// through unchecked.
			SyncBatchSize = int.Parse(GetValueOrDefault(configSettings, SyncBatchSizeKey, "1000"));
			SyncProviderSlots = int.Parse(GetValueOrDefault(configSettings, SyncProviderSlotsKey, "2"));
			SyncProviderInstructionPageSize = int.Parse(GetValueOrDefault(configSettings, SyncProviderInstructionPageSizeKey, "500"));
			SyncProviderInstanceDefaultIntervalMinutes = int.Parse(GetValueOrDefault(configSettings, SyncProviderInstanceDefaultIntervalMinutesKey, "15"));
			// The fallback is false.ToString(), which is "False", and bool.Parse accepts it
			// case-insensitively. SetEntities writes the same form, so the value round-trips.
			SyncProviderUseMSGraphProviderType = bool.Parse(GetValueOrDefault(configSettings, SyncProviderUseMSGraphProviderTypeKey, SyncProviderUseMSGraphProviderTypeDefaultValue.ToString()));
		}

		protected override void SetEntities(IDictionary<string, string> configSettings)
		{
			base.SetEntities(configSettings);

			// The indexer adds a missing key or overwrites an existing one, so saving twice never
			// duplicates entries.
			configSettings[SyncBatchSizeKey] = SyncBatchSize.ToString();
			configSettings[SyncProviderSlotsKey] = SyncProviderSlots.ToString();
			configSettings[SyncProviderInstructionPageSizeKey] = SyncProviderInstructionPageSize.ToString();
			configSettings[SyncProviderInstanceDefaultIntervalMinutesKey] = SyncProviderInstanceDefaultIntervalMinutes.ToString();
			configSettings[SyncProviderUseMSGraphProviderTypeKey] = SyncProviderUseMSGraphProviderType.ToString();
		}
	}
}
