using System.ComponentModel;

namespace SourceCode.Workflow.Design.Interop
{
    /// <summary>
    /// Converts the assembly path of an interop template, a plain file path.
    /// </summary>
    public class AssemblyPathUITypeConverter : StringConverter
    {
    }
}
