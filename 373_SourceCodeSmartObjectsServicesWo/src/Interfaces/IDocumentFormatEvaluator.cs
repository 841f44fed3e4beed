/*
 * Contract that tests whether content can be handled and evaluates it into a DocumentTypeResult.
 */
using SourceCode.SmartObjects.Services.WorkflowImporter.Models;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces
{
    public interface IDocumentFormatEvaluator
    {
        bool CanHandle(string content);

        DocumentTypeResult Evaluate(string content);
    }
}
