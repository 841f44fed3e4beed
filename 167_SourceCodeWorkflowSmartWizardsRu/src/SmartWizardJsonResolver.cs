/*
 * Runs a smart wizard for one activity instance destination. The constructor reads three JSON
 * settings from the configuration object (the wizard definition, the external reference
 * definitions and the item reference configuration) and throws if any of them is missing or empty.
 * It then loads the process's item reference XML and gives one shared Helpers instance to both a
 * data mapping resolver and a SmartObject mapping resolver. ResolveSmartWizardData walks the
 * definition's runtime steps in order and sends each step's event to one of the two resolvers. On
 * the first failure it either logs the error or rethrows it, depending on continueOnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.KO;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Runtime;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Events;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.DataMappings;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;

namespace SourceCode.Workflow.SmartWizards.Runtime.Resolver
{
    /// <summary>
    /// Each instance is built for a single activity destination; assign SerialNumber before calling
    /// ResolveSmartWizardData, which copies it into the helpers when it starts.
    /// </summary>
    public class SmartWizardJsonResolver
    {
        #region Fields

        #region Private Fields
        /// <summary>
        /// Untyped settings source; every value is read through
        /// ExtenderConfigurationResolver.GetConfigurationValue, including settings whose key names
        /// are themselves taken from the wizard definition.
        /// </summary>
        private object _configuration;
        private ActivityInstanceDestination _activityInstanceDestination;
        /// <summary>
        /// One Helpers instance is shared by both resolvers, so definition lookups and
        /// SavedPropertyValues are common to every step.
        /// </summary>
        private Helpers _helpers;
        private DataMappingResolver _dataMappingResolver;
        private SmartObjectMappingResolver _smartObjectMappingResolver;
        private string _serialNumber;
        private bool _isAsyncServerEvent;
        private XElement _itemReferenceXml;
        /// <summary>
        /// The ItemReferenceXml setter rebuilds this from the XML; assign through the property, not
        /// the field, so the manager never describes a different element than _itemReferenceXml.
        /// </summary>
        private SOItemReferenceManager _itemReferencesManager;
        private ExternalDefinitionsList _externalReferenceDefinitionList;
        private SmartWizardDefinition _smartWizardDefinition;
        #endregion Private Fields

        #region Public Fields
        /// <summary>
        /// Only read when ResolveSmartWizardData starts, where it is copied into the helpers.
        /// </summary>
        public string SerialNumber { get => _serialNumber; set => _serialNumber = value; }

        /// <summary>
        /// The constructor sets this only when the definition's asyncServerEvent resolves to a
        /// parseable boolean; otherwise it stays false unless a caller assigns it.
        /// </summary>
        public bool IsAsyncServerEvent { get => _isAsyncServerEvent; set => _isAsyncServerEvent = value; }

        /// <summary>
        /// This property is used to set the Item Reference Xml. In set, the Item Reference Manager is created from it
        /// </summary>
        private XElement ItemReferenceXml
        {
            get
            {
                return _itemReferenceXml;
            }
            set
            {
                // A null value would throw when ToString is called on it; both constructor paths
                // pass a non-null element.
                _itemReferenceXml = value;
                _itemReferencesManager =
                    new SOItemReferenceManager(_itemReferenceXml.ToString());
            }
        }

        public ExternalDefinitionsList ExternalReferenceDefinitionList
        {
            get => _externalReferenceDefinitionList;
        }

        public SmartWizardDefinition SmartWizardDefinition
        {
            get => _smartWizardDefinition;
        }
        #endregion    
        #endregion

        #region Constructor
        public SmartWizardJsonResolver(ActivityInstanceDestination activityInstanceDestination, object configuration)
        {
            #region Preconditions
            // Both arguments are checked before any field is assigned or any configuration is
            // read.
            if (activityInstanceDestination == null)
            {
                throw new ArgumentNullException(string.Format(System.Threading.Thread.CurrentThread.CurrentCulture, Resource.Argument_Not_Found, nameof(ActivityInstanceDestination)));
            }

            if (configuration == null)
            {
                throw new ArgumentNullException(string.Format(System.Threading.Thread.CurrentThread.CurrentCulture, Resource.Argument_Not_Found, "K2Configuration"));
            }
            #endregion Preconditions

            _activityInstanceDestination = activityInstanceDestination;
            _configuration = configuration;

            ComponentController controller = new ComponentController();
            // The definition is loaded first because Helpers, the known-exception lookup and the
            // async event setting all read it.
            var value = ExtenderConfigurationResolver.GetConfigurationValue(_configuration, "SmartWizardDefinitionJson");
            if (value != null)
            {
                var temp = value.ToString();
                // A missing key and an empty value both throw; a value made only of whitespace
                // passes this check and goes on to the JSON loader.
                if (string.IsNullOrEmpty(temp))
                {
                    throw new ArgumentNullException(
                        string.Format(
                            System.Threading.Thread.CurrentThread.CurrentCulture, Resource.Argument_Not_Found,
                            "SmartWizardDefinitionJson"));
                }
                _smartWizardDefinition = controller.LoadFromJson<SmartWizardDefinition>(temp);
            }
            else
            {
                throw new ArgumentNullException(
                        string.Format(
                            System.Threading.Thread.CurrentThread.CurrentCulture, Resource.Argument_Not_Found,
                            "SmartWizardDefinitionJson"));
            }
            VariantListCollection<SmartObjectField> externalReferenceDefinitionList = null;
            // The same missing-or-empty rule as above applies, and the text is deserialized with
            // Json.NET into SmartObjectField entries.
            value = ExtenderConfigurationResolver.GetConfigurationValue(_configuration, "ExternalReferenceDefinitionJson");
            if (value != null)
            {
                var temp = value.ToString();
                if (string.IsNullOrEmpty(temp))
                {
                    throw new ArgumentNullException(
                        string.Format(
                            System.Threading.Thread.CurrentThread.CurrentCulture, Resource.Argument_Not_Found,
                            "ExternalReferenceDefinitionJson"));
                }
                externalReferenceDefinitionList = JsonConvert.DeserializeObject<VariantListCollection<SmartObjectField>>(temp);
            }
            else
            {
                throw new ArgumentNullException(
                        string.Format(
                            System.Threading.Thread.CurrentThread.CurrentCulture, Resource.Argument_Not_Found,
                            "ExternalReferenceDefinitionJson"));
            }
            VariantListCollection<ItemReference> itemReferences = null;
            // The same rule again; the result is the list of item reference configurations.
            value = ExtenderConfigurationResolver.GetConfigurationValue(_configuration, "ItemReferencesConfigurationJson");
            if (value != null) {
                var temp = value.ToString();
                if (string.IsNullOrEmpty(temp))
                {
                    throw new ArgumentNullException(
                        string.Format(
                            System.Threading.Thread.CurrentThread.CurrentCulture, Resource.Argument_Not_Found,
                            "ItemReferencesConfigurationJson"));
                }
                itemReferences = JsonConvert.DeserializeObject<VariantListCollection<ItemReference>>(temp);
            }
            else
            {
                throw new ArgumentNullException(
                        string.Format(
                            System.Threading.Thread.CurrentThread.CurrentCulture, Resource.Argument_Not_Found,
                            "ItemReferencesConfigurationJson"));
            }
            // The deserialized collections are handed over as they are, so Helpers sees exactly
            // what the JSON produced.
            _externalReferenceDefinitionList = new ExternalDefinitionsList(externalReferenceDefinitionList, itemReferences);
            // The process instance's ItemReferences XML field is used only when the activity
            // instance, the process instance and XmlFields all exist and the field is present.
            // Otherwise the resolver starts from an itemReferences root that holds one empty
            // itemReference.
            if (_activityInstanceDestination.ActivityInstance != null && _activityInstanceDestination.ActivityInstance.ProcessInstance != null && _activityInstanceDestination.ActivityInstance.ProcessInstance.XmlFields != null && _activityInstanceDestination.ActivityInstance.ProcessInstance.XmlFields.Contains("ItemReferences"))
            {
                ItemReferenceXml = XElement.Parse(_activityInstanceDestination.ActivityInstance.ProcessInstance.XmlFields["ItemReferences"].Value);
            }
            else
            {
                ItemReferenceXml = new XElement("itemReferences", new XElement("itemReference"));
            }
            // Helpers must exist before either resolver is built, because both receive it.
            _helpers = new Helpers(SmartWizardDefinition, ExternalReferenceDefinitionList,configuration);
            // SavedPropertyValues starts empty for each resolver instance.
            _helpers.SavedPropertyValues = new Dictionary<string, string>();
            _dataMappingResolver = new DataMappingResolver(_activityInstanceDestination, _helpers);

            #region Helper Properties Initialized

            Dictionary<string, bool> knownExceptions = new Dictionary<string, bool>();

            // Each setting stored in the definition names a configuration key wrapped in braces.
            // The braces are stripped and the configuration value under that key is parsed. For
            // example, requiredFieldsValidation "{Check}" becomes key "Check", and a configuration
            // value of "True" yields true. A null definition, a null setting or a key not in the
            // switch all leave tempValue empty, which gives false.
            Func<string, bool> GetExceptionSettings = (key) =>
            {
                bool result = false;
                string tempValue = string.Empty;
                switch (key)
                {
                    case "requiredFieldsValidation":
                        tempValue = SmartWizardDefinition != null ? SmartWizardDefinition.requiredFieldsValidation != null ? SmartWizardDefinition?.requiredFieldsValidation.Replace("{", "").Replace("}", "") : string.Empty : string.Empty;
                        break;
                    case "continueOnError":
                        tempValue = SmartWizardDefinition != null ? SmartWizardDefinition.continueOnError != null ? SmartWizardDefinition.continueOnError.Replace("{", "").Replace("}", "") : string.Empty : string.Empty;
                        break;
                }
                if (!string.IsNullOrEmpty(tempValue))
                {
                    // bool.TryParse is case-insensitive and sets result to false when the value is
                    // missing or isn't a boolean word.
                    bool.TryParse(ExtenderConfigurationResolver.GetConfigurationValue(_configuration, tempValue)?.ToString() ?? string.Empty, out result);
                }
                return result;
            };
            // Both keys always end up in the dictionary, each defaulting to false.
            new List<string> { "requiredFieldsValidation", "continueOnError" }.ForEach((x) =>
              {
                  knownExceptions.Add(x, GetExceptionSettings(x));
              });

            #endregion Helper Properties Initialized

            // This resolver gets the same XElement and item reference manager instances built
            // above, along with the shared helpers.
            _smartObjectMappingResolver = new SmartObjectMappingResolver(_activityInstanceDestination, _helpers, ItemReferenceXml, _itemReferencesManager);
            // Assigned right after construction, so the flags are available before any mapping is
            // resolved.
            _smartObjectMappingResolver.KnownExceptions = knownExceptions;
            #region Event Settings

            // The setting is resolved through the helpers before parsing; a result that isn't a
            // boolean leaves IsAsyncServerEvent unchanged.
            if (!String.IsNullOrEmpty(_smartWizardDefinition.asyncServerEvent))
            {
                string _temp = _helpers.ResolveTokenizedControlName(_smartWizardDefinition.asyncServerEvent, true);

                bool _tempIsAsyncServerEvent = false;

                if (bool.TryParse(_temp, out _tempIsAsyncServerEvent))
                {
                    IsAsyncServerEvent = _tempIsAsyncServerEvent;
                }
            }

            #endregion Event Setttings

        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// Steps run one at a time in definition order, and each one only looks up its event and
        /// delegates. Data mapping events go to DataMappingResolver, and every other type goes to
        /// SmartObjectMappingResolver. Because the whole loop is inside the try block, any
        /// exception ends all remaining steps.
        /// </summary>
        public void ResolveSmartWizardData()
        {
            try
            {
                _helpers.SerialNumber = SerialNumber;

                // When there is no runtime section or no steps list, nothing runs and no error is
                // raised.
                if (SmartWizardDefinition.runtime != null && SmartWizardDefinition.runtime.steps != null)
                {
                    foreach (SmartWizardRuntimeStep wizardRuntimeStep in SmartWizardDefinition.runtime.steps)
                    {
                        // A step's target names an event; a step whose event can't be found stops
                        // the run with a SmartWizardException named after the step.
                        SmartWizardDefinitionEvent wizardDefinitionEvent = _helpers.GetEvent(wizardRuntimeStep.target);

                        if (wizardDefinitionEvent == null)
                        {
                            throw new SmartWizardException(string.Format(System.Threading.Thread.CurrentThread.CurrentCulture,
                                Resource.Event_Not_Found, wizardRuntimeStep.name));
                        }

                        // ToUpperInvariant makes the match case-insensitive, so "DataMapping" and
                        // "datamapping" both take the first branch. Any other type, including an
                        // unknown one, is treated as a SmartObject mapping. A null type throws
                        // here and is handled by the catch below.
                        switch (wizardDefinitionEvent.type.ToUpperInvariant())
                        {
                            case "DATAMAPPING":
                                // The event's target names the data mapping set; a missing set
                                // raises a SmartWizardException named after the event.
                                DataMappingSet dataMappingSet = _helpers.GetDataMappingSet(wizardDefinitionEvent.target);

                                if (dataMappingSet == null)
                                {
                                    throw new SmartWizardException(string.Format(System.Threading.Thread.CurrentThread.CurrentCulture,
                                        Resource.DataMappingSet_Not_Found, wizardDefinitionEvent.name));
                                }

                                _dataMappingResolver.ResolveDataMapping(dataMappingSet);
                                break;

                            default:
                                // The event's target names the SmartObject mapping, looked up the
                                // same way as a data mapping set.
                                SmartObjectMapping smartObjectMapping = _helpers.GetSmartObjectMapping(wizardDefinitionEvent.target);

                                if (smartObjectMapping == null)
                                {
                                    throw new SmartWizardException(string.Format(System.Threading.Thread.CurrentThread.CurrentCulture,
                                        Resource.SmartObjectMapping_Not_Found, wizardDefinitionEvent.name));
                                }

                                _smartObjectMappingResolver.ResolveSmartObjectMapping(smartObjectMapping);

                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The definition's raw continueOnError value is handed to the helpers to decide
                // whether to carry on. When they allow it, the error is only logged against the
                // activity name and the method returns normally.
                if (_helpers.CanExecute(SmartWizardDefinition.continueOnError))
                {
                    // Without an activity instance there is no process logger, so the error is
                    // swallowed without a log entry.
                    ProcessInstance _processInstance = _activityInstanceDestination.ActivityInstance == null ? null : _activityInstanceDestination.ActivityInstance.ProcessInstance;
                    _processInstance?.Logger.LogErrorMessage(_activityInstanceDestination.Activity.Name, ex.Message);
                }
                else
                {
                    // A bare throw keeps the original exception and its stack trace for the
                    // caller.
                    throw;
                }
            }
        }
        #endregion Methods

    }
}
