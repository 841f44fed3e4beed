/*
 * Builds workflow design objects from an XML process description. SetSmartObjectFieldPartValue
 * turns a pipe-delimited descriptor and the settings under a rule node into a K2Field that wraps
 * one SmartObjectFieldPart, with its filters, groupings, inputs and a single selected return
 * property. CreateDataFields adds one data field for each ProcessData child, then three hidden
 * system fields: two hold XSLT output of the process XML and of xmlInputData, and one holds the
 * process guid. The two XSL helpers serialize their input into a MemoryStream, transform it, and
 * read the result back as a string. Every expression in this file is resolved through
 * _dynamicEvents with a fresh clone of SmartObjectServer and the shared _ContextType and
 * _CurrentEnvironment values.
 */
using System;
using System.Xml;
using SourceCode.Workflow.Authoring;
using System.IO;
using System.Xml.Xsl;
using System.Threading;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Framework.Data;
using System.Xml.Linq;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Client;
using System.Security.Principal;
namespace SourceCode.WebDesigner.Authoring.Forms
{
    public partial class GenerateProcess
    {
        private string exportServer ="";
        private string smartObjectServer="";
        private int _layoutOffset = 180;
        private bool _addFormsProcessDefinition = true;
        private FormsManager formsManager = new FormsManager();
        /// <summary>
        /// Passed unchanged into every GetResolverValueForExpression call in this file, together
        /// with _CurrentEnvironment.
        /// </summary>
        private string _ContextType = "";
        private string _CurrentEnvironment = "";

