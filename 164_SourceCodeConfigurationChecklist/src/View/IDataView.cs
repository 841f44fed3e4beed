using SourceCode.Configuration.Checklist.Presentation;

namespace SourceCode.Configuration.Checklist.View
{
    /// <summary>
    /// Where a task's result writes what it found: a header, lines of text, links, repair buttons and lists.
    /// </summary>
    public interface IDataView
    {
        void CreateHeader(string text);

        IText CreateText(string text = "");

        void CreateLink(string url, string text);

        void CreateTextWithLinks(string text);

        IButtonList CreateButtonList();

        IList CreateDataList();

        IList CreateSequenceList();

        IText CreatePasswordEntry();
    }
}
