using System;
using SourceCode.Designer.Client;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the smart forms management provider (SmartFormsManagementProvider implements it).
    /// </summary>
    public interface ISmartFormsManagementProvider : IDisposable
    {
        bool CanIntegrateWithForm(string host, string formId, string workflowName);
        bool CheckIfSharePointIntegrationExists(string host, string workflowName);
        string RemoveWorkflowIntegration(string host, string formId, string actionId, string stateId, bool deleteAction, bool deleteState, bool deleteItemReferenceMappings, string workflowName);
        void UpdateForm(string host, string content);
        void PublishClientEvent(string host, string clientEventInfo);
    }
}
