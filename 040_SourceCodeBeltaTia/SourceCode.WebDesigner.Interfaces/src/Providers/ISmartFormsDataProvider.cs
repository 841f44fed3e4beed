/*
 * Declares the form lookups the designer site calls, such as category forms, content, parameters,
 * rules, states and start forms. Each is keyed by a host and returns a string, and implementations
 * are disposable.
 */
using System;
using SourceCode.Designer.Client;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the smart forms data provider (SmartFormsDataProvider implements it).
    /// </summary>
    public interface ISmartFormsDataProvider : IDisposable
    {
        string GetCategoryForms(string host, string sourceItem);
        string GetFormCategoryAndName(string host, string form);
        string GetFormContent(string host, string formIdentifier, string fqn, bool isStartEvent, string ruleId);
        string GetFormParameters(string host, string formId);
        string GetFormRules(string host, string formId, string stateId, bool isStartEvent);
        string GetFormStates(string host, string formId);
        string GetRuleHandlersConditionsAndActions(string host, string formId, string stateId, string ruleId, string ruleName, string instanceId, string fqn, bool isStartEvent);
        /// <summary>
        /// The intended forms are passed as a string array.
        /// </summary>
        string GetStartWorkflowForms(string host, string processName, string[] intendedForms);
    }
}
