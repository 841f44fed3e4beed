namespace SourceCode.Viewflow.Controls.MelneLin
{
    /// <summary>
    /// The result of a line instance, as the viewflow's instance XML gives it.
    /// </summary>
    public enum eActivityLineStatus
    {
        Normal = 0,
        True = 1,
        False = 2,
        Error = 3,
    }
}
