using System.Windows.Controls;

namespace SourceCode.Workflow.Images
{
    /// <summary>
    /// StartActivityImage
    /// </summary>
    public class StartActivityImage : UserControl
    {
    }
}
