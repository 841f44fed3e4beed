namespace SourceCode.WebDesigner.Authoring.Forms.SharePoint15
{
    using SourceCode.SharePoint15;
    using SourceCode.SharePoint15.Utilities;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Management;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Utility class for preparing data for process creation.
    /// </summary>
    internal static class GenerateProcess
    {
        #region Privte Constants

        /// <summary>
        /// The assembly name for where this class is executing.
        /// </summary>
        private const string ExecutingAssembly = "SourceCode.WebDesigner.Authoring.Forms.SharePoint15";

        /// <summary>
        /// The fully qualified name of this class.
        /// </summary>
        private const string ExecutingClass = "SourceCode.WebDesigner.Authoring.Forms.SharePoint15.GenerateProcess";
        #endregion

        #region Internal Methods
        /// <summary>
        /// Gets a reference to the SharePoint15Settings node. This node contains SharePoint event information.
        /// </summary>
        /// <param name="processXml">The XML data in the form of a string.</param>
        /// <returns>A reference to the SharePoint15Settings node.</returns>
        internal static XElement GetSharePoint15SettingsNode(string processXml)
        {
            // Parsing throws on malformed or empty XML; a missing WebWorkflowView, Settings or
            // SharePoint15Settings level yields null instead.
            XElement doc = XElement.Parse(processXml);
            XElement webWorkflowView = doc.Element("WebWorkflowView");

            if (webWorkflowView != null)
            {
                XElement settings = webWorkflowView.Element("Settings");
                if (settings != null)
                {
                    XElement sharePoint15Settings = settings.Element("SharePoint15Settings");

                    if (sharePoint15Settings != null)
                    {
                        return sharePoint15Settings;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects semi-colon delimited strings of SharePoint event types that the workflow was configured for.
        /// </summary>
        /// <param name="sharePointSettings">The SharePoint15Settings node reference.</param>
        /// <returns>A semi-colon delimited string of SharePoint event types.</returns>
        /// <example>ItemUpdated;ItemAdded;ItemDeleted;</example>
        internal static string CollectRemoteEventData(XElement sharePointSettings)
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();

            if (sharePointSettings != null)
            {
                // Every event type gets a trailing semicolon, so two entries "ItemAdded" and
                // "ItemUpdated" give "ItemAdded;ItemUpdated;", and no entries give an empty
                // string.
                sharePointSettings.Elements("SharePointRemoteEventTypes").Elements("SharePointRemoteEventType").ToList().ForEach(p =>
                {
                    buffer.Append(p.Value + ";");
                });
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Collects the conditional start rules data from the sharePointSettings node.
        /// </summary>
        /// <param name="sharePointSettings">The sharepoint settings element.</param>
        /// <returns>The conditional start rules data as a collection of nodes</returns>
        internal static IEnumerable<XElement> CollectRemoteEventConditionalStartRuleData(XElement sharePointSettings)
        {
            // Callers must handle null, which means the settings node or its ConditionalStartRules
            // child is absent; an empty sequence means the container exists with no rules.
            if (sharePointSettings != null && sharePointSettings.Element("ConditionalStartRules") != null)
            {
                // The sequence is lazy and is evaluated against the live settings tree each time
                // it is enumerated.
                return sharePointSettings.Element("ConditionalStartRules").Elements("ConditionalStartRule");
            }

            return null;
        }

        /// <summary>
        /// Collects the workflow start type from the <see cref="IInputData"/> argument.
        /// </summary>
        /// <param name="inputData">A reference to the <see cref="IInputData"/> SharePoint input data.</param>
        /// <returns>The workflow start type.</returns>
        internal static string CollectWorkflowStartType(XDocument inputData)
        {
            if (inputData != null)
            {
                XElement startOption = inputData.Descendants("StartOption").FirstOrDefault();
                if (startOption != null)
                {
                    return startOption.Value;
                }
            }

            // An empty string, not null, signals that no StartOption element was found.
            return string.Empty;
        }

        /// <summary>
        /// Collects SharePoint Settings Id.
        /// </summary>
        /// <param name="sharePointSettings">The sharepoint settings element.</param>
        /// <returns>The SharePoint Settings Id as a collection of nodes</returns>
        internal static Guid CollectSettingsId(XElement sharePointSettings)
        {
            // Guid.Empty is returned when the settings node or its id element is absent.
            Guid settingsId = Guid.Empty;

            if (sharePointSettings != null)
            {
                XElement element = sharePointSettings.Element("SharePointWorkflowSettingsId");

                if (element != null)
                {
                    // The Guid constructor throws on a value that is not a GUID, and that
                    // exception reaches the caller.
                    settingsId = new Guid(element.Value);
                }
            }

            return settingsId;
        }

        /// <summary>
        /// Adds a property to the IInputData node.
        /// </summary>
        /// <param name="inputdataElement">The existing input data node.</param>
        /// <param name="propertyName">The name of the node to add.</param>
        /// <param name="value">The value to assign the property.</param>
        internal static void AddInputDataProperty(XElement inputdataElement, string propertyName, string value)
        {
            XElement newNode = new XElement("Property");
            XElement name = new XElement("Name", propertyName);
            XElement studioValue = new XElement("Value", value);
            newNode.Add(name);
            newNode.Add(studioValue);
            // Nothing checks for an existing property of the same name, and a duplicate makes the
            // single-match lookup in ReadInputData throw.
            inputdataElement.Add(newNode);
        }

        /// <summary>
        /// Adds the process definition for SharePoint.
        /// </summary>
        internal static void AddProcessDefinition(ref DefaultProcess defaultProcess, ProcessDefintionInfo processDefinitionInfo)
        {
            try
            {
                string isSp;
                const string PropertyName = "IsSharepoint2013ProcessEnabled";
                // InputData.InnerXml is parsed again for each property read, so the input must
                // hold exactly one root with Property children.
                isSp = ReadInputData(processDefinitionInfo.InputData.InnerXml, PropertyName);

                // bool.Parse throws on any text other than true or false, and the catch below logs
                // and rethrows it; a missing flag skips all SharePoint setup.
                if (isSp != null && bool.Parse(isSp))
                {
                    string eventReceiverUrl;
                    string listID;
                    string siteURL;
                    string workflowSettingsId;
                    string isO365;
                    string listSmartObjectSystemName;
                    string isDocLib;
                    string editFormUrl;

                    siteURL = ReadInputData(processDefinitionInfo.InputData.InnerXml, "SharePointSiteURL");
                    listID = ReadInputData(processDefinitionInfo.InputData.InnerXml, "SharePointListID");
                    eventReceiverUrl = ReadInputData(processDefinitionInfo.InputData.InnerXml, "SharePointEventReceiverURL");
                    workflowSettingsId = ReadInputData(processDefinitionInfo.InputData.InnerXml, "SharePointWorkflowSettingsId");
                    isO365 = ReadInputData(processDefinitionInfo.InputData.InnerXml, "IsO365");
                    bool o365Setting = false;
                    // Unlike the enable flag, IsO365 and IsDocLib use TryParse, so unreadable text
                    // quietly leaves them false.
                    if (isO365 != null)
                    {
                        bool.TryParse(isO365, out o365Setting);
                    }

                    listSmartObjectSystemName = ReadInputData(processDefinitionInfo.InputData.InnerXml, "ListSmartObjectSystemName");

                    isDocLib = ReadInputData(processDefinitionInfo.InputData.InnerXml, "IsDocLib");
                    bool isDocLibSetting = false;
                    if (isDocLib != null)
                    {
                        bool.TryParse(isDocLib, out isDocLibSetting);
                    }

                    editFormUrl = ReadInputData(processDefinitionInfo.InputData.InnerXml, "SharePointEditFormURL");

                    string sharePointEventConditionalStartRules = string.Empty;
                    if (processDefinitionInfo.SharePointEventConditionalStartRules != null)
                    {
                        // The rules are wrapped in one root element so they can be passed on as a
                        // single XML string.
                        XElement root = new XElement("root");
                        processDefinitionInfo.SharePointEventConditionalStartRules.ToList().ForEach(delegate (XElement x)
                        {
                            // Adding an element that already has a parent adds a copy, so the
                            // source settings tree is left as it is.
                            root.Add(x);
                        });

                        sharePointEventConditionalStartRules = root.ToString();
                    }

                    SourceCode.Workflow.Design.SharePoint15.ProcessDefinition.SPProcessPropertyWizardDefinition processWizard = new SourceCode.Workflow.Design.SharePoint15.ProcessDefinition.SPProcessPropertyWizardDefinition();
                    if (siteURL != null)
                    {
                        processWizard.SharePointSiteURL = siteURL;
                    }

                    if (listID != null)
                    {
                        // A list id that is not a GUID throws here.
                        processWizard.SharePointListId = new Guid(listID);
                    }

                    if (eventReceiverUrl != null)
                    {
                        processWizard.SharePointEventReceiverURL = eventReceiverUrl;
                    }

                    if (workflowSettingsId != null)
                    {
                        processWizard.SharePointWorkflowSettingsId = new Guid(workflowSettingsId);
                    }

                    processWizard.SharePointEventTypes = processDefinitionInfo.SharePointEventTypes;

                    processWizard.SharePointEventConditionalStartRules = sharePointEventConditionalStartRules;

                    processWizard.IsO365 = o365Setting;

                    if (!string.IsNullOrEmpty(processDefinitionInfo.SmartFormsURL))
                    {
                        processWizard.SmartFormsURL = processDefinitionInfo.SmartFormsURL;
                    }

                    if (!string.IsNullOrEmpty(processDefinitionInfo.WorkflowStartType))
                    {
                        processWizard.WorkflowStartType = processDefinitionInfo.WorkflowStartType;
                    }

                    if (!string.IsNullOrEmpty(listSmartObjectSystemName))
                    {
                        processWizard.ListSmartObjectSystemName = listSmartObjectSystemName;
                    }

                    processWizard.IsDocLib = isDocLibSetting;

                    if (!string.IsNullOrEmpty(editFormUrl))
                    {
                        processWizard.EditFormURL = editFormUrl;
                    }

                    if (!string.IsNullOrEmpty(processDefinitionInfo.Folio))
                    {
                        // Folio is resolved through the dynamic event handler against the process,
                        // using a clone of the server field.
                        processWizard.Folio = processDefinitionInfo.DynamicEvents.GetValue(processDefinitionInfo.Folio.ToString(), defaultProcess, null, processDefinitionInfo.SmartObjectServer.Clone<SourceCode.Workflow.Authoring.K2Field>(), processDefinitionInfo.ContextType, false, processDefinitionInfo.CurrentEnvironment);
                    }


                    // Execute runs before the wizard is added to the process definition and before
                    // its registered item is set.
                    processWizard.Execute(ref defaultProcess);

                    defaultProcess.WizardDefinition.PropertyWizardDefinitions.Add(processWizard);
                    processWizard.RegisteredItem = SourceCode.Configuration.ConfigurationManager.PropertyWizards[@"CALRELIO for SharePoint Process Property Wizard"];
                }
            }
            catch (Exception ex)
            {
                string exceptionMethod = "Add Process Definition";
                using (var logger = new Logger())
                {
                    // The error is logged and the exception rethrown unchanged, so callers still
                    // see the failure.
                    logger.LogError(LogSourceTypes.WebDesigner, ExecutingAssembly, ExecutingClass, exceptionMethod, ex, string.Empty);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the input data.
        /// </summary>
        /// <param name="intputData">The intput data string.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        internal static string ReadInputData(string intputData, string propertyName)
        {
            return ReadInputData(XElement.Parse(intputData), propertyName);
        }

        /// <summary>
        /// Reads the input data.
        /// </summary>
        /// <param name="intputData">The intput data.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        internal static string ReadInputData(XElement intputData, string propertyName)
        {
            // The name match ignores case; more than one match makes SingleOrDefault throw, and a
            // Property with no Name or Value element throws a null reference.
            var prop = intputData.Elements("Property").SingleOrDefault(p => p.Element("Name").Value.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
            if (prop != null)
            {
                return prop.Element("Value").Value;
            }

            return null;
        }

        /// <summary>
        /// Reads the input data.
        /// </summary>
        /// <param name="intputData">The intput data.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        internal static string ReadInputData(System.Xml.XmlDocument intputData, string propertyName)
        {
            // Unlike the XElement overloads, this one matches names case-sensitively, expects an
            // InputData root, and returns the first match instead of throwing on duplicates.
            foreach (System.Xml.XmlNode property in intputData.SelectNodes("InputData/Property"))
            {
                var name = property.SelectSingleNode("Name");
                if (name != null && string.Equals(name.InnerText, propertyName, StringComparison.Ordinal))
                {
                    var prop = property.SelectSingleNode("Value");
                    if (prop != null)
                    {
                        return prop.InnerText;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the OverrideSync setting. This prevents the Studio developer from getting the "-ox" mutation message on the workflow name when deploying the process.
        /// </summary>
        /// <param name="processXml">The current process Xml string.</param>
        /// <returns>The updated OverrideSync status.</returns>
        internal static string UpdateOverrideSync(string processXml)
        {
            XElement root = XElement.Parse(processXml);
            XElement webWorkflowView = root.Element("WebWorkflowView");

            if (webWorkflowView != null)
            {
                XElement settings = webWorkflowView.Element("Settings");
                if (settings != null)
                {
                    XElement sharePoint15Settings = settings.Element("SharePoint15Settings");

                    if (sharePoint15Settings != null && sharePoint15Settings.Element("ConditionalStartRules") != null)
                    {
                        var descendants = sharePoint15Settings.Element("ConditionalStartRules").Elements("ConditionalStartRule");

                        foreach (var descendant in descendants)
                        {
                            // Each rule must carry an OverrideRequiresSync attribute, or a null
                            // reference is thrown.
                            descendant.Attribute("OverrideRequiresSync").Value = "false";
                        }
                    }
                }
            }

            return root.ToString();
        }
        #endregion
    }
}
