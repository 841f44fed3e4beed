/*
 * Reads SmartForms form data for workflow design through the designer client's framework-method
 * dispatcher. Covered data includes categories, content, parameters, states, rules and start
 * forms. Every method builds a FrameworkMethodInfo with the fixed ID and CLASS_ID, the caller's
 * host and a method name equal to its own. It puts the remaining arguments into a positional
 * object array and returns the executed result cast to string. The only state is the injected
 * client, which Dispose disposes.
 */
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class SmartFormsDataProvider : ISmartFormsDataProvider
    {
        private IDesignerClient designerClient;
        /// <summary>
        /// The same ID and CLASS_ID pair is used by SmartFormsManagementProvider, so both providers
        /// address the same endpoint.
        /// </summary>
        const string ID = "config";
        const string CLASS_ID = "SmartForms";

        public SmartFormsDataProvider(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }
        /// <summary>
        /// Calls the client without a null check, so the constructor must be given a non-null
        /// client.
        /// </summary>
        public void Dispose()
        {
            this.designerClient.Dispose();
        }
        public string GetCategoryForms(string host, string sourceItem)
        {
            var methodInfo = new FrameworkMethodInfo(new object[] { sourceItem })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetCategoryForms"
            };
            // Null comes back when the executed result is not a string.
            return this.designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetFormCategoryAndName(string host, string form)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { form })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetFormCategoryAndName"
            };
            return this.designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetFormContent(string host, string formIdentifier, string fqn, bool isStartEvent, string ruleId)
        {
            // Four arguments go in this order: formIdentifier, fqn, the boxed isStartEvent flag,
            // then ruleId; the receiver gets them by position.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { formIdentifier, fqn, isStartEvent, ruleId })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetFormContent"
            };
            return this.designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetFormParameters(string host, string formId)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { formId })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetFormParameters"
            };
            return this.designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetFormRules(string host, string formId, string stateId, bool isStartEvent)
        {
            // isStartEvent is the last of three items here, after formId and stateId.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { formId, stateId, isStartEvent })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetFormRules"
            };
            return this.designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetFormStates(string host, string formId)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { formId })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetFormStates"
            };
            return this.designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetRuleHandlersConditionsAndActions(string host, string formId, string stateId, string ruleId, string ruleName, string instanceId, string fqn, bool isStartEvent)
        {
            // Seven positional arguments with isStartEvent last, whereas in GetFormContent the
            // flag comes before ruleId, so arrays cannot be copied between methods unchanged.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { formId, stateId, ruleId, ruleName, instanceId, fqn, isStartEvent })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetRuleHandlersConditionsAndActions"
            };
            return this.designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetStartWorkflowForms(string host, string processName, string[] intendedForms)
        {
            // intendedForms goes in as one element, not spread out, so the array always holds two
            // items whatever the number of forms; a null array is sent as null.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { processName, intendedForms })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetStartWorkflowForms"
            };
            return this.designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }
    }
}
