using System.Windows.Controls;

namespace SourceCode.Workflow.Images
{
    /// <summary>
    /// DefaultLineImage
    /// </summary>
    public class DefaultLineImage : UserControl
    {
    }
}
