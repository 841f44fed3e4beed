/*
 * Names the feature that must be enabled for a controller or action to be reachable; the
 * feature-status action selector reads it.
 */
using System;

namespace SourceCode.BeltaTia.Pipeline
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class VisibilityByFeatureStatusAttribute : Attribute
    {
        public string FeatureName { get; }

        public VisibilityByFeatureStatusAttribute(string featureName)
        {
            FeatureName = featureName;
        }
    }
}
