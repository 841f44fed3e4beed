/*
 * Contract that turns a definition string, with optional context data defaulting to null, into a
 * JObject.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces
{
    public interface IDefinitionConverter
    {
        JObject ConvertWorkflowDefinition(string input, Dictionary<string, object> contextData = null);
    }
}
