using System.ComponentModel;

namespace SourceCode.Workflow.Design.Interop
{
    /// <summary>
    /// Converts the description of an interop template, a text of several lines.
    /// </summary>
    public class MultilineStringTypeConverter : StringConverter
    {
    }
}
