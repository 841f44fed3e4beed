/*
 * Builds the process model's external reference definitions for SmartObjects, their methods and
 * method fields, and keeps a path string for each in dictionaries keyed by name. The Get methods
 * look an entry up and, if it is missing, call the Add methods. The Add methods create the entry,
 * give it an internalId one more than the current count, record its path and append it. The
 * remaining helpers build a JSON list of a SmartObject's properties, wrap tagged text in an HTML
 * element field, and read one setting through a SmartObject GetList call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Schema;

using System.Xml.Serialization;


using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions;
using SourceCode.WebDesigner.Framework;
using SourceCode.WebDesigner.Framework.ObjectModel;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.WorkflowElements;
using SourceCode.WebDesigner.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;

using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;

using SourceCode.Forms.Authoring;

using SourceCode.Categories.Client;

using SmartObjectClientServer = SourceCode.SmartObjects.Client.SmartObjectClientServer;

using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;

using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Utility;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    /// <summary>
    /// Sets up the internal and external reference definitions to not break the process
    /// </summary>
    public partial class WorkflowGeneration
    {
        /// <summary>
        /// Finds the method entry under the given SmartObject entry by case-insensitive name, or
        /// creates it. Fields are added in both cases, so an existing method can gain new fields.
        /// </summary>
        void AddSmartObjectMethodERD(SmartObject SmartObj, String MethodName, SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectField ERD, List<String> Fields)
        {

            // we need to find the smartobject erd information for this method
            SmartObjectMethodField smoMethod = ERD.methods.FirstOrDefault(x => x.systemName.Equals(MethodName, StringComparison.OrdinalIgnoreCase));
            if (smoMethod == null)
            {
                // The metadata match is case-sensitive, unlike the lookup above, and First throws
                // InvalidOperationException when no method has exactly this name.
                var smoMethodMD = SmartObj.AllMethods.First(x => x.Name == MethodName);

                // we need to create the erd
                smoMethod = new SmartObjectMethodField();
                smoMethod.systemName = MethodName;
                // The ids run from 1 upward with the collection size, so with two methods already
                // present the new one gets 3.
                smoMethod.internalId = ERD.methods.Count + 1;
                smoMethod.displayName = smoMethodMD.Metadata.DisplayName;
                smoMethod.type = smoMethodMD.Type.ToString();

                // The key is "SmartObjectName-MethodName" and the value is a path such as
                // root.externalReferenceDefinitions[{"internalId":1}].methods[{"internalId":3}].
                // Dictionary.Add throws if the key was already recorded.
                _smoMethodErds.Add(SmartObj.Name + "-" + MethodName, "root.externalReferenceDefinitions[{\"internalId\":" + ERD.internalId.ToString() + "}].methods[{\"internalId\":" + smoMethod.internalId.ToString() + "}]");
                ERD.methods.Add(smoMethod);
            }
            // add the fields of this method
            if (Fields != null)
            {
                AddSmartObjectMethodFieldERD(SmartObj, Fields, smoMethod);
            }
        }

        /// <summary>
        /// Finds or creates the SmartObject entry, then the method entry when a method name is
        /// given, and returns the SmartObject entry so callers can keep working on it.
        /// </summary>
        SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectField AddSmartObjectERD(SmartObject SmartObj, String MethodName, List<String> Fields)
        {
            // we need to check if the SmartObject has been added to the process
            // not always the case
            SmartObjectField ERD = _modelProcess.externalReferenceDefinitions.OfType<SmartObjectField>().FirstOrDefault(x => x.systemName.Equals(SmartObj.Name, StringComparison.OrdinalIgnoreCase));
            if (ERD == null)
            {
                // we need to create the erd
                ERD = new SmartObjectField();
                // New entries are numbered by the size of the whole reference list, which also
                // holds other kinds of definitions, not only SmartObjects.
                ERD.internalId = _modelProcess.externalReferenceDefinitions.Count + 1;
                ERD.systemName = SmartObj.Name;
                ERD.displayName = SmartObj.Metadata.DisplayName;

                _smoErds.Add(SmartObj.Name, "root.externalReferenceDefinitions[{\"internalId\":" + ERD.internalId.ToString() + "}]");
                _modelProcess.externalReferenceDefinitions.Add(ERD);
            }
            // process the method, create the ere for the method and its fields if they don't already exist
            if (MethodName.Length > 0)
            {
                // MethodName must not be null. An empty string, the default in GetSmartObjectERD,
                // creates only the SmartObject entry.
                AddSmartObjectMethodERD(SmartObj, MethodName, ERD, Fields);
            }
            return ERD;
        }

        /// <summary>
        /// Returns the stored path for the SmartObject. If the model already holds the entry,
        /// MethodName and Fields are ignored and only the _smoErds indexer is used, which throws
        /// KeyNotFoundException when no path was recorded under this exact name.
        /// </summary>
        string GetSmartObjectERD(SmartObject SmartObj, String MethodName = "", List<String> Fields = null)
        {
            // we need to check if the SmartObject has been added to the process
            // not always the case
            SmartObjectField ERD = _modelProcess.externalReferenceDefinitions.OfType<SmartObjectField>().FirstOrDefault(x => x.systemName.Equals(SmartObj.Name, StringComparison.OrdinalIgnoreCase));
            if (ERD == null)
            {
                AddSmartObjectERD(SmartObj, MethodName, Fields);
            }
            return _smoErds[SmartObj.Name];
        }

        /// <summary>
        /// Makes sure both the SmartObject and the method entries exist, then returns the method's
        /// path.
        /// </summary>
        string GetSmartObjectMethodERD(SmartObject SmartObj, String MethodName, List<String> Fields = null)
        {
            // we need to check if the SmartObject has been added to the process
            // not always the case

            SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectField ERD = _modelProcess.externalReferenceDefinitions.OfType<SmartObjectField>().FirstOrDefault(x => x.systemName.Equals(SmartObj.Name, StringComparison.OrdinalIgnoreCase));
            if (ERD == null)
            {
                // When the object is new, AddSmartObjectERD also creates the method entry, so the
                // lookup that follows finds it and no second add runs.
                ERD = AddSmartObjectERD(SmartObj, MethodName, Fields);
            }

            SmartObjectMethodField smoMethod = ERD.methods.FirstOrDefault(x => x.systemName.Equals(MethodName, StringComparison.OrdinalIgnoreCase));
            if (smoMethod == null)
            {
                AddSmartObjectMethodERD(SmartObj, MethodName, ERD, Fields);
            }

            return _smoMethodErds[SmartObj.Name + "-" + MethodName];
        }


        string GetSmartObjectMethodFieldERD(SmartObject SmartObj, String MethodName, String FieldName, ExternalReferenceFieldType FieldType)
        {
            // The key names the SmartObject, the method, the direction and the field. For example,
            // field ID on Customer.Load gives "Customer-Load-inputs-ID". Any FieldType other than
            // Input maps to "-returns-".
            String key = SmartObj.Name + "-" + MethodName + (FieldType == ExternalReferenceFieldType.Input ? "-inputs-" : "-returns-") + FieldName;


            if (!_smoMethodFieldErds.ContainsKey(key))
            {
                List<String> fields = new List<String>();
                // Fields are passed on as "Name~Type", for example "ID~Input". Going through
                // AddSmartObjectERD creates the object and method entries first if they are
                // missing.
                fields.Add(FieldName + "~" + FieldType);
                // ok, the field doesn't exist, add it
                AddSmartObjectERD(SmartObj, MethodName, fields);
            }

            return _smoMethodFieldErds[key];
        }

        /// <summary>
        /// Emits one JSON object per property, separated by commas but with no enclosing brackets.
        /// The internalId values run 1..n in property order, and every object carries the same
        /// componentId. Text values are inserted as they are.
        /// </summary>
        String GetPropertyJsonForSmartObject(Guid MainSmartObjectGuid)
        {
            SmartObject smartObj = GetSmartObject(MainSmartObjectGuid);
            StringBuilder sb = new System.Text.StringBuilder();
            int iCount = 1;
            foreach (SmartProperty prop in smartObj.Properties)
            {
                sb.Append("{");
                sb.Append("\"systemName\": \"");
                sb.Append(prop.Name);
                sb.Append("\",");
                sb.Append("\"displayName\": \"");
                sb.Append(prop.Metadata.DisplayName);
                sb.Append("\",");
                sb.Append("\"description\": \"");
                sb.Append(prop.Metadata.Description);
                sb.Append("\",");
                sb.Append("\"type\": \"");
                sb.Append(GetFormattedTypeName(prop.Type.ToString()));
                sb.Append("\",");
                sb.Append("\"internalId\": ");
                sb.Append(iCount);
                sb.Append(",");
                sb.Append("\"componentId\": 70006 ");
                sb.Append("},");
                iCount++;
            }


            // Drops the trailing comma. With no properties, the length becomes -1 and the
            // assignment throws ArgumentOutOfRangeException.
            sb.Length = sb.Length - 1;
            return sb.ToString();
        }

        /// <summary>
        /// Expects text of the form "[{h1}]Hello[{/h1}]". The tag is the text between "[{" and the
        /// first "}]", here "h1". The body starts after the tag plus its four bracket characters
        /// (index 6) and runs up to the last closing tag at index 11, giving "Hello". The body is
        /// then expanded into the new element's children.
        /// </summary>
        private void AddHTMLStyling(String ContextText, VariantListCollection<ConfiguredSmartField> CollectionToAddTo, Process MainProcess)
        {
            // our text contains the header information which the platform uses to format the fields
            String sHeaderType;

            // get the header
            sHeaderType = ContextText.Substring(2, ContextText.IndexOf("}]") - 2);

            HtmlElementField hef = ModelFactory.CreateObject<HtmlElementField>(ModelFactory.ModelObjects.HtmlElementField, sHeaderType);

            hef.name = sHeaderType;
            // remove the header information from the text
            ContextText = ContextText.Substring(sHeaderType.Length + 4, ContextText.LastIndexOf("[{/" + sHeaderType + "}]") - (sHeaderType.Length + 4));
            // replace the text with the data.


            ReplaceMailPlaceHolders(ContextText, hef.children, MainProcess);
            // Numbers the new element one past the target collection's current size before it is
            // appended.
            hef.internalId = CollectionToAddTo.Count + 1;

            CollectionToAddTo.Add(hef);
        }

        /// <summary>
        /// Opens its own connection, runs GetList on the settings SmartObject filtered by Title,
        /// and returns the AppSettingID of the single match.
        /// </summary>
        String GetValueFromSettingsSmartObject(Guid SmartObjectGUID, String Title)
        {
            SmartObjectClientServer soConnection = new SmartObjectClientServer();
            soConnection.CreateConnection();
            try
            {
                soConnection.Connection.Open(ConnectionSettings.HostServerConnection.ConnectionString);

                SmartObject smoToPopulate = soConnection.GetSmartObject(SmartObjectGUID);
                smoToPopulate.MethodToExecute = "GetList";
                smoToPopulate.Properties["Title"].Value = Title;

                SmartObjectList list = soConnection.ExecuteList(smoToPopulate);
                // Exactly one row is accepted. Zero rows or several rows both throw.
                if (list.SmartObjectsList.Count == 1)
                {
                    return list.SmartObjectsList[0].Properties["AppSettingID"].Value;
                }
                else
                {
                    throw new Exception("No values found for requested Title");
                }
            }
            finally
            {
                // The connection is closed even when the lookup throws, but only if it was created
                // and is still connected.
                if (soConnection.Connection != null && soConnection.Connection.IsConnected)
                    soConnection.Connection.Close();
            }
        }
    }
}
