using System;

namespace SourceCode.BeltaTia.Conversion.Interfaces
{
    /// <summary>
    /// Runs a JSONata query over JSON data (EmbeddedNodeJSONataEngine implements it).
    /// </summary>
    public interface IJSONataEngine : IDisposable
    {
        object Execute(string query, string jsonData, string bindings = "");
    }
}
