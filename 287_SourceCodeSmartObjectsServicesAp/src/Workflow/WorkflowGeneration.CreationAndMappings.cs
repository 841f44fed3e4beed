/*
 * Builds a workflow process model from a ProcessConfig and saves it through SaveWorkflow,
 * returning the deployment result. CreateWorkflowFromDefinition runs its build steps in a fixed
 * order on a template definition and on instance state (_processConfig, _modelProcess and the
 * sorted lists set up in the constructor), then serializes and saves the model. On success the
 * saved process is linked to its category; otherwise each reported exception goes to the debug
 * log. The smart wizard helpers each append one SmartObjectMapping whose placeholders in braces
 * tie wizard controls together. Each new internalId is the collection count plus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.DataFields.Common;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.DataFields.LookupFields;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.DataFields.ModelFields;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.DataFields.ProcessReferenceFields;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.DataFields.ReferenceFields;
using SourceCode.SmartObjects.Services.AppWizard.Wizards.Application;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model.DataFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.TypeMappings;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
        /// <summary>
        /// Paired start and end markers in HTML comment syntax; the first and second approvals each
        /// have their own pair.
        /// </summary>
        private string _approval1InstanceIDStartString = "<!--Approval1StartInstanceIDFilter-->";
        private string _approval1InstanceIDEndString = "<!--Approval1EndInstanceIDFilter-->";

        private string _approval2InstanceIDStartString = "<!--Approval2StartInstanceIDFilter-->";
        private string _approval2InstanceIDEndString = "<!--Approval2EndInstanceIDFilter-->";

        /// <summary>
        /// Gets the global JSON serializer settings and adds a converter for variant dictionary
        /// collections. The process GUID is generated once here, so every save made through this
        /// instance uses the same process ID.
        /// </summary>
        public WorkflowGeneration()
        {
            _jsonSerializerSettings = Designer.Client.GlobalJsonSerializerSettings.GetJsonSerializerSettings();
            _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
            _processID = Guid.NewGuid();
            // Activity, line and outcome lookups; SortedList.Add throws on a duplicate key, so
            // each activity number, line number and outcome name can be added only once.
            _acts = new SortedList<int, string>();
            _lines = new SortedList<int, string>();
            _outcomeMappings = new SortedList<string, int>();
        }


        /// <summary>
        /// The returned DeploymentResult comes straight from SaveWorkflow, whether or not the save
        /// succeeded. Success only adds the category link, and failure only adds logging.
        /// </summary>
        public Designer.Client.DeploymentResult CreateWorkflowFromDefinition(ProcessConfig ProcessConfiguration)
        {
            // Kept in a field because the later steps read the configuration from instance state
            // rather than from parameters.
            _processConfig = ProcessConfiguration;

            var processDefinition = LoadTemplate();

            PopulateProccessDefinition(processDefinition);

            // Takes no argument, so it works on the instance's model state rather than on the
            // loaded template.
            InitializeProcessDefinition();

            // Starts a new external reference list on every call, so references registered earlier
            // are discarded here.
            AddExternalReferences();
            AddSmartObjectExternalReferences(processDefinition);
            AddProcessReferenceFields(processDefinition);

            AddProcessDataFields(processDefinition);

            // Activities are added before outcomes are linked and before lines are added. The
            // three calls keep this order.
            AddActivities(processDefinition);
            LinkActionsWithOutcomes(processDefinition);
            AddLines(processDefinition);

            var serializedModelProcess = SerializeModelProcess();
            // The arguments are a fixed "SmartForms" value, the owner, this instance's process ID,
            // the application and process system names, the category ID as a string, the
            // serialized model, and true.
            var deployResults = SaveWorkflow("SmartForms",
                                             ProcessConfiguration.OwnerFQN,
                                             _processID.ToString(),
                                             ProcessConfiguration.ApplicationName,
                                             ProcessConfiguration.ProcessSystemName,
                                             ProcessConfiguration.CategoryID.ToString(),
                                             serializedModelProcess,
                                             true);

            // Linking needs both Success and a non-blank SavedId. A result marked successful but
            // with a blank SavedId takes the else branch, which logs nothing if Exceptions is
            // empty.
            if (deployResults.Success && !string.IsNullOrWhiteSpace(deployResults.SavedId))
            {
                var guidID = deployResults.SavedId;
                LinkProcessToCategory(ProcessConfiguration.CategoryID.ToString(), guidID, ProcessConfiguration.ProcessDisplayName);
            }
            else
            {
                var debugOutput = new DebugOutput();
                foreach (Exception exception in deployResults.Exceptions)
                {
                    // Each exception's full ToString text is written as an error entry of
                    // ProcessXML type, using fixed class, method and line values instead of the
                    // real source location.
                    debugOutput.WriteStringToDebugLog(Debugging.ArtifactType.ProcessXML,
                        exception.ToString(),
                        "SaveWorkflow", //ClassName
                        "DeploymentResults.Exception", //Method
                        1136, //LineNumber
                        true //IsError
                    );
                }
            }

            return deployResults;
        }
        /// <summary>
        /// Matches the type name exactly and case-sensitively. Anything else, including "number",
        /// an empty string or null, falls to Text, because a C# switch on a null string goes to
        /// default.
        /// </summary>
        private DataFieldTypes GetWebDesignerDataType(string DataType)
        {
            switch (DataType)
            {
                case "Text": return DataFieldTypes.Text;
                case "Date": return DataFieldTypes.Date;
                case "Decimal": return DataFieldTypes.Decimal;
                case "Number": return DataFieldTypes.Number;
                case "Boolean": return DataFieldTypes.Boolean;
                default: return DataFieldTypes.Text;
            }
        }


        #region WebDesigner SmartObject Mappings

        /// <summary>
        /// Adds a List call whose results fill the {cbbMethods} dropdown. It reads the external
        /// reference definition with internalId 1, which is the smart object service reference only
        /// if that reference was the first one added. With two mappings already present, this
        /// mapping gets internalId 3.
        /// </summary>
        private void AddGetSmartObjectMethodsMapping(SmartWizardDefinition SmartWizardConfig)
        {
            SmartObjectMapping smartObjectMapping = new SmartObjectMapping();
            smartObjectMapping.name = "Load_SmartObject_Methods";
            // The selector is a JSON-like path into the model root that picks the external
            // reference by its internalId.
            smartObjectMapping.smartObjectName = "root.externalReferenceDefinitions[{\"internalId\":1}]";
            smartObjectMapping.internalId = SmartWizardConfig.smartObjectMappings.Count + 1;

            SmartObjectMappingMethod method = new SmartObjectMappingMethod { name = "GetSmartObjectMethods", methodType = "List", listControl = "{cbbMethods}" };
            method.internalId = smartObjectMapping.methods.Count + 1;

            // Each internalId is taken from the count before Add, so the three properties get 1, 2
            // and 3. The Key/Value return properties become the method name and display name.
            method.properties.Add(new SmartWizardProperty { name = "SmartObjectName", inputControl = "{spSmartObject}", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "MethodName", returnProperty = "Key", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "MethodDisplayName", returnProperty = "Value", internalId = method.properties.Count + 1 });

            smartObjectMapping.methods.Add(method);
            SmartWizardConfig.smartObjectMappings.Add(smartObjectMapping);
        }

        /// <summary>
        /// Reads the type of the method chosen in {cbbMethods} into {kdMethodType}. The
        /// Load_SmartObject_Methods mapping fills that dropdown, and the later mappings test
        /// {kdMethodType} in their execute conditions.
        /// </summary>
        private void AddGetMethodTypeMapping(SmartWizardDefinition SmartWizardConfig)
        {
            SmartObjectMapping smartObjectMapping = new SmartObjectMapping();
            smartObjectMapping.name = "Get_Method_Type";
            smartObjectMapping.smartObjectName = "root.externalReferenceDefinitions[{\"internalId\":1}]";
            smartObjectMapping.internalId = SmartWizardConfig.smartObjectMappings.Count + 1;

            SmartObjectMappingMethod method = new SmartObjectMappingMethod { name = "GetSmartObjectMethodType", methodType = "Read" };
            method.internalId = smartObjectMapping.methods.Count + 1;

            method.properties.Add(new SmartWizardProperty { name = "SmartObjectName", inputControl = "{spSmartObject}", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "MethodName", inputControl = "{cbbMethods}", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "MethodType", returnControl = "{kdMethodType}", internalId = method.properties.Count + 1 });

            smartObjectMapping.methods.Add(method);
            SmartWizardConfig.smartObjectMappings.Add(smartObjectMapping);
        }
        /// <summary>
        /// Fills {cbbMethodProperties} with the chosen method's properties. It passes three option
        /// flags from wizard controls along with the smart object and method names.
        /// </summary>
        private void AddGetMethodPropertiesMapping(SmartWizardDefinition SmartWizardConfig)
        {
            SmartObjectMapping smartObjectMapping = new SmartObjectMapping();
            smartObjectMapping.name = "Get_Method_Properties";
            smartObjectMapping.smartObjectName = "root.externalReferenceDefinitions[{\"internalId\":1}]";
            smartObjectMapping.internalId = SmartWizardConfig.smartObjectMappings.Count + 1;

            // The execute condition limits this call to the case where the method type equals the
            // {kdList} constant.
            SmartObjectMappingMethod method = new SmartObjectMappingMethod { name = "GetSmartObjectMethodProperties", methodType = "List", execute = "{kdMethodType} == {kdList}", listControl = "{cbbMethodProperties}" };
            method.internalId = smartObjectMapping.methods.Count + 1;
            
            method.properties.Add(new SmartWizardProperty { name = "SmartObjectName", inputControl = "{spSmartObject}", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "MethodName", inputControl = "{cbbMethods}", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "MethodPropertiesType", inputControl = "{kdMethodPropertiesType}", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "IgnoreIfDefaultLoadFound", inputControl = "{kdIgnoreIfDefaultLoadFound}", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "ReturnOnlyKeys", inputControl = "{kdReturnOnlyKeys}", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "MethodPropertyName", returnProperty = "Key", internalId = method.properties.Count + 1 });
            method.properties.Add(new SmartWizardProperty { name = "MethodPropertyDisplayName", returnProperty = "Value", internalId = method.properties.Count + 1 });

            smartObjectMapping.methods.Add(method);
            SmartWizardConfig.smartObjectMappings.Add(smartObjectMapping);
        }

        /// <summary>
        /// The smart object name is the {spSmartObject} placeholder rather than a reference path,
        /// so the object is the one picked in the wizard.
        /// </summary>
        private void AddLoadInputsMapping(SmartWizardDefinition SmartWizardConfig)
        {
            SmartObjectMapping smartObjectMapping = new SmartObjectMapping();
            smartObjectMapping.name = "Load_Inputs";
            smartObjectMapping.smartObjectName = "{spSmartObject}";
            smartObjectMapping.internalId = SmartWizardConfig.smartObjectMappings.Count + 1;

            // The first DescribeInput fills {pmInputs} whenever a method is chosen. The second
            // fills {pmFilterInputs} only for list methods. Each gets internalId from the method
            // count before Add, so they are 1 and 2.
            smartObjectMapping.methods.Add(new SmartObjectMappingMethod { name = "{cbbMethods}", methodType = "DescribeInput", execute = "{cbbMethods} != {Empty}", listControl = "{pmInputs}", internalId = smartObjectMapping.methods.Count + 1 });
            smartObjectMapping.methods.Add(new SmartObjectMappingMethod { name = "{cbbMethods}", methodType = "DescribeInput", execute = "{kdMethodType} == {kdList}", listControl = "{pmFilterInputs}", internalId = smartObjectMapping.methods.Count + 1 });

            SmartWizardConfig.smartObjectMappings.Add(smartObjectMapping);
        }
        /// <summary>
        /// Describes the chosen method's return properties into two controls, in the same way that
        /// Load_Inputs describes its inputs.
        /// </summary>
        private void AddLoadOutputsMapping(SmartWizardDefinition SmartWizardConfig)
        {
            SmartObjectMapping smartObjectMapping = new SmartObjectMapping();
            smartObjectMapping.name = "Load_Outputs";
            smartObjectMapping.smartObjectName = "{spSmartObject}";
            smartObjectMapping.internalId = SmartWizardConfig.smartObjectMappings.Count + 1;

            // This method carries three comma-separated conditions: the method type is neither
            // Delete nor Execute, and a method is selected. A second DescribeReturn fills
            // {loOptions} only for list methods.
            smartObjectMapping.methods.Add(new SmartObjectMappingMethod { name = "{cbbMethods}", methodType = "DescribeReturn", execute = "{kdMethodType} != {kdDelete},{kdMethodType} != {kdExecute},{cbbMethods} != {Empty}", listControl = "{pmOutputs}", internalId = smartObjectMapping.methods.Count + 1 });
            smartObjectMapping.methods.Add(new SmartObjectMappingMethod { name = "{cbbMethods}", methodType = "DescribeReturn", execute = "{kdMethodType} == {kdList}", listControl = "{loOptions}", internalId = smartObjectMapping.methods.Count + 1 });

            SmartWizardConfig.smartObjectMappings.Add(smartObjectMapping);
        }
        /// <summary>
        /// Joins the controls filled by the earlier mappings into one call. The method comes from
        /// {cbbMethods}, the type from {kdMethodType}, inputs from {pmInputs}, returns from
        /// {pmOutputs}, the filter from {pmFilterInputs} and the list options from {loOptions}.
        /// </summary>
        private void AddExecuteMapping(SmartWizardDefinition SmartWizardConfig)
        {
            SmartObjectMapping smartObjectMapping = new SmartObjectMapping();
            smartObjectMapping.name = "Execute";
            smartObjectMapping.smartObjectName = "{spSmartObject}";
            smartObjectMapping.internalId = SmartWizardConfig.smartObjectMappings.Count + 1;

            smartObjectMapping.methods.Add(new SmartObjectMappingMethod { name = "{cbbMethods}", methodType = "{kdMethodType}", inputControl = "{pmInputs}", returnControl = "{pmOutputs}", filter = "{pmFilterInputs}", listOptions = "{loOptions}", internalId = smartObjectMapping.methods.Count + 1 });

            SmartWizardConfig.smartObjectMappings.Add(smartObjectMapping);
        }
        #endregion

        #region WebDesigner ModelObjects

        /// <summary>
        /// Adds three external reference definitions to the model and records each internalId under
        /// a fixed key in _externalReferences. Each ID is the definition count plus one, taken
        /// before the Add. Starting from an empty list, the service functions, runtime URL and
        /// from-address references get 1, 2 and 3.
        /// </summary>
        private void AddExternalReferences()
        {
            // A fresh list on each call keeps the fixed keys below from raising duplicate-key
            // errors if the method runs again.
            _externalReferences = new SortedList<string, int>();

            // Smart Object External Reference
            var SOServicesER = ModelFactory.CreateObject<SmartObjectField>(ModelFactory.ModelObjects.SmartObjectServiceFunction);
            // Assigned before the Add, so the count does not yet include this definition.
            SOServicesER.internalId = _modelProcess.externalReferenceDefinitions.Count() + 1;
            _modelProcess.externalReferenceDefinitions.Add(SOServicesER);
            _externalReferences.Add("SmOServiceFunctions", SOServicesER.internalId);

            //Runtime URL External Reference
            var RuntimeERD = ModelFactory.CreateObject<EnvironmentField>(ModelFactory.ModelObjects.RuntimeURLEnvLibField);
            RuntimeERD.internalId = _modelProcess.externalReferenceDefinitions.Count() + 1;
            _modelProcess.externalReferenceDefinitions.Add(RuntimeERD);
            // The key string is what other code must use to look up this reference's internalId.
            _externalReferences.Add("RuntimeURL", RuntimeERD.internalId);

            //From Address External Reference
            var FromAddressERD = ModelFactory.CreateObject<EnvironmentField>(ModelFactory.ModelObjects.FromAddressERD);
            FromAddressERD.internalId = _modelProcess.externalReferenceDefinitions.Count() + 1;
            _modelProcess.externalReferenceDefinitions.Add(FromAddressERD);
            _externalReferences.Add("FromAddress", FromAddressERD.internalId);
        }
        #endregion
    }
}
