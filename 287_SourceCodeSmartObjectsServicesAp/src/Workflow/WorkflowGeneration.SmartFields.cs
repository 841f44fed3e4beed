/*
 * Turns placeholder tokens and input settings into configured smart fields for the workflow being
 * generated, and builds the field sequence for a link to a delete form. AddContextField maps each
 * bracketed token to one field and appends it to the caller's collection, numbering it one past
 * the current count. CreateInputSmartField builds a single standalone field from an InputValue,
 * using BuildInlineFunctionConfig through CreateInlineFunctionConfiguration for inline functions.
 * Several paths look up SmartObjects through GetSmartObject, which fetches each one from the
 * server once per GUID and then serves it from the _workingSmOs cache. Data field and item
 * reference lookups read the _dataFieldReferences and _itemReferences dictionaries, so those must
 * already hold the needed keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Rule.Output;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Rule.Filter;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Rule;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions;


    namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
    {
        public partial class WorkflowGeneration
        {
            /// <summary>
            /// Appends exactly one field for a recognised token, so the number of calls equals the
            /// number of fields added. Each field's internalId is the collection count before the
            /// add plus one: with three fields already present the new one gets 4. Ids therefore
            /// stay sequential only while callers append through this method or keep the same
            /// numbering.
            /// </summary>
            private void AddContextField(string ContextText, VariantListCollection<ConfiguredSmartField> CollectionToAddTo, SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Process MainProcess)
            {
                // Tokens are matched as exact, case-sensitive strings, brackets and braces
                // included, so "[{now}]" does not match "[{NOW}]" and ends up in the default
                // branch.
                switch (ContextText)
                {
                    case "[{PROCESSORIGINATORDISPLAYNAME}]":
                        WorkflowContextField processOriginatorDisplayName = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.OriginatorDisplayName);
                        processOriginatorDisplayName.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(processOriginatorDisplayName);
                        break;
                    case "[{NOW}]":
                        // The "Now" inline function takes its settings from
                        // BuildInlineFunctionConfig, the same dictionary CreateInputSmartField
                        // uses for an InlineFunction input.
                        InlineFunctionField inlineFunctionNow = ModelFactory.CreateObject<InlineFunctionField>(ModelFactory.ModelObjects.InlineFunctionField, BuildInlineFunctionConfig("Now"));
                        inlineFunctionNow.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(inlineFunctionNow);
                        break;
                    case "[{BR}]":
                        HtmlElementField BR = ModelFactory.CreateObject<HtmlElementField>(ModelFactory.ModelObjects.HtmlElementField, "BR");
                        BR.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(BR);
                        break;
                    case "[{APPLICATIONNAME}]":
                        // The text is copied from MainProcess.ApplicationName as it stands when
                        // this runs, not read at workflow runtime.
                        TextField appnameText = ModelFactory.CreateObject<TextField>(ModelFactory.ModelObjects.Text, MainProcess.ApplicationName);
                        appnameText.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(appnameText);
                        break;
                    case "[{LINKTOREADONLYFORM}]":
                        ComponentController cc = new ComponentController();
                        // The definition is an embedded resource whose name is the assembly
                        // namespace followed by the folder and file name. It is looked up in the
                        // assembly that defines ModelFactory.
                        string readonlyLinkDefinitionFile = Constants.AssemblyNamespace + ".JsonDefinitions.ReadOnlyLink.json";
                        string readOnlyLinkDefinition = null;
                        using (Stream stream = typeof(ModelFactory).Assembly.GetManifestResourceStream(readonlyLinkDefinitionFile))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            readOnlyLinkDefinition = reader.ReadToEnd();
                        }
                        // The settings SmartObject comes from the GetSmartObject cache. Its
                        // object-level reference string, erm, is spliced into the JSON definition
                        // below.
                        SourceCode.SmartObjects.Client.SmartObject settingsSmO = this.GetSmartObject(_processConfig.SettingSmartObjectGUID);
                        string erm = this.GetSmartObjectERD(settingsSmO, "", null);
                        this.GetSmartObjectMethodERD(settingsSmO, "Load", null);
                        this.GetSmartObjectMethodFieldERD(settingsSmO, "Load", "AppSettingID", ExternalReferenceFieldType.Input);
                        this.GetSmartObjectMethodFieldERD(settingsSmO, "Load", "Value", ExternalReferenceFieldType.Return);
                        //Fix Json Returned 
                        erm = erm.Replace("[{\"internalId\":", "[{\\\"internalId\\\":");
                        //Replace Overview form ID
                        readOnlyLinkDefinition = readOnlyLinkDefinition.Replace("00000000-0000-0000-0000-000000000000", _processConfig.OverviewFormID.ToString());
                        // Replace Component Erm with Correct SO Erms
                        readOnlyLinkDefinition = readOnlyLinkDefinition.Replace("root.externalReferenceDefinitions[{\\\"internalId\\\":5}]", erm);
                        // The JSON is parsed only after both replacements. The loaded field
                        // therefore carries the configured overview form ID and the settings
                        // SmartObject reference instead of the values packaged in the resource.
                        InlineFunctionField field = cc.LoadFromJson<InlineFunctionField>(readOnlyLinkDefinition);
                        field.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(field);
                        break;
                    case "[{TASKSERIALNUMBER}]":
                        WorkflowContextField serialNumberField = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.SerialNumber);
                        serialNumberField.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(serialNumberField);
                        break;
                    case "[{WORKLISTITEMLINK}]":
                        ComponentController workitemLinkController = new ComponentController();
                        // Unlike the read-only link, this definition is loaded exactly as
                        // embedded, with no text substituted before parsing.
                        string workItemDefinitionFile = Constants.AssemblyNamespace + ".JsonDefinitions.WorkitemLink.json";
                        string workItemDefinition = null;
                        using (Stream stream = typeof(ModelFactory).Assembly.GetManifestResourceStream(workItemDefinitionFile))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            workItemDefinition = reader.ReadToEnd();
                        }
                        InlineFunctionField workLinkField = workitemLinkController.LoadFromJson<InlineFunctionField>(workItemDefinition);
                        workLinkField.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(workLinkField);
                        break;
                    case "[{CONFIGUREDACTIONS}]":
                        WorkflowContextField configuredActionsField = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.WorklistConfiguredActions);
                        configuredActionsField.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(configuredActionsField);
                        break;
                    case "[{STANDARDACTIONS}]":
                        WorkflowContextField standardActionsField = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.WorklistStandardActions);
                        standardActionsField.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(standardActionsField);
                        break;
                    case "[{TASKEMAILFOOTER}]":
                        // Unlike the BR element above, this HtmlElementField is created from the
                        // model object key alone, with no extra element argument.
                        HtmlElementField htmlFooter = ModelFactory.CreateObject<HtmlElementField>(ModelFactory.ModelObjects.TaskEmailFooter);
                        htmlFooter.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(htmlFooter);
                        break;
                    case "[{PROCESSFOLIO}]":
                        WorkflowContextField processFolioField = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.ProcessFolio);
                        processFolioField.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(processFolioField);
                        break;
                    case "[{PROCESSPARTICIPANTNAME}]":
                        WorkflowContextField processPartDisplayName = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.ProcessParticiantDisplayName);
                        processPartDisplayName.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(processPartDisplayName);
                        break;
                    case "[{ACTIVITYNAME}]":
                        WorkflowContextField ActivityNameField = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.ActivityName);
                        ActivityNameField.internalId = CollectionToAddTo.Count + 1;
                        CollectionToAddTo.Add(ActivityNameField);
                        break;
                case "[{MainSmOReference-Title}]":
                    // First throws if no SmartObject setting has Type "Main", so this token needs
                    // one main entry. When several exist, the first one wins.
                    var mainSmO = MainProcess.smartObjectSettings.First(smo => smo.Type == "Main");
                    // The setting stores its GUID as a string, and Guid.Parse throws if it is not
                    // a valid GUID.
                    var mainWorkingSmO = this.GetSmartObject(Guid.Parse(mainSmO.Guid));
                    ItemReferenceField smoReferenceSmartField = ModelFactory.CreateObject<ItemReferenceField>(ModelFactory.ModelObjects.ItemReferenceSmartField);
                    smoReferenceSmartField.internalId = CollectionToAddTo.Count + 1;
                    // The title is the display name from the SmartObject's metadata for the
                    // property named by TitleProperty, read from the loaded server object.
                    smoReferenceSmartField.title = mainWorkingSmO.Properties[mainSmO.TitleProperty].Metadata.DisplayName;
                    // The item reference key joins the SmartObject name and load method with an
                    // underscore, for example "Request_Load". The dictionary indexer throws if no
                    // reference was registered under that key.
                    smoReferenceSmartField.itemReferenceDefinitionReference = _itemReferences[mainWorkingSmO.Name + "_" + mainSmO.LoadMethod];
                    smoReferenceSmartField.smartObjectPropertyReference = this.GetSmartObjectMethodFieldERD(mainWorkingSmO, mainSmO.LoadMethod, mainSmO.TitleProperty, ExternalReferenceFieldType.Return);
                    // Finds the process item reference whose name equals the mapped value, so its
                    // title can be copied onto the field as the custom title.
                    ItemReference nii = _modelProcess.configuration.itemReferences.First(nl => nl.name ==_itemReferences[mainWorkingSmO.Name + "_" + mainSmO.LoadMethod]);
                    smoReferenceSmartField.customItemReferenceTitle = nii.title;
                        CollectionToAddTo.Add(smoReferenceSmartField);
                break;
                case "[{PROCESSORIGINATOR}]":
                    WorkflowContextField procOriginatorField = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.Originator);
                    procOriginatorField.internalId = CollectionToAddTo.Count + 1;
                    CollectionToAddTo.Add(procOriginatorField);
                break;
                case "[{MainSmOReference-ApprovalStatus}]":
                    // Same lookup chain as the Title token: first "Main" setting, cached
                    // SmartObject, then the item reference keyed by name and load method. Here the
                    // property reference points at the "ApprovalStatus" return field.
                    var smO = MainProcess.smartObjectSettings.First(smo => smo.Type == "Main");
                    var workingmainsmO = this.GetSmartObject(Guid.Parse(smO.Guid));
                    ItemReferenceField approvalStatus = ModelFactory.CreateObject<ItemReferenceField>(ModelFactory.ModelObjects.ItemReferenceSmartField);
                    approvalStatus.internalId = CollectionToAddTo.Count + 1;
                    approvalStatus.title = workingmainsmO.Properties[smO.TitleProperty].Metadata.DisplayName ;
                    approvalStatus.itemReferenceDefinitionReference = _itemReferences[workingmainsmO.Name + "_" + smO.LoadMethod];
                    approvalStatus.smartObjectPropertyReference = this.GetSmartObjectMethodFieldERD(workingmainsmO, smO.LoadMethod, "ApprovalStatus", ExternalReferenceFieldType.Return);
                    ItemReference bbb = _modelProcess.configuration.itemReferences.First(nm => nm.name == _itemReferences[workingmainsmO.Name + "_" + smO.LoadMethod]);
                    // The custom title is the fixed text "ApprovalStatus", not a title read from
                    // the item reference.
                    approvalStatus.customItemReferenceTitle = "ApprovalStatus";
                    CollectionToAddTo.Add(approvalStatus);
                break;
                default:
                        // Any token without a case above stops generation with the offending text
                        // in the message.
                        throw new Exception("Invalid Context Text Value: " + ContextText);
                }
            }

            /// <summary>
            /// Only "Now" has settings. Any other name throws, so supporting a new inline function
            /// needs a branch here as well as one in CreateInlineFunctionConfiguration. The values
            /// are strings passed as they stand to ModelFactory.CreateObject.
            /// </summary>
            private Dictionary<string, string> BuildInlineFunctionConfig(string FunctionName)
            {
                var config = new Dictionary<string, string>();
                if (FunctionName == "Now")
                {
                    config.Add("assemblyId", "2");
                    config.Add("className", "SourceCode.Workflow.Functions.DateAndTime");
                    config.Add("functionName", "Now");
                    config.Add("methodReturnType", "System.DateTime");
                    config.Add("returnType", "4");
                    config.Add("title", "Now");
                }
                else
                { throw new Exception("No Configuration available for Function " + FunctionName); }

                return config;
            }

            /// <summary>
            /// Dispatches on the input's Name and returns the dictionary from
            /// BuildInlineFunctionConfig. Names other than "Now" throw with a "not implemented"
            /// message.
            /// </summary>
            private Dictionary<string, string> CreateInlineFunctionConfiguration(InputValue Config)
            {
                // This empty dictionary is replaced in the "Now" branch, and every other branch
                // throws, so it is never returned as it is.
                var inlinefunctionConfig = new Dictionary<string, string>();

                switch (Config.Name)
                {
                    case "Now":
                        inlinefunctionConfig = BuildInlineFunctionConfig("Now");
                        break;
                    default:
                        throw new Exception("Inline Function " + Config.Name + " not implemented");
                }
                return inlinefunctionConfig;
            }

            /// <summary>
            /// Builds a single standalone input field, so every field created here gets internalId
            /// 1 instead of a position in a collection. The Type decides the kind of field, and the
            /// Name or Value supplies its content.
            /// </summary>
            private ConfiguredSmartField CreateInputSmartField(InputValue Config)
            {
            ConfiguredSmartField inputValue = null;
                switch (Config.Type)
                {
                    case "ProcessDataField":
                        // The process data field is resolved by name through _dataFieldReferences,
                        // and the indexer throws if Config.Name was never registered there.
                        inputValue = ModelFactory.CreateObject<DataField>(ModelFactory.ModelObjects.DataField);
                        ((DataField)inputValue).dataFieldReference = _dataFieldReferences[Config.Name];
                        inputValue.internalId = 1;
                        break;
                    case "ProcessProperty":
                        // Folio maps to the process folio; "ID" and "ProcessId" both map to the
                        // process instance ID.
                        switch (Config.Name)
                        {
                                case "Folio":
                            inputValue = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.ProcessFolio);
                            inputValue.internalId = 1;
                            break;
                                case "ID":
                                case "ProcessId":
                            inputValue = ModelFactory.CreateObject<WorkflowContextField>(ModelFactory.ModelObjects.ProcessInstanceID);
                            inputValue.internalId = 1;
                            break;
                    }
                        break;
                    case "Text":
                        // Config.Value becomes the literal text of the field.
                        inputValue = ModelFactory.CreateObject<TextField>(ModelFactory.ModelObjects.Text, Config.Value);
                        inputValue.internalId = 1;
                        break;
                    case "InlineFunction":
                    Dictionary<string, string> inlineFunctionConfig = CreateInlineFunctionConfiguration(Config);
                        inputValue = ModelFactory.CreateObject<InlineFunctionField>(ModelFactory.ModelObjects.InlineFunctionField, inlineFunctionConfig);
                        inputValue.internalId = 1;
                        break;
                case "URL":
                    break;
                    default:
                        throw new Exception("Invalid Config Type: " + Config.Type);
                }
            return inputValue;
            }

            /// <summary>
            /// Appends five fields that, read in order, form a form URL: the runtime URL
            /// environment field, "/Form.aspx?_name=", the setting value loaded by
            /// DeleteFormLookupGUID, "&amp;InstanceID=", and the InstanceID data field. The order
            /// of the adds is the order of the URL parts. In an empty collection they get
            /// internalIds 1 to 5.
            /// </summary>
            private void CreateLinkToDeleteForm(VariantListCollection<ConfiguredSmartField> CollectionToAddTo, string DeleteFormLookupGUID)
            {
                var runtimeURLenvironmentField = new EnvironmentField();
                runtimeURLenvironmentField.internalId = CollectionToAddTo.Count + 1;
                // The reference path embeds the id stored under "RuntimeURL". If that id is 7, the
                // path becomes root.externalReferenceDefinitions[{"internalId":7}]. The indexer
                // throws if no "RuntimeURL" entry exists.
                runtimeURLenvironmentField.environmentFieldReference = "root.externalReferenceDefinitions[{\"internalId\":" + _externalReferences["RuntimeURL"] + "}]";
                SourceCode.SmartObjects.Services.AppWizard.Generation.AppCreator tempApp = new SourceCode.SmartObjects.Services.AppWizard.Generation.AppCreator();
                // StoreEnvironmentFields runs on a fresh AppCreator before GetEnvironmentField
                // reads the field whose display name becomes the title.
                tempApp.StoreEnvironmentFields();
                SourceCode.EnvironmentSettings.Client.EnvironmentField runtimeensls=tempApp.GetEnvironmentField(Constants.smartFormsRuntimeSSLTypeId);
                runtimeURLenvironmentField.title = runtimeensls.DisplayName;
                CollectionToAddTo.Add(runtimeURLenvironmentField);
                // The internalId initializer is evaluated before Add, so the count still excludes
                // this field and the ids continue in sequence.
                CollectionToAddTo.Add(new TextField { internalId = CollectionToAddTo.Count + 1, text = "/Form.aspx?_name=" });

                // Describes a single-item load on the settings SmartObject that passes
                // DeleteFormLookupGUID as AppSettingID text and returns the Value property.
                // CreateConfigureSmartObjectField turns that description into the field that
                // yields the form name.
                SmODetails setting = new SmODetails
                {
                    GUID = _processConfig.SettingSmartObjectGUID.ToString(),
                    MethodName = _processConfig.SettingSmartObjectLoadMethod,
                    IsListMethod = false
                };
                setting.inputMappings = new List<InputMapping>();
                setting.outputMappings = new List<OutputMapping>();
                setting.inputMappings.Add(new InputMapping { SmOPropertyName = "AppSettingID", InputValue = new InputValue { Type = "Text", Value = DeleteFormLookupGUID } });
                setting.outputMappings.Add(new OutputMapping { SmOPropertyName = "Value" });
                SmartObjectField settingsOutput = CreateConfigureSmartObjectField(setting);
                settingsOutput.internalId = CollectionToAddTo.Count + 1;
                CollectionToAddTo.Add(settingsOutput);

                CollectionToAddTo.Add(new TextField { internalId = CollectionToAddTo.Count + 1, text = "&InstanceID=" });
                DataField dataFieldInstanceID = ModelFactory.CreateObject<DataField>(ModelFactory.ModelObjects.DataField);
                dataFieldInstanceID.customTitle = "InstanceID";
                // The data field is found through its custom title, so _dataFieldReferences must
                // contain an "InstanceID" entry or the indexer throws.
                dataFieldInstanceID.dataFieldReference = _dataFieldReferences[dataFieldInstanceID.customTitle];
                dataFieldInstanceID.internalId = CollectionToAddTo.Count + 1;
                CollectionToAddTo.Add(dataFieldInstanceID);
            }



        /// <summary>
        /// Convenience overload for GUIDs stored as strings. Guid.Parse throws on malformed text
        /// before any cache lookup or connection takes place.
        /// </summary>
        private SourceCode.SmartObjects.Client.SmartObject GetSmartObject(string smoGUID)
            {
                return this.GetSmartObject(Guid.Parse(smoGUID));
            }

            /// <summary>
            /// Caches SmartObjects in _workingSmOs, keyed by the GUID's default string form, so the
            /// server is contacted only on the first request for each GUID. Later calls return the
            /// same cached object.
            /// </summary>
            private SourceCode.SmartObjects.Client.SmartObject GetSmartObject(Guid smoGUID) {
                SourceCode.SmartObjects.Client.SmartObject smo;
                if (!_workingSmOs.ContainsKey(smoGUID.ToString()))
                {
                    var connection = new SourceCode.SmartObjects.Client.SmartObjectClientServer();

                    // A new client connection is created and opened only on a cache miss.
                    connection.CreateConnection();

                    try
                    {
                        // Connect to K2 server.
                        connection.Connection.Open(ConnectionSettings.HostServerConnection.ConnectionString);
                        // If fetching fails, the exception propagates without adding to the cache,
                        // so a later call for the same GUID tries the server again.
                        smo = connection.GetSmartObject(smoGUID);
                        _workingSmOs.Add(smoGUID.ToString(), smo);
                    }
                    finally
                    {
                        // Always close the connection.
                        if (connection.Connection != null && connection.Connection.IsConnected)
                        {
                            // Runs whether or not the fetch succeeded, and only if the connection
                            // exists and is still connected.
                            connection.Connection.Close();
                        }
                    }
                }
                else
                {
                    smo = _workingSmOs[smoGUID.ToString()];
                }
                return smo;
            }

        }
    }
