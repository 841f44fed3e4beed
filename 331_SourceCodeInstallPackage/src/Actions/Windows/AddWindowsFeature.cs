/*
 * Installs a Windows optional feature named by the target's FeatureName value, and skips the
 * install when the feature already reports itself present. A fresh install and a skip both return
 * true. An exception from the check or the install is swallowed and becomes false, so the caller
 * gets no error detail.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class AddWindowsFeature : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        { new TargetParameter("FeatureName") { Required = true } };

        public override bool Execute(Target target)
        {
            string featureName = target.GetValue(TargetParameters["FeatureName"]);
            bool retval = false;
            var feature = new WindowsFeature(featureName);
            feature.FeatureName = featureName;
            try
            {
                if (!feature.IsInstalled())
                {
                    feature.Install();
                    retval = true;
                }
                else
                {
                    // An already installed feature still counts as success, so a second run also
                    // returns true.
                    Log.Write($"Feature {featureName} is already installed.. Skipping..");
                    retval = true;
                }
            }
            catch
            {
                retval = false;
            }

            return retval;
        }
    }
}
