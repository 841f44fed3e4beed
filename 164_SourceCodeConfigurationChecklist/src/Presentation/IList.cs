namespace SourceCode.Configuration.Checklist.Presentation
{
    /// <summary>
    /// A list a result wrote: items in sequence, or items with the key of the setting they name.
    /// </summary>
    public interface IList
    {
        void Add(string text);

        void Add(string text, string key);
    }
}
