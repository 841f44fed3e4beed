using System;

namespace SourceCode.Workspace.Management.Features
{
    /// <summary>
    /// A feature of the environment and whether it is active. The workspace management server
    /// sends the features whole, in this form.
    /// </summary>
    [Serializable]
    public class Feature : IFeature
    {
        public string FeatureName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
    }
}
