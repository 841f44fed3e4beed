using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Config
{
	/// <summary>
	/// Settings stored as key and value rows of RepositoryConfig under one id. Derived classes read
	/// their keys in SetProperties and write them back in SetEntities.
	/// </summary>
	internal abstract class DatabaseConfig
	{
		internal const string CommandTimeoutSecondsKey = "CommandTimeoutSeconds";

		internal Guid Id { get; }

		public int CommandTimeoutSeconds { get; set; } = 30;

		protected DatabaseConfig(Guid id)
		{
			Id = id;
		}

		/// <summary>
		/// Reads the stored settings over a connection of its own.
		/// </summary>
		protected DatabaseConfig(Guid id, string connectionString) : this(id)
		{
			using (var context = new SyncEngineContext(connectionString))
			{
				GetConfigSettings(context);
			}
		}

		protected DatabaseConfig(Guid id, SyncEngineContext context) : this(id)
		{
			GetConfigSettings(context);
		}

		/// <summary>
		/// Loads the stored values of this id; keys with no row take their defaults.
		/// </summary>
		internal void GetConfigSettings(SyncEngineContext context)
		{
			var settings = context.RepositoryConfigEntries.AsEnumerable()
				.Where(entry => entry.Id.Equals(Id))
				.ToDictionary(entry => entry.ConfigKey, entry => entry.ConfigValue, StringComparer.OrdinalIgnoreCase);
			SetProperties(settings);
		}

		/// <summary>
		/// Adds or updates a row for every setting; the caller saves the context.
		/// </summary>
		internal void SetConfigSettings(SyncEngineContext context)
		{
			var entries = context.RepositoryConfigEntries.Where(entry => entry.Id.Equals(Id)).ToList();
			var settings = entries.ToDictionary(entry => entry.ConfigKey, entry => entry.ConfigValue, StringComparer.OrdinalIgnoreCase);
			SetEntities(settings);

			foreach (var setting in settings)
			{
				var entry = entries.FirstOrDefault(e => string.Equals(e.ConfigKey, setting.Key, StringComparison.OrdinalIgnoreCase));
				if (entry == null)
				{
					context.RepositoryConfigEntries.Add(new RepositoryConfig { Id = Id, ConfigKey = setting.Key, ConfigValue = setting.Value ?? string.Empty });
				}
				else
				{
					entry.ConfigValue = setting.Value ?? string.Empty;
				}
			}
		}

		protected virtual void SetProperties(IDictionary<string, string> configSettings)
		{
			CommandTimeoutSeconds = int.Parse(GetValueOrDefault(configSettings, CommandTimeoutSecondsKey, "30"));
		}

		protected virtual void SetEntities(IDictionary<string, string> configSettings)
		{
			configSettings[CommandTimeoutSecondsKey] = CommandTimeoutSeconds.ToString();
		}

		protected static string GetValueOrDefault(IDictionary<string, string> configSettings, string key, string defaultValue)
		{
			return configSettings != null && configSettings.TryGetValue(key, out string value) && !string.IsNullOrWhiteSpace(value) ? value : defaultValue;
		}
	}
}
