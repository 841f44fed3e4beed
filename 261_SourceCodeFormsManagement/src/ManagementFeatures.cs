using System;
using System.Collections.Generic;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Simple class for determining if ManagementFeatures are active
    /// </summary>
    public static class ManagementFeatures
    {
        #region Constants
        /// <summary>
        /// The Smart Object Property Encryption Feature
        /// </summary>
        public const string SmartBoxPropertyEncryption = "SmartBoxPropertyEncryption";

        /// <summary>
        /// The result property for getting feature status
        /// </summary>
        public const string GetFeatureStatusMethodResultPropName = "k2_Int_Result";

        /// <summary>
        /// The server side rule execution feature
        /// </summary>
        public const string ServerSideRuleExecution = "SSREEnabled";

        /// <summary>
        /// The style profile enabled feature
        /// </summary>
        public const string StyleProfileEnabled = "styleProfileEnabled";

        /// <summary>
        /// The error handling feature
        /// </summary>
        public const string SmartFormsAnonymousErrorHandling = "SmartForms.AnonymousErrorHandling";

        /// <summary>
        /// The Form Localization features
        /// </summary>
        public const string DesignerTranslationsFeature = "DesignerTranslations";
        /// <summary>
        /// The runtime localization features are checked separately from the designer feature
        /// below.
        /// </summary>
        public const string UserTranslationFeature = "RuntimeUserLocalization";
        public const string SystemTranslationFeature = "RuntimeSystemLocalization";
        #endregion

        #region Privates
        static readonly object _syncFeatures = new object();
        /// <summary>
        /// Set once the server call ends, even when it fails, so a failed or null call is never
        /// retried and leaves the set empty.
        /// </summary>
        static volatile bool _featuresloaded = false;
        #endregion

        #region Properties
        /// <summary>
        /// *Internal use only*
        /// </summary>
        public static HashSet<string> EnabledFeatures { get; private set; }  = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        #endregion

        #region Methods

        /// <summary>
        /// *Internal use only*
        /// </summary>
        /// <param name="client"></param>
        internal static void EnsureFeatures(FormsManager client)
        {
            // Double-checked lock: the outer test skips locking after the first load, and the
            // inner test stops a second thread from loading again.
            if (!_featuresloaded)
            {
                lock (_syncFeatures)
                {
                    if (!_featuresloaded)
                    {
                        try
                        {
                            // The payload is an Int32 count followed by that many strings; a null
                            // result means no features are enabled.
                            var result = (byte[])client.DoSessionCall("GetFeaturesAx");
                            if (result != null)
                            {
                                var loaded = new HashSet<string>(EnabledFeatures, EnabledFeatures.Comparer);
                                var serializer = new ArchiveX(result);
                                var featureCount = serializer.GetInt32();
                                for (var i = 0; i < featureCount; i++)
                                    loaded.Add(serializer.GetString());
                                EnabledFeatures = loaded;
                            }
                        }
                        finally
                        {
                            _featuresloaded = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// *Internal use only*
        /// </summary>
        public static bool Initialized()
        {
            // True when features came from either the server or the injected set.
            return _featuresloaded || EnabledFeatures.Count > 0;
        }

        /// <summary>
        /// *Internal use only*
        /// </summary>
        /// <param name="enabledFeatures"></param>
        public static void EnsureFeatures(HashSet<string> enabledFeatures)
        {
            // Replaces the whole set. Lookups then follow the comparer of the passed set, not the
            // case-insensitive default.
            EnabledFeatures = enabledFeatures;
        }

        /// <summary>
        /// *Internal use only*
        /// </summary>
        /// <param name="featureName"></param>
        /// <returns></returns>
        public static bool FeatureEnabled(string featureName)
        {
            // Names match case-insensitively only while the default set is in use.
            return EnabledFeatures.Contains(featureName);
        }

        /// <summary>
        /// *Internal use only*
        /// </summary>
        /// <returns></returns>
        public static bool SystemTranslationEnabled()
        {
            return FeatureEnabled(SystemTranslationFeature);
        }

        /// <summary>
        /// *Internal use only*
        /// </summary>
        /// <returns></returns>
        public static bool UserTranslationEnabled()
        {
            return FeatureEnabled(UserTranslationFeature);
        }

        /// <summary>
        /// *Internal use only*
        /// </summary>
        /// <returns></returns>
        public static bool DesignerTranslationsEnabled()
        {
            return FeatureEnabled(DesignerTranslationsFeature);
        }
        #endregion
    }
}
