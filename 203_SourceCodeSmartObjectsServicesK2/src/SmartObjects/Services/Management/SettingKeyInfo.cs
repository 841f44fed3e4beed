/*
 * Copies setting key descriptions from the management API type of the same name into this local
 * type, field by field. Required settings are marked by appending a space-padded asterisk to their
 * display name. The enumerable overloads convert lazily, one item per input. The ServiceConfigInfo
 * overload feeds that object's ConfigSettings into the sequence overload.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.Management
{
	public class SettingKeyInfo
	{
		public string DisplayName { get; set; }

		public bool IsRequired { get; set; }

		public bool IsProtectedField { get; set; }

		public bool HasProtectedValue { get; set; }

		public string Name { get; set; }

		public string Value { get; set; }

		public static SettingKeyInfo Convert(global::SourceCode.SmartObjects.Services.Management.SettingKeyInfo value)
		{
			var settingKeyInfo = new SettingKeyInfo()
			{
				DisplayName = value.DisplayName,
				IsRequired = value.IsRequired,
				IsProtectedField = value.IsProtectedField,
				HasProtectedValue = value.HasProtectedValue,
				Name = value.Name,
				Value = value.Value
			};
			// Example: a required setting shown as "Server" becomes "Server  *", with two spaces
			// before the asterisk; a null DisplayName becomes "  *".
			if (settingKeyInfo.IsRequired)
				settingKeyInfo.DisplayName += "  *";

			return settingKeyInfo;
		}

		public static IEnumerable<SettingKeyInfo> GetEnumerable(IEnumerable<global::SourceCode.SmartObjects.Services.Management.SettingKeyInfo> values)
		{
			foreach (var item in values.EmptyIfNull())
				yield return Convert(item);
		}

		public static IEnumerable<SettingKeyInfo> GetEnumerable(global::SourceCode.SmartObjects.Services.Management.ServiceConfigInfo serviceConfigInfo)
		{
			// A null serviceConfigInfo throws NullReferenceException here, because ConfigSettings
			// is read before anything else runs.
			return GetEnumerable(serviceConfigInfo.ConfigSettings);
		}
	}
}
