using System;
using SourceCode.Designer.Client;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the smart object data provider (SmartObjectDataProvider implements it).
    /// </summary>
    public interface ISmartObjectDataProvider : IDisposable
    {
        string GetDataForSmartObjectItemProvider(string host, string sourceItem);
        string GetSmartObjectFields(string host, string sourceItem);
        string SearchSmartObjects(string value, string categoryItem, string host);
        string GetSmartObjectReferences(string host, string sourceItem);
        string SearchSmartObjectsNoCategory(string search, string host);
    }
}
