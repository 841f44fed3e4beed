using System;
using System.Configuration;
using System.Reflection;

namespace SQLUM
{
	/// <summary>
	/// The trace settings of the user manager: the appSettings of SQLUM.dll.config beside the
	/// assembly, else those of the program that loaded it.
	/// </summary>
	internal class ConfigSettings
	{
		KeyValueConfigurationCollection ownSettings;

		public ConfigSettings()
		{
			try
			{
				ownSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings;
			}
			catch (ConfigurationErrorsException)
			{
				ownSettings = null;
			}
		}

		/// <summary>
		/// Null when neither configuration holds the key.
		/// </summary>
		public string GetSetting(string key)
		{
			if (ownSettings != null && ownSettings[key] != null)
				return ownSettings[key].Value;
			return ConfigurationManager.AppSettings[key];
		}
	}
}
