/*
 * Turns the data of an item dropped onto a designer field into field parts appended to that target
 * field's Parts, with one handler per kind of source: document, process data field, schema-bound
 * XML field, plain XML field, workflow context property, environment field and inline function.
 * Each handler reads a string array in which index 0 holds a .NET type name resolved with
 * Type.GetType, index 2 a field or property name, and index 4 pipe-separated metadata, and most of
 * them set the target field's ValueType from it. GetSchemas builds a compiled XmlSchemaSet from an
 * XmlField's stored schema text, and GetInfoPathSchemaNode searches it recursively for an element
 * by name; GetInfoPathContext uses both to decide whether a part is a list, and
 * GenerateDefaultValue uses GetSchemas to write sample XML. The remaining helpers map .NET type
 * names to type labels, test GUID-shaped strings, base64-encode text as UTF-16, and load
 * assemblies or instances by name or rooted path.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Configuration;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.Xml;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.Functions.Wizard;

namespace SourceCode.WebDesigner.DynamicEvents;
/// <summary>
/// Summary description for DynamicEvents
/// </summary>
public partial class DynamicEvents : IDisposable
{
    #region EventDropHandlers

    private void GetDocumentContext(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, 
        Process newProcess, XmlFieldPart xmlpartAdd)
    {
        // metaData needs at least three entries: [0] and [1] go to the XmlFieldPart constructor
        // and [2] chooses link wrapping, so fewer entries throw IndexOutOfRangeException.
        string[] metaData = eventDropData[4].Split('|');

        const string process = "Process";
        // The part refers to WFIListItemProcessField when the process declares it; otherwise it
        // refers to WFIProcessField without checking that this one exists.
        if (newProcess.XmlFields.Contains("WFIListItemProcessField"))
        {
            xmlpartAdd = new XmlFieldPart(process, "WFIListItemProcessField", metaData[0], metaData[1]);
        }
        else
        {
            xmlpartAdd = new XmlFieldPart(process, "WFIProcessField", metaData[0], metaData[1]);
        }

        var linkOpen = new ValueTypePart("<a href=\"");
        var linkClose = new ValueTypePart("\">");
        var linkEnd = new ValueTypePart("</a>");

        // When metaData[2] is "true" in any letter case, the same part is added twice to build an
        // anchor: "<a href=\"", part, "\">", part, "</a>". The rendered value is then both the
        // link target and the link text; in any other case only the bare part is added.
        if (metaData[2].ToLower() == "true")
        {
            currentField.Parts.Add(linkOpen);
            currentField.Parts.Add(xmlpartAdd);
            currentField.Parts.Add(linkClose);
            currentField.Parts.Add(xmlpartAdd);
            currentField.Parts.Add(linkEnd);
        }
        else
        {
            currentField.Parts.Add(xmlpartAdd);
        }
        // With throwOnError false and ignoreCase true, an unknown type name gives null here;
        // unlike GetDataFieldContext, this overwrites any ValueType already on the field.
        currentField.ValueType = Type.GetType(eventDropData[0], false, true);
    }
    

    /// <summary>
    /// Handles when a Data Field is dropped
    /// </summary>
    /// <param name="eventDropData">Drop Data</param>
    /// <param name="SmartObjectServer">K2 Process</param>
    /// <param name="currentField">Current item the field is dropped on</param>
    private void GetDataFieldContext(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField)
    {
        string fieldName = eventDropData[2];
        // Lower-cased names are remapped so that the text after "system." matches a DataTypes
        // member; for example "System.Int32" becomes "system.integer" and is then parsed as
        // "integer". Other names pass through unchanged and must already match a member.
        string dataType = eventDropData[0].ToLower();

        if (dataType == "system.datetime")
        {
            dataType = "system.date";
        }
        if (dataType == "system.int32")
        {
            dataType = "system.integer";
        }
        if (dataType == "system.int64")
        {
            dataType = "system.long";
        }

        // The "system." prefix is stripped before a case-insensitive parse; a name with no
        // matching DataTypes member makes Enum.Parse throw ArgumentException.
        DataFieldPart field = new DataFieldPart("Process", fieldName, (DataTypes)Enum.Parse(typeof(DataTypes), dataType.ToLower().Replace("system.", ""), true));
        field.ValueType = Type.GetType(eventDropData[0], false, true);

        // ValueType is set only when none exists, so the first part dropped into a field decides
        // its type.
        if (currentField.ValueType == null)
        {
            currentField.ValueType = Type.GetType(eventDropData[0], false, true);
        }

        currentField.Parts.Add(field);
    }

    /// <summary>
    /// Handles if the field is dropped from the InfoPath section
    /// </summary>
    /// <param name="eventDropData">drop info</param>
    /// <param name="currentField">Event is dropped on</param>
    private void GetInfoPathContext(string[] eventDropData, K2Field currentField, 
        XmlFieldPart xmlpartAdd, Process newProcess)
    {
        string fieldName = eventDropData[2];
        string[] metaData = eventDropData[4].Split('|');
        // isList stays true when the process, its XmlFields or the XmlFieldName entry is missing;
        // only the schema lookup below can change it.
        bool isList = true;
        
        if ((newProcess != null) && (newProcess.XmlFields != null) && (newProcess.XmlFields.Contains(XmlFieldName)))
        {
            // Only the first schema in the set is searched. If the set is empty, schema stays
            // null, GetInfoPathSchemaNode matches no branch and returns null, and isList ends
            // false.
            XmlSchemaSet schemaSet = GetSchemas(newProcess.XmlFields[XmlFieldName] as XmlField);
            XmlSchema schema = null;

            foreach (XmlSchema schemaItem in schemaSet.Schemas())
            {
                schema = schemaItem;
                break;
            }

            isList = false; // default this to false...See Case#73026. also - see GetInfoPathSchemaNode()
            // Once a schema is searched, the part is a list only when the matching element's
            // maxOccurs is the word unbounded; a numeric maximum such as "5" leaves isList false.
            XmlSchemaObject node = GetInfoPathSchemaNode(fieldName, schema);

            if (node is XmlSchemaParticle)
            {
                XmlSchemaParticle particle = node as XmlSchemaParticle;
                if(particle != null && !string.IsNullOrEmpty(particle.MaxOccursString))
                {
                    if(particle.MaxOccursString.Equals("unbounded", StringComparison.OrdinalIgnoreCase))
                    {
                        isList = true;
                    }
                }
            }
        }

        // This constructor receives metaData[1] before metaData[0], the reverse of the order used
        // by GetDocumentContext and GetXmlFieldContext.
        xmlpartAdd = new XmlFieldPart("Process", XmlFieldName, metaData[1], metaData[0]);
        xmlpartAdd.IsList = isList;
        xmlpartAdd.ValueType = Type.GetType(eventDropData[0], false, true);
        currentField.ValueType = Type.GetType(eventDropData[0], false, true);
        currentField.Parts.Add(xmlpartAdd);
    }

    /// <summary>
    /// SchemaURI is parsed as schema markup, not fetched as a location. Text starting with
    /// "&lt;Schemas&gt;" is treated as a wrapper holding several schemas, and anything else as a
    /// single schema. The set is compiled before it is returned, except in the empty case.
    /// </summary>
    internal XmlSchemaSet GetSchemas(XmlField xmlField)
    {
        XmlSchemaSet schemaSet = new XmlSchemaSet();
        // A null or empty SchemaURI returns an empty, uncompiled set, which callers then iterate
        // without finding any schema.
        if (string.IsNullOrEmpty(xmlField.SchemaURI) || xmlField.SchemaURI.Length == 0)
        {
            return schemaSet;
        }

        // The flag is written back onto the passed XmlField, so later calls with the same field
        // take the multi-schema branch directly.
        if (!xmlField.IsSchemaSet && xmlField.SchemaURI.StartsWith("<Schemas>"))
        {
            xmlField.IsSchemaSet = true;
        }

        if (xmlField.IsSchemaSet)
        {
            // Each child element of the wrapper's root holds one complete schema as its inner
            // text, and each one is read and added separately.
            XmlDocument document = new XmlDocument();
            // Resolvers are null and DTDs are ignored, so loading does not fetch external entities
            // or schemas.
            document.XmlResolver = null;
            document.LoadXml(xmlField.SchemaURI);
            foreach (XmlElement schema in document.DocumentElement)
            {
                XmlSchema xmlSchema = XmlSchema.Read(XmlReader.Create(new System.IO.StringReader(schema.InnerText), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }), null);
                schemaSet.Add(xmlSchema);
            }
        }
        // Backward Compatability... Gernerates schema fopr K2 Processes create prior to xml schema collection support
        else
        {
            XmlSchema schema = XmlSchema.Read(XmlReader.Create(new System.IO.StringReader(xmlField.SchemaURI), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }), null);
            schemaSet.Add(schema);
        }
        // Compile fills in ElementSchemaType and ContentTypeParticle, which GetInfoPathSchemaNode
        // relies on. An invalid schema makes Compile throw XmlSchemaException.
        schemaSet.Compile();

        return schemaSet;
    }

    /// <summary>
    /// Depth-first search for the first element whose local name equals name, ignoring case. From a
    /// schema it tries each global element in turn. From an element it checks the element's own
    /// name and then descends into the compiled sequence, choice or all of its complex type.
    /// Sequences and choices reached directly are walked item by item. Any other object, including
    /// null, yields null.
    /// </summary>
    internal XmlSchemaObject GetInfoPathSchemaNode(string name, XmlSchemaObject schemaObject)
    {
        if (schemaObject is XmlSchema)
        {
            XmlSchema objSchema = schemaObject as XmlSchema;
            foreach (XmlSchemaElement schemaEl in objSchema.Elements.Values)
            {
                XmlSchemaObject returnValue = GetInfoPathSchemaNode(name, schemaEl);

                if (returnValue != null)
                {
                    return returnValue;
                }
            }
        }
        else if (schemaObject is XmlSchemaElement)
        {
            XmlSchemaElement element = schemaObject as XmlSchemaElement;

            // Only the local name is compared, not the namespace, so when two elements share a
            // name the one reached first in the depth-first walk is returned.
            if (element != null && element.QualifiedName != null && element.QualifiedName.Name != null &&
               element.QualifiedName.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return element;
            }

            // Simple-typed elements have no complex type, so the search along this branch ends
            // here and falls through to return null.
            XmlSchemaComplexType complexType = element.ElementSchemaType as XmlSchemaComplexType;

            if (complexType != null)
            {
                // A compiled particle is a single object, so at most one of the sequence, choice
                // and all checks below can match for a given type.
                XmlSchemaSequence sequence = complexType.ContentTypeParticle as XmlSchemaSequence;

                if (sequence != null)
                {
                    foreach (XmlSchemaObject subItem in sequence.Items)
                    {
                        XmlSchemaObject foundParticle = GetInfoPathSchemaNode(name, subItem);

                        if (foundParticle != null)
                        {
                            return foundParticle;
                        }
                    }
                }

                XmlSchemaChoice choice = complexType.ContentTypeParticle as XmlSchemaChoice;

                if (choice != null)
                {
                    foreach (XmlSchemaObject subItem in choice.Items)
                    {
                        XmlSchemaObject foundParticle = GetInfoPathSchemaNode(name, subItem);

                        if (foundParticle != null)
                        {
                            return foundParticle;
                        }
                    }
                }

                XmlSchemaAll allSchemaItem = complexType.ContentTypeParticle as XmlSchemaAll;

                if (allSchemaItem != null)
                {
                    foreach (XmlSchemaObject subItem in allSchemaItem.Items)
                    {
                        XmlSchemaObject foundParticle = GetInfoPathSchemaNode(name, subItem);

                        if (foundParticle != null)
                        {
                            return foundParticle;
                        }
                    }
                }
            }
        }
        else if (schemaObject is XmlSchemaChoice)
        {
            foreach (XmlSchemaObject item in (schemaObject as XmlSchemaChoice).Items)
            {
                XmlSchemaObject element = GetInfoPathSchemaNode(name, item);

                if (element != null)
                {
                    return element;
                }
            }
        }
        else if (schemaObject is XmlSchemaSequence)
        {
            foreach (XmlSchemaObject item in (schemaObject as XmlSchemaSequence).Items)
            {
                XmlSchemaObject element = GetInfoPathSchemaNode(name, item);

                if (element != null)
                {
                    return element;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Build the field from the xml data
    /// </summary>
    /// <param name="eventDropData"></param>
    /// <param name="SmartObjectServer"></param>
    /// <param name="currentField"></param>
    private void GetXmlFieldContext(string[] eventDropData,
         K2Field SmartObjectServer, K2Field currentField)
    {
        XmlFieldPart metaDataPart = null;
        string fieldName = eventDropData[2];

        // When the metadata is null or has a single entry, the part is built from the field name
        // alone; with two or more entries, [0] and [1] are also passed.
        if (eventDropData[4] != null)
        {
            string[] metaData = eventDropData[4].Split('|');

            if (metaData.Length > 1)
            {
                metaDataPart = new XmlFieldPart("Process", fieldName, metaData[0], metaData[1]);
            }
            else
            {
                metaDataPart = new XmlFieldPart("Process", fieldName);
            }
        }
        else
        {
            metaDataPart = new XmlFieldPart("Process", fieldName);
        }

        // Both the part and the target get the type resolved from eventDropData[0], overwriting
        // any type the target already had.
        metaDataPart.ValueType = Type.GetType(eventDropData[0], false, true);
        currentField.ValueType = Type.GetType(eventDropData[0], false, true);
        currentField.Parts.Add(metaDataPart);
    }

    private void GetClientContext(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, bool Html)
    {
        // Forwards null style and font settings, so only the Html flag and the drop data shape the
        // parts.
        GetClientContext(eventDropData, SmartObjectServer, currentField, Html,null,null,null,null,null,null);
    }

    private void GetClientContext(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField, bool Html, 
        string style, string fontFamily, string fontSize, string fontStyle, string fontWeight, string fontUnderline)
    {
        // eventDropData[2] is parsed case-insensitively as a WorkflowContextProperty; a name with
        // no match makes Enum.Parse throw ArgumentException.
        WorkflowContextProperty prop = (WorkflowContextProperty)Enum.Parse(typeof(WorkflowContextProperty), eventDropData[2], true);
        if (prop == WorkflowContextProperty.WorkflowURL)
        {
            if (Html)
            {
                WorkflowContextFieldPart clientProperty = new WorkflowContextFieldPart();
                clientProperty.WfProps = eventDropData[2];
                clientProperty.ValueType = typeof (string);

                // In the URL case, formatting is applied to the target field itself, whereas the
                // branch for other properties applies it to the new part.
                if (Html)
                    SetFieldPartFormattingOptions(currentField, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);

                if (currentField.ValueType == null)
                {
                    currentField.ValueType = typeof(string);
                }

                // Builds an anchor from raw strings around the property part; for example,
                // eventDropData[4] "Open" yields "<a href='", part, "'>Open</a>", so the URL is
                // the target and eventDropData[4] is the visible text.
                currentField.Parts.Add("<a href='");
                currentField.Parts.Add(clientProperty);
                currentField.Parts.Add("'>" + eventDropData[4] + "</a>");
            }
            else
            {
                // The plain-text URL part gets no ValueType of its own; the target defaults to
                // string if it has no type yet.
                WorkflowContextFieldPart clientProperty = new WorkflowContextFieldPart();
                clientProperty.WfProps = eventDropData[2];
                if (currentField.ValueType == null)
                {
                    currentField.ValueType = typeof(string);
                }
                currentField.Parts.Add(clientProperty);
            }
        }
        else
        {
            WorkflowContextFieldPart clientPropertyPart = new WorkflowContextFieldPart();
            clientPropertyPart.WfProps = eventDropData[2];
            clientPropertyPart.ValueType = Type.GetType(eventDropData[0], false, true);

            if (Html)
                SetFieldPartFormattingOptions(clientPropertyPart, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
            
            switch (prop)
            {
                // Display names go into a nested child field whose VirtualizingFieldPart is the
                // literal "{Recipient DisplayName}". The whole child field is added as one part.
                case WorkflowContextProperty.RecipientsDisplayNames:
                    K2Field myField = new K2Field();
                    myField.Parts.Add(clientPropertyPart);
                    myField.VirtualizingFieldPart = new ValueTypePart("{Recipient DisplayName}");
                    currentField.Parts.Add(myField);
                    break;
                case WorkflowContextProperty.RecipientsFullNames:
                case WorkflowContextProperty.RecipientsEmailAddresses:
                case WorkflowContextProperty.RecipientsEmailAddressesWithCN:
                case WorkflowContextProperty.RecipientsMobileNumbers:
                    // The other recipient collections are wrapped in a DecoratorPart, formatted as
                    // an unordered list in HTML mode and space-separated otherwise. The bullet is
                    // set in both modes.
                    DecoratorPart df = new DecoratorPart(clientPropertyPart);
                    df.DecoratorPartOption = DecoratorPartOptions.ContextProperty;

                    if (Html)
                        df.DecoratorPartFormatOption = DecoratorPartFormatOptions.UnorderedList;
                    else
                        df.DecoratorPartFormatOption = DecoratorPartFormatOptions.Space;

                    df.DecoratorBullet = "• ";
                    currentField.Parts.Add(df);
                    break;
                default:
                    currentField.Parts.Add(clientPropertyPart);
                    break;
            }
        }
        // Both URL branches already set string when the type was empty, so this fallback only
        // supplies a type for other properties.
        if (currentField.ValueType == null)
        {
            currentField.ValueType = Type.GetType(eventDropData[0], false, true);
        }
    }

    /// <summary>
    /// Adds an Environment component onto the Function block / fields
    /// </summary>
    /// <param name="eventDropData"></param>
    /// <param name="SmartObjectServer"></param>
    /// <param name="currentField"></param>
    private void GetEnvironment(string[] eventDropData, 
        K2Field SmartObjectServer, K2Field currentField, string CurrentEnvironment)
    {
        // Searches the default template's environment named CurrentEnvironment for a field whose
        // ToString equals eventDropData[3] and which is marked as a default field. It converts
        // that field to the type named eventDropData[3], loaded from the assembly named
        // eventDropData[4], and appends it wrapped in an ArtifactLibraryFieldPart. A missing
        // environment or the lack of a matching default field throws.
        EnvironmentField environment = null;

        if (envSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments.Contains(CurrentEnvironment))
        {
            foreach (EnvironmentField field in envSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments[CurrentEnvironment].EnvironmentFields)
            {
                // A field with the right text that is not a default field is skipped, and the loop
                // keeps looking; the first match ends the loop.
                if (field.ToString() == eventDropData[3])
                {
                    if (field.IsDefaultField)
                    {
                        Type fieldType = Assembly.Load(eventDropData[4]).GetType(eventDropData[3]);
                        environment = (EnvironmentField)Convert.ChangeType(field, fieldType);
                        break;
                    }
                }
            }
        }
        else
        {
            throw new Exception(SourceCode.WebDesigner.Resources.EnvironmentDoesNotExist + " " + CurrentEnvironment);
        }

        if (environment == null)
        {
            // The message names eventDropData[2], while the match above compared against
            // eventDropData[3].
            throw new Exception(string.Format(SourceCode.WebDesigner.Resources.EnvironmentFieldDoesNotExist, CurrentEnvironment, eventDropData[2]));
        }

        ArtifactLibraryFieldPart myEnvironment = null;

        if (environment != null)
        {
            myEnvironment = new ArtifactLibraryFieldPart(environment);
        }
        currentField.Parts.Add(myEnvironment);
    }

    private void GetInlineFunctions(string[] eventDropData, K2Field SmartObjectServer, K2Field currentField)
    {
        // The metadata needs at least five pipe entries: [0] method name, [2] type name, [3]
        // description, [4] method path; [1] is not read. For "Concat|x|System.String|Joins
        // text|Lib.Text", Name becomes "Concat" and MethodPath becomes "Lib.Text|Concat".
        var data = eventDropData[4].Split('|');
        
        var fieldType = data[2];
        var methodName = data[0];
        var methodDesc = data[3];
        var methodPath = data[4];

        FunctionFieldPart inlineMethod = new FunctionFieldPart();
        // The part's wizard definition comes from the configured wizard registered under "Function
        // FieldPart Wizard".
        WizardElement wizardElement = ConfigurationManager.Wizards["Function FieldPart Wizard"];
        inlineMethod.WizardDefinition = new FunctionFieldPartDefinition(wizardElement);
        inlineMethod.Name = methodName;
        inlineMethod.MethodDescription = methodDesc;
        Type resolvedType = Type.GetType(fieldType, false, true);
        inlineMethod.ValueType = resolvedType;
        inlineMethod.ReturnType = resolvedType;

        // An unresolvable return type name makes Type.GetType return null, and the part is then
        // not a list.
        if (resolvedType != null && resolvedType.IsArray)
        {
            inlineMethod.IsList = true;
        }
        inlineMethod.MethodPath = methodPath + "|" + methodName;

        if (currentField.ValueType == null)
        {
            // As in the other handlers, the target's type is set only if it is still empty, here
            // from the function's return type.
            currentField.ValueType = Type.GetType(fieldType, false, true);
        }
        currentField.Parts.Add(inlineMethod);
    }

    #endregion

    #region Loaders
    private void SetEnvironmentField(string[] eventDropData, K2Field myField, string CurrentEnvironment)
    {
        string fieldType = eventDropData[0];
        // The metadata needs at least two pipe entries; [1] is loaded as an assembly name and [0]
        // is looked up in it as a type name, while the environment field itself is looked up by
        // eventDropData[2].
        string envFieldName = eventDropData[4].Split('|')[0];
        string envFieldDisplayname = eventDropData[4].Split('|')[1];
        string envFieldValue = eventDropData[2];
        EnvironmentField environment = null;

        // Both the environment and a field named eventDropData[2] within it must exist; the else
        // branch reports whichever of the two is missing with its own message.
        if (envSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments.Contains(CurrentEnvironment) && envSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments[CurrentEnvironment].EnvironmentFields.Contains(envFieldValue))
        {
            Type fieldType2 = Assembly.Load(envFieldDisplayname).GetType(envFieldName);
            environment = envSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments[CurrentEnvironment].EnvironmentFields.GetItemByName(envFieldValue);
        }
        else
        {
            if (!envSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments.Contains(CurrentEnvironment))
            {
                throw new Exception(SourceCode.WebDesigner.Resources.EnvironmentDoesNotExist + " " + CurrentEnvironment);
            }
            else if (!envSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments[CurrentEnvironment].EnvironmentFields.Contains(envFieldValue))
            {
                throw new Exception(string.Format(SourceCode.WebDesigner.Resources.EnvironmentFieldDoesNotExist, CurrentEnvironment, envFieldValue));
            }
        }

        ArtifactLibraryFieldPart myEnvironment = null;
        if (environment != null)
        {
            myEnvironment = new ArtifactLibraryFieldPart(environment);
        }

        // ValueType is overwritten from eventDropData[0] regardless of any type already on the
        // field.
        myField.ValueType = Type.GetType(fieldType, false, true);
        myField.Parts.Add(myEnvironment);
    }

    ///Gets the type for
    /// <param name="eventDropData">metadata to retrieve type</param>
    /// <returns>string</returns>
    internal string GetSmoType(string[] eventDropData)
    {
        // With more than seven entries, entry [6] is returned as the type label; for example
        // "a|b|c|d|e|f|Number|h" gives "Number". Seven or fewer entries fall back to mapping the
        // .NET type name.
        string[] metaData = eventDropData[4].Split('|');
        if (metaData.Length > 7)
            return metaData[6]; // This index refers to the type 
        else
            return SOType(eventDropData[0]);
    }

    /// <summary>
    /// Maps a .NET type name, compared in lower case, to a type label; for example "System.Int64"
    /// gives "Number". Names without a case, such as "System.Single", give "Text". A null argument
    /// throws when ToLower is called.
    /// </summary>
    private string SOType(string GetDotNetType)
    {
        string myType = "Text";
        switch (GetDotNetType.ToLower())
        {
            case "system.string":
                myType = "Text";
                break;
            case "system.int64":
            case "system.int32":
                myType = "Number";
                break;
            case "system.guid":
                myType = "Guid";
                break;
            case "system.decimal":
            case "system.double":
                myType = "Decimal";
                break;
            case "system.datetime":
            case "system.date":
                myType = "DateTime";
                break;
            case "system.timespan":
                myType = "Time";
                break;
            case "system.boolean":
                myType = "YesNo";
                break;
            default:
                myType = "Text";
                break;
        }
        return myType;
    }

    #endregion

    #region Helpers

    public bool IsGuid(string possibleGuid)
    {
        // Null should not be considered as Guid. Also should not be empty
        if (possibleGuid == null)
            throw new ArgumentNullException("s");

        // The first alternative accepts exactly 32 hex digits with no separators. The second
        // accepts the hyphenated 8-4-4-4-12 layout, optionally wrapped in braces or parentheses.
        // The third accepts a comma-separated hex layout.
        var regGuid = new System.Text.RegularExpressions.Regex(@"^[A-Fa-f0-9]{32}$|^({|\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\))?$|^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$");
        return (regGuid.Match(possibleGuid).Success);
    }

    /// <summary>
    /// Encodes a string to make sure it is safe encoded
    /// </summary>
    /// <param name="data">data to encode</param>
    /// <returns>safe encoded string</returns>
    public string base64Encode(string data)
    {
        try
        {
            // Bytes are UTF-16 little-endian, so "A" becomes bytes 41 00 and encodes as "QQA=". A
            // failure, such as a null argument, is rethrown with "Error in base64Encode" prefixed
            // directly to the original message.
            return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(data));
        }
        catch (Exception e)
        {
            throw new Exception("Error in base64Encode" + e.Message);
        }
    }

    /// <summary>
    /// Decodes the encoded string
    /// </summary>
    /// <param name="data">string is send to be decode</param>
    /// <returns>clean string</returns>
    public string base64Decode(string data)
    {
        try
        {
            // Input must be base64 of UTF-16 bytes, as base64Encode produces; "QQA=" decodes back
            // to "A". Malformed base64 raises FormatException, which is rethrown with the "Error
            // in base64Decode" prefix.
            var todecode_byte = Convert.FromBase64String(data);

            return System.Text.Encoding.Unicode.GetString(todecode_byte, 0, todecode_byte.Length);
        }
        catch (Exception e)
        {
            throw new Exception("Error in base64Decode" + e.Message);
        }
    }

    /// <summary>
    /// Generates the xml value if the value is empty.
    /// </summary>
    /// <param name="xField">The XField</param>
    public void GenerateDefaultValue(ref XmlField xField)
    {
        // Runs only when the field has no value. It builds sample XML from the field's schemas via
        // GetSchemas, with the generator's MaxThreshold set to 1, and stores the same indented
        // text in both Value and MetaData.
        if (string.IsNullOrEmpty(xField.Value))
        {
            XmlSampleGenerator generator = new XmlSampleGenerator(GetSchemas(xField), XmlQualifiedName.Empty);
            generator.MaxThreshold = 1;
            //Generate the sample file
            using (MemoryStream targetStream = new MemoryStream())
            {
                using (XmlTextWriter xmlTextWriter =
                    new XmlTextWriter(targetStream, null)
                {
                    Formatting = Formatting.Indented
                })
                {
                    generator.WriteXml(xmlTextWriter);
                    // The stream is rewound after writing; without this, ReadToEnd would start at
                    // the end and return an empty string.
                    targetStream.Position = 0;
                    using (StreamReader sourceReader = new System.IO.StreamReader(targetStream))
                    {
                        xField.Value = sourceReader.ReadToEnd();
                        xField.MetaData = xField.Value;
                    }
                }
            }
            generator = null;
        }
    }
    #endregion

    #region ReflectionUtils
    public partial class ReflectionUtils
    {
        #region Static Methods

        /// <summary>
        /// Loads the specified assembly
        /// </summary>
        /// <param name="assemblyFullName">The name, file name or assembly with path</param>
        /// <param name="assemblyType">The type (class name)</param>
        /// <returns>New instance if successful.  Otherwise an exception is thrown</returns>
        public static object GetAssemblyTypeInstance(string assemblyFullName, string assemblyType)
        {
            Assembly assembly = null;
            object ret = null;

            // A rooted path such as "C:\plugins\X.dll" is loaded with LoadFrom; anything else is
            // treated as an assembly name for Assembly.Load. Either call throws if the assembly
            // cannot be found.
            if (Path.IsPathRooted(assemblyFullName))
            {
                assembly = System.Reflection.Assembly.LoadFrom(assemblyFullName);	//Loading Class from a path like plugin directory.
            }
            else
            {
                //Loading defaut assemblies from the GAC usually from the .NetFramework
                assembly = System.Reflection.Assembly.Load(assemblyFullName);
            }

            // CreateInstance uses the public parameterless constructor and returns null when the
            // type name is not found in the assembly. That null is turned into an exception naming
            // "assembly,type".
            ret = assembly.CreateInstance(assemblyType);

            if (ret != null) return ret;

            throw new Exception(string.Format("Unable to load type : '{0}'", assemblyFullName + "," + assemblyType));
        }

        public static object GetAssemblyTypeInstance(string assemblyFullName, string assemblyType, object[] constructor)
        {
            Assembly assembly = null;
            object ret = null;

            if (Path.IsPathRooted(assemblyFullName))
            {
                assembly = System.Reflection.Assembly.LoadFrom(assemblyFullName);	//Loading Class from a path like plugin directory.
            }
            else
            {
                //Loading defaut assemblies from the GAC usually from the .NetFramework
                assembly = System.Reflection.Assembly.Load(assemblyFullName);
            }

            // The constructor is chosen to match the given arguments. If assembly.GetType finds no
            // such type it returns null, and Activator.CreateInstance then throws
            // ArgumentNullException before the message below is reached.
            ret = Activator.CreateInstance(assembly.GetType(assemblyType), constructor);

            if (ret != null) return ret;

            throw new Exception(string.Format("Unable to load type : '{0}'", assemblyFullName + "," + assemblyType));
        }


        /// <summary>
        /// Loads the specified assembly
        /// </summary>
        /// <param name="assemblyFullName">The name, file name or assembly with path</param>
        /// <param name="assemblyType">The type (class name)</param>
        /// <returns>The Assembly if successful.  Otherwise an exception is thrown</returns>
        public static System.Reflection.Assembly GetAssemblyType(string assemblyFullName, string assemblyType)
        {
            Assembly assembly = null;

            if (Path.IsPathRooted(assemblyFullName))
            {
                assembly = System.Reflection.Assembly.LoadFrom(assemblyFullName);	//Loading Class from a path like plugin directory.
            }
            else
            {
                //Loading defaut assemblies from the GAC usually from the .NetFramework
                assembly = System.Reflection.Assembly.Load(assemblyFullName);
            }

            // assemblyType appears only in the error text; the type itself is never looked up, so
            // the caller must resolve it from the returned assembly.
            if (null != assembly) return assembly;

            throw new Exception(string.Format("Unable to load type : '{0}'", assemblyFullName + "," + assemblyType));
        }
        #endregion
    }
    #endregion
}
