using System;
using System.Collections.Generic;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	public static class Features
	{
		public const string GetFeatureStatusMethodResultPropName = "k2_Int_Result";
		public const string ServerSideRuleExecution = "SSREEnabled";
		public const string SmartBoxPropertyEncryption = "SmartBoxPropertyEncryption";
		public const string SmartFormsAnonymousErrorHandling = "SmartForms.AnonymousErrorHandling";
		public const string StyleProfileEnabled = "styleProfileEnabled";
		public const string SystemTranslationFeature = "RuntimeSystemLocalization";
		public const string UserTranslationFeature = "RuntimeUserLocalization";
		public const string DesignerTranslationsFeature = "DesignerTranslations";

		private static volatile bool _featuresloaded = false;
		private static readonly object _syncFeatures = new object();
		private static readonly object _bindConfig = new object();
		private static IConfigurationManager _configurationManager;
		/// <summary>
		/// The case-insensitive comparer means "ssreenabled" and "SSREEnabled" match the same
		/// entry.
		/// </summary>
		private static HashSet<string> _enabledFeatures { get; set; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

		public static bool IsLoaded()
		{
			return _featuresloaded;
		}

		/// <summary>
		/// Bind is used to explicity bind to an IConfigurationManger interface. Normally this is not used, and the Server Hosting
		/// 'Get providers' is responsible for this operation. This method can be used on occasion where there is a need to explicity
		/// bind to another instance such as a Client hosted connection. 
		/// It can be called multiple times, but the first binding will be the one used.
		/// </summary>
		public static void Bind(IConfigurationManager configurationManager)
		{
			if (configurationManager != null)
			{
				// Checking outside the lock skips locking once bound; the inner checks repeat it
				// under the lock so only the first binding is kept.
				if (_configurationManager == null)
				{
					lock (_bindConfig)
					{
						if (configurationManager != null)
						{
							if (_configurationManager == null)
							{
								_configurationManager = configurationManager;
							}
						}
					}
				}
			}
		}

		public static void EnsureFeatures()
		{
			if (!_featuresloaded)
			{
				lock (_syncFeatures)
				{
					if (!_featuresloaded)
					{
						// Building a fresh set matters on a refresh, so features switched off since the
						// last load drop out of the set.
						var features = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

						// specify all features to check here
						if (_configurationManager.GetFeatureStatus(SmartBoxPropertyEncryption))
							features.Add(SmartBoxPropertyEncryption);

						if (_configurationManager.GetFeatureStatus(GetFeatureStatusMethodResultPropName))
							features.Add(GetFeatureStatusMethodResultPropName);

						if (_configurationManager.GetFeatureStatus(ServerSideRuleExecution))
							features.Add(ServerSideRuleExecution);

						if (_configurationManager.GetFeatureStatus(StyleProfileEnabled))
							features.Add(StyleProfileEnabled);

						if (_configurationManager.GetFeatureStatus(SmartFormsAnonymousErrorHandling))
							features.Add(SmartFormsAnonymousErrorHandling);

						if (_configurationManager.GetFeatureStatus(UserTranslationFeature))
							features.Add(UserTranslationFeature);

						if (_configurationManager.GetFeatureStatus(SystemTranslationFeature))
							features.Add(SystemTranslationFeature);

						if (_configurationManager.GetFeatureStatus(DesignerTranslationsFeature))
							features.Add(DesignerTranslationsFeature);

						_enabledFeatures = features;
						_featuresloaded = true;
					}
				}
			}
		}

		public static bool FeatureEnabled(string featureName)
		{
			// Loading is lazy and happens once per process until RefreshCache is called. Bind must
			// have supplied a configuration manager before the first call, because the load
			// dereferences it without a null check.
			EnsureFeatures();
			return _enabledFeatures.Contains(featureName);
		}

		public static bool SystemTranslationEnabled()
		{
			return FeatureEnabled(SystemTranslationFeature);
		}

		public static bool UserTranslationEnabled()
		{
			return FeatureEnabled(UserTranslationFeature);
		}

		public static void Save(ArchiveX ax)
		{
			// Reloads before writing, so the archive matches the server's current configuration
			// rather than an earlier cached set.
			RefreshCache();

			// The count goes first so a reader knows how many strings follow; an empty set writes
			// just 0.
			ax.AddInt32(_enabledFeatures.Count);
			foreach (string k in _enabledFeatures)
			{
				ax.AddString(k);
			}
		}

		public static void RefreshCache()
		{
			lock (_syncFeatures)
			{
				// The lock is re-entrant for the same thread, so EnsureFeatures can take it again
				// here; clearing the flag forces a full reload from configuration.
				_featuresloaded = false;
				EnsureFeatures();
			}
		}
	}
}
