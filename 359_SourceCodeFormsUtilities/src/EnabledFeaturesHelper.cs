/*
 * Holds one shared, settable set of feature names and answers whether a given name is in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Forms.Utilities
{
    public class EnabledFeaturesHelper
    {
        /// <summary>
        /// Matching uses the set's comparer, case-insensitive by default, so "Beta" finds "beta"; a
        /// reassigned set brings its own comparer.
        /// </summary>
        public static bool FeatureEnabled(string featureName) { return EnabledFeatures.Contains(featureName); }

        /// <summary>
        /// A collection of enabled features.
        /// </summary>
        public static HashSet<string> EnabledFeatures { get; set; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
    }
}
