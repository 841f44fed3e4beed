using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SourceCode.BeltaTia.Conversion.Interfaces
{
    /// <summary>
    /// Converts a workflow definition of another format into the designer's JSON (DefinitionConverter
    /// implements it).
    /// </summary>
    public interface IDefinitionConverter
    {
        JObject ConvertWorkflowDefinition(string input, Dictionary<string, object> contextData = null);
    }
}
