using System.Text;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    /// <summary>
    /// A parse step and the step that started it, so a failure can tell which resources led to it.
    /// </summary>
    interface IParseHierarchy
    {
        IParseHierarchy Parent { get; set; }

        StringBuilder GetHierarchy();
    }
}
