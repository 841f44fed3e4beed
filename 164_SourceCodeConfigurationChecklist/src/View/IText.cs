using System.Drawing;

namespace SourceCode.Configuration.Checklist.View
{
    /// <summary>
    /// A line a result wrote, or an entry the user types in.
    /// </summary>
    public interface IText
    {
        string Text { get; set; }

        Color ForeColor { get; set; }

        bool IsBold { get; set; }
    }
}