        /// <summary>
        /// LeftRight selects the subtree that filters, groupings and inputs are read from: "Left"
        /// reads LeftFieldPluginData and any other value reads RightFieldPluginData. Return, index
        /// and order settings are always read from TemplatePluginData.
        /// </summary>
        private K2Field SetSmartObjectFieldPartValue(String[] ExtraData, XmlNode rulenode, Process newProcess,Activity newActivity ,String LeftRight)
        {
            string FieldPath = "";
            if (LeftRight == "Left")
            {
                FieldPath = "LeftFieldPluginData";
            }
            else 
            {
                FieldPath = "RightFieldPluginData";
            }
            Guid smartObjectGuid = Guid.Empty;
            String Name = "";
            String DisplayName = "";
            String MethodName = "";
            String MethodDisplayName = "";
            // ExtraData[4] must hold at least five pipe-separated parts: guid, name, display name,
            // method name and method display name. Fewer parts throw IndexOutOfRangeException, and
            // a malformed first part makes new Guid throw FormatException.
            string[] strMethods = ExtraData[4].Split('|');
            smartObjectGuid = new Guid(strMethods[0]);
            Name = strMethods[1];
            DisplayName = strMethods[2];
            MethodName = strMethods[3];
            MethodDisplayName = strMethods[4];
            SmartObjectFieldPart retPart = new SmartObjectFieldPart();
            retPart.Name = new K2Field(new ValueTypePart(Name));
            retPart.Server = this.SmartObjectServer.Clone<K2Field>();
            retPart.DisplayName = new K2Field(new ValueTypePart(DisplayName));
            retPart.SmartObjectGuid = smartObjectGuid;
            retPart.MethodDisplayName = new K2Field(new ValueTypePart(MethodDisplayName));
            retPart.MethodName = new K2Field(new ValueTypePart(MethodName));
            retPart.ListType = ListType.LIST;
            retPart.IsListMethod = true;
            // The method type is checked only when there are exactly eight parts. For example, an
            // eighth part of "Read" clears IsListMethod, while "LIST" keeps it because the
            // comparison is lower-cased. Any other count leaves the part treated as a list method.
            if(strMethods.Length == 8)
            {
                if(strMethods[7].ToLower() != "list")
                {
                    retPart.IsListMethod = false;
                }
            }
            // "None" stays in effect for non-list methods, or when the Return setting is absent;
            // the value is parsed into SingleItemOption without regard to case. Any option other
            // than None marks the list options as set and makes the part return a single item
            // instead of a list.
            string strSmReturn = "None";
            if (retPart.IsListMethod == true)
            {
                var settingsResulttemp = rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return");
                if(settingsResulttemp != null)
                {
                    strSmReturn = rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return").InnerText;
                }
            }
            retPart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), strSmReturn, true);
            if(retPart.SingleItemOption != SingleItemOption.None)
            {
                retPart.IsListOptionsSet = true;
                retPart.IsList = false;
            }
            // ByIndex needs a Settings/Index node, whose inner XML is resolved into a K2Field that
            // becomes the item index; without that node, SelectSingleNode returns null and the
            // InnerXml access throws.
            if(retPart.SingleItemOption == SingleItemOption.ByIndex)
            {
                K2Field resolver = new K2Field();
                _dynamicEvents.GetResolverValueForExpression(rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), _ContextType, resolver, false, this._CurrentEnvironment, false);
                retPart.SingleItemIndex = resolver;
            }
            // Ordering is optional, but once Order is present, OrderProp/Field/Name must exist as
            // well. The direction is parsed without regard to case.
            if(rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order") != null)
            {
                retPart.OrderBy = (OrderByDirection)Enum.Parse(typeof(OrderByDirection), rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                retPart.OrderByPropertyName = rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
            }
            
            // The filter is created only when at least one SOFilter exists; otherwise
            // retPart.Filter is not assigned here.
            SourceCode.Workflow.Design.Filters.MethodFilter smartFilter = null;
            var filterResult = rulenode.SelectNodes(FieldPath + "/ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
            if(filterResult.Count > 0)
            {
                smartFilter = new SourceCode.Workflow.Design.Filters.MethodFilter();
            }
            foreach (XmlNode nodeFilter in filterResult)
            {
                // A non-empty LogicOperator is added before its filter value, so two filters whose
                // second operator is "And" produce the items [value1, And, value2]. This parse and
                // the Operator parse below are case-sensitive.
                if (nodeFilter.SelectSingleNode("LogicOperator").InnerText != "")
                {
                    SourceCode.Workflow.Design.Filters.FilterOperatorItem logicOperator = new SourceCode.Workflow.Design.Filters.FilterOperatorItem((SourceCode.Workflow.Design.Filters.FilterOperator)Enum.Parse(typeof(SourceCode.Workflow.Design.Filters.FilterOperator), nodeFilter.SelectSingleNode("LogicOperator").InnerText));
                    smartFilter.Items.Add(logicOperator);
                }
                SourceCode.Workflow.Design.Filters.FilterValue userFilter = new SourceCode.Workflow.Design.Filters.FilterValue();
                SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart propFieldpart = new SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart();
                propFieldpart.Name = nodeFilter.SelectSingleNode("Left/Field/Name").InnerText; 
                propFieldpart.ParentPart = retPart;
                // Type.GetType with one argument returns null instead of throwing when the type
                // name cannot be resolved.
                propFieldpart.ValueType = Type.GetType(nodeFilter.SelectSingleNode("Left/Field/Type").InnerText);
                userFilter.Left = new K2Field(propFieldpart);
                userFilter.Operation = (SourceCode.Workflow.Design.Filters.FilterOperation)Enum.Parse(typeof(SourceCode.Workflow.Design.Filters.FilterOperation), nodeFilter.SelectSingleNode("Operator").InnerText);
                // The right operand is chosen in this order: another SmartObject property, then an
                // expression resolved through _dynamicEvents, and otherwise the literal text of
                // Right/Value.
                if (nodeFilter.SelectSingleNode("Right/Field/Name") != null)
                {
                    SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart propFieldpartR = new SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart();
                    propFieldpartR.Name = nodeFilter.SelectSingleNode("Right/Field/Name").InnerText;
                    propFieldpartR.ParentPart = retPart;
                    propFieldpartR.ValueType = Type.GetType(nodeFilter.SelectSingleNode("Right/Field/Type").InnerText);
                    userFilter.Right = new K2Field(propFieldpartR);
                }
                else if (nodeFilter.SelectSingleNode("Right/ExpressionField") != null)
                {
                    K2Field resolver = new K2Field();
                    _dynamicEvents.GetResolverValueForExpression(nodeFilter.SelectSingleNode("Right").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), _ContextType, resolver, false, this._CurrentEnvironment, false);
                    userFilter.Right = resolver;
                }
                else
                {
                    userFilter.Right = new K2Field(new ValueTypePart(nodeFilter.SelectSingleNode("Right/Value").InnerText));
                }
                smartFilter.Items.Add(userFilter);
            }
            // Each Grouping must carry integer startIndex and stopIndex attributes; a missing
            // attribute throws NullReferenceException and non-numeric text throws FormatException.
            var groupsResult = rulenode.SelectNodes(FieldPath + "/ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
            SourceCode.Workflow.Design.SmartFormat.Filters.GroupDataCollection groupings = null;
            if (groupsResult.Count > 0)
            {
                groupings = new SourceCode.Workflow.Design.SmartFormat.Filters.GroupDataCollection();
            }
            foreach (XmlNode group in groupsResult)
            {
                SourceCode.Workflow.Design.SmartFormat.Filters.GroupData gd = new SourceCode.Workflow.Design.SmartFormat.Filters.GroupData();
                gd.Start = int.Parse(group.Attributes["startIndex"].Value);
                gd.End = int.Parse(group.Attributes["stopIndex"].Value);
                groupings.Add(gd);
            }
            if (smartFilter != null)
            {
                retPart.Filter = smartFilter;
            }
            if (groupings != null)
            {
                // The collection is wrapped in a GroupData instance assigned to the filter's
                // Groups property.
                retPart.Filter.Groups = new SourceCode.Workflow.Design.SmartFormat.Filters.GroupData();
                retPart.Filter.Groups.Groups = groupings;
            }

            // Each Value's text is itself XML and is parsed with XElement.Parse, so malformed text
            // throws XmlException. An input is stored only when the parsed root has a Text or
            // ExpressionField child. Inputs are keyed by Name, so a repeated name overwrites the
            // earlier entry.
            var returnResult = rulenode.SelectNodes(FieldPath + "/ContextTemplatePlugin/UserData/SOFilters/Inputs/Input");
            foreach (XmlNode inputNode in returnResult)
            {
                XElement valueNode = XElement.Parse(inputNode.SelectSingleNode("Value").InnerText);
                if(valueNode.Element("Text") != null || valueNode.Element("ExpressionField") != null)
                {
                    K2Field resolver = new K2Field();
                    _dynamicEvents.GetResolverValueForExpression(inputNode.SelectSingleNode("Value").InnerText, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), _ContextType, resolver, false, this._CurrentEnvironment, false);
                    SourceCode.Workflow.Design.Input input = new SourceCode.Workflow.Design.Input(inputNode.SelectSingleNode("Name").InnerText, resolver);
                    input.Type = inputNode.SelectSingleNode("Type").InnerText;
                    retPart.Properties.Inputs[inputNode.SelectSingleNode("Name").InnerText] = input;
                }
            }
            // ExtraData[2] names the returned property. It is registered both as the selected
            // Return and as a Property with the same name and display name, and ExtraData[0]
            // supplies the .NET type name for both the part and the outer field.
            SourceCode.Workflow.Design.Return returnProp = new SourceCode.Workflow.Design.Return(ExtraData[2]);
            returnProp.Type = GetSmoType(ExtraData);
            retPart.Properties.Returns[ExtraData[2]] = returnProp;
            retPart.Properties.Returns[ExtraData[2]].IsSelected = true;
            SourceCode.Workflow.Design.Property propProp = new SourceCode.Workflow.Design.Property();
            propProp.Name = ExtraData[2];
            propProp.DisplayName = ExtraData[2];
            propProp.Type = GetSmoType(ExtraData);
            retPart.Properties.Properties.Add(ExtraData[2], propProp);
            retPart.ValueType = Type.GetType(ExtraData[0]);
            // The outer field carries the part as its only Part and has the same ValueType.
            K2Field ret = new K2Field();
            ret.ValueType = Type.GetType(ExtraData[0]);
            ret.Parts.Add(retPart);
            return ret;
        }

        /// <summary>
        /// The stylesheet is compiled from sXsl on every call. Loading sXml into an XmlDocument
        /// first means malformed XML throws before the transform runs.
        /// </summary>
        public string WriteXslToStringFromString(string sXml, string sXsl, XsltArgumentList arguments)
        {
            XslCompiledTransform xTrans = new XslCompiledTransform();
            MemoryStream s = new MemoryStream();
            MemoryStream sVal = new MemoryStream();
            xTrans.Load(new XmlTextReader(new StringReader(sXsl)));
            XmlReader xmlRead = new XmlTextReader(sVal);
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(sXml);
            xd.Save(sVal);
            // Save leaves the stream position at its end, so it must be rewound, or the reader
            // would see no content.
            sVal.Position = 0;
            XmlTextReader textReader = new XmlTextReader(sVal);
            // With a null XmlResolver, the reader does not fetch external resources referenced by
            // the document.
            textReader.XmlResolver = null;
            xmlRead = textReader;

            xTrans.Transform(xmlRead, arguments, s);
            // The output is rewound for the same reason before StreamReader reads it back as text.
            s.Position = 0;
            StreamReader sOut = new StreamReader(s);
            return sOut.ReadToEnd();
        }
        /// <summary>
        /// Create DataFields
        /// </summary>
        /// <param name="xmlProcess"></param>
        /// <param name="newProcess"></param>
        private void CreateDataFields(XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            // Impersonate(IntPtr.Zero) switches to the process identity for the whole block, and
            // disposing the returned context restores the caller's identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // Each child of ProcessData must carry the type, name, metadata, audit, hidden and
                // ondemand attributes. If the ProcessData node is missing, the foreach throws
                // NullReferenceException.
                XmlNode dataFields = xmlProcess.SelectSingleNode("Process/ProcessData");
                foreach (XmlNode dataNode in dataFields)
                {
                    DataField field = null;
                    //build data field
                    string typeName = dataNode.Attributes["type"].Value.ToLower();
                    // The type name is mapped to a DataTypes member name. For example,
                    // "System.Int32" becomes "system.int32", then "system.integer", then "integer"
                    // once the prefix is stripped. "System.String" becomes "string". An unknown
                    // name makes Enum.Parse throw ArgumentException.
                    if (typeName == "system.datetime")
                        typeName = "system.date";
                    if (typeName == "system.int32")
                        typeName = "system.integer";
                    if (typeName == "system.int64")
                        typeName = "system.long";
                    field = new DataField((DataTypes)Enum.Parse(typeof(DataTypes), typeName.Replace("system.",""), true));
                    field.Name = dataNode.Attributes["name"].Value;
                    XmlNode val = dataNode.SelectSingleNode("Value");
                    if (val != null && val.InnerText != "")
                    {
                        // The conversion uses the original type attribute rather than the mapped
                        // name, resolved case-insensitively without throwing. For example, type
                        // "System.Int32" with value "5" stores the int 5; parsing follows the
                        // current culture.
                        field.Value = Convert.ChangeType(val.InnerText, Type.GetType(dataNode.Attributes["type"].Value.ToString(), false, true));
                    }
                    XmlNode desc = dataNode.SelectSingleNode("Description");
                    if (desc != null && desc.InnerText != "")
                    {
                        field.Description = desc.InnerText;
                    }
                    field.MetaData = dataNode.Attributes["metadata"].Value;
                    // bool.Parse accepts "true" or "false" in any case and throws FormatException
                    // for anything else, including a missing attribute value.
                    field.Audit = bool.Parse(dataNode.Attributes["audit"].Value);
                    field.Hidden = bool.Parse(dataNode.Attributes["hidden"].Value);
                    field.OnDemand = bool.Parse(dataNode.Attributes["ondemand"].Value);
                    newProcess.DataFields.Add(field);
                }
                // ProcessXML holds the process XML as transformed by the Resources.ProcessXml
                // stylesheet. The string is passed through the InnerText of a throwaway Xml
                // element before being stored.
                DataField DatafieldXml = null;
                DatafieldXml = new DataField(DataTypes.String);
                DatafieldXml.Name = "ProcessXML";
                XmlDocument doc = new XmlDocument();
                string sout = WriteXslToStringFromString(xmlProcess.OuterXml, Resources.ProcessXml, null);
                doc.LoadXml("<Xml></Xml>");
                doc.SelectSingleNode("Xml").InnerText = sout;
                DatafieldXml.Value = doc.SelectSingleNode("Xml").InnerText;
                doc = null;
                DatafieldXml.Description = "";
                // The "System" field category from configuration tags all three system fields
                // added here.
                DatafieldXml.MetaData = SourceCode.Configuration.ConfigurationManager.FieldCategories["System"].Value;
                DatafieldXml.Audit = false;
                DatafieldXml.Hidden = true;
                DatafieldXml.OnDemand = true;
                DatafieldXml.Log = false;
                newProcess.DataFields.Add(DatafieldXml);

                DataField plataformXml;
                plataformXml = new DataField(DataTypes.String);
                plataformXml.Name = "InputXML";
                XmlDocument doc1 = new XmlDocument();
                // InputXML is built the same way from the xmlInputData member, which must be
                // non-null here, or OuterXml throws.
                string sout1 = WriteXslToStringFromString(xmlInputData.OuterXml, Resources.InputData, null);
                doc1.LoadXml("<Xml></Xml>");
                doc1.SelectSingleNode("Xml").InnerText = sout1;
                plataformXml.Value = doc1.SelectSingleNode("Xml").InnerText;
                doc1 = null;
                plataformXml.Description = "";
                plataformXml.MetaData = SourceCode.Configuration.ConfigurationManager.FieldCategories["System"].Value;
                plataformXml.Audit = false;
                plataformXml.Hidden = true;
                plataformXml.OnDemand = true;
                plataformXml.Log = false;
                newProcess.DataFields.Add(plataformXml);

                DataField DatafieldProcessGuid;
                DatafieldProcessGuid = new DataField(DataTypes.String);
                DatafieldProcessGuid.Name = "ProcessGuid";
                DatafieldProcessGuid.Hidden = true;
                DatafieldProcessGuid.MetaData = SourceCode.Configuration.ConfigurationManager.FieldCategories["System"].Value;
                DatafieldProcessGuid.Description = "";
                DatafieldProcessGuid.OnDemand = true;
                DatafieldProcessGuid.Audit = false;
                DatafieldProcessGuid.Log = false;
                // Holds the text read from Process/WebWorkflowView/Guid through GetXmlValue.
                DatafieldProcessGuid.Value = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Guid");
                newProcess.DataFields.Add(DatafieldProcessGuid);
            }
        }

        /// <summary>
        /// Works like WriteXslToStringFromString, but loads the stylesheet from xsltPath and takes
        /// an already parsed document; the stylesheet is compiled again on every call.
        /// </summary>
        public string WriteXslToString(XmlDocument xdoc, string xsltPath, XsltArgumentList arguments)
        {
            XslCompiledTransform xTrans = new XslCompiledTransform();
            MemoryStream s = new MemoryStream();
            MemoryStream sVal = new MemoryStream();
            xTrans.Load(xsltPath);
            XmlReader xmlRead = new XmlTextReader(sVal);
            xdoc.Save(sVal);
            sVal.Position = 0;
            XmlTextReader textReader = new XmlTextReader(sVal);
            textReader.XmlResolver = null;
            xmlRead = textReader;
            xTrans.Transform(xmlRead, arguments, s);
            s.Position = 0;
            StreamReader sOut = new StreamReader(s);
            return sOut.ReadToEnd();
        }

        /// <summary>
        /// Uses the current thread culture; for example, "hello world" becomes "Hello World", while
        /// all-uppercase words are left unchanged. Any exception, such as ArgumentNullException for
        /// null input, returns mText as given.
        /// </summary>
        private static string ToTitleCase(string mText)
        {
            string sOut = "";
            try
            {
                sOut = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(mText);
            }
            catch
            { 
                sOut = mText;
            }
            return sOut;
        }
        static SourceCode.Configuration.PropertyWizardElement regPropWiz = null;
        /// <summary>
        /// As a static field, any lock taken on it is shared by all GenerateProcess instances.
        /// </summary>
        static object BuildLock = new Object();
        /// <summary>
        /// Public and static, so every instance and thread reads and writes the same value.
        /// </summary>
        public static string XmlFieldName = "";
    }
}
