/*
 * Turns one serialized designer value into field parts and appends them to CurrentK2Field,
 * recursing for nested values. Data that parses as XML is read as a template; otherwise a string
 * containing '~' is split into tilde segments and dispatched on the second segment to one handler,
 * and any other string is base64-decoded and then parsed as XML. An ExpressionField root of type
 * "template" becomes either a recursive call on its Template text, or up to three parts in order:
 * a function part, a SmartObject part with inputs, filters and outputs, and an expression part. A
 * bare Expression root becomes a single expression part. Every recursive call gets its own clone
 * of SmartObjectServer and writes into whichever K2Field it is given.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Filters;
using SourceCode.Workflow.Design.ItemReferenceFilters;
using SourceCode.Workflow.Design.SmartFormat;
using SourceCode.Workflow.Design.SmartFormat.Filters;
using SourceCode.Workflow.Expressions.Design;
using SourceCode.Workflow.Expressions.Wizard;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.Functions.Wizard;
using SourceCode.Workflow.InfoPath;

namespace SourceCode.WebDesigner.DynamicEvents
{
    public partial class DynamicEvents : IDisposable
    {
        #region ResolverParser

        /// <summary>
        /// Gets the resolver value for expression.
        /// </summary>
        /// <param name="Data">The data.</param>
        /// <param name="newProcess">The new process.</param>
        /// <param name="newActivity">The new activity.</param>
        /// <param name="SmartObjectServer">The smart object server.</param>
        /// <param name="ContextType">Type of the context.</param>
        /// <param name="CurrentK2Field">The current k2 field.</param>
        /// <param name="SimpleExpression">if set to <c>true</c> [simple expression].</param>
        /// <param name="CurrentEnvironment">The current environment.</param>
        /// <param name="Html">if set to <c>true</c> [HTML].</param>
        /// <param name="style">The style.</param>
        /// <param name="fontFamily">The font family.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="fontStyle">The font style.</param>
        /// <param name="fontWeight">The font weight.</param>
        /// <param name="fontUnderline">The font underline.</param>
        public void GetResolverValueForExpression(string Data, Process newProcess, Activity newActivity, K2Field SmartObjectServer, string ContextType, K2Field CurrentK2Field, bool SimpleExpression, string CurrentEnvironment, bool Html, string style, string fontFamily, string fontSize, string fontStyle, string fontWeight, string fontUnderline)
        {
            // Records whether Data is already raw XML; this one flag both stops the tilde dispatch
            // from running and stops the base64 decode further down.
            bool isTemplate = false;
            //If this is a complex expression with a template within
            try
            {
                // The document is only a parse test and is discarded; the same text is parsed
                // again further down.
                XmlDocument xd = new XmlDocument();
                // A null resolver stops the parser from fetching external resources such as DTDs
                // or entities referenced by the input.
                xd.XmlResolver = null;
                xd.LoadXml(Data);
                isTemplate = true;
            }
            catch
            {
                // Any parse failure counts as not XML, including Data being null, which then
                // throws at the Contains call below.
                isTemplate = false;
            }
            #region If not a complex expression field with template
            // A string containing '~' that also parses as XML, such as "<Text>a~b</Text>", skips
            // this branch and is handled as a template.
            if (Data.Contains("~") && !isTemplate)
            {
                // The indexing below implies the layout: segment 0 is a type name for
                // Type.GetType, segment 1 selects the handler, segment 2 is a name or value, and
                // segment 4 is a '|' list. For example "System.String~Favorites~Hello" yields a
                // literal part "Hello", while "System.String~Favorites" has no segment 2 and
                // throws IndexOutOfRangeException.
                string[] resolverParts = Data.Split(new char[] { '~' });
                // Stays null in every case except DocumentMetaData, so the handlers that receive
                // it get null.
                XmlFieldPart tmpPart = null;

                // Every case ends in return, so exactly one handler runs and a tilde string never
                // reaches the template code below.
                switch (resolverParts[1])
                {
                    case "Favorites":
                        // The literal value is added without setting the field's ValueType.
                        ValueTypePart FavPart = new ValueTypePart();
                        FavPart.Value = resolverParts[2];
                        CurrentK2Field.Parts.Add(FavPart);
                        return;
                    case "EnvironmentFields":
                        SetEnvironmentField(resolverParts, CurrentK2Field, CurrentEnvironment);
                        return;
                    case "Environment":
                        GetEnvironment(resolverParts, SmartObjectServer, CurrentK2Field, CurrentEnvironment);
                        return;
                    case "Environment.MailServer":
                        GetEnvironmentMailServer(resolverParts, SmartObjectServer, CurrentK2Field, CurrentEnvironment);
                        return;
                    case "Environment.SmartObjectServer":
                        GetEnvironmentSmartObjectServer(resolverParts, SmartObjectServer, CurrentK2Field, CurrentEnvironment);
                        return;
                    case "InlineFunctions":
                        GetInlineFunctions(resolverParts, SmartObjectServer, CurrentK2Field);
                        return;
                    //Info Path
                    case "SerialNumberFieldPart":
                        // Needs no segments beyond the selector.
                        CurrentK2Field.Parts.Add(new SerialNoFieldPart());
                        return;
                    case "DocumentMetaData":
                        tmpPart = new XmlFieldPart("Process", newActivity.Name + "MetaData", "MetaData/Items/Item/" + resolverParts[2], "/*[local-name()='MetaData']/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='" + resolverParts[2] + "']");
                        // With throwOnError false and ignoreCase true, a type name that does not
                        // resolve gives null rather than an exception.
                        tmpPart.ValueType = Type.GetType(resolverParts[0], false, true);

                        // The field's ValueType is set only while unset, so the first part added
                        // decides the field's type; later parts never override it.
                        if (CurrentK2Field.ValueType == null)
                        {
                            CurrentK2Field.ValueType = Type.GetType(resolverParts[0], false, true);
                        }

                        CurrentK2Field.Parts.Add(tmpPart);

                        return;
                    case "InfoPathContext":
                        GetInfoPathContext(resolverParts, CurrentK2Field, tmpPart, newProcess);
                        return;
                    case "XmlFieldContext":
                        GetXmlFieldContext(resolverParts, SmartObjectServer, CurrentK2Field);
                        return;
                    case "DataFieldContext":
                        GetDataFieldContext(resolverParts, SmartObjectServer, CurrentK2Field);
                        return;
                    case "DocumentContext":
                        GetDocumentContext(resolverParts, SmartObjectServer, CurrentK2Field, newProcess, tmpPart);
                        return;
                    case "SharePoint.Columns.SmartObjectFieldPart":
                        GetSharePointDocumentAndListSmartObjectFieldPart(resolverParts, SmartObjectServer, CurrentK2Field, ContextType);
                        return;
                    case "MSCRMEntityColumnsDynamic":
                        GetMSCRMEntityColumnsDynamic(resolverParts, SmartObjectServer, CurrentK2Field);
                        return;
                    case "SharePointListItemDynamic":
                        GetSharePointListItemDynamic(resolverParts, SmartObjectServer, CurrentK2Field);
                        return;
                    case "SharePointDocumentDynamic":
                        GetSharePointDocumentDynamic(resolverParts, SmartObjectServer, CurrentK2Field);
                        return;
                    case "SourceCode.Workflow.Design.WorkflowContextFieldPart":
                        GetWorkflowContextFieldPart(resolverParts, SmartObjectServer, CurrentK2Field, CurrentEnvironment, Html);
                        return;
                    case "ItemReferencesXPathDynamic":
                        GetItemReferencesXPathDynamic(resolverParts, CurrentK2Field, tmpPart);
                        return;
                    case "SmartObjectItemDynamic":
                        GetSmartObjectItemDynamic(resolverParts, SmartObjectServer, CurrentK2Field, CurrentEnvironment);
                        return;
                    case "SharePointDocumentSetDynamic":
                        // Segment 4 is split on '|'. When its fifth entry is
                        // "ItemReferencesXPathDynamic" (for example
                        // "a|b|c|d|ItemReferencesXPathDynamic"), the item is routed to the XPath
                        // handler instead of the document set handler. Fewer than five entries go
                        // to the document set handler.
                        string[] resolverParts4 = resolverParts[4].Split('|');
                        if (resolverParts4.Length > 4 && resolverParts4[4] == "ItemReferencesXPathDynamic")
                        {
                            GetItemReferencesXPathDynamic(resolverParts, CurrentK2Field, tmpPart);
                            return;
                        }
                        GetSharePointDocumentSetDynamic(resolverParts, SmartObjectServer, CurrentK2Field);
                        return;
                    case "ClientContext":
                        GetClientContext(resolverParts, SmartObjectServer, CurrentK2Field, Html, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                        return;
                    case "UMSMOProperty":
                        GetUMSMOProperty(resolverParts, SmartObjectServer, CurrentK2Field);
                        return;
                    default:
                        // Any selector not matched above is treated as a workflow context
                        // property: segment 2 becomes WfProps and segment 0 the type.
                        WorkflowContextFieldPart WFCTXPART = new WorkflowContextFieldPart();
                        WFCTXPART.WfProps = resolverParts[2];
                        WFCTXPART.ValueType = Type.GetType(resolverParts[0], false, true);

                        CurrentK2Field.Parts.Add(WFCTXPART);

                        if (CurrentK2Field.ValueType == null)
                        {
                            // The same first-part-wins rule for ValueType applies here.
                            CurrentK2Field.ValueType = Type.GetType(resolverParts[0], false, true);
                        }
                        return;
                }
            }
            #endregion

            //otherwise this must be a template field

            try
            {
                // Holds the XML text to parse. It is either Data unchanged or its base64 decoding.
                string xOutData = "";
                if (isTemplate)
                {
                    xOutData = Data;
                }
                else
                {
                    // Data without '~' that did not parse as XML is assumed to be base64-encoded
                    // XML. A failed decode or parse propagates to the caller.
                    xOutData = base64Decode(Data);
                }


                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(xOutData);

                // Relative to the document node, this matches only a root element named
                // ExpressionField; any other root is checked as Expression in the else branch.
                XmlNode xn = xDoc.SelectSingleNode("ExpressionField");
                if (xn != null)
                {
                    // The Type attribute must exist. A root of any Type other than "template" adds
                    // nothing to the field.
                    if (xn.Attributes["Type"].Value == "template")
                    {
                        #region Simple Template Field
                        // Without TemplatePluginData, the Template text is itself a resolver value
                        // and is resolved straight into CurrentK2Field with SimpleExpression true.
                        if (xn.SelectSingleNode("TemplatePluginData") == null)
                        {
                            GetResolverValueForExpression(xn.SelectSingleNode("Template").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, CurrentK2Field, true, CurrentEnvironment, Html, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                            return;
                        }
                        #endregion

                        #region Complex Template Field

                        #region InlineFunction
                        // The four UserData children are checked independently. One template can
                        // add a function part, then a SmartObject part, then an expression part,
                        // all to the same field.
                        XmlNode function = xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/InlineFunction");
                        XmlNode expression = xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Expression");
                        XmlNode filters = xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/SOFilters");
                        XmlNode settings = xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings");
                        if (function != null)
                        {
                            #region is a functionfield part
                            // InitData is '|' separated and needs at least five entries: 0 name, 2
                            // return type, 3 description, 4 path, with entry 1 unused. For
                            // "Concat|x|System.String|Joins text|Text" the part is named Concat,
                            // typed System.String, and gets MethodPath "Text|Concat".
                            string[] initData = xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/InitData").InnerText.Split(new char[] { '|' });
                            string methodReturnType = initData[2];
                            string methodName = initData[0];
                            string methodDescription = initData[3];
                            string methodPath = initData[4];
                            string customName = methodName;

                            // A Name under InlineFunction overrides the display name; CustomName
                            // is set only when it differs from the method name.
                            if (function.SelectSingleNode("Name") != null)
                            {
                                customName = function.SelectSingleNode("Name").InnerText;
                            }

                            FunctionFieldPart functionFieldPart = new FunctionFieldPart();
                            // The wizard settings are looked up by this fixed key in the
                            // configuration's Wizards collection.
                            Configuration.WizardElement MethodWizardElement = ConfigurationManager.Wizards["Function FieldPart Wizard"];
                            functionFieldPart.WizardDefinition = new FunctionFieldPartDefinition(MethodWizardElement);

                            functionFieldPart.Name = methodName;
                            if (customName != methodName)
                                functionFieldPart.CustomName = customName;
                            functionFieldPart.MethodDescription = methodDescription;
                            // The resolved type serves as both ValueType and ReturnType.
                            Type resolvedType = Type.GetType(methodReturnType, false, true);
                            functionFieldPart.ValueType = resolvedType;
                            functionFieldPart.ReturnType = resolvedType;
                            // If the return type name does not resolve, GetType returns null and
                            // the part is not a list.
                            if (resolvedType != null && resolvedType.IsArray || resolvedType == Type.GetType("System.Array"))
                            {
                                functionFieldPart.IsList = true;
                            }

                            //Add parameters
                            foreach (XmlNode param in function.SelectNodes("Parameters/Parameter"))
                            {
                                FunctionInput functionInput = new FunctionInput();
                                // Parameter type text is normalized in three ways. A RuntimeData
                                // name, with or without its "`1[System.Object]" suffix, maps to
                                // RuntimeData<object>. A name lacking "system." in any case, such
                                // as "String", is prefixed to "System.String". Any other name is
                                // resolved as written.
                                if (param.SelectSingleNode("Type").InnerText.Replace("`1[System.Object]", "") == "SourceCode.Framework.Data.RuntimeData")
                                    functionInput.Type = typeof(SourceCode.Framework.Data.RuntimeData<object>);
                                else if (param.SelectSingleNode("Type").InnerText.ToLower().IndexOf("system.") == -1)
                                    functionInput.Type = Type.GetType("System." + param.SelectSingleNode("Type").InnerText, false, true);
                                else
                                    functionInput.Type = Type.GetType(param.SelectSingleNode("Type").InnerText, false, true);
                                functionInput.Name = param.SelectSingleNode("Name").InnerText;
                                functionInput.Description = param.SelectSingleNode("Description").InnerText;
                                // Type, Name, Description and Optional must all be present.
                                // Boolean.Parse accepts "True" or "False" in any case and throws
                                // on other text.
                                functionInput.Optional = Boolean.Parse(param.SelectSingleNode("Optional").InnerText);

                                // Create K2Field to represent the InputValue
                                K2Field inputKField = new K2Field();

                                #region Parameter Value Expression
                                // Get the type from the outer expression
                                XmlNode templateExpressionNode = param.SelectSingleNode("Value/Expression[@Simple='True']");
                                // Stays null when ReturnType is absent or empty, and the input
                                // field's ValueType is then left to the first part the recursion
                                // adds.
                                Type templateExpressionReturnType = null;

                                // An empty ReturnType attribute is treated the same as a missing
                                // one.
                                if (templateExpressionNode.Attributes["ReturnType"] != null &&
                                    templateExpressionNode.Attributes["ReturnType"].Value != "")
                                {
                                    templateExpressionReturnType = Type.GetType(templateExpressionNode.Attributes["ReturnType"].Value, false, true);
                                }

                                if (templateExpressionReturnType != null)
                                {
                                    // Set the K2Field return type to the type from the outer expression as it's the destination of the value
                                    inputKField.ValueType = templateExpressionReturnType;
                                }

                                // We know we are dealing with a simple expression, get any Text and ExpressionField nodes out and load them in
                                foreach (XmlNode exprInput in templateExpressionNode.ChildNodes)
                                {
                                    // Child order is kept. Text children become literal parts,
                                    // ExpressionField children are resolved recursively into the
                                    // same input field, and other node names are ignored.
                                    if (exprInput.Name == "Text")
                                    {
                                        inputKField.Parts.Add(new ValueTypePart(exprInput.InnerText));
                                    }
                                    if (exprInput.Name == "ExpressionField")
                                    {
                                        // OuterXml of an ExpressionField parses as XML, so this
                                        // call takes the template path and appends to inputKField,
                                        // not to CurrentK2Field.
                                        GetResolverValueForExpression(exprInput.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, inputKField, true, CurrentEnvironment, Html, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                    }
                                }
                                #endregion

                                // Each parameter gets its own K2Field, so the parts of one input
                                // never mix with another's.
                                functionInput.Value = inputKField;
                                functionFieldPart.Inputs.Add(functionInput);
                            }
                            // The path and method name are joined with '|', so "Text" and "Concat"
                            // give "Text|Concat".
                            functionFieldPart.MethodPath = methodPath + "|" + methodName;
                            if (CurrentK2Field.ValueType == null)
                            {
                                // Resolves the same return type text again and applies the
                                // first-part-wins rule.
                                CurrentK2Field.ValueType = Type.GetType(methodReturnType, false, true);
                            }
                            CurrentK2Field.Parts.Add(functionFieldPart);
                            #endregion
                        }
                        #endregion

                        #region SmartObject Filter or Smart Object Settings
                        // Either SOFilters or Settings triggers SmartObject handling. Nothing is
                        // added unless InitData is also present.
                        if ((filters != null || settings != null))
                        {
                            #region is a SmartObjectFieldPart and SmartObjectFieldPart has many properties I've no idea were to find, thank goodness for reflector
                            string soName = "";
                            string soDisplayName = "";
                            string soMethodName = "";
                            string soMethodDisplayName = "";
                            Guid soGuidOb;

                            XmlNode soData = xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/InitData");
                            if (soData != null)
                            {
                                // SmartObject InitData entries: 0 Guid, 1 name, 2 display name, 3
                                // method, 4 method display name. More than ten entries selects the
                                // struct path at the end. new Guid throws FormatException on
                                // malformed text.
                                string[] initData = soData.InnerText.Split(new char[] { '|' });
                                // The Template text uses the tilde layout: 0 result type, 1 kind,
                                // 2 returned property name, and 4 a '|' list of extra properties.
                                // It needs at least five segments.
                                string[] resolverParts = xn.SelectSingleNode("Template").InnerText.Split('~');
                                string[] extraProps = resolverParts[4].Split('|');

                                soGuidOb = new Guid(initData[0]);
                                soName = initData[1];
                                soDisplayName = initData[2];
                                soMethodName = initData[3];
                                soMethodDisplayName = initData[4];

                                SmartObjectFieldPart smartObjectFieldPart;
                                // The SmartObjectItemDynamic kind needs an ItemReferenceFieldPart;
                                // that type later forces the GetSmartObjectItemDynamic path.
                                if (resolverParts.Length >= 2 && resolverParts[1] == "SmartObjectItemDynamic")
                                {
                                    smartObjectFieldPart = new ItemReferenceFieldPart();
                                }
                                else
                                {
                                    smartObjectFieldPart = new SmartObjectFieldPart();
                                }

                                smartObjectFieldPart.Name = new K2Field(new ValueTypePart(soName));
                                // Each part gets its own clone of the server field, so later
                                // changes to one part do not reach the server field of another.
                                smartObjectFieldPart.Server = SmartObjectServer.Clone<K2Field>();
                                smartObjectFieldPart.DisplayName = new K2Field(new ValueTypePart(soDisplayName));
                                smartObjectFieldPart.SmartObjectGuid = soGuidOb;
                                smartObjectFieldPart.MethodDisplayName = new K2Field(new ValueTypePart(soMethodDisplayName));
                                smartObjectFieldPart.MethodName = new K2Field(new ValueTypePart(soMethodName));
                                smartObjectFieldPart.ListType = ListType.None;
                                // A method is treated as a list unless extra property 7 exists and
                                // is something other than "list" in any case. With fewer than
                                // eight entries it stays a list.
                                smartObjectFieldPart.IsListMethod = true;
                                if (extraProps.Length >= 8)
                                {
                                    if (extraProps[7].ToLower() != "list")
                                    {
                                        smartObjectFieldPart.IsListMethod = false;
                                    }
                                }

                                // Stays "None" for non-list methods or when Settings/Return is
                                // missing. Enum.Parse ignores case, and text that names no
                                // SingleItemOption throws.
                                string listOption = "None";

                                if (smartObjectFieldPart.IsListMethod &&
                                    xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return") != null)
                                {
                                    listOption = xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return").InnerText;
                                }

                                smartObjectFieldPart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption),
                                                                                                     listOption, true);

                                // Any option other than None picks one item from the list result,
                                // so the part is no longer a list.
                                if (smartObjectFieldPart.SingleItemOption != SingleItemOption.None)
                                {
                                    smartObjectFieldPart.IsListOptionsSet = true;
                                    smartObjectFieldPart.IsList = false;
                                }

                                // Handle the index Expression
                                if (smartObjectFieldPart.SingleItemOption == SingleItemOption.Index)
                                {
                                    K2Field SelectedItemIndexKField = new K2Field();
                                    // The Index node's inner XML is resolved into a fresh field
                                    // with SimpleExpression and Html false, and the result is
                                    // stored as the item index. Inner XML holding an
                                    // ExpressionField takes the template path; plain text gets the
                                    // tilde or base64 handling.
                                    GetResolverValueForExpression(xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, SelectedItemIndexKField, false, CurrentEnvironment, false, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                    smartObjectFieldPart.SingleItemIndex = SelectedItemIndexKField;
                                }

                                // Handle Ordering
                                if (smartObjectFieldPart.IsListMethod &&
                                    xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order") != null)
                                {
                                    // Order text is matched to OrderByDirection ignoring case.
                                    // When Order is present, OrderProp/Field/Name must be too.
                                    smartObjectFieldPart.OrderBy = (OrderByDirection)Enum.Parse(typeof(OrderByDirection), xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);                                   
                                    smartObjectFieldPart.OrderByPropertyName = xn.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
                                }

                                #region get Multiple Inputs

                                // Uses an absolute path from the document root; because xn is the
                                // root element it reaches the same SOFilters as the relative
                                // paths.
                                foreach (XmlNode input in xn.SelectNodes("/ExpressionField/TemplatePluginData/ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
                                {
                                    //extract value to be used as input - may be an XML prop or an Expression
                                    string templateValue = input.SelectSingleNode("Value").InnerXml;
                                    try
                                    {
                                        // XElement.Parse succeeds only for a single root element,
                                        // which is reserialized. Plain text such as "42", or
                                        // several sibling nodes, falls back to the node's
                                        // InnerText, so any markup is dropped.
                                        templateValue = XElement.Parse(templateValue).ToString();
                                    }
                                    catch
                                    {
                                        templateValue = input.SelectSingleNode("Value").InnerText;
                                    }

                                    // GetValue converts the extracted text into one K2Field.
                                    // Inputs are stored by name through the indexer, so a repeated
                                    // name keeps only the last input.
                                    Input smoInput = new Input(input.SelectSingleNode("Name").InnerText, new K2Field[]{
                                        GetValue(templateValue, newProcess, newActivity,
                                                 SmartObjectServer.Clone<K2Field>(), ContextType, false, CurrentEnvironment, 
                                                 style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline)});
                                    smoInput.Type = input.SelectSingleNode("Type").InnerText;
                                    smartObjectFieldPart.Properties.Inputs[input.SelectSingleNode("Name").InnerText] = smoInput;
                                }
                                #endregion
                                #region handle filters and groupings
                                {
                                    // Created only when at least one SOFilter exists, and assigned
                                    // to the part only in that case.
                                    MethodFilter methodFilter = null;
                                    {
                                        XmlNodeList filterNodes = xn.SelectNodes("TemplatePluginData/ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
                                        XmlNodeList groupingNodes = xn.SelectNodes("TemplatePluginData/ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
                                        if (filterNodes.Count > 0)
                                            methodFilter = new MethodFilter();
                                        {
                                            // Counts filters as they are processed. GetLevel and
                                            // IsAtGroupStart receive this position together with
                                            // the grouping nodes.
                                            int index = 0;
                                            foreach (XmlNode filterNode in filterNodes)
                                            {
                                                // Have we jumped into a group? - need to add that tag to the filter data
                                                int level = 0;
                                                // GetLevel sets level by reference from the filter's
                                                // position and the groupings.
                                                GetLevel(index, ref level, groupingNodes);

                                                // Handle the LogicOperator initial eval - the SOAP API has these operators before the filter item not AFTER thankfully
                                                if (filterNode.SelectSingleNode("LogicOperator").InnerText != "")
                                                {
                                                    FilterOperatorItem logicOp = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), filterNode.SelectSingleNode("LogicOperator").InnerText));
                                                    // If this logical operator starts a group then don't indent it as per OOTB
                                                    if (!IsAtGroupStart(index, groupingNodes))
                                                        logicOp.Level = level;
                                                    methodFilter.Items.Add(logicOp);
                                                }

                                                //Add filter comparison
                                                FilterValue comparison = new FilterValue();
                                                SmartObjectPropertyFieldPart leftNodePart = new SmartObjectPropertyFieldPart();
                                                // The left side is always a property of this
                                                // SmartObject part, linked back to it through
                                                // ParentPart.
                                                leftNodePart.Name = filterNode.SelectSingleNode("Left/Field/Name").InnerText;
                                                leftNodePart.ParentPart = smartObjectFieldPart;
                                                leftNodePart.ValueType = Type.GetType(filterNode.SelectSingleNode("Left/Field/Type").InnerText, false, true);
                                                comparison.Left = new K2Field(leftNodePart);
                                                // Not doing anything with FormattingOptions - when I render the template it doesn't see these formattings for some reason - maybe it will in the future...
                                                comparison.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), filterNode.SelectSingleNode("Operator").InnerText);
                                                // The right side takes one of three forms, checked
                                                // in order: another property of the same
                                                // SmartObject, a nested ExpressionField resolved
                                                // recursively, or the literal text of Right/Value.
                                                if (filterNode.SelectSingleNode("Right/Field/Name") != null)
                                                {
                                                    SmartObjectPropertyFieldPart rightNodePart = new SmartObjectPropertyFieldPart();
                                                    rightNodePart.Name = filterNode.SelectSingleNode("Right/Field/Name").InnerText;
                                                    rightNodePart.ParentPart = smartObjectFieldPart;
                                                    rightNodePart.ValueType = Type.GetType(filterNode.SelectSingleNode("Right/Field/Type").InnerText, false, true);
                                                    comparison.Right = new K2Field(rightNodePart);
                                                }
                                                else if (filterNode.SelectSingleNode("Right/ExpressionField") != null)
                                                {
                                                    K2Field rightK2field = new K2Field();
                                                    // The Right node's inner XML is resolved with
                                                    // SimpleExpression and Html false into a field used
                                                    // only for this comparison.
                                                    GetResolverValueForExpression(filterNode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, rightK2field, false, CurrentEnvironment, false, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                                    comparison.Right = rightK2field;
                                                }
                                                else
                                                    comparison.Right = new K2Field(new ValueTypePart(filterNode.SelectSingleNode("Right/Value").InnerText));
                                                // The comparison always takes the computed level,
                                                // even when the operator before it was left
                                                // unindented at a group start.
                                                comparison.Level = level;

                                                methodFilter.Items.Add(comparison);
                                                // Advanced once per filter, so positions count
                                                // comparisons and not operator items.
                                                index++;
                                            }

                                            if (methodFilter != null)
                                                smartObjectFieldPart.Filter = methodFilter;

                                            // With filters present, a new GroupData container is
                                            // created; each Grouping then adds one entry parsed
                                            // from startIndex and stopIndex, for example 1 and 2.
                                            if (filterNodes.Count > 0)
                                                smartObjectFieldPart.Filter.Groups = new GroupData();

                                            foreach (XmlNode groupNode in groupingNodes)
                                            {
                                                GroupData groupData = new GroupData();
                                                // int.Parse throws when the attribute is missing or
                                                // not a whole number.
                                                groupData.Start = int.Parse(groupNode.Attributes["startIndex"].Value);
                                                groupData.End = int.Parse(groupNode.Attributes["stopIndex"].Value);
                                                smartObjectFieldPart.Filter.Groups.Groups.Add(groupData);
                                            }

                                        }
                                    }
                                }
                                #endregion
                                #region add outputs
                                {
                                    // Yep - one field part has all these xml nodes to store the return property data
                                    SourceCode.Workflow.Design.Return prop = new SourceCode.Workflow.Design.Return(resolverParts[2]);
                                    // The returned property named by segment 2 is recorded twice,
                                    // as a Return and as a Property, each typed by GetSmoType from
                                    // the same segments.
                                    prop.Type = GetSmoType(resolverParts);
                                    // The indexer assignment replaces any earlier Return under the
                                    // same name before it is marked selected.
                                    smartObjectFieldPart.Properties.Returns[resolverParts[2]] = prop;
                                    // selected is the one that will be saved to the fieldpart config, so set that up - hope I'm not forgetting anything here. argh.
                                    smartObjectFieldPart.Properties.Returns[resolverParts[2]].IsSelected = true;

                                    // Yeesh now the same for the 'general' property data - why are there 2 sets to store the same data, each of which has no options!?
                                    Property prop2 = new Property();
                                    prop2.Name = resolverParts[2];
                                    prop2.DisplayName = resolverParts[2];
                                    prop2.Type = GetSmoType(resolverParts);
                                    smartObjectFieldPart.Properties.Properties.Add(resolverParts[2], prop2);

                                    // Yeah ok - now we're done! well sort of. In OOTB templatefields, the field is added as a result of special case logic (of course!) so we replicate that here
                                    // for the smartobjectfieldpart; its set the fields valuetype to the field part output which makes a double (WHY why WHY!?) set of property values
                                    smartObjectFieldPart.ValueType = Type.GetType(resolverParts[0], false, true);

                                    // Add the part
                                    if (initData.Length > 9 || smartObjectFieldPart is ItemReferenceFieldPart)
                                    {
                                        // is a struct
                                        GetSmartObjectItemDynamic(resolverParts, SmartObjectServer, CurrentK2Field, smartObjectFieldPart, CurrentEnvironment);
                                    }
                                    else
                                    {
                                        // is list or single
                                        if (CurrentK2Field.ValueType == null)
                                        {
                                            // The SmartObject result type sets the field type only
                                            // when no earlier part has set it.
                                            CurrentK2Field.ValueType = Type.GetType(resolverParts[0], false, true);
                                        }
                                        CurrentK2Field.Parts.Add(smartObjectFieldPart);
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                        #endregion

                        #region Expression Fields
                        // Built last, so it follows any function or SmartObject part added from
                        // the same template.
                        if (expression != null)
                        {
                            //Build ExpressionField
                            ExpressionFieldPart efPart = new ExpressionFieldPart();

                            //And its wizard

                            efPart.WizardDefinition = new ExpressionFieldPartDefinition();

                            // need to iterate over original expression
                            foreach (XmlNode exprNode in expression.ChildNodes)
                            {
                                // Children are read in document order. Text becomes a literal part
                                // and ExpressionField is either an operator or a nested value.
                                if (exprNode.Name == "Text")
                                {
                                    efPart.Expression.Parts.Add(new ValueTypePart(exprNode.InnerText));
                                }
                                if (exprNode.Name == "ExpressionField")
                                {
                                    XmlDocument tmpDoc = new XmlDocument();
                                    tmpDoc.XmlResolver = null;

                                    // The node may be base64 encoded or plain XML
                                    try
                                    {
                                        // Tries base64 decoding of the node's XML first and loads
                                        // the raw XML if decoding or loading throws.
                                        tmpDoc.LoadXml(base64Decode(exprNode.OuterXml));
                                    }
                                    catch
                                    {
                                        tmpDoc.LoadXml(exprNode.OuterXml);
                                    }

                                    XmlNode tmpNode = tmpDoc.SelectSingleNode("ExpressionField");
                                    // Operator nodes contribute only their Text, such as "+", as a
                                    // literal part.
                                    if (tmpNode.Attributes["Type"].Value == "operator")
                                    {
                                        efPart.Expression.Parts.Add(new ValueTypePart(tmpNode.SelectSingleNode("Text").InnerText));
                                    }
                                    else
                                    {
                                        // Take the current exprNode and recursively scan it for any sub-templates/value/operators
                                        // Note we're ignoring the model/where etc nodes here - they are already encoded in 
                                        K2Field TmpK2Field = new K2Field();
                                        // The nested value is resolved into a temporary field
                                        // whose parts are then copied one by one, flattening them
                                        // into this expression.
                                        GetResolverValueForExpression(exprNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, TmpK2Field, true, CurrentEnvironment, Html, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                        foreach (K2FieldPart part in TmpK2Field.Parts)
                                        {
                                            efPart.Expression.Parts.Add(part);
                                        }
                                    }
                                }
                            }

                            // Compile runs once, after every child has been added to the
                            // expression.
                            efPart.Compile();
                            CurrentK2Field.Parts.Add(efPart);
                        }
                        #endregion
                        #endregion
                    }
                }
                else
                {
                    //Build ExpressionField
                    XmlNode expr = xDoc.SelectSingleNode("Expression");
                    // A root other than ExpressionField or Expression yields no part at all.
                    if (expr != null)
                    {
                        ExpressionFieldPart efPart = new ExpressionFieldPart();

                        //And its wizard
                        efPart.WizardDefinition = new ExpressionFieldPartDefinition();


                        // need to iterate over original expression
                        foreach (XmlNode exprNode in expr.ChildNodes)
                        {
                            if (exprNode.Name == "Text")
                            {
                                efPart.Expression.Parts.Add(new ValueTypePart(exprNode.InnerText));
                            }
                            if (exprNode.Name == "ExpressionField")
                            {
                                XmlDocument tmpDoc = new XmlDocument();
                                tmpDoc.XmlResolver = null;

                                // The node may be base64 encoded or plain XML
                                try
                                {
                                    // Same fallback as in the template branch: base64 decoding
                                    // first, raw XML on failure.
                                    tmpDoc.LoadXml(base64Decode(exprNode.OuterXml));
                                }
                                catch
                                {
                                    tmpDoc.LoadXml(exprNode.OuterXml);
                                }

                                XmlNode tmpNode = tmpDoc.SelectSingleNode("ExpressionField");
                                if (tmpNode.Attributes["Type"].Value == "operator")
                                {
                                    // An operator becomes the literal text of its Text child.
                                    efPart.Expression.Parts.Add(new ValueTypePart(tmpNode.SelectSingleNode("Text").InnerText));
                                }
                                else
                                {
                                    // Take the current exprNode and recursively scan it for any sub-templates/value/operators
                                    // Note we're ignoring the model/where etc nodes here - they are already encoded in 
                                    K2Field TmpK2Field = new K2Field();
                                    GetResolverValueForExpression(exprNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, TmpK2Field, true, CurrentEnvironment, Html, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                    // Unlike the template branch, the whole temporary field is
                                    // added as a single part instead of its parts being copied in.
                                    efPart.Expression.Parts.Add(TmpK2Field);
                                }
                            }
                        }

                        // Compiled after all children are in place, then appended to the caller's
                        // field.
                        efPart.Compile();
                        CurrentK2Field.Parts.Add(efPart);
                    }
                }

            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
