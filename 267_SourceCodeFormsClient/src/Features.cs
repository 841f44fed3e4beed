using System;
using System.Collections.Generic;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// The forms features the server has enabled, loaded once through a client.
	/// </summary>
	public static class Features
	{
		public const string SystemTranslationFeature = "RuntimeSystemLocalization";
		public const string UserTranslationFeature = "RuntimeUserLocalization";
		public const string DesignerTranslationsFeature = "DesignerTranslations";

		private static readonly object _syncFeatures = new object();

		/// <summary>
		/// Set once the server call ends, even when it fails, so a failed call is never retried and leaves none enabled.
		/// </summary>
		private static bool _featuresLoaded;

		/// <summary>
		/// The names of the enabled features, compared without regard to case.
		/// </summary>
		public static HashSet<string> EnabledFeatures { get; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

		public static bool Initialized()
		{
			return _featuresLoaded;
		}

		/// <summary>
		/// Asks the server once for its enabled features: a count and then each name.
		/// </summary>
		public static void EnsureFeatures(FormsClient client)
		{
			if (_featuresLoaded)
				return;

			lock (_syncFeatures)
			{
				if (_featuresLoaded)
					return;

				try
				{
					var result = (byte[])client.DoSessionCall("GetFeaturesAx");
					if (result != null)
					{
						var ax = new ArchiveX(result);
						for (int count = ax.GetInt32(); count > 0; count--)
							EnabledFeatures.Add(ax.GetString());
					}
				}
				finally
				{
					_featuresLoaded = true;
				}
			}
		}

		/// <summary>
		/// Forgets the loaded features and asks the server again (the forms site calls this when the features change).
		/// </summary>
		public static void ClearCache(FormsClient client)
		{
			lock (_syncFeatures)
			{
				EnabledFeatures.Clear();
				_featuresLoaded = false;
			}

			EnsureFeatures(client);
		}

		public static bool FeatureEnabled(string feature)
		{
			return EnabledFeatures.Contains(feature);
		}

		public static bool SystemTranslationEnabled()
		{
			return EnabledFeatures.Contains(SystemTranslationFeature);
		}

		public static bool DesignerTranslationsEnabled()
		{
			return EnabledFeatures.Contains(DesignerTranslationsFeature);
		}

		public static bool UserTranslationEnabled()
		{
			return EnabledFeatures.Contains(UserTranslationFeature);
		}
	}
}
