namespace SourceCode.Workspace.Management.Features
{
    /// <summary>
    /// A feature of the environment, as the workspace management server reports it.
    /// </summary>
    public interface IFeature
    {
        string FeatureName { get; }
        string DisplayName { get; }
        string Description { get; }
        bool IsActive { get; }
    }
}
