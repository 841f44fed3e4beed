using System;

namespace SourceCode.WebDesigner.Interfaces.Clients
{
    /// <summary>
    /// What the designer site calls on the smart object server client (SmartObjectServerClient implements it).
    /// </summary>
    public interface ISmartObjectServerClient : IDisposable
    {
        SourceCode.SmartObjects.Client.SmartObject ExecuteScalar(SourceCode.SmartObjects.Client.SmartObject smartObject);
        SourceCode.SmartObjects.Client.SmartObject GetSmartObject(string systemName);
        SourceCode.SmartObjects.Client.SmartObject GetSmartObject(Guid guid);
        SourceCode.SmartObjects.Client.SmartObject GetSmartObject(string sysname, long version);
        SourceCode.SmartObjects.Client.SmartObject GetSmartObject(Guid guid, long version);
    }
}
