using SourceCode.BeltaTia.Conversion.Models;

namespace SourceCode.BeltaTia.Conversion.Interfaces
{
    /// <summary>
    /// Recognises the format of a workflow definition document (XmlSchemaEvaluator and JsonSchemaEvaluator
    /// implement it; DefinitionConverter asks each in turn).
    /// </summary>
    public interface IDocumentFormatEvaluator
    {
        bool CanHandle(string content);

        DocumentTypeResult Evaluate(string content);
    }
}
