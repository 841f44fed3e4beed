/*
 * Sends SmartForms integration checks and changes to the designer client, using the same config
 * and SmartForms addressing as SmartFormsDataProvider. Two methods turn the string reply into a
 * bool, one returns the raw string, and two send the call and discard whatever comes back. The
 * injected client is owned and disposed here.
 */
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class SmartFormsManagementProvider : ISmartFormsManagementProvider
    {
        private IDesignerClient designerClient;
        const string ID = "config";
        const string CLASS_ID = "SmartForms";

        public SmartFormsManagementProvider(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }

        public void Dispose()
        {
            // No null check, so a null client given to the constructor makes Dispose throw
            // NullReferenceException.
            this.designerClient.Dispose();
        }

        public bool CanIntegrateWithForm(string host, string formId, string workflowName)
        {
            bool result = false;

            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { formId, workflowName })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "CanIntegrateWithForm"
            };
            // bool.TryParse accepts true or false in any letter case with surrounding whitespace.
            // A null, non-string or other reply leaves result false, so an unexpected reply reads
            // as cannot integrate.
            bool.TryParse(this.designerClient.ExecuteFrameworkMethod(methodInfo) as string, out result);

            return result;
        }

        public bool CheckIfSharePointIntegrationExists(string host, string workflowName)
        {
            bool result = false;
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { workflowName })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "CheckIfSharePointIntegrationExists"
            };
            // Parsed the same way as in CanIntegrateWithForm, so anything but a parsable true
            // gives false.
            bool.TryParse(this.designerClient.ExecuteFrameworkMethod(methodInfo) as string, out result);

            return result;
        }

        public string RemoveWorkflowIntegration(string host, string formId, string actionId, string stateId, bool deleteAction, bool deleteState, bool deleteItemReferenceMappings, string workflowName)
        {
            // The three delete flags travel as separate boxed bools in positions four to six,
            // after formId, actionId and stateId.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { formId, actionId, stateId, deleteAction, deleteState, deleteItemReferenceMappings, workflowName })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "RemoveWorkflowIntegration"
            };
            return this.designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public void UpdateForm(string host, string content)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { content })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "UpdateForm"
            };
            // The return value is dropped, so only exceptions from the client reach the caller.
            this.designerClient.ExecuteFrameworkMethod(methodInfo);
        }

        public void PublishClientEvent(string host, string clientEventInfo)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { clientEventInfo })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "PublishClientEvent"
            };
            // Fire-and-forget like UpdateForm; the reply is not read.
            this.designerClient.ExecuteFrameworkMethod(methodInfo);
        }

    }
}
