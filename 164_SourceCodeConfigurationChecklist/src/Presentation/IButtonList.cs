namespace SourceCode.Configuration.Checklist.Presentation
{
    /// <summary>
    /// The buttons under a result, such as Repair, each running its action.
    /// </summary>
    public interface IButtonList
    {
        void Add(string text, Action action);
    }
}
