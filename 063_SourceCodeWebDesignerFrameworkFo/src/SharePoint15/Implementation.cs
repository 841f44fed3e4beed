/*
 * Gathers SharePoint list and workflow settings into the XML input data that a web process
 * designer loads, and writes the workflow status back when a process is saved. Several methods
 * share one inputdata element: each value is appended as a Property holding a Name and a Value,
 * and a few existing properties (Scope, ContextType, ProjectPrefix) are found and overwritten in
 * place. Settings come from stored workflow settings for a new process, from server workflow data
 * for an existing one, or from methods of a helper SmartObject on a SmartObject server. Combine
 * joins URL parts by folding the text that neighbouring parts share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Categories.Client;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SharePoint15.WorkflowIntegration;
using SourceCode.SharePoint15.WorkflowIntegration.Objects;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.FrameworkForms;

namespace SourceCode.WebDesigner.Framework.Forms.SharePoint15 {

    /// <summary>
    /// SharePoint15 specific event handling routines
    /// </summary>
    internal static class Implementation {
        /// <summary>
        /// Full names of this assembly and class are captured once and identify the source when the
        /// warning about unset SharePoint input parameters is logged.
        /// </summary>
        private static readonly string ExecutingAssembly = Assembly.GetExecutingAssembly().FullName;
        private static readonly string ExecutingClass = typeof(Implementation).FullName;


        #region Input/Output collection
        /// <summary>
        /// Collects information about external designer addins required with specific startup parameters/context.
        /// Passed CallResults instance should have data about Addin information merged with the same for other external designer addins as appropriate.
        /// </summary>
        /// <param name="designData">Reference to the XML data that will be displayed. Should add Element of "Addin" to this as required.</param>
        /// <param name="contextType">Specifies context type as request either "Process" or "Activity".</param>
        /// <param name="startOptions">Specifies whether the process start is either manual or event.</param>
        /// <param name="autoConfigure"> determine if the Autoconfigure functionality will be available.</param>
        internal static void CollectDesignerAddinsForSharePoint(XElement designData, string contextType, string startOptions, bool autoConfigure) {
            // SharePoint designer Plugin dll file name
            string designerPluginBinName = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.bin";

            // Context plugin
            string contextPlugin = string.Empty;

            // Validator plugin
            string validatorPlugin = string.Empty;

            // Autoconfigure plugin
            string autoConfigurePlugin = string.Empty;

            // Parsing ignores case, so manual and Manual both match; a value that names no
            // WorkflowStartType member makes Enum.Parse throw ArgumentException, and then no
            // add-in element is added.
            var eWorkflowStartType = (WorkflowStartType)Enum.Parse(typeof(WorkflowStartType), startOptions, true);

            // Only the three SharePoint start types fill in the plugin class names. Any other
            // parsed type, such as Form, leaves all three strings empty, yet the add-in element
            // below is still built, with empty PopupPlugin, Validator and AutoConfigure text.
            if (eWorkflowStartType.Equals(WorkflowStartType.Events) || eWorkflowStartType.Equals(WorkflowStartType.Manual) || eWorkflowStartType.Equals(WorkflowStartType.EventAndManual)) {
                // MainScreenSettings Popup dialog plugin
                contextPlugin = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.MainScreenSettingsPluginControl";

                // MainScreenSettings Validator plugin
                validatorPlugin = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings.MainScreenSettingsValidator";

                //  MainScreenSettings Autoconfigure plugin
                autoConfigurePlugin = "SourceCode.WebDesigner.DesignerPlugin.SharePoint15.AutoConfigure.MainScreenSettingsAutoConfigure";
            }
            // The add-in is assembled as a MainScreenSettings element with children in this order:
            // Target (fixed to Process), File, PopupPlugins holding one PopupPlugin, Validator,
            // the optional AutoConfigure, and InitData. It is then appended to designData beside
            // any add-ins that other designers have already added.
            var designerAddinXml = new XElement("MainScreenSettings", new XElement("Target", "Process"));
            var filePath = new XElement("File", designerPluginBinName);
            designerAddinXml.Add(filePath);
            var popupPluginXml = new XElement("PopupPlugins", new XElement("PopupPlugin", contextPlugin));
            designerAddinXml.Add(popupPluginXml);
            var eValidatorPlugin = new XElement("Validator", validatorPlugin);
            designerAddinXml.Add(eValidatorPlugin);

            // If autoconfigure is true added autoconfigure to the designerAddinXML
            if (autoConfigure) {
                designerAddinXml.Add(new XElement("AutoConfigure", autoConfigurePlugin));
            }
            // InitData carries no text; the requested context type travels only in its contextType
            // attribute, for example contextType set to Activity.
            var eInitData = new XElement("InitData", "");
            var eContextType = new XAttribute("contextType", contextType);
            eInitData.Add(eContextType);
            designerAddinXml.Add(eInitData);
            designData.Add(designerAddinXml);
        }

        /// <summary>
        /// Collects designer specific information to pass along to the Web client.
        /// Passed CallResults instance should have data about SharePoint input data merged with the same for other external designer addin inputs as appropriate.
        /// </summary>
        /// <param name="paramsDict">A dictionary with the parameters passed to the FrameworkFormsServices.CreateDesigner method in the client-side JavaScript code.</param>
        /// <param name="inputdataElement"></param>
        /// <param name="hostServerConnection">API connection to Host Server</param>
        /// <param name="hostServerConnectionString"></param>
        /// <param name="category"></param>
        /// <param name="formsManager">Reference to Forms Manager</param>
        /// <param name="MenuItemState">Menu Item State(Disable/Enable)</param>
        internal static void CollectDesignerDataForSharePoint(Dictionary<string, string> paramsDict, XElement inputdataElement, BaseAPIConnection hostServerConnection, string hostServerConnectionString, SourceCode.Forms.Utilities.CategoryHelper.Category category, FormsManager formsManager, string MenuItemState) {
            // These locals collect values from whichever lookup path below runs. If neither path
            // runs they keep their empty defaults, which makes assignSharePointProperties false
            // and sends control to the warning branch at the end.
            Guid workflowSettingsId = Guid.Empty;
            Guid serverWorkflowId = Guid.Empty;
            SettingsData data = null;
            WorkflowData serverWorkflowData = null;
            var listSmartObjectDisplayName = string.Empty;
            var listSmartObjectSystemName = string.Empty;
            var titleMapping = string.Empty;
            var listId = string.Empty;
            var siteUrl = string.Empty;
            var listSmartObjectTitleName = string.Empty;
            var processId = string.Empty;
            var frameWorkBase = new SourceCode.WebDesigner.Framework.Forms.Implementation();
            // The input data must already hold a SqlConnectionString property with a Value child.
            // If either is missing, the chained Element and Value calls throw
            // NullReferenceException before any other work is done.
            var sqlConnectionString = inputdataElement.XPathSelectElement("Property[Name='SqlConnectionString']").Element("Value").Value;

            frameWorkBase.SqlConnectionString = sqlConnectionString;
            // SharePoint lookups need a host server connection string; when it is null or empty,
            // both data and serverWorkflowData stay null.
            if (!string.IsNullOrEmpty(hostServerConnectionString)) {
                using (var workflowIntegrationManager = new WorkflowIntegrationManager(hostServerConnection, hostServerConnectionString)) {
                    // Lookups run only when an SPUser parameter was passed. Without it the method
                    // still records the start type and writes the non-SharePoint properties.
                    if (paramsDict.ContainsKey("SPUser")) {
                        // For Existing Process. "Id" is the key for Process Designer.
                        if (paramsDict.ContainsKey("ProcessId") || paramsDict.ContainsKey("Id")) {
                            // ProcessId wins when both keys exist. A non-empty value must be a
                            // decimal integer, because int.Parse throws FormatException otherwise;
                            // an empty value switches to the workflow-settings path in the else
                            // branch.
                            processId = paramsDict.ContainsKey("ProcessId") ? paramsDict["ProcessId"] : paramsDict["Id"];
                            if (!string.IsNullOrEmpty(processId)) {
                                var processName = frameWorkBase.GetProcessNameById(int.Parse(processId));
                                // The process id is turned into a process name, and that name is
                                // the key for fetching the server workflow data; a null result
                                // leaves every SharePoint local at its default.
                                serverWorkflowData = workflowIntegrationManager.GetWorkflowData(processName);
                                if (serverWorkflowData != null) {
                                    serverWorkflowId = serverWorkflowData.Id;
                                    var listSmartObject = workflowIntegrationManager.GetSmartObject(serverWorkflowData.SmartObjectName);
                                    // Display names have each ~ and | replaced by _, so a display
                                    // name of A|B~C becomes A_B_C. The same replacement is applied
                                    // to every display name this class writes.
                                    listSmartObjectDisplayName = listSmartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
                                    // This local holds the SmartObject Guid as text, not its name;
                                    // it is later passed on as the ListSmartObjectGuid value.
                                    listSmartObjectSystemName = listSmartObject.Guid.ToString();
                                    if (listSmartObject != null) {
                                        listSmartObjectTitleName = listSmartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
                                    }
                                    // Document libraries take the folio title from the
                                    // LinkFilename property and lists from Title. The match
                                    // ignores case, and if no property matches, titleMapping stays
                                    // empty.
                                    var smartObject = serverWorkflowData.DocumentLibrary ? "LinkFilename" : "Title";
                                    listId = serverWorkflowData.ListId.ToString();
                                    siteUrl = serverWorkflowData.SiteURL;
                                    foreach (SmartProperty property in listSmartObject.Properties) {
                                        if (property.Name.Equals(smartObject, StringComparison.OrdinalIgnoreCase)) {
                                            titleMapping = property.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
                                            break;
                                        }
                                    }
                                }
                            } else {
                                // This path serves a process that has no id yet. A non-empty
                                // settings id must parse as a Guid, otherwise the constructor
                                // throws FormatException, and Guid.Empty skips the lookup.
                                var workflowSettingsGuid = paramsDict.ContainsKey("SharePointWorkflowSettingsId") ? paramsDict["SharePointWorkflowSettingsId"] : string.Empty;
                                if (!string.IsNullOrEmpty(workflowSettingsGuid)) {
                                    workflowSettingsId = new Guid(workflowSettingsGuid);
                                    if (!workflowSettingsId.Equals(Guid.Empty)) {
                                        data = workflowIntegrationManager.GetSettingsData(workflowSettingsId);
                                        if (data != null) {
                                            // This mirrors the existing-process branch but reads
                                            // the list, site and title-property details from the
                                            // stored settings data instead of from the server
                                            // workflow data.
                                            var listSmartObject = workflowIntegrationManager.GetSmartObject(data.SmartObjectName);
                                            listSmartObjectDisplayName = listSmartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
                                            listSmartObjectSystemName = listSmartObject.Guid.ToString();
                                            if (listSmartObject != null) {
                                                listSmartObjectTitleName = listSmartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
                                            }
                                            var smartObject = data.DocumentLibrary ? "LinkFilename" : "Title";
                                            listId = data.ListId.ToString();
                                            siteUrl = data.SiteURL;
                                            foreach (SmartProperty property in listSmartObject.Properties) {
                                                if (property.Name.Equals(smartObject, StringComparison.OrdinalIgnoreCase)) {
                                                    titleMapping = property.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            var sharePointSiteURL = string.Empty;
            var sharePointListId = Guid.Empty;
            var sharePointListSmartObject = string.Empty;
            var isO365 = false;
            var isDocLib = false;
            var sharePointEventReceiverURL = paramsDict.ContainsKey("SharePointEventReceiverURL") ? paramsDict["SharePointEventReceiverURL"] : string.Empty;
            var eStartType = default(WorkflowStartType);
            var taskFormName = string.Empty;
            var taskFormId = string.Empty;
            var editFormURL = string.Empty;
            var spUser = paramsDict.ContainsKey("SPUser") ? paramsDict["SPUser"] : string.Empty;
            // At most one of data and serverWorkflowData is set, because the two lookups sit in
            // opposite branches.
            if (data != null) {
                sharePointSiteURL = data.SiteURL;
                sharePointListId = data.ListId;
                sharePointListSmartObject = data.SmartObjectName;
                isO365 = data.Office365;
                isDocLib = data.DocumentLibrary;
                taskFormName = data.TaskFormName;
                taskFormId = data.TaskFormId.ToString();
                editFormURL = data.EditFormURL;
                // The start type is derived from the flags. Manual alone gives Manual,
                // EventOccured alone gives Events, and both give EventAndManual. Neither flag with
                // FormSubmitted gives Form, and all three false leaves the enum's default value.
                if (data.Manual && !data.EventOccured) {
                    eStartType = WorkflowStartType.Manual;
                } else if (data.EventOccured && !data.Manual) {
                    eStartType = WorkflowStartType.Events;
                } else if (data.EventOccured && data.Manual) {
                    eStartType = WorkflowStartType.EventAndManual;
                } else if (data.FormSubmitted) {
                    eStartType = WorkflowStartType.Form;
                }
            } else if (serverWorkflowData != null) {
                // For an existing process, the settings id comes from the server workflow data,
                // and its StartType is cast straight to the enum without a range check.
                workflowSettingsId = serverWorkflowData.SettingId;
                sharePointSiteURL = serverWorkflowData.SiteURL;
                sharePointListId = serverWorkflowData.ListId;
                sharePointListSmartObject = serverWorkflowData.SmartObjectName;
                isO365 = serverWorkflowData.Office365;
                isDocLib = serverWorkflowData.DocumentLibrary;
                taskFormName = serverWorkflowData.TaskFormName;
                taskFormId = serverWorkflowData.TaskFormId.ToString();
                editFormURL = serverWorkflowData.EditFormURL;
                eStartType = (WorkflowStartType)serverWorkflowData.StartType;
            }

            // We always add the workflow start type so that we will know its a Standard process
            // rather than a SharePoint process
            paramsDict.Add("WorkflowStartType", eStartType.ToString());
            // SharePoint properties are written only when a site URL, a non-empty list Guid and a
            // list SmartObject name were found. The settings-id clause is met by any Guid, even
            // Guid.Empty, because a Guid's string form is never empty. Dictionary.Add just above
            // throws ArgumentException if the caller already passed a WorkflowStartType key.
            var assignSharePointProperties = !string.IsNullOrEmpty(sharePointSiteURL) && !sharePointListId.Equals(Guid.Empty) && !string.IsNullOrEmpty(workflowSettingsId.ToString()) && !string.IsNullOrEmpty(sharePointListSmartObject);
            // Broker data is fetched before the properties below are appended. It uses the site
            // URL and list id found during lookup, which are empty when no lookup ran. When the
            // flag is true it also adds the general form settings and overwrites ContextType and
            // ProjectPrefix. category must not be null here.
            GetDesignerDataFromIntegrationBroker(inputdataElement, hostServerConnectionString, siteUrl, listId, category.Id.ToString(), paramsDict, listSmartObjectSystemName, assignSharePointProperties);

            if (assignSharePointProperties) {
                // LINQ to XML writes values passed as bool as lowercase true or false, while
                // true.ToString() here writes True. IsDocLib is later read back with bool.Parse,
                // which accepts either casing.
                AddInputDataProperty(inputdataElement, "IsSharepoint2013ProcessEnabled", true.ToString());
                // The root URL and the site-relative URL are looked up as general settings for the
                // chosen site, one call each.
                AddInputDataProperty(inputdataElement, "SharePointRootWebUrl", frameWorkBase.GetSharePointGeneralSetting(sharePointSiteURL, "RootSiteUrl"));
                AddInputDataProperty(inputdataElement, "SharePointSiteRelativeUrl", frameWorkBase.GetSharePointGeneralSetting(sharePointSiteURL, "SiteRelativeUrl"));
                AddInputDataProperty(inputdataElement, "SharePointSiteURL", sharePointSiteURL);
                // Guid and enum values become their ToString text when added as element content;
                // for example, a WorkflowStartType of Manual is stored as Manual.
                AddInputDataProperty(inputdataElement, "SharePointListID", sharePointListId);
                AddInputDataProperty(inputdataElement, "SharePointEventReceiverURL", sharePointEventReceiverURL);
                AddInputDataProperty(inputdataElement, "SharePointWorkflowSettingsId", workflowSettingsId.ToString());
                AddInputDataProperty(inputdataElement, "SharePointWorkflowId", serverWorkflowId.ToString());
                AddInputDataProperty(inputdataElement, "IsO365", isO365);
                AddInputDataProperty(inputdataElement, "IsDocLib", isDocLib);
                AddInputDataProperty(inputdataElement, "ListSmartObjectSystemName", sharePointListSmartObject);
                AddInputDataProperty(inputdataElement, "ListSmartObjectDisplayName", listSmartObjectDisplayName);
                AddInputDataProperty(inputdataElement, "ListSmartObjectTitleName", listSmartObjectTitleName);
                AddInputDataProperty(inputdataElement, "WorkflowStartType", eStartType);
                AddInputDataProperty(inputdataElement, "TaskFormId", taskFormId.ToString());
                AddInputDataProperty(inputdataElement, "TaskFormName", taskFormName);
                AddInputDataProperty(inputdataElement, "Source", paramsDict.ContainsKey("Source") ? paramsDict["Source"] : "");
                AddInputDataProperty(inputdataElement, "SharePointEditFormURL", editFormURL);
                AddInputDataProperty(inputdataElement, "DefaultFolioTitleDisplayName", titleMapping);
                AddInputDataProperty(inputdataElement, "SPUser", spUser);

                // The Scope property must occur exactly once: SingleOrDefault throws if several
                // match, and the Element call throws if none does. Its value is replaced by the
                // site URL, a pipe, and the list Guid in hyphenated form.
                var projectPrefix = inputdataElement.Elements("Property").SingleOrDefault(x => string.Equals(x.Element("Name").Value, "Scope")).Element("Value");
                projectPrefix.Value = sharePointSiteURL + "|" + sharePointListId.ToString();

                // Add information for controlling the design pane menu. Each process button shoud have a control here.
                var propertyValueXml = new XElement("Property");
                // The Menu property maps each designer button to a state. New, SaveTemplate and
                // Clear are always Disable; Save, SaveAs, Export, Share and SaveKprx are always
                // Enable; the rest follow MenuItemState. Here Value is added before Name, the
                // reverse of the order AddInputDataProperty uses.
                var propertyNameXml = new XElement("Name", "Menu");
                var valueXml = new XElement("Value");
                var jsonXml = new XElement("Menu");
                var newButtonStateXml = new XElement("New", "Disable");
                jsonXml.Add(newButtonStateXml);
                var openButtonStateXml = new XElement("Open", MenuItemState);
                jsonXml.Add(openButtonStateXml);
                var saveButtonStateXml = new XElement("Save", "Enable");
                jsonXml.Add(saveButtonStateXml);
                var saveasButtonStateXml = new XElement("SaveAs", "Enable");
                jsonXml.Add(saveasButtonStateXml);
                var savetemplateButtonStateXml = new XElement("SaveTemplate", "Disable");
                jsonXml.Add(savetemplateButtonStateXml);
                var deleteButtonStateXml = new XElement("Delete", MenuItemState);
                jsonXml.Add(deleteButtonStateXml);
                var clearButtonStateXml = new XElement("Clear", "Disable");
                jsonXml.Add(clearButtonStateXml);
                var closeButtonStateXml = new XElement("Close", MenuItemState);
                jsonXml.Add(closeButtonStateXml);
                var publishButtonStateXml = new XElement("Publish", MenuItemState);
                jsonXml.Add(publishButtonStateXml);
                var exportButtonStateXml = new XElement("Export", "Enable");
                jsonXml.Add(exportButtonStateXml);
                var shareButtonStateXml = new XElement("Share", "Enable");
                jsonXml.Add(shareButtonStateXml);
                var settingsButtonStateXml = new XElement("Settings", MenuItemState);
                jsonXml.Add(settingsButtonStateXml);
                var savePkgStateXml = new XElement("SaveKprx", "Enable");
                jsonXml.Add(savePkgStateXml);
                var loadPkgStateXml = new XElement("LoadKprx", MenuItemState);
                jsonXml.Add(loadPkgStateXml);
                var generalSettingsStateXml = new XElement("GeneralSettings", MenuItemState);
                // The settings sections carry a visible attribute beside their state. Each one is
                // visible except StartForm, whose visibility depends on the start type.
                generalSettingsStateXml.Add(new XAttribute("visible", true));
                var dataFieldsSettingsStateXml = new XElement("DataFields", MenuItemState);
                dataFieldsSettingsStateXml.Add(new XAttribute("visible", true));
                var startFormButtonStateXml = new XElement("StartForm", MenuItemState);
                //Unless workflow is started manually we do not want this section to be visible.
                if (eStartType == WorkflowStartType.Manual || eStartType == WorkflowStartType.Events || eStartType == WorkflowStartType.EventAndManual) {
                    // StartForm is hidden for Manual, Events and EventAndManual starts, and shown
                    // for any other type, including Form and the default value.
                    startFormButtonStateXml.Add(new XAttribute("visible", false));
                } else {
                    startFormButtonStateXml.Add(new XAttribute("visible", true));
                }
                var startOutcomes = new XElement("StartOutcomes", MenuItemState);
                startOutcomes.Add(new XAttribute("visible", true));
                var workflowRightsSettingsStateXml = new XElement("WorkflowRights", MenuItemState);
                workflowRightsSettingsStateXml.Add(new XAttribute("visible", true));
                jsonXml.Add(generalSettingsStateXml);
                jsonXml.Add(dataFieldsSettingsStateXml);
                jsonXml.Add(startFormButtonStateXml);
                jsonXml.Add(startOutcomes);
                jsonXml.Add(workflowRightsSettingsStateXml);
                // The Value wrapper holds the Menu element, so the client sees Property, then
                // Value, then Menu, then one child per button in the order added.
                valueXml.Add(jsonXml);
                propertyValueXml.Add(valueXml);
                propertyValueXml.Add(propertyNameXml);
                inputdataElement.Add(propertyValueXml);

                // Add additional property for recent processes off or on
                propertyValueXml = new XElement("Property");
                // RecentProcessesState reuses the same locals and takes MenuItemState as its plain
                // text value.
                propertyNameXml = new XElement("Name", "RecentProcessesState");
                valueXml = new XElement("Value", MenuItemState);
                propertyValueXml.Add(propertyNameXml);
                propertyValueXml.Add(valueXml);
                inputdataElement.Add(propertyValueXml);

                // We don't want to do anything here if there is no SP.
                if (eStartType == WorkflowStartType.Manual || eStartType == WorkflowStartType.Events || eStartType == WorkflowStartType.EventAndManual) {
                    // we need to pass related smartobject information to the designer frame so Related Items can be displayed
                    propertyValueXml = new XElement("Property");
                    // Secondary SmartObjects are sent only for the three SharePoint start types,
                    // the same condition that hid StartForm above.
                    propertyNameXml = new XElement("Name", "SecondarySmartObjects");
                    propertyValueXml.Add(propertyNameXml);
                    valueXml = new XElement("Value");
                    string existingItemReferenceName = null;
                    // The primary item reference name of an existing process is looked up only
                    // when processId parses as an integer. On the settings path processId is
                    // empty, so the name stays null and the attachment entry keeps its own
                    // SmartObject name.
                    int processIdNumber = -1;
                    if (int.TryParse(processId, out processIdNumber)) {
                        existingItemReferenceName = GetExistingSecondaryItemReferenceName(processIdNumber, sqlConnectionString);
                    }
                    // The helper opens its own SmartObject server connection from the connection
                    // string. It appends a SecondaryItemRef element into valueXml even when no
                    // related object qualifies.
                    SetSecondarySmartObjectElement(hostServerConnectionString, sharePointListSmartObject, valueXml, existingItemReferenceName);

                    propertyValueXml.Add(valueXml);
                    inputdataElement.Add(propertyValueXml);
                }
            } else {
                // Without SharePoint data, the start type is still recorded, both SharePoint flags
                // are written as the text False, and a warning is logged through a Logger that is
                // disposed straight after.
                AddInputDataProperty(inputdataElement, "WorkflowStartType", eStartType);
                AddInputDataProperty(inputdataElement, "IsSharepoint2013ProcessEnabled", false.ToString());
                AddInputDataProperty(inputdataElement, "IsDocLib", false.ToString());
                using (var logger = new Logger()) {
                    logger.LogWarning(LogSourceTypes.ClientSide, ExecutingAssembly, ExecutingClass, "Collect Designer Data For SharePoint", Resources.SharePoint2013_InputParametersNotSet_Warning);
                }
            }
        }

        /// <summary>
        /// Reads the stored process definition for processId and returns the name attribute of its
        /// first itemReference whose primary attribute equals true in any casing. It returns null
        /// when there is no SQL connection string, no definition, no Xml child, no such reference
        /// or no name attribute. The Xml child holds XML as text, so it is parsed a second time;
        /// malformed XML at either step makes XElement.Parse throw.
        /// </summary>
        private static string GetExistingSecondaryItemReferenceName(int processId, string sqlConnectionString) {
            string existingItemReferenceName = null;
            if (!string.IsNullOrEmpty(sqlConnectionString)) {
                var frameworkBase = new FrameworkBase();
                string processDefinitionXml = frameworkBase.GetProcessXMLById(processId, sqlConnectionString, 0);
                if (!string.IsNullOrEmpty(processDefinitionXml)) {
                    var processDefXml = XElement.Parse(processDefinitionXml);
                    if (processDefXml != null) {
                        var xmlEl = processDefXml.Element("Xml");
                        if (xmlEl != null) {
                            // Only itemReference elements directly under itemReferences children
                            // of the inner root are searched, and the first primary one wins.
                            var firstPrimaryItemRef = XElement.Parse(xmlEl.Value).Elements("itemReferences")
                                .Elements("itemReference")
                                .FirstOrDefault(x => x.Attribute("primary") != null && x.Attribute("primary").Value.Equals("true", StringComparison.OrdinalIgnoreCase));
                            if (firstPrimaryItemRef != null) {
                                if (firstPrimaryItemRef.Attribute("name") != null) {
                                    existingItemReferenceName = firstPrimaryItemRef.Attribute("name").Value;
                                }
                            }
                        }
                    }
                }
            }
            return existingItemReferenceName;
        }

        /// <summary>
        /// Builds an item reference name for an associated SmartObject and returns the display name
        /// through the out parameter. Starting from the SmartObject name, each associated property
        /// appends _ and its MapTo unless the name already ends with it. After each property the
        /// candidate is compared exactly with every SmartObject/ItemReferenceName already in
        /// secondaryItemRefEl. Example: Orders with MapTo CustomerID gives Orders_CustomerID, which
        /// is returned if it is free. With no associated properties the bare name is returned; once
        /// the properties run out, the last candidate is returned even if it is taken.
        /// </summary>
        private static string CreateSecondaryItemReferenceName(SmartObject smartObject, Association association, XElement secondaryItemRefEl, out string displayName) {
            var itemRefName = smartObject.Name;
            displayName = smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
            foreach (AssociatedProperty associatedProperty in association.AssociatedProperties) {
                if (!itemRefName.EndsWith(associatedProperty.MapTo, StringComparison.OrdinalIgnoreCase)) {
                    itemRefName = itemRefName + "_" + associatedProperty.MapTo;
                    // The display name gets a suffix of a space, a hyphen and a space, then the
                    // MapTo with every _x0020_ sequence removed, so a MapTo of Customer_x0020_ID
                    // adds the suffix CustomerID.
                    displayName = displayName + " - " + associatedProperty.MapTo.Replace("_x0020_", string.Empty);
                }

                // Stop as soon as the name no longer conflicts with an existing item reference.
                if (!secondaryItemRefEl.Elements().Where(smartObjectElement => smartObjectElement.Name == "SmartObject")
                    .Elements().Any(smartObjectNameElement => smartObjectNameElement.Name == "ItemReferenceName" && smartObjectNameElement.Value == itemRefName)) {
                    return itemRefName;
                }
            }
            return itemRefName;
        }

        /// <summary>
        /// Retrieve the SmartObjects and FolioData(ItemReferences) and append that to the ValueXml node.
        /// </summary>
        /// <param name="hostServerConnectionString"></param>
        /// <param name="SmartObjectSystemName"></param>
        /// <param name="valueEl"></param>
        private static void SetSecondarySmartObjectElement(string hostServerConnectionString, string SmartObjectSystemName, XElement valueEl, string existingSecondaryItemReferenceName) {
            // Create a connection to the SmartobjectClientserver
            SmartObjectClientServer sos = null;
            // Opens a SmartObject server connection that the using block below closes once all
            // lookups are done; a failure to open propagates to the caller.
            sos = new SmartObjectClientServer();
            sos.CreateConnection();
            sos.Connection.Open(hostServerConnectionString);

            SmartObject smartObject = null;
            SmartObject attachmentSmartObject = null;

            // Create a elementBuilder to write SmartObject metadata to an xml element
            var secondaryItemRefXml = new XElement("SecondaryItemRef");

            // Entries are gathered into secondaryItemRefXml first, so each new item reference name
            // can be checked against those already kept, including the attachment entry.
            using (sos.Connection) {
                // Get the smartobject for this project
                smartObject = sos.GetSmartObject(SmartObjectSystemName);

                // Check if it has an attachment entry associated
                try {
                    string attachmentItemReferenceName = string.Empty;
                    // The attachment SmartObject is looked up by appending the resource postfix to
                    // the list SmartObject name. Any exception anywhere in this block is
                    // swallowed, and the attachment entry is then left out.
                    attachmentSmartObject = sos.GetSmartObject(SmartObjectSystemName + Resources.AttachmentsPostFix);
                    if (attachmentSmartObject != null) {
                        attachmentItemReferenceName = attachmentSmartObject.Name;
                        // When the process already has a primary item reference, the attachment
                        // reference name is that name plus the postfix, so it stays in step with
                        // the existing reference. Otherwise the attachment SmartObject's own name
                        // is used.
                        if (!string.IsNullOrEmpty(existingSecondaryItemReferenceName)) {
                            attachmentItemReferenceName = existingSecondaryItemReferenceName + Resources.AttachmentsPostFix;
                        }

                        // Create SmartObject XML to be added to container
                        var attachmentSmartObjectXml = new XElement("SmartObject");
                        var sonameXml = new XElement("SmartObjectName", attachmentSmartObject.Name);
                        var itemRefXml = new XElement("ItemReferenceName", attachmentItemReferenceName);
                        var itemRefDisplayXml = new XElement("ItemReferenceDisplayName", attachmentSmartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));
                        var sodisplayXml = new XElement("SmartObjectDisplayName", attachmentSmartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));
                        var parentsonameXml = new XElement("SmartObjectParentName", smartObject.Name);
                        var soIdXml = new XElement("SmartObjectID", attachmentSmartObject.Guid);

                        // Add association properties to SmartObject element
                        var assPropsVariable = new XElement("SmartObjectAssProps");
                        // The attachment link is always a fixed ID-to-ID association, and its
                        // method is always the list method GetAttachments, with a display name
                        // taken from resources.
                        var assPropVariable = new XElement("SmartObjectAssProp");
                        var sourceELement = new XElement("Source");
                        sourceELement.Add("ID");
                        var targetElement = new XElement("Target");
                        targetElement.Add("ID");
                        assPropVariable.Add(sourceELement);
                        assPropVariable.Add(targetElement);
                        assPropsVariable.Add(assPropVariable);

                        // Add harcoded methodName
                        var methodVariable = new XElement("Method");
                        methodVariable.Add(new XElement("Name", "GetAttachments"));
                        methodVariable.Add(new XElement("DisplayName", Resources.GetAttachments));
                        methodVariable.Add(new XElement("Type", "list"));
                        // Child order is the same for attachment and association entries:
                        // ItemReferenceName, ItemReferenceDisplayName, SmartObjectName,
                        // SmartObjectDisplayName, SmartObjectParentName, SmartObjectID,
                        // SmartObjectAssProps, Method.
                        attachmentSmartObjectXml.Add(itemRefXml);
                        attachmentSmartObjectXml.Add(itemRefDisplayXml);
                        attachmentSmartObjectXml.Add(sonameXml);
                        attachmentSmartObjectXml.Add(sodisplayXml);
                        attachmentSmartObjectXml.Add(parentsonameXml);
                        attachmentSmartObjectXml.Add(soIdXml);
                        attachmentSmartObjectXml.Add(assPropsVariable);
                        attachmentSmartObjectXml.Add(methodVariable);
                        secondaryItemRefXml.Add(attachmentSmartObjectXml);
                    }
                } catch (Exception) {
                    attachmentSmartObject = null;
                }
                // Without the main SmartObject, no association entries are added.
                if (smartObject != null) {
                    // Iterate through associations/[associated_smartobject] to set node with current smartobjects relationships

                    foreach (Association association in smartObject.Associations) {
                        // Get SmartObject by guid
                        SmartObject soAssociation = sos.GetSmartObject(association.SoName);

                        // Create SmartObject XML to be added to container
                        var relatedSmartObjectXml = new XElement("SmartObject");
                        var displayName = string.Empty;
                        // The reference name is checked only against the entries kept so far, and
                        // the display name comes back through the out parameter for the next
                        // element.
                        var itemRefXml = new XElement("ItemReferenceName", CreateSecondaryItemReferenceName(soAssociation, association, secondaryItemRefXml, out displayName));
                        var itemRefDisplayXml = new XElement("ItemReferenceDisplayName", displayName);
                        var sonameXml = new XElement("SmartObjectName", soAssociation.Name);
                        var sodisplayXml = new XElement("SmartObjectDisplayName", soAssociation.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));
                        var parentsonameXml = new XElement("SmartObjectParentName", smartObject.Name);
                        var soIdXml = new XElement("SmartObjectID", soAssociation.Guid);

                        // Add association properties to SmartObject element
                        var assPropsVariable = new XElement("SmartObjectAssProps");
                        // Each associated property becomes a Source and Target pair: Source holds
                        // the property name and Target the MapTo name it maps to.
                        foreach (AssociatedProperty associatedProperty in association.AssociatedProperties) {
                            var smartObjectAssProps = new XElement("SmartObjectAssProp");
                            var associatedPropertyName = new XElement("Source");
                            associatedPropertyName.Add(associatedProperty.Name);
                            var associatedMapping = new XElement("Target");
                            associatedMapping.Add(associatedProperty.MapTo);
                            smartObjectAssProps.Add(associatedPropertyName);
                            smartObjectAssProps.Add(associatedMapping);
                            assPropsVariable.Add(smartObjectAssProps);
                        }

                        // Add method name with default property
                        var methodProperty = new XElement("Method");
                        // The method is chosen in a fixed order: a default Create method, else a
                        // default Read method, else the first list method in AllMethods, else the
                        // first read method there. Each loop stops at its first match.
                        var defaultMethods = soAssociation.Default.DefaultMethods;
                        var addForEachMethod = false;

                        // Prefer a create method, then a read method, from the smartobject defaults.
                        if (defaultMethods.Count > 0) {
                            foreach (SourceCode.SmartObjects.Client.DefaultMethod method in defaultMethods) {
                                if (method.Type == DefaultsMethodType.Create) {
                                    methodProperty.Add(new XElement("Name", method.Method.Name));
                                    methodProperty.Add(new XElement("DisplayName", method.Method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
                                    // Type is written as the enum's name, for example Create or
                                    // Read.
                                    methodProperty.Add(new XElement("Type", method.Type));
                                    addForEachMethod = true;
                                    break;
                                }
                            }
                            if (!addForEachMethod) {
                                foreach (SourceCode.SmartObjects.Client.DefaultMethod method in defaultMethods) {
                                    if (method.Type == DefaultsMethodType.Read) {
                                        methodProperty.Add(new XElement("Name", method.Method.Name));
                                        methodProperty.Add(new XElement("DisplayName", method.Method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
                                        methodProperty.Add(new XElement("Type", method.Type));
                                        addForEachMethod = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!addForEachMethod) {
                            var defaultMethods2 = soAssociation.AllMethods;
                            if (defaultMethods2.Count > 0) {
                                // The fallback methods come from all methods of the associated
                                // SmartObject, filtered by method type.
                                foreach (var method in defaultMethods2.Where(x => x.Type == MethodType.list)) {
                                    methodProperty.Add(new XElement("Name", method.Name));
                                    methodProperty.Add(new XElement("DisplayName", method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
                                    methodProperty.Add(new XElement("Type", method.Type));
                                    addForEachMethod = true;
                                    break;
                                }

                                if (!addForEachMethod) {
                                    foreach (var method in defaultMethods2.Where(x => x.Type == MethodType.read)) {
                                        methodProperty.Add(new XElement("Name", method.Name));
                                        methodProperty.Add(new XElement("DisplayName", method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
                                        methodProperty.Add(new XElement("Type", method.Type));
                                        addForEachMethod = true;
                                        break;
                                    }
                                }
                            }
                        }
                        relatedSmartObjectXml.Add(itemRefXml);
                        relatedSmartObjectXml.Add(itemRefDisplayXml);
                        relatedSmartObjectXml.Add(sonameXml);
                        relatedSmartObjectXml.Add(sodisplayXml);
                        relatedSmartObjectXml.Add(parentsonameXml);
                        relatedSmartObjectXml.Add(soIdXml);
                        relatedSmartObjectXml.Add(assPropsVariable);
                        // An association with no usable method is dropped entirely, so later
                        // entries are not compared against its name.
                        if (addForEachMethod) {
                            relatedSmartObjectXml.Add(methodProperty);
                            secondaryItemRefXml.Add(relatedSmartObjectXml);
                        }
                    }
                }
            }
            //Adding "SecondaryItemRef" Node to the value element
            valueEl.Add(secondaryItemRefXml);
        }

        /// <summary>
        /// Looks up the first SmartForms runtime field for a site through the helper SmartObject's
        /// GetSmartFormsEnvironmentFields list method and appends its name and value as two
        /// properties. Nothing is added when the connection string is empty. When the method
        /// returns no rows, both properties are still added with empty text.
        /// </summary>
        private static void AddSmartFormsEnvironmentFields(XElement inputdataElement, string hostServerConnectionString, string sharePointSiteUrl) {
            if (!string.IsNullOrEmpty(hostServerConnectionString)) {
                string smartFormsRuntimeSP2013Name = string.Empty;
                string smartFormsRuntimeSP2013Value = string.Empty;
                using (var equalsFilterFieldType = new SourceCode.SmartObjects.Client.Filters.Equals()) {
                    // we need filtering on field type since this smart object will return many value/pairs within a site collection.
                    equalsFilterFieldType.Left = new SourceCode.SmartObjects.Client.Filters.PropertyExpression("FieldType", SourceCode.SmartObjects.Client.PropertyType.Text);
                    // Only rows whose FieldType equals SmartFormsRuntimeField are returned.
                    equalsFilterFieldType.Right = new SourceCode.SmartObjects.Client.Filters.ValueExpression("SmartFormsRuntimeField", SourceCode.SmartObjects.Client.PropertyType.Text);

                    SmartObjectClientServer smartObjectClientServer = new SmartObjectClientServer();
                    SmartObject smartObject = null;
                    System.Data.DataTable dataTable = null;
                    try {
                        // The connection is disposed by this using block; the finally below only
                        // clears local references.
                        using (BaseAPIConnection connection = smartObjectClientServer.CreateConnection()) {
                            connection.Open(hostServerConnectionString);

                            // create a smart object that references the SharePoint_Integration_Workflow_Helper_Methods smartobject
                            smartObject = smartObjectClientServer.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                            string methodName = "GetSmartFormsEnvironmentFields";
                            smartObject.MethodToExecute = methodName;
                            smartObject.ListMethods[methodName].Filter = equalsFilterFieldType;
                            // The site URL is the method's one input, and the filter is attached
                            // to the same list method before it runs.
                            smartObject.ListMethods[methodName].InputProperties["K2_Int_SiteUrl"].Value = sharePointSiteUrl;

                            // run the method and place the results into a datatable
                            dataTable = smartObjectClientServer.ExecuteListDataTable(smartObject);

                            // iterate through all returned rows and place the field/value pairs for any installed runtime parameters
                            if (dataTable.Rows.Count > 0) {
                                // we only need to see if there is one SmartFormsRuntimeSP2013 parameter much, much more would be overkill.
                                smartFormsRuntimeSP2013Name = dataTable.Rows[0]["FieldName"].ToString();
                                smartFormsRuntimeSP2013Value = dataTable.Rows[0]["FieldValue"].ToString();
                            }
                        }
                    } finally {
                        if (dataTable != null)
                            dataTable = null;

                        if (smartObjectClientServer != null)
                            smartObjectClientServer = null;
                    }
                }
                AddInputDataProperty(inputdataElement, "SmartFormsRuntimeSP2013Name", smartFormsRuntimeSP2013Name);
                AddInputDataProperty(inputdataElement, "SmartFormsRuntimeSP2013Value", smartFormsRuntimeSP2013Value);
            }
        }

        /// <summary>
        /// Calls the helper SmartObject's GetVelvaDexettings method for a site and appends two
        /// properties: whether the application has full control, and the forms base URL. If the
        /// helper SmartObject is not found, the defaults false and empty are written. The
        /// full-control value must be True or False in any casing, because bool.Parse throws
        /// FormatException otherwise.
        /// </summary>
        private static void SetK2ApplicationFullRights(XElement inputdataElement, string hostServerConnection, string sharePointSiteUrl) {
            bool isFullControl = false;
            string smartFormsBaseUrl = string.Empty;
            SmartObjectClientServer sos = null;

            // Create a connection to the SmartobjectClientserver
            sos = new SmartObjectClientServer();
            sos.CreateConnection();
            using (var connection = sos.CreateConnection()) {
                connection.Open(hostServerConnection);

                using (sos.Connection) {
                    // Get the smartobject for SharePoint_Integration_Workflow_Helper_Methods
                    var SharePointHelperSmartObject = sos.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");

                    if (SharePointHelperSmartObject != null) {
                        //k2_Int_K2_App_Site_URL
                        SharePointHelperSmartObject.GetMethod("GetVelvaDexettings").InputProperties["k2_Int_K2_App_Site_URL"].Value = sharePointSiteUrl;
                        SharePointHelperSmartObject.MethodToExecute = "GetVelvaDexettings";
                        sos.ExecuteScalar(SharePointHelperSmartObject);

                        isFullControl = bool.Parse(SharePointHelperSmartObject.Properties["Application_Full_Control"].Value);
                        smartFormsBaseUrl = SharePointHelperSmartObject.Properties["Forms_Base_URL"].Value;
                    }
                }

                // Both properties are written whether or not the helper was found, after the inner
                // block has disposed the server connection.
                AddInputDataProperty(inputdataElement, "K2ApplicationFullControl", isFullControl);
                AddInputDataProperty(inputdataElement, "K2ApplicationFormsBaseURL", smartFormsBaseUrl);
            }
        }

        /// <summary>
        /// Fills the client-event properties for a SharePoint list: the default edit and display
        /// form URLs, whether each form is overridden, the list SmartObject Guid and an optional
        /// relative runtime URL. It then sets ContextType to FormsSP and ProjectPrefix to the site
        /// name. The caller's hostServerConnection is assigned to the server object and disposed by
        /// the using block, so the caller cannot reuse it after this call.
        /// </summary>
        private static void SetSharePointClientEventInputProperties(BaseAPIConnection hostServerConnection, string listId, string siteUrl, XElement inputdataElement, Dictionary<string, string> paramsDict, string smartObjectGuid) {
            SmartObjectClientServer sos = null;

            // Create a connection to the SmartobjectClientserver
            sos = new SmartObjectClientServer();
            sos.CreateConnection();

            // Reuse connection
            sos.Connection = hostServerConnection;

            string projectPrefix = string.Empty;

            using (sos.Connection) {
                var smartobject = sos.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                if (smartobject != null) {
                    // Execute method to get SharePoint Edit and Display Form Urls.
                    SmartMethodBase listDetailsMethod = smartobject.GetMethod("GetSharePointListDetails");
                    // GetSharePointListDetails takes the list id and the site URL. Its relative
                    // form URLs, read afterwards from the SmartObject's properties, are joined to
                    // the site URL with Combine, which lowercases the result.
                    listDetailsMethod.InputProperties["ListId"].Value = listId;
                    listDetailsMethod.InputProperties["SiteURL"].Value = siteUrl;
                    smartobject.MethodToExecute = "GetSharePointListDetails";
                    SmartObject resultObject = sos.ExecuteScalar(smartobject);
                    AddInputDataProperty(inputdataElement, "DefaultEditFormUrl", Combine(new string[] { siteUrl, smartobject.Properties["ListDefaultEditFormUrl"].Value }));
                    AddInputDataProperty(inputdataElement, "DefaultDisplayFormUrl", Combine(new string[] { siteUrl, smartobject.Properties["ListDefaultDisplayFormUrl"].Value }));

                    SmartMethodBase listFormsUrlMethod = smartobject.GetMethod("GetSharePointListFormsUrl");
                    listFormsUrlMethod.InputProperties["K2_Int_SiteUrl"].Value = siteUrl;
                    listFormsUrlMethod.InputProperties["K2_Int_ListId"].Value = listId;
                    smartobject.MethodToExecute = "GetSharePointListFormsUrl";
                    // A second call fetches the list forms URLs. ProjectPrefix comes from its
                    // SiteName and stays empty if the call returns null.
                    resultObject = sos.ExecuteScalar(smartobject);
                    if (resultObject != null) {
                        projectPrefix = resultObject.Properties["SiteName"].Value.ToString();
                    }

                    string displayFormUrl = smartobject.Properties["K2_Int_DisplayFormUrl"].Value;
                    string editFormUrl = smartobject.Properties["K2_Int_EditFormUrl"].Value;

                    // A form counts as overridden when its URL property is non-empty, and the flag
                    // is written as the text True or False.
                    if (string.IsNullOrEmpty(displayFormUrl)) {
                        AddInputDataProperty(inputdataElement, "SPDisplayFormOverridden", "False");
                    } else {
                        AddInputDataProperty(inputdataElement, "SPDisplayFormOverridden", "True");
                    }

                    if (string.IsNullOrEmpty(editFormUrl)) {
                        AddInputDataProperty(inputdataElement, "SPEditFormOverridden", "False");
                    } else {
                        AddInputDataProperty(inputdataElement, "SPEditFormOverridden", "True");
                    }
                }

                AddInputDataProperty(inputdataElement, "ListSmartObjectGuid", smartObjectGuid);
            }

            // The relative runtime URL is passed through only when the caller supplied it.
            if (paramsDict.ContainsKey("SPDefaultRelativeRuntimeUrl")) {
                AddInputDataProperty(inputdataElement, "SPDefaultRelativeRuntimeUrl", paramsDict["SPDefaultRelativeRuntimeUrl"].ToString());
            }

            // ContextType and ProjectPrefix must each exist exactly once in the input data:
            // SingleOrDefault throws on duplicates, and the Element call throws
            // NullReferenceException when the property is absent.
            var contextType = inputdataElement.Elements("Property").SingleOrDefault(x => string.Equals(x.Element("Name").Value, "ContextType")).Element("Value");
            contextType.Value = "FormsSP";

            var defaultProjectPrefix = inputdataElement.Elements("Property").SingleOrDefault(x => string.Equals(x.Element("Name").Value, "ProjectPrefix")).Element("Value");
            defaultProjectPrefix.Value = projectPrefix;
        }

        /// <summary>
        /// Fetches designer data for a site, list and category in one call to the helper
        /// SmartObject's GetDesignerData method and appends it to the input data. It returns
        /// quietly when there is no connection string, no helper SmartObject, no such method or no
        /// result properties. EditFormGuid and EditFormName are always written. The remaining form,
        /// permission and URL settings, and the ContextType and ProjectPrefix overwrites, happen
        /// only when generalParamsSet is true.
        /// </summary>
        private static void GetDesignerDataFromIntegrationBroker(XElement inputdataElement, string hostServerConnectionString, string siteUrl, string listId, string categoryId, Dictionary<string, string> paramsDict, string smartObjectGuid, bool generalParamsSet) {
            if (string.IsNullOrEmpty(hostServerConnectionString)) {
                return;
            }
            var sos = new SmartObjectClientServer();
            // The connection opened here is disposed when the using block ends, including on the
            // early returns inside it.
            using (var connection = sos.CreateConnection()) {
                connection.Open(hostServerConnectionString);
                var smartObject = sos.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                if (smartObject == null) {
                    return;
                }
                var method = smartObject.GetMethod("GetDesignerData");
                if (method == null) {
                    return;
                }
                method.InputProperties["K2_Int_SiteUrl"].Value = siteUrl;
                method.InputProperties["K2_Int_ListId"].Value = listId;
                method.InputProperties["CategoryId"].Value = categoryId;
                smartObject.MethodToExecute = "GetDesignerData";
                var methodResult = sos.ExecuteScalar(smartObject);
                // Every value below is read from this result's properties and converted with
                // ToString before it is appended.
                var properties = methodResult.Properties;
                if (properties == null) {
                    return;
                }
                AddInputDataProperty(inputdataElement, "EditFormGuid", properties["EditFormGuid"].Value.ToString());
                AddInputDataProperty(inputdataElement, "EditFormName", properties["EditFormName"].Value.ToString());
                if (!generalParamsSet)
                    return;

                // For general params we need to also retrieve the following
                AddInputDataProperty(inputdataElement, "IsAnyFormsInCategory", properties["AnyFormInCategory"].Value.ToString());
                AddInputDataProperty(inputdataElement, "SmartFormsRuntimeSP2013Name", properties["FieldName"].Value.ToString());
                AddInputDataProperty(inputdataElement, "SmartFormsRuntimeSP2013Value", properties["FieldValue"].Value.ToString());
                AddInputDataProperty(inputdataElement, "K2ApplicationFullControl", properties["Application_Full_Control"].Value.ToString());
                AddInputDataProperty(inputdataElement, "K2ApplicationFormsBaseURL", properties["Forms_Base_URL"].Value.ToString());
                // Each default form URL is the site URL joined to the list's relative form URL.
                // Combine lowercases both and writes any shared stretch of text once, for instance
                // a site ending in /sites/a and a form path starting with /sites/a.
                AddInputDataProperty(inputdataElement, "DefaultEditFormUrl", Combine(new string[] { siteUrl, properties["ListDefaultEditFormUrl"].Value.ToString() }));
                AddInputDataProperty(inputdataElement, "DefaultDisplayFormUrl", Combine(new string[] { siteUrl, properties["ListDefaultDisplayFormUrl"].Value.ToString() }));
                // The override flags are read from the helper SmartObject's own properties rather
                // than from the method result.
                AddInputDataProperty(inputdataElement, "SPDisplayFormOverridden", string.IsNullOrEmpty(smartObject.Properties["K2_Int_DisplayFormUrl"].Value) ? "False" : "True");
                AddInputDataProperty(inputdataElement, "SPEditFormOverridden", string.IsNullOrEmpty(smartObject.Properties["K2_Int_EditFormUrl"].Value) ? "False" : "True");
                AddInputDataProperty(inputdataElement, "ListSmartObjectGuid", smartObjectGuid);
                if (paramsDict.ContainsKey("SPDefaultRelativeRuntimeUrl")) {
                    AddInputDataProperty(inputdataElement, "SPDefaultRelativeRuntimeUrl", paramsDict["SPDefaultRelativeRuntimeUrl"].ToString());
                }
                // These overwrites need ContextType and ProjectPrefix to exist exactly once. In
                // CollectDesignerDataForSharePoint, Scope is overwritten separately afterwards.
                var contextType = inputdataElement.Elements("Property").SingleOrDefault(x => string.Equals(x.Element("Name").Value, "ContextType")).Element("Value");
                contextType.Value = "FormsSP";
                var defaultProjectPrefix = inputdataElement.Elements("Property").SingleOrDefault(x => string.Equals(x.Element("Name").Value, "ProjectPrefix")).Element("Value");
                defaultProjectPrefix.Value = properties["SiteName"].Value.ToString();
            }
        }
        #endregion

        #region Common business logic

        /// <summary>
        /// Returns the forms recorded in a category. It reads the category's form entries, turns
        /// each dataId attribute into a Guid, and asks the forms manager for all of them in one
        /// call. The result is null when the category is not found or the manager returns nothing,
        /// and a malformed dataId makes the Guid constructor throw. The catch only rethrows and the
        /// finally only clears local references.
        /// </summary>
        private static FormInfoCollection GetFormsPerCategory(int CategoryId, string HostServerConnectionString, FormsManager formsManager) {
            CategoryServer categoryServer = null;
            Category category = null;
            FormInfoCollection collectionAssociationFilteredXmlNode = null;
            FormExplorer exp = null;
            try {
                categoryServer = new CategoryServer();
                categoryServer.CreateConnection();
                categoryServer.Connection.Open(HostServerConnectionString);
                category = categoryServer.GetCategoryManager(1, true).Categories.GetCategoryById(CategoryId);
                if (category != null) {
                    XmlDocument doc = categoryServer.GetCategoryData(category, CategoryServer.dataType.Forms.ToString());
                    List<Guid> DataIdList = new List<Guid>();
                    // Each object under /categories/objects in the returned document contributes
                    // one form id.
                    foreach (XmlNode node in doc.SelectNodes("/categories/objects/object")) {
                        DataIdList.Add(new Guid(node.Attributes["dataId"].Value));
                    }
                    exp = formsManager.GetForms(DataIdList);
                    if (exp != null) {
                        collectionAssociationFilteredXmlNode = exp.Forms;
                    }
                }
            } catch (Exception) {
                throw;
            } finally {
                categoryServer = null;
                category = null;
                exp = null;
            }
            return collectionAssociationFilteredXmlNode;
        }

        /// <summary>
        /// This method retrieve all Forms in a Category
        /// </summary>
        /// <param name="categoryId">Category Id</param>
        /// <param name="hostServerConnectionString">Host server connection string</param>
        /// <returns></returns>

        internal static List<SourceCode.Forms.Authoring.Form> GetCategoryForms(int categoryId, string hostServerConnectionString, FormsManager formsManager) {
            // Uses the same category lookup as GetFormsPerCategory, but loads each form definition
            // one by one over a forms-manager connection and wraps it in an authoring Form. An
            // unknown category or an empty connection string gives an empty list rather than null.
            List<SourceCode.Forms.Authoring.Form> formInstances = new List<SourceCode.Forms.Authoring.Form>();
            Category category = null;
            CategoryServer categoryServer = null;
            SourceCode.Forms.Authoring.Form appSiteForm = null;
            try {
                categoryServer = new CategoryServer();
                categoryServer.CreateConnection();
                categoryServer.Connection.Open(hostServerConnectionString);
                category = categoryServer.GetCategoryManager(1, true).Categories.GetCategoryById(categoryId);
                if (category != null) {
                    XmlDocument doc = categoryServer.GetCategoryData(category, CategoryServer.dataType.Forms.ToString());
                    if (!string.IsNullOrEmpty(hostServerConnectionString)) {
                        // The forms-manager connection stays open for the whole loop and is
                        // disposed afterwards.
                        using (var connection = formsManager.CreateConnection()) {
                            connection.Open(hostServerConnectionString);
                            foreach (XmlNode node in doc.SelectNodes("/categories/objects/object")) {
                                appSiteForm = new SourceCode.Forms.Authoring.Form(formsManager.GetFormDefinition(new Guid(node.Attributes["dataId"].Value)));
                                if (appSiteForm != null)
                                    formInstances.Add(appSiteForm);
                            }
                        }
                    }
                }
                // The finally block runs after the return value is chosen and only clears local
                // references.
                return formInstances;
            } finally {
                category = null;
                categoryServer = null;
                appSiteForm = null;
            }
        }
        #endregion

        #region Methods specific to jQuery Portal
        /// <summary>
        /// This method gets a list of sharepoint solution participant groups
        /// </summary>
        /// <param name="sharePointSiteUrl">SharePoint site url</param>
        /// <param name="HostServerConnectionString">Host server connection string</param>
        /// <returns>List<string></returns>
        internal static List<string> GetSolutionParticipantGroups(string sharePointSiteUrl, string HostServerConnectionString) {
            // The integration manager is disposed once the participant list has been obtained.
            using (var wb = new WorkflowIntegrationManager(HostServerConnectionString)) {
                return wb.GetSolutionParticipants(sharePointSiteUrl);
            }
        }
        #endregion
        #region Common Utility Methods
        /// <summary>
        /// Add Itemreference data into the inputData
        /// </summary>
        /// <param name="inputdataElement"></param>
        /// <param name="itemReferenceContextPluginXml"></param>
        private static void AddIntputDataItemReferences(XElement inputdataElement, XElement itemReferenceContextPluginXml) {
            // Finds the Name element whose text is exactly ItemReferencesData; SingleOrDefault
            // throws if more than one property has that name.
            var itemReferenceProp = inputdataElement.Elements("Property").Elements("Name").SingleOrDefault(p => p.Value.Equals("ItemReferencesData"));
            if (itemReferenceProp != null) {
                if (itemReferenceProp.Parent != null) {
                    var valueEl = itemReferenceProp.Parent.Element("Value");
                    if (valueEl != null) {
                        var ctxPluginsEl = valueEl.Element("ContextPlugins");
                        // The plugin XML is added to the parent of ContextPlugins, the Value
                        // element, as a sibling of ContextPlugins. If Value or ContextPlugins is
                        // missing, nothing is added.
                        if (ctxPluginsEl != null && ctxPluginsEl.Parent != null) {
                            ctxPluginsEl.Parent.Add(itemReferenceContextPluginXml);
                        }
                    }
                }
            } else {
                // If its not present add it
                AddInputDataProperty(inputdataElement, "ItemReferencesData", itemReferenceContextPluginXml);
            }
        }

        /// <summary>
        /// Add input data properties to the inputdata
        /// </summary>
        /// <param name="inputdataElement">input data element</param>
        /// <param name="propertyName">name of hte property</param>
        /// <param name="value">value</param>
        internal static void AddInputDataProperty(XElement inputdataElement, string propertyName, object value) {
            // Always appends a new Property with Name, then Value, and never replaces an existing
            // one, so two calls with one name leave two properties. LINQ to XML turns the value
            // into text: strings stay as they are, bool becomes lowercase true or false, Guid and
            // enum values go through ToString, an XElement becomes a child element, and null
            // leaves Value empty.
            var e = new XElement("Property",
                        new XElement("Name", propertyName),
                        new XElement("Value", value));

            inputdataElement.Add(e);
        }
        #endregion

        #region Needed for input/output
        /// <summary>
        /// Will update the server table if exist with the latest status info of the workflow
        /// </summary>
        /// <param name="workflowName">name of the workflow</param>
        /// <param name="processId">workflow Id</param>
        /// <param name="workflowStatus">status of the workflow</param>
        /// <param name="hostServerConnectionString">connection to the workflow server</param>
        /// <param name="xmlInputData">input data</param>
        /// <param name="xmlProcess">process xml</param>
        internal static void UpdateSharePointWorkflowInfo(string workflowName, int processId, string workflowStatus, string hostServerConnectionString, XmlDocument xmlInputData, XmlDocument xmlProcess) {
            // Get the workflow settings id from the inputdata
            var settingsId = Helpers.ReadInputData(xmlInputData.InnerXml, "SharePointWorkflowSettingsId");
            // The status is parsed without regard to case before the settings id is checked, so an
            // unknown status throws ArgumentException even for a process without SharePoint
            // settings.
            WorkflowStatus workflowStatusEnum = (WorkflowStatus)Enum.Parse(typeof(WorkflowStatus), workflowStatus, true);

            // It has a SharePoint WorkflowId
            if (settingsId != null) {
                // Set the default value
                var startType = default(WorkflowStartType);
                // A connection string is required only for SharePoint processes, and its absence
                // throws ArgumentNullException. The settings id must also be a valid Guid string.
                if (string.IsNullOrEmpty(hostServerConnectionString)) {
                    throw new ArgumentNullException("hostServerConnectionString");
                }

                // Parse the SharePoint workflow settings id
                Guid sharePointWorkflowId = new Guid(settingsId);
                XmlNodeList sharePointRemoteEventTypes;
                // The start type is derived from the remote event type nodes. None leaves the
                // default. Exactly one, whose value is 1111, gives Manual. More than one,
                // including 1111, gives EventAndManual. Any other set gives Events.
                sharePointRemoteEventTypes = xmlProcess.SelectNodes("/Process/WebWorkflowView/Settings/SharePoint15Settings/SharePointRemoteEventTypes/SharePointRemoteEventType");

                // Get number of remote event types
                if (sharePointRemoteEventTypes.Count > 0) {
                    // The predicate matches when any SharePointRemoteEventType child has the text
                    // 1111, so in the multi-node case its position does not matter.
                    if (sharePointRemoteEventTypes.Count == 1 && xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/SharePoint15Settings/SharePointRemoteEventTypes[SharePointRemoteEventType='1111']") != null) {
                        startType = (WorkflowStartType)Enum.Parse(typeof(WorkflowStartType), "Manual");
                    } else if (sharePointRemoteEventTypes.Count > 1 && xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/SharePoint15Settings/SharePointRemoteEventTypes[SharePointRemoteEventType='1111']") != null) {
                        startType = (WorkflowStartType)Enum.Parse(typeof(WorkflowStartType), "EventAndManual");
                    } else {
                        startType = (WorkflowStartType)Enum.Parse(typeof(WorkflowStartType), "Events");
                    }
                }

                // Get the necessary, project configurations
                var siteUrl = Helpers.ReadInputData(xmlInputData.InnerXml, "SharePointSiteURL");
                // The list id, SmartObject name and IsDocLib are read under the same names
                // CollectDesignerDataForSharePoint writes. A missing or malformed list id or
                // IsDocLib makes the Guid constructor or bool.Parse throw.
                var listId = new Guid(Helpers.ReadInputData(xmlInputData.InnerXml, "SharePointListID"));
                var listSmartObject = Helpers.ReadInputData(xmlInputData.InnerXml, "ListSmartObjectSystemName");
                var isDocLib = bool.Parse(Helpers.ReadInputData(xmlInputData.InnerXml, "IsDocLib"));
                var editFormURL = Helpers.ReadInputData(xmlInputData.InnerXml, "SharePointEditFormURL");

                // The status, start type and list details are saved in one call, and the manager
                // is disposed afterwards.
                using (var workflowIntegrationManager = new WorkflowIntegrationManager(hostServerConnectionString)) {
                    workflowIntegrationManager.SaveSharePointWorkflowStatus(
                        workflowName, sharePointWorkflowId, workflowStatusEnum, startType, siteUrl, listId, listSmartObject, isDocLib, editFormURL);
                }
            }
        }
        #endregion
        /// <summary>
        /// Combines any number of URL parts
        /// </summary>
        /// <param name="parts"></param>
        /// <returns></returns>
        public static string Combine(params string[] parts) {
            // Parts are trimmed of trailing slashes, lowercased, then folded left to right, and
            // the longest end of the running URL that equals the start of the next part is written
            // only once. Example: x/sites/a/ and /sites/a/lists give x/sites/a/lists. With no
            // overlap the two parts are joined with no slash added. With fewer than two parts the
            // loop never runs and an empty string is returned.
            string url = string.Empty;
            var urlParts = new List<string>();
            foreach (var part in parts) {
                // A null part throws NullReferenceException here.
                urlParts.Add(part.TrimEnd('/').ToLower());
            }
            while (urlParts.Count > 1) {
                string workingUrl = string.Empty;
                string url1 = urlParts[0];
                string url2 = urlParts[1];
                string url2Remainder = string.Empty;
                // Overlaps are tried from length 1 upward, and each match overwrites workingUrl,
                // so the longest overlap found wins.
                for (int i = 1; i <= Math.Min(url1.Length, url2.Length); i++) {
                    int startIndex = url1.Length - i;
                    string startOfUrl2 = url1.Substring(startIndex, (url1.Length - startIndex));
                    string endOfUrl1 = url2.Substring(0, i);
                    if (startOfUrl2.Equals(endOfUrl1, StringComparison.InvariantCultureIgnoreCase)) {
                        string commonUrl = startOfUrl2;
                        // Replace removes every occurrence of the overlap text from url1; the
                        // overlap is then put back once between the two remainders.
                        string url1Remainder = url1.Replace(commonUrl, string.Empty);
                        url2Remainder = url2.Substring(commonUrl.Length);
                        workingUrl = url1Remainder + commonUrl + url2Remainder;
                    }
                }
                if (string.IsNullOrEmpty(workingUrl)) {
                    workingUrl = url1 + url2;
                }
                url = workingUrl;
                // The first two entries are replaced by their merge, so each pass shortens the
                // list by one until a single URL remains.
                urlParts.RemoveAt(0);
                urlParts[0] = url;
            }
            return url;
        }
    }
}
