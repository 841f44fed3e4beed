namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// The page ShowProcessSettings opens with: All shows every page, ProcessRights (the start
    /// rights) only appears with the advanced deploy screen.
    /// </summary>
    public enum ProcessSettingsTypes
    {
        All,
        General,
        StartForm,
        Outcomes,
        ProcessData,
        ProcessRights
    }
}
