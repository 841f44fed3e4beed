/*
 * Stores string settings in the appSettings section of a config file in a fixed folder under the
 * local application data directory. GetConfiguration opens that file as a mapped exe
 * configuration, and every read and save calls it again, so nothing is cached between calls. Saves
 * are serialized by a lock and replace any existing value, while reads take no lock.
 */
using System.Configuration;
using System.IO;
using System;

namespace SourceCode.Management.SnapIns.Common
{
	public static class DataStore
	{
		static readonly string _folderPath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "K2SnapIn_66F0ED40");

		private const string _fileName = "55DCEF.config";

		/// <summary>
		/// Gets the application setting.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public static string GetAppSetting(string key)
		{
			KeyValueConfigurationElement setting = GetConfiguration().AppSettings.Settings[key];

			// A key with no entry yields null, not an empty string.
			return setting == null ? null : setting.Value;
		}

		static object locker = new object();

		/// <summary>
		/// Saves the application setting.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public static void SaveAppSetting(string key, string value)
		{
			lock (locker)
			{
				System.Configuration.Configuration configuration = GetConfiguration();
				// Removing first means the save replaces any existing entry for the key rather
				// than adding beside it.
				configuration.AppSettings.Settings.Remove(key);
				configuration.AppSettings.Settings.Add(key, value);

				configuration.Save();
			}
		}

		static System.Configuration.Configuration GetConfiguration()
		{
			string configFilePath = Path.Combine(_folderPath, _fileName);
			var executableFileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
			return ConfigurationManager.OpenMappedExeConfiguration(executableFileMap, ConfigurationUserLevel.None);
		}
	}
}
