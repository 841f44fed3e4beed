/*
 * Exposes SmartForms operations as methods that mostly return JSON strings. Each method validates
 * its inputs and opens the forms manager wrapper and its Connection. It then calls the matching
 * operation on a Methods object built from the service provider and serializes with nulls and
 * default values left out. Inside every using block the wrapper field is set to null, so the
 * wrapper is disposed at the end of the call. The next FormsManagerWrapper access then builds a
 * new provider and fetches a fresh wrapper. The getter must run, and Connection must be read,
 * before the field is cleared. GetFormContextFields is the exception: it goes through a plugin
 * without opening a connection.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using SourceCode.WebDesigner.Framework.SmartForms.Providers;
using System;
using Methods = SourceCode.WebDesigner.Framework.SmartForms.Methods;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonSerializerSettings = Newtonsoft.Json.JsonSerializerSettings;
using NullValueHandling = Newtonsoft.Json.NullValueHandling;
using DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling;
using SourceCode.WebDesigner.Framework.ObjectModel.SmartForms;

namespace SourceCode.WebDesigner.Config
{
    public class SmartForms
    {
        /// <summary>
        /// Replaced whenever FormsManagerWrapper has to refetch, and recreated lazily by the
        /// FormsServiceProvider getter.
        /// </summary>
        private FormsServiceProvider _formsServiceProvider;
        /// <summary>
        /// Holds the wrapper for the next call. It is non-null from the getter until the line
        /// inside each using block that clears it.
        /// </summary>
        private IFormsManagerWrapper _formsManagerWrapper;
        /// <summary>
        /// The first wrapper is fetched eagerly. If GetService returns something that is not an
        /// IFormsManagerWrapper, "as" leaves the field null and the getter retries on first use.
        /// </summary>
        public SmartForms()
        {
            _formsServiceProvider = new FormsServiceProvider();
            _formsManagerWrapper = _formsServiceProvider.GetService(typeof(IFormsManagerWrapper)) as IFormsManagerWrapper;
        }
        /// <summary>
        /// Builds a provider only when the field is null, which happens just after
        /// FormsManagerWrapper discards the old one.
        /// </summary>
        public FormsServiceProvider FormsServiceProvider
        {
            get
            {
                if (_formsServiceProvider == null)
                {
                    _formsServiceProvider = new FormsServiceProvider();
                }
                return _formsServiceProvider;
            }
        }
        public IFormsManagerWrapper FormsManagerWrapper
        {
            get
            {
                // A null wrapper is fetched again here, from a new provider, since the provider
                // hands out the same wrapper every time and an earlier call disposed it.
                if (_formsManagerWrapper == null)
                {
                    // Nulling the provider makes the FormsServiceProvider getter on the next line
                    // create a new one, so GetService runs on a fresh provider.
                    _formsServiceProvider = null;
                    _formsManagerWrapper = FormsServiceProvider.GetService(typeof(IFormsManagerWrapper)) as IFormsManagerWrapper;
                }
                return _formsManagerWrapper;
            }
        }
        public virtual string GetCategoryForms(string sourceItem)
        {
            // An empty or null sourceItem means "start at the root", handled below as category key
            // 0.
            AssetItem assetItem = string.IsNullOrEmpty(sourceItem) == false ? JsonConvert.DeserializeObject<AssetItem>(sourceItem) : null;
            AssetItem result = new AssetItem();

            // Both getter calls return the same instance because the field is still set. The using
            // statements keep their own references, so disposal still happens after the field is
            // cleared, with Connection disposed first.
            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    // Cleared while the using still holds the reference. The Methods object on the
                    // next line still gets the current provider, because only the wrapper field
                    // was cleared.
                    _formsManagerWrapper = null;
                    var methodProvider = new Methods(FormsServiceProvider);
                    // A null item or an Asset item lists categories, using int.Parse of the key or
                    // 0. A non-numeric key throws FormatException. An Item fetches that form by
                    // key. Any other type leaves result as an empty AssetItem.
                    if (assetItem == null || assetItem.type == AssetItemTypes.Asset)
                    {
                        //Get Forms Categories
                        result = methodProvider.GetCategoryForms(assetItem != null ? int.Parse(assetItem.key) : 0);
                    }
                    else if (assetItem.type == AssetItemTypes.Item)
                    {
                        //Get Forms
                        result = methodProvider.GetForm(assetItem.key);
                    }
                }
            }
            // DefaultValueHandling.Ignore also drops zeros and false values. A key of 0 or a false
            // flag is therefore missing from the JSON, and callers must read a missing member as
            // its default.
            return JsonConvert.SerializeObject(result, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
        }
        /// <summary>
        /// ruleId is optional. Null or empty becomes Guid.Empty, and any other value must parse as
        /// a GUID or Guid.Parse throws FormatException.
        /// </summary>
        public virtual string GetFormContent(string formId, string workflowName, bool isStartEvent, string ruleId)
        {
            if (string.IsNullOrWhiteSpace(formId))
            {
                // Whitespace-only strings count as missing and raise ArgumentNullException even
                // though they are not null.
                throw new ArgumentNullException(nameof(formId));
            }
            if (string.IsNullOrWhiteSpace(workflowName))
            {
                throw new ArgumentNullException(nameof(workflowName));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    return JsonConvert.SerializeObject(new Methods(FormsServiceProvider).GetFormContent(formId, workflowName, isStartEvent, string.IsNullOrEmpty(ruleId) ? Guid.Empty : Guid.Parse(ruleId)), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
                }
            }
        }
        public virtual string GetFormParameters(string formId)
        {
            if (string.IsNullOrWhiteSpace(formId))
            {
                throw new ArgumentNullException(nameof(formId));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    return JsonConvert.SerializeObject(new Methods(FormsServiceProvider).GetFormParameters(formId), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
                }
            }
        }
        public virtual string GetFormStates(string formId)
        {
            if (string.IsNullOrWhiteSpace(formId))
            {
                throw new ArgumentNullException(nameof(formId));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    return JsonConvert.SerializeObject(new Methods(FormsServiceProvider).GetFormStates(formId), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
                }
            }
        }
        /// <summary>
        /// Only formId is checked. stateId is passed on as given, even when empty.
        /// </summary>
        public virtual string GetFormRules(string formId, string stateId, bool isStartEvent)
        {
            if (string.IsNullOrWhiteSpace(formId))
            {
                throw new ArgumentNullException(nameof(formId));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    return JsonConvert.SerializeObject(new Methods(FormsServiceProvider).GetRules(formId, stateId, isStartEvent), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
                }
            }
        }
        /// <summary>
        /// All six strings are required. ruleId and instanceId must also be GUIDs. They are parsed
        /// inside the using blocks, so a FormatException still disposes the connection and the
        /// wrapper.
        /// </summary>
        public virtual string GetRuleHandlersConditionsAndActions(string formId, string stateId, string ruleId, string ruleName, string instanceId, string fqn, bool isStartEvent)
        {
            if (string.IsNullOrWhiteSpace(formId))
            {
                throw new ArgumentNullException(nameof(formId));
            }
            if (string.IsNullOrWhiteSpace(stateId))
            {
                throw new ArgumentNullException(nameof(stateId));
            }
            if (string.IsNullOrWhiteSpace(ruleId))
            {
                throw new ArgumentNullException(nameof(ruleId));
            }
            if (string.IsNullOrWhiteSpace(ruleName))
            {
                throw new ArgumentNullException(nameof(ruleName));
            }
            if (string.IsNullOrWhiteSpace(instanceId))
            {
                throw new ArgumentNullException(nameof(instanceId));
            }
            if (string.IsNullOrWhiteSpace(fqn))
            {
                throw new ArgumentNullException(nameof(fqn));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    return JsonConvert.SerializeObject(new Methods(FormsServiceProvider).GetRuleHandlersConditionsAndActions(formId, stateId, Guid.Parse(ruleId), ruleName, Guid.Parse(instanceId), fqn, isStartEvent), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
                }
            }
        }
        /// <summary>
        /// content is JSON that is deserialized to ProcessPublish and sent with the host server
        /// connection string. Nothing is returned, so failures surface only as exceptions.
        /// </summary>
        public virtual void UpdateForm(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                throw new ArgumentNullException(nameof(content));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    ProcessPublish xml = JsonConvert.DeserializeObject<ProcessPublish>(content);
                    new Methods(FormsServiceProvider).UpateForm(xml, ServerProvider.ConnectionClass.GetHostServerConnectionString());
                }
            }
        }
        /// <summary>
        /// Same pattern as UpdateForm: JSON becomes ClientEventPublish and is published with the
        /// host server connection string.
        /// </summary>
        public virtual void PublishClientEvent(string clientEventPublishInfo)
        {
            if (string.IsNullOrWhiteSpace(clientEventPublishInfo))
            {
                throw new ArgumentNullException(nameof(clientEventPublishInfo));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    ClientEventPublish clientEventPublish = JsonConvert.DeserializeObject<ClientEventPublish>(clientEventPublishInfo);
                    new Methods(FormsServiceProvider).PublishClientEvent(clientEventPublish, ServerProvider.ConnectionClass.GetHostServerConnectionString());
                }
            }
        }
        /// <summary>
        /// Returns the serialized result for the given form string. The input is only checked for
        /// being non-blank.
        /// </summary>
        public virtual string GetFormCategoryAndName(string form)
        {
            if (string.IsNullOrWhiteSpace(form))
            {
                throw new ArgumentNullException(nameof(form));
            }
            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    return JsonConvert.SerializeObject(new Methods(FormsServiceProvider).GetFormCategoryAndName(form), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
                }
            }
        }
        /// <summary>
        /// Uses neither the wrapper nor a connection. The plugin's string is returned as is,
        /// without JSON serialization here.
        /// </summary>
        public virtual string GetFormContextFields(string guid)
        {
            if (string.IsNullOrWhiteSpace(guid))
            {
                throw new ArgumentNullException(nameof(guid));
            }
            var obj = new CtxPlugin.SmartFormsPlugin.SmartFormsPlugin();
            return obj.GetFormContextFields(guid);
        }
        /// <summary>
        /// Only processName is validated. intendedForms is passed through unchecked and may be
        /// null.
        /// </summary>
        public virtual string GetStartWorkflowForms(string processName, string[] intendedForms)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                throw new ArgumentNullException(nameof(processName));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    return JsonConvert.SerializeObject(new Methods(FormsServiceProvider).GetStartWorkflowForms(processName, intendedForms), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
                }
            }
        }
        /// <summary>
        /// actionId and stateId must parse as GUIDs. workflowName is not validated. The literal
        /// "Successful" is returned whenever no exception is thrown.
        /// </summary>
        public virtual string RemoveWorkflowIntegration(string formId, string actionId, string stateId, bool deleteAction, bool deleteState, bool deleteItemReferenceMappings, string workflowName)
        {
            if (string.IsNullOrWhiteSpace(formId))
            {
                throw new ArgumentNullException(nameof(formId));
            }
            if (string.IsNullOrWhiteSpace(actionId))
            {
                throw new ArgumentNullException(nameof(actionId));
            }
            if (string.IsNullOrWhiteSpace(stateId))
            {
                throw new ArgumentNullException(nameof(stateId));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    new Methods(FormsServiceProvider).RemoveWorkflowIntegration(formId, Guid.Parse(actionId), Guid.Parse(stateId), deleteAction, deleteState, deleteItemReferenceMappings, workflowName);
                    return "Successful";
                }
            }
        }
        /// <summary>
        /// formGuid must parse as a GUID. The result is returned as its ToString text, not as JSON.
        /// </summary>
        public virtual string CanIntegrateWithForm(string formGuid, string workflowName)
        {
            if (string.IsNullOrWhiteSpace(formGuid))
            {
                throw new ArgumentNullException(nameof(formGuid));
            }
            if (string.IsNullOrWhiteSpace(workflowName))
            {
                throw new ArgumentNullException(nameof(workflowName));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    var result = new Methods(FormsServiceProvider).CanIntegrateWithForm(Guid.Parse(formGuid), workflowName);
                    return result.ToString();
                }
            }
        }
        /// <summary>
        /// The result is returned through ToString rather than JSON serialization, unlike most
        /// methods here.
        /// </summary>
        public virtual string CheckIfSharePointIntegrationExists(string workflowName)
        {
            if (string.IsNullOrWhiteSpace(workflowName))
            {
                throw new ArgumentNullException(nameof(workflowName));
            }

            using (FormsManagerWrapper)
            {
                using (FormsManagerWrapper.Connection)
                {
                    _formsManagerWrapper = null;
                    var result = new Methods(FormsServiceProvider).CheckIfSharePointIntegrationExists(workflowName);
                    return result.ToString();
                }
            }
        }
    }
}
