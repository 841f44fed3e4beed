/*
 * Converts XML descriptions of rules and processes into workflow design objects. The two
 * field-part builders read one rule node and return a K2Field holding a single part: either a
 * function part with typed inputs or a SmartObject part with filters, groupings, inputs and a
 * return property. Expression fragments in both go through _dynamicEvents with the shared
 * _ContextType, _CurrentEnvironment and SmartObjectServer.Clone<K2Field>(). CreateDataFields
 * copies each process data node into a DataField and then appends five fixed string fields, two of
 * which hold XSLT output from WriteXslToStringFromString. ToTitleCase returns its input unchanged
 * when culture title-casing throws.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Globalization;
using System.Threading;
using System.Data;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Utils;
using SourceCode.WebDesigner.DynamicEvents;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.SmartFormat.Filters;
using SourceCode.Workflow.Design.Filters;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Framework.Design;
using SourceCode.Configuration;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.Functions.Wizard;
using SourceCode.Workflow.Expressions.Design;

namespace SourceCode.WebDesigner.Authoring.SharePoint
{
    /// <summary>
    /// This class represents the process 
    /// </summary>
    public partial class GenerateProcess
    {
        #region Private Data members
        private string exportServer = "";
        private string smartObjectServer = "";

        private int _layoutOffset = 180;
        private string _ContextType = "";
        private string _CurrentEnvironment = "";
        /// <summary>
        /// Looked up once per type from the configured property wizards by key; it is static, so
        /// every instance shares it.
        /// </summary>
        static SourceCode.Configuration.PropertyWizardElement regPropWiz =
            SourceCode.Configuration.ConfigurationManager.PropertyWizards["B8826726-A777-4272-B3F2-7DCBD461B693"];
        /// <summary>
        /// This instance initializer reads a static field declared further down, which works
        /// because static fields are initialized before any instance is constructed.
        /// </summary>
        private AssociationsPropertyDefinition _associationsPropertyDefinition = new AssociationsPropertyDefinition(registeredProcessAssociationsDefinition);
        /// <summary>
        /// Public and static, so one value is shared by every instance and by any code that writes
        /// to it.
        /// </summary>
        public static string XmlFieldName = "";
        private static PropertyWizardElement registeredProcessAssociationsDefinition = SourceCode.Configuration.ConfigurationManager.PropertyWizards["2124FC5B-E0CF-49D9-8331-DF2B47F2A93E"];
        /// <summary>
        /// XSD for a Destinations root that holds a sequence of Destination elements, each with an
        /// optional email attribute, plus optional type, minusers, maxusers and frontend attributes
        /// on the root.
        /// </summary>
        private string _xmlDestField = "<xs:schema attributeFormDefault=\"unqualified\" elementFormDefault=\"qualified\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Destinations\"><xs:complexType><xs:sequence><xs:element name=\"Destination\"><xs:complexType><xs:sequence/><xs:attribute name=\"email\" type=\"xs:string\" use=\"optional\"/></xs:complexType></xs:element></xs:sequence><xs:attribute name=\"type\" type=\"xs:string\" use=\"optional\"/><xs:attribute name=\"minusers\" type=\"xs:string\" use=\"optional\"/><xs:attribute name=\"maxusers\" type=\"xs:string\" use=\"optional\"/><xs:attribute name=\"frontend\" type=\"xs:string\" use=\"optional\"/></xs:complexType></xs:element></xs:schema>";
        #endregion

        /// <summary>
        /// Sets the field part values
        /// </summary>
        private K2Field SetInlineFunctionFieldPartValue(XmlNode rulenode, Process newProcess, Activity newActivity, string LeftRight)
        {
            // "Left" and "Right" map to the plugin-data node and the plain field node for that
            // side. Any other value is used as both paths, so "" makes the lookups below start
            // directly at rulenode.
            string Ppath = "";
            string Side = "";
            if (LeftRight == "Left")
            {
                Ppath = "LeftFieldPluginData";
                Side = "LeftField";
            }
            else if (LeftRight == "Right")
            {
                Ppath = "RightFieldPluginData";
                Side = "RightField";
            }
            else
            {
                Ppath = LeftRight;
                Side = LeftRight;
            }
            string xmlinitdata = "";
            string[] inilist = null;
            string sRuleType = "";
            string sRuleName = "";
            string sRuleFullName = "";
            string sRuleDescrption = "";
            string sRuleMethodPath = "";
            SourceCode.Workflow.Functions.Design.FunctionFieldPart newinlineonepart = new SourceCode.Workflow.Functions.Design.FunctionFieldPart();
            SourceCode.Configuration.WizardElement newwiz = SourceCode.Configuration.ConfigurationManager.Wizards["Function FieldPart Wizard"];
            newinlineonepart.WizardDefinition = new SourceCode.Workflow.Functions.Wizard.FunctionFieldPartDefinition(newwiz);

            // With an empty path or existing plugin data, the function is read from InitData along
            // with its parameters. Otherwise it is rebuilt from the side's own text and gets no
            // inputs.
            if ((Ppath == "") || (rulenode.SelectSingleNode(Ppath) != null))
            {

                if (Ppath == "")
                {
                    xmlinitdata = rulenode.SelectSingleNode("ContextTemplatePlugin/InitData").InnerText;
                }
                else
                {
                    xmlinitdata = rulenode.SelectSingleNode(Ppath + "/ContextTemplatePlugin/InitData").InnerText;
                }
                // InitData is pipe-delimited: segment 0 is the function name, 2 the return type
                // name, 3 the description and 4 the method path, while segment 1 is not read. For
                // "Concat|x|System.String|Joins text|Lib.Text", Name is "Concat" and ValueType is
                // System.String. Fewer than five segments throws IndexOutOfRangeException.
                inilist = xmlinitdata.Split('|');
                sRuleType = inilist[2];
                sRuleName = inilist[0];
                sRuleDescrption = inilist[3];
                sRuleMethodPath = inilist[4];
                sRuleFullName = sRuleName;
                // An optional Name child of the rule supplies a display name. CustomName is only
                // set when it differs from the function name.
                if (rulenode.SelectSingleNode("Name") != null)
                {
                    sRuleFullName = rulenode.SelectSingleNode("Name").InnerText;
                }

                newinlineonepart.Name = sRuleName;
                if (sRuleFullName != sRuleName)
                {
                    newinlineonepart.CustomName = sRuleFullName;
                }
                newinlineonepart.MethodDescription = sRuleDescrption;
                // Type.GetType returns null for a name it cannot resolve, and the IsArray check
                // below then throws.
                newinlineonepart.ValueType = Type.GetType(sRuleType);
                newinlineonepart.ReturnType = Type.GetType(sRuleType);
                // An array return type marks the part as a list, and the wrapping field copies
                // that flag at the end.
                if (Type.GetType(sRuleType).IsArray == true)
                {
                    newinlineonepart.IsList = true;
                }
                XmlNode innerrulenode = null;
                if (Ppath == "")
                {
                    innerrulenode = rulenode.SelectSingleNode("ContextTemplatePlugin/UserData/InlineFunction");
                }
                else
                {
                    innerrulenode = rulenode.SelectSingleNode(Ppath + "/ContextTemplatePlugin/UserData/InlineFunction");
                }
                // Each Parameter becomes one FunctionInput, added to Inputs in document order.
                foreach (XmlNode parm in innerrulenode.SelectNodes("Parameters/Parameter"))
                {
                    FunctionInput newtextvalpart = new FunctionInput();
                    // The check is case-insensitive and matches anywhere in the name, so "String"
                    // becomes "System.String". The RuntimeData name, with or without its generic
                    // suffix, goes to the next branch.
                    if (parm.SelectSingleNode("Type").InnerText.ToLower().IndexOf("system.") == -1 && parm.SelectSingleNode("Type").InnerText != "SourceCode.Framework.Data.RuntimeData")
                    {
                        newtextvalpart.Type = Type.GetType("System." + parm.SelectSingleNode("Type").InnerText);
                    }
                    else if (parm.SelectSingleNode("Type").InnerText.Replace("`1[System.Object]", "") == "SourceCode.Framework.Data.RuntimeData")
                    {
                        newtextvalpart.Type = typeof(RuntimeData<object>);
                    }
                    else
                    {
                        // Names containing "system." are resolved exactly as written.
                        newtextvalpart.Type = Type.GetType(parm.SelectSingleNode("Type").InnerText);
                    }
                    newtextvalpart.Name = parm.SelectSingleNode("Name").InnerText;
                    newtextvalpart.Description = parm.SelectSingleNode("Description").InnerText;
                    // bool.Parse accepts only "True" or "False" in any case and throws
                    // FormatException on anything else.
                    newtextvalpart.Optional = bool.Parse(parm.SelectSingleNode("Optional").InnerText);
                    SourceCode.Workflow.Authoring.K2Field lapameter = new SourceCode.Workflow.Authoring.K2Field();
                    // Only the Expression flagged Simple='True' is read. Text children become
                    // literal value parts, ExpressionField children are resolved into the same
                    // field, and any other child is ignored. Without such an expression,
                    // SelectSingleNode returns null and reading ChildNodes throws.
                    foreach (XmlNode field in parm.SelectSingleNode("Value/Expression[@Simple='True']").ChildNodes)
                    {

                        if (field.Name == "Text")
                        {
                            lapameter.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(field.InnerText));
                        }
                        if (field.Name == "ExpressionField")
                        {
                            // The resolver is given lapameter to fill, so literal and resolved
                            // parts end up in the order they appear in the XML.
                            _dynamicEvents.GetResolverValueForExpression(field.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, lapameter, true, _CurrentEnvironment, false);
                        }
                    }
                    newtextvalpart.Value = lapameter;
                    newinlineonepart.Inputs.Add(newtextvalpart);
                }
            }
            else
            {
                // Fallback format: the side's text is pipe-delimited like InitData, but segment 0
                // is tilde-delimited and its third piece is the name.
                // "a~b~Concat|x|System.String|d|Lib.Text" gives "Concat".
                xmlinitdata = rulenode.SelectSingleNode(Side).InnerText;
                inilist = xmlinitdata.Split('|');
                sRuleType = inilist[2];
                sRuleName = inilist[0].Split('~')[2];
                sRuleDescrption = inilist[3];
                sRuleMethodPath = inilist[4];
                sRuleFullName = sRuleName;
                if (rulenode.SelectSingleNode("Name") != null)
                {
                    sRuleFullName = rulenode.SelectSingleNode("Name").InnerText;
                }

                newinlineonepart.Name = sRuleName;
                if (sRuleFullName != sRuleName)
                {
                    newinlineonepart.CustomName = sRuleFullName;
                }
                newinlineonepart.MethodDescription = sRuleDescrption;
                newinlineonepart.ValueType = Type.GetType(sRuleType);
                newinlineonepart.ReturnType = Type.GetType(sRuleType);
                if (Type.GetType(sRuleType).IsArray == true)
                {
                    newinlineonepart.IsList = true;
                }
            }

            // Joins path and name with a pipe, for example "Lib.Text|Concat".
            newinlineonepart.MethodPath = sRuleMethodPath + "|" + sRuleName;

            // The part is wrapped in a one-part field whose list flag and value type match the
            // part, so callers can use it wherever a K2Field is expected.
            K2Field newinlinefield = new K2Field();
            newinlinefield.IsList = newinlineonepart.IsList;
            newinlinefield.ValueType = Type.GetType(sRuleType);
            newinlinefield.Parts.Add(newinlineonepart);
            return newinlinefield;
        }

        /// <summary>
        /// Sets the field part values
        /// </summary>
        private K2Field SetSmartObjectFieldPartValue(string[] ExtraData, XmlNode rulenode, Process newProcess, Activity newActivity, string LeftRight)
        {
            // Only "Left" selects the left plugin data. Every other value, including "", reads the
            // right side, which differs from the inline-function builder's mapping.
            string Ppath = "";
            if (LeftRight == "Left")
            {
                Ppath = "LeftFieldPluginData";
            }
            else
            {
                Ppath = "RightFieldPluginData";
            }
            string mCDsProperty = "";
            string mCDsDescription = "";
            string mCDsMethod = "";
            string mMethodDisplayName = "";
            Guid mSmartObjectGuid;
            // ExtraData[4] is pipe-delimited: 0 is the SmartObject GUID, 1 the property, 2 its
            // description, 3 the method and 4 the method display name, with an optional segment 7.
            // ExtraData[0] names the value type and ExtraData[2] the returned property. new Guid
            // throws FormatException on a malformed segment 0.
            string[] IniData = ExtraData[4].Split('|');
            mSmartObjectGuid = new Guid(IniData[0]);
            mCDsProperty = IniData[1];
            mCDsDescription = IniData[2];
            mCDsMethod = IniData[3];
            mMethodDisplayName = IniData[4];
            // create the new smartobjectpart
            SmartObjectFieldPart newsopart = new SmartObjectFieldPart();
            newsopart.Name = new K2Field(new ValueTypePart(mCDsProperty));
            newsopart.Server = SmartObjectServer.Clone<K2Field>();

            newsopart.DisplayName = new K2Field(new ValueTypePart(mCDsDescription));
            newsopart.SmartObjectGuid = mSmartObjectGuid;
            newsopart.MethodDisplayName = new K2Field(new ValueTypePart(mMethodDisplayName));
            newsopart.MethodName = new K2Field(new ValueTypePart(mCDsMethod));
            newsopart.ListType = ListType.SingleValue;

            // Defaults to a list method. It becomes a single method only when there are exactly
            // eight segments and segment 7 is not "list" in any case. With 5, 6, 7 or 9 segments
            // it stays a list method.
            newsopart.IsListMethod = true;
            if (IniData.Length == 8)
            {
                if (IniData[7].ToLower() != "list")
                {
                    newsopart.IsListMethod = false;
                }
            }


            // Return, Index and Order are read from TemplatePluginData rather than the side's
            // path, so both sides see the same settings. Enum.Parse ignores case here, so
            // "byindex" matches ByIndex, while an unknown name throws ArgumentException.
            string listreturnswhat = "None";
            if ((newsopart.IsListMethod == true) && (rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return") != null))
            {
                listreturnswhat = rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return").InnerText;
            }
            newsopart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), listreturnswhat, true);
            // Every option except All, "None" included, marks the list options as set and makes
            // the part return a single value.
            if (newsopart.SingleItemOption != SingleItemOption.All)
            {
                newsopart.IsListOptionsSet = true;
                newsopart.IsList = false;
            }

            // For ByIndex, the Index node's inner XML is resolved as an expression into the index
            // field. A missing Index node throws.
            if (newsopart.SingleItemOption == SingleItemOption.ByIndex)
            {
                K2Field totalindexfield = new K2Field();
                _dynamicEvents.GetResolverValueForExpression(rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, totalindexfield, false, _CurrentEnvironment, false);
                newsopart.SingleItemIndex = totalindexfield;
            }
            // When Order is present, OrderProp/Field/Name must also exist. The direction is parsed
            // case-insensitively.
            if ((newsopart.IsListMethod == true) && (rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order") != null))
            {
                newsopart.OrderBy = (OrderByDirection)Enum.Parse(typeof(OrderByDirection), rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                newsopart.OrderByPropertyName = rulenode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
            }

            // set the filter is there is one...
            MethodFilter UserFilters = null;
            // A MethodFilter is created only when at least one SOFilter exists. Otherwise the
            // part's Filter is never assigned below.
            XmlNodeList itembetweenbrackets = rulenode.SelectNodes(Ppath + "/ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
            if (itembetweenbrackets.Count > 0)
            {
                UserFilters = new MethodFilter();
            }
            foreach (XmlNode filternode in itembetweenbrackets)
            {

                // A non-empty LogicOperator adds an operator item before that filter's value, so
                // the items alternate, for example [value, And, value]. Unlike the settings above,
                // this parse is case-sensitive.
                if (filternode.SelectSingleNode("LogicOperator").InnerText != "")
                {
                    FilterOperatorItem uifa = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), filternode.SelectSingleNode("LogicOperator").InnerText));
                    UserFilters.Items.Add(uifa);
                }
                FilterValue fav = new FilterValue();
                SmartObjectPropertyFieldPart sopf = new SmartObjectPropertyFieldPart();
                sopf.Name = filternode.SelectSingleNode("Left/Field/Name").InnerText;
                sopf.ParentPart = newsopart;
                sopf.ValueType = Type.GetType(filternode.SelectSingleNode("Left/Field/Type").InnerText);
                fav.Left = new K2Field(sopf);
                // Operator is parsed case-sensitively into FilterOperation.
                fav.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), filternode.SelectSingleNode("Operator").InnerText);
                // The right side is tried in this order: another SmartObject property of the same
                // part, then an expression resolved through _dynamicEvents, and finally the
                // literal text of Right/Value.
                if (filternode.SelectSingleNode("Right/Field/Name") != null)
                {
                    SmartObjectPropertyFieldPart sopf2 = new SmartObjectPropertyFieldPart();
                    sopf2.Name = filternode.SelectSingleNode("Right/Field/Name").InnerText;
                    sopf2.ParentPart = newsopart;
                    sopf2.ValueType = Type.GetType(filternode.SelectSingleNode("Right/Field/Type").InnerText);
                    fav.Right = new K2Field(sopf2);
                }
                else if (filternode.SelectSingleNode("Right/ExpressionField") != null)
                {
                    K2Field totalindexfield = new K2Field();
                    _dynamicEvents.GetResolverValueForExpression(filternode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, totalindexfield, false, _CurrentEnvironment, false);
                    fav.Right = totalindexfield;
                }
                else
                {
                    fav.Right = new K2Field(new ValueTypePart(filternode.SelectSingleNode("Right/Value").InnerText));
                }
                UserFilters.Items.Add(fav);
            }

            // check for groupings
            XmlNodeList gfilters = rulenode.SelectNodes(Ppath + "/ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
            GroupDataCollection UserGroups = null;
            if (gfilters.Count > 0)
            {
                UserGroups = new GroupDataCollection();
            }
            foreach (XmlNode groupnode in gfilters)
            {
                GroupData ugd = new GroupData();
                // startIndex and stopIndex must be integer attributes. int.Parse throws on missing
                // or non-numeric values.
                ugd.Start = int.Parse(groupnode.Attributes["startIndex"].Value);
                ugd.End = int.Parse(groupnode.Attributes["stopIndex"].Value);
                UserGroups.Add(ugd);
            }

            if (UserFilters != null)
            {
                newsopart.Filter = UserFilters;
            }

            if (UserGroups != null)
            {
                // All groupings go into one new GroupData on the filter's Groups.
                newsopart.Filter.Groups = new GroupData();
                newsopart.Filter.Groups.Groups=UserGroups;
            }

            // add inputs 
            foreach (XmlNode input in rulenode.SelectNodes(Ppath + "/ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
            {
                // The Value node's text is itself XML, so XElement.Parse throws XmlException when
                // it is malformed. An input is only added when that root has a direct Text or
                // ExpressionField child. Anything else is skipped.
                XElement xvalue = XElement.Parse(input.SelectSingleNode("Value").InnerText);

                if ((xvalue.Element("Text") != null) || (xvalue.Element("ExpressionField") != null))
                {
                    K2Field valaue = new K2Field();
                    // GetValue builds the field from the raw value text and replaces the empty
                    // field created just above.
                    valaue = _dynamicEvents.GetValue(input.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                    Input inp = new Input(input.SelectSingleNode("Name").InnerText, valaue);
                    inp.Type = input.SelectSingleNode("Type").InnerText;
                    // Inputs are keyed by the input's Name text.
                    newsopart.Properties.Inputs[input.SelectSingleNode("Name").InnerText] = inp;
                }


            }
            // The return entry and the property share the name in ExtraData[2], and the return is
            // marked selected. GetSmoType is called once for each with the same ExtraData.
            SourceCode.Workflow.Design.Return newreturnvalue = new SourceCode.Workflow.Design.Return(ExtraData[2]);
            newreturnvalue.Type = GetSmoType(ExtraData);
            newsopart.Properties.Returns[ExtraData[2]] = newreturnvalue;
            newsopart.Properties.Returns[ExtraData[2]].IsSelected = true;
            Property newprop = new Property();
            newprop.Name = ExtraData[2];
            newprop.DisplayName = ExtraData[2];
            newprop.Type = GetSmoType(ExtraData);
            newsopart.Properties.Properties.Add(ExtraData[2], newprop);

// Now set the data part..

            newsopart.ValueType = Type.GetType(ExtraData[0]);
            // Wrapped the same way as the function part, with ValueType taken from ExtraData[0].
            K2Field newdatafield = new K2Field();
            newdatafield.ValueType = Type.GetType(ExtraData[0]);
            newdatafield.Parts.Add(newsopart);
            return newdatafield;
        }

        /// <summary>
        /// This method transforms the xml using the given stylesheet. It contains an overloaded version of this method.
        /// </summary>
        /// <param name="sXml">String xml to be transformed</param>
        /// <param name="sXsl">String stylesheet of the transformation</param>
        /// <param name="arguments">XsltArgumentList of arguments to be passed to the stylesheet</param>
        /// <returns>String the transformed string</returns>
        public string WriteXslToStringFromString(String sXml, String sXsl, XsltArgumentList arguments)
        {
            // The stylesheet is compiled from the string. The XML is loaded into an XmlDocument,
            // saved to one memory stream and rewound, then transformed into a second stream that
            // is rewound and read back as text.
            XslCompiledTransform xslt = new XslCompiledTransform();
            MemoryStream MemoryStreamOut = new MemoryStream();
            MemoryStream MemoryStreamXml = new MemoryStream();

            // load the stylesheet
            StringReader SReader = new StringReader(sXsl);
            xslt.Load(new XmlTextReader(SReader));
            XmlReader readerNew = new XmlTextReader(MemoryStreamXml);

            //Load Xml string into new MemoryStream.
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the input
            // refers to.
            xDoc.XmlResolver = null;
            xDoc.LoadXml(sXml);
            xDoc.Save(MemoryStreamXml);
            // Rewinding is required, otherwise the reader would start at the end of the saved
            // document and see no content.
            MemoryStreamXml.Position = 0;
            readerNew = new XmlTextReader(MemoryStreamXml) { XmlResolver = null };

            // arguments may be null, and CreateDataFields passes null.
            xslt.Transform(readerNew, arguments, MemoryStreamOut);
            MemoryStreamOut.Position = 0;

            // StreamReader detects the encoding from a byte order mark and otherwise reads UTF-8.
            return new StreamReader(MemoryStreamOut).ReadToEnd();
        }

        /// <summary>
        /// This method copies the data fields from the input process to the generated one
        /// </summary>
        /// <param name="xmlProcess"></param>
        /// <param name="newProcess"></param>
        private void CreateDataFields(System.Xml.XmlDocument xmlProcess, ref SourceCode.Workflow.Design.DefaultProcess newProcess)
        {
            // create each data field
            string xpath = "Process/ProcessData";
            // Iterates the child nodes of Process/ProcessData. If that node is missing,
            // SelectSingleNode returns null and the loop throws.
            foreach (System.Xml.XmlNode node in xmlProcess.SelectSingleNode(xpath))
            {
                DataField dataField = null;

                // set the data types correctly
                string type = node.Attributes["type"].Value.ToLower();
                // The type attribute is lowercased, remapped and stripped of "system." before a
                // case-insensitive parse into DataTypes. "System.Int32" becomes "system.integer"
                // and then "integer", and "System.String" becomes "string". A name with no
                // matching DataTypes member throws ArgumentException.
                if (type == "system.datetime")
                {
                    type = "system.date";
                }
                if (type == "system.int32")
                {
                    type = "system.integer";
                }
                if (type == "system.int64")
                {
                    type = "system.long";
                }

                dataField = new DataField((DataTypes)Enum.Parse(typeof(DataTypes), type.Replace("system.", ""), true));

                // set its name
                dataField.Name = node.Attributes["name"].Value;

                // set its initial value
                XmlNode valuenode = node.SelectSingleNode("Value");
                if (valuenode != null)
                {
                    if (valuenode.InnerText != "")
                    {
                        // The conversion uses the original type attribute, resolved
                        // case-insensitively without throwing on a miss. Convert.ChangeType parses
                        // numbers and dates with the current thread culture and throws when the
                        // type is null or the text does not convert.
                        dataField.Value = Convert.ChangeType(valuenode.InnerText, Type.GetType(node.Attributes["type"].Value.ToString(), false, true));
                    }
                }

                // set the description
                XmlNode descriptionnode = node.SelectSingleNode("Description");
                if (descriptionnode != null)
                {
                    if (descriptionnode.InnerText != "")
                    {
                        dataField.Description = descriptionnode.InnerText;
                    }
                }

                // set the audit property  
                dataField.MetaData = node.Attributes["metadata"].Value;

                dataField.Audit = bool.Parse(node.Attributes["audit"].Value);
                dataField.Hidden = bool.Parse(node.Attributes["hidden"].Value);
                dataField.OnDemand = bool.Parse(node.Attributes["ondemand"].Value);
                // now add it to the data fields collection in the new process
                newProcess.DataFields.Add(dataField);

            }

            //Add fields that all generated processes have
            // ItemID
            DataField f1 = null;
            // Five fixed string fields follow the copied ones: ItemID, ItemName, ProcessXML,
            // InputXML and ProcessGuid. All five are loaded on demand with auditing and logging
            // off. ItemID and ItemName stay visible, and the other three are hidden.
            f1 = new DataField(DataTypes.String);
            f1.Name = "ItemID";
            f1.Value = "";
            f1.Description = "";
            f1.MetaData = "";
            f1.Audit = false;
            f1.Log = false;
            f1.Hidden = false;
            f1.OnDemand = true;
            newProcess.DataFields.Add(f1);

            // ItemName
            DataField f2 = null;
            f2 = new DataField(DataTypes.String);
            f2.Name = "ItemName";
            f2.Value = "";
            f2.Description = "";
            f2.MetaData = "";
            f2.Log = false;
            f2.Audit = false;
            f2.Hidden = false;
            f2.OnDemand = true;
            newProcess.DataFields.Add(f2);

            // ProcessXML
            DataField f3 = null;
            f3 = new DataField(DataTypes.String);
            f3.Name = "ProcessXML";
            XmlDocument ccc = new XmlDocument();
            // The whole process document is transformed with the ProcessXml resource stylesheet
            // and no arguments, and the result text becomes this field's value.
            string xmlp3 = WriteXslToStringFromString(xmlProcess.OuterXml, Resources.ProcessXml, null);
            ccc.LoadXml("<Xml></Xml>");
            ccc.SelectSingleNode("Xml").InnerText = xmlp3;
            f3.Value = ccc.SelectSingleNode("Xml").InnerText;
            ccc = null;
            f3.Description = "";
            f3.MetaData = "";
            f3.Audit = false;
            f3.Log = false;
            f3.Hidden = true;
            f3.OnDemand = true;
            newProcess.DataFields.Add(f3);

            // InputXML
            DataField f4 = null;
            f4 = new DataField(DataTypes.String);
            f4.Name = "InputXML";
            XmlDocument ddd = new XmlDocument();
            // Same pattern as ProcessXML, but it transforms the class's xmlInputData document with
            // the InputData resource stylesheet.
            string xmlf4 = WriteXslToStringFromString(xmlInputData.OuterXml, Resources.InputData, null);
            ddd.LoadXml("<Xml></Xml>");
            ddd.SelectSingleNode("Xml").InnerText = xmlf4;
            f4.Value = ddd.SelectSingleNode("Xml").InnerText;
            ddd = null;
            f4.Description = "";
            f4.MetaData = "";
            f4.Audit = false;
            f4.Log = false;
            f4.Hidden = true;
            f4.OnDemand = true;
            newProcess.DataFields.Add(f4);

            // ProcessGuid
            DataField f11 = null;
            f11 = new DataField(DataTypes.String);
            f11.Name = "ProcessGuid";
            f11.Hidden = true;
            f11.OnDemand = true;
            f11.Audit = false;
            f11.Log = false;
            f11.MetaData = "";
            f11.Description = "";
            // Holds the text at Process/WebWorkflowView/Guid, read through GetXmlValue.
            f11.Value = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Guid");

            newProcess.DataFields.Add(f11);
        }

        /// <summary>
        /// Works like WriteXslToStringFromString, except that the stylesheet is loaded from a path
        /// or URI and the given document is saved to the stream directly, without being parsed
        /// again.
        /// </summary>
        public string WriteXslToString(System.Xml.XmlDocument xdoc, string xsltPath, XsltArgumentList arguments)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            // create memory stream for writing to
            MemoryStream memoryStreamOut = new MemoryStream();
            MemoryStream memoryStreamXml = new MemoryStream();

            // load the stylesheet
            xslt.Load(xsltPath);
            XmlReader reader = new XmlTextReader(memoryStreamXml);
            xdoc.Save(memoryStreamXml);
            // The stream must be rewound after saving so the reader starts at the beginning of the
            // document.
            memoryStreamXml.Position = 0;
            reader = new XmlTextReader(memoryStreamXml) { XmlResolver = null };

            xslt.Transform(reader, arguments, memoryStreamOut);
            memoryStreamOut.Position = 0;

            return new StreamReader(memoryStreamOut).ReadToEnd();
        }

        /// <summary>
        /// Uses the current thread culture, so "hello world" becomes "Hello World".
        /// TextInfo.ToTitleCase leaves all-uppercase words such as "XML" unchanged. Null throws
        /// ArgumentNullException, which is caught, so null is returned.
        /// </summary>
        private static string ToTitleCase(string mText)
        {
            string strReturn = "";
            try
            {
                strReturn = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(mText);
            }
            catch
            {
                strReturn = mText;
            }
            return strReturn;
        }

    }
}
