/*
 * Holds a single advanced-mode preference in a shared instance and persists it under the current
 * user's registry hive. Load changes the setting only when the value exists, so an absent value
 * keeps the current one. Save writes it as 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using Microsoft.Win32;
using SourceCode.Management.SnapIns.Controls;

namespace SourceCode.Management.SnapIns.K2Management.Preferences
{
	public sealed class PreferencesContainer
	{
		private bool _advancedMode;

		public PreferencesContainer()
		{
		}

		/// <summary>
		/// These attributes supply the category, label and help text that property grids display.
		/// </summary>
		[Category("Settings")]
		[DisplayName("Enable Advanced Mode")]
		[Description("Enable Advanced Mode for more advanced control over Package and Deployment functionality")]
		public bool AdvancedMode
		{
			get { return _advancedMode; }
			set { _advancedMode = value; }
		}

		#region Singleton pattern and Static Methods

		#region Private Consts
		private const string RegPath = @"Software\SourceCode Technology Holdings, Inc.\K2\Management";
		#endregion

		/// <summary>
		/// Gets the instance of the Preferences.
		/// </summary>
		public static readonly PreferencesContainer Instance = new PreferencesContainer();

		/// <summary>
		/// Loads this instance.
		/// </summary>
		public void Load()
		{
			// CreateSubKey opens a key or creates it, so even Load leaves the key chain in the
			// registry. The Management key is created under the company key.
			using (RegistryKey software = Registry.CurrentUser.CreateSubKey("Software"))
			using (RegistryKey companyString = software.CreateSubKey("SourceCode Technology Holdings, Inc."))
			using (RegistryKey k2String = companyString.CreateSubKey("K2"))
			using (RegistryKey mgmtString = companyString.CreateSubKey("Management"))
			{
				// The name lookup ignores case, matching how the registry treats value names.
				var valueSet = new HashSet<string>(mgmtString.GetValueNames(), StringComparer.OrdinalIgnoreCase);

				// The stored value is read as an integer, and any nonzero number means enabled.
				if (valueSet.Contains("AdvancedMode"))
					AdvancedMode = (int)mgmtString.GetValue("AdvancedMode", 0) != 0;
			}
		}

		/// <summary>
		/// Saves this instance.
		/// </summary>
		public void Save()
		{
			using (RegistryKey software = Registry.CurrentUser.CreateSubKey("Software"))
			using (RegistryKey companyString = software.CreateSubKey("SourceCode Technology Holdings, Inc."))
			using (RegistryKey k2String = companyString.CreateSubKey("K2"))
			using (RegistryKey mgmtString = companyString.CreateSubKey("Management"))
			{
				// Stored as an integer 1 or 0, which the nonzero test in Load reads back.
				mgmtString.SetValue("AdvancedMode", AdvancedMode ? 1 : 0);
			}
		}

		#endregion

	}
}
