/*
 * Plain data holders for a feature and a solution to be configured, with every value kept as a
 * string.
 */
namespace SourceCode.Configuration.Authoring
{
    /// <summary>
    /// Refers to its solution through SolutionId; the action, scope and force values are free-form
    /// strings that are not checked here.
    /// </summary>
    public class FeatureConfigEntry
    {
        public FeatureConfigEntry(string featureId, string featureName, string featureAction, string featureScope, string featureForce, string solutionId)
        {
            FeatureId = featureId;
            FeatureName = featureName;
            FeatureAction = featureAction;
            // In the parameter list, featureScope comes before featureForce, so callers must pass
            // them in that order even though they are assigned here in the other order.
            FeatureForce = featureForce;
            FeatureScope = featureScope;
            SolutionId = solutionId;
        }

        public string FeatureAction { get; set; }
        public string FeatureForce { get; set; }
        public string FeatureId { get; set; }
        public string FeatureName { get; set; }
        public string FeatureScope { get; set; }
        public string SolutionId { get; set; }
    }

    public class SolutionConfigEntry
    {
        public SolutionConfigEntry(string solutionName, string solutionId, string solutionScope)
        {
            SolutionName = solutionName;
            SolutionId = solutionId;
            SolutionScope = solutionScope;
            // The shorter constructor sets the action to the literal "None".
            SolutionAction = "None";
        }

        public SolutionConfigEntry(string solutionName, string solutionId, string solutionScope, string solutionAction)
        {
            SolutionName = solutionName;
            SolutionId = solutionId;
            SolutionScope = solutionScope;
            SolutionAction = solutionAction;
        }

        public string SolutionAction { get; set; }
        public string SolutionId { get; set; }
        public string SolutionName { get; set; }
        public string SolutionScope { get; set; }
    }
}
