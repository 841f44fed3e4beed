/*
 * Turns a designer's serialized field value into a K2Field, an ordered list of parts built in one
 * pass over the input. GetValue chooses one of three paths by scanning the raw text. In drop
 * markup, each span carrying an EventDropData attribute is sent to a helper according to its
 * '~'-separated kind. In expression XML (Simple, plain or rich text), Text nodes become literal
 * parts and ExpressionField nodes go to GetResolverValueForExpression. Any other text is split and
 * resolved through GetResolverValue, or wrapped as a literal. Every path appends to the one field
 * created in that call, so part order follows input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;
using System.Diagnostics;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using Process = SourceCode.Workflow.Authoring.Process;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using SourceCode.SmartObjects.Client;
using SourceCode.HostClientAPI;
using SourceCode.ResolverFramework;
using SourceCode.Workflow.Common;
using SourceCode.Expressions;



namespace SourceCode.WebDesigner.DynamicEvents;
    public partial class DynamicEvents : IDisposable
    {
        /// <summary>
        /// Returns a new field for Data; it never returns null. The font and style arguments are
        /// forwarded to the resolver calls as they are, except in the Html rich-text branch, where
        /// each Text node's own attributes replace them. SmartObjectServer is never passed itself:
        /// each helper and resolver call gets it directly or gets a Clone&lt;K2Field&gt;() of it.
        /// Malformed XML in any parsed piece raises an XmlException out of this method.
        /// </summary>
        public K2Field GetValue(string Data, Process newProcess, Activity newActivity, K2Field SmartObjectServer, string ContextType, bool Html, string CurrentEnvironment, string style, string fontFamily, string fontSize, string fontStyle, string fontWeight, string fontUnderline)
        {
            // Assigned before any helper is called, so during this call the class field holds this
            // call's activity.
            _activity = newActivity;
            // The drop path runs only when the EventDropData marker is present and neither
            // expression marker is. The marker test is case-sensitive; the two expression tests
            // run on an upper-cased copy, so "<expression simple" is also caught. Example: a span
            // holding EventDropData and "<Expression Simple" fails this test and goes to the next
            // branch.
            if ((Data.Contains("EventDropData")) &&
                   (!Data.ToUpper().Contains("EXPRESSIONFIELD TYPE=\"")) &&
                   (!Data.ToUpper().Contains("<EXPRESSION SIMPLE")))
            {
                // Collects the parts for every piece of this markup, in the order SplitInto
                // returns them.
                K2Field myFieldParts = new K2Field();

                // Each piece is either a span, which is parsed, or any other text, which is kept
                // as a literal. A span without the EventDropData attribute adds nothing.
                foreach (string Part in SplitInto(Data))
                {
                    // Compares on the upper-cased piece, so "<span" and "<SPAN" are both treated
                    // as spans.
                    if (Part.ToUpper().Contains("<SPAN"))
                    {
                        if (Part.Contains("EventDropData"))
                        {
                            // The resolver is cleared so the parser does not fetch external DTDs
                            // or entities that the markup refers to.
                            XmlDocument xDecoratorDoc = new XmlDocument();
                            xDecoratorDoc.XmlResolver = null;
                            // LoadXml rejects unquoted attribute values, so the two unquoted forms
                            // the editor may emit are quoted first. Any other unquoted attribute
                            // still makes LoadXml throw.
                            string MorePartData = Part.Replace("contentEditable=false", "contentEditable=\"false\"");
                            MorePartData = MorePartData.Replace("class=mailDropDivs", "class=\"mailDropDivs\"");

                            xDecoratorDoc.LoadXml(MorePartData);
                            // Reads the attribute on the root element and splits it on '~'.
                            // Example: "System.String~Favorites~Hello" gives [0]="System.String",
                            // [1]="Favorites", [2]="Hello". The switch needs at least two
                            // segments, and most cases also read [2].
                            string[] EventStyleData = xDecoratorDoc.SelectSingleNode("/*").Attributes["EventDropData"].Value.ToString().Split('~');

                            // Only the metadata case assigns this; the other cases that take it
                            // receive it as null.
                            XmlFieldPart xfp = null;

                            // The kind in segment 1 picks the handler by exact, case-sensitive
                            // match. Any unknown kind falls to default, which treats segment 0 as
                            // a type name.
                            switch (EventStyleData[1])
                            {

                                case "EnvironmentFields":
                                    // Of the four environment kinds, this one alone is not given
                                    // SmartObjectServer; all four get CurrentEnvironment and add
                                    // to myFieldParts.
                                    SetEnvironmentField(EventStyleData, myFieldParts, CurrentEnvironment);
                                    break;

                                case "Environment":
                                    GetEnvironment(EventStyleData, SmartObjectServer, myFieldParts, CurrentEnvironment);
                                    break;

                                case "Environment.MailServer":
                                    GetEnvironmentMailServer(EventStyleData, SmartObjectServer, myFieldParts, CurrentEnvironment);
                                    break;
    
                                case "Environment.SmartObjectServer":
                                    GetEnvironmentSmartObjectServer(EventStyleData, SmartObjectServer, myFieldParts, CurrentEnvironment);
                                    break;

                                case "InlineFunctions":
                                    // Inline functions get the server but not the environment
                                    // name.
                                    GetInlineFunctions(EventStyleData, SmartObjectServer, myFieldParts);
                                    break;

                                case "SerialNumberFieldPart":
                                    // Adds a fixed part; nothing from the span's data is used.
                                    myFieldParts.Parts.Add(new SerialNoFieldPart());
                                    break;

                                case "DocumentMetaData":
                                    // Builds an XML field on the process from segment 2. The XPath
                                    // uses local-name() so it matches whatever namespace the
                                    // document uses. Example: activity "Approve" and segment
                                    // "Author" give field "ApproveMetaData", path
                                    // "MetaData/Items/Item/Author" and an XPath ending in
                                    // *[local-name()='Author'].
                                    xfp = new XmlFieldPart("Process", newActivity.Name + "MetaData",
                                                           "MetaData/Items/Item/" + EventStyleData[2],
                                                           "/*[local-name()='MetaData']/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='" + EventStyleData[2] + "']");
                                    myFieldParts.Parts.Add(xfp);
                                    break;

                                case "InfoPathContext":
                                    // Also receives the process, since this kind is resolved
                                    // against newProcess rather than the server.
                                    GetInfoPathContext(EventStyleData, myFieldParts, xfp, newProcess);
                                    break;

                                case "XmlFieldContext":
                                    GetXmlFieldContext(EventStyleData, SmartObjectServer, myFieldParts);
                                    break;

                                case "DataFieldContext":
                                    GetDataFieldContext(EventStyleData, SmartObjectServer, myFieldParts);
                                    break;

                                case "DocumentContext":
                                    GetDocumentContext(EventStyleData, SmartObjectServer, myFieldParts, newProcess, xfp);
                                    break;

                                case "SharePoint.Columns.SmartObjectFieldPart":
                                    GetSharePointDocumentAndListSmartObjectFieldPart(EventStyleData, SmartObjectServer, myFieldParts, ContextType);
                                    break;

                                case "MSCRMEntityColumnsDynamic":
                                    GetMSCRMEntityColumnsDynamic(EventStyleData, SmartObjectServer, myFieldParts);
                                    break;

                                case "SharePointListItemDynamic":
                                    GetSharePointListItemDynamic(EventStyleData, SmartObjectServer, myFieldParts);
                                    break;

                                case "SharePointDocumentDynamic":
                                    GetSharePointDocumentDynamic(EventStyleData, SmartObjectServer, myFieldParts);
                                    break;

                                case "SourceCode.Workflow.Design.WorkflowContextFieldPart":
                                    // This kind also receives Html and CurrentEnvironment, unlike
                                    // the other context kinds.
                                    GetWorkflowContextFieldPart(EventStyleData, SmartObjectServer, myFieldParts, CurrentEnvironment, Html);
                                    break;

                                case "ItemReferencesXPathDynamic":
                                    // Reached directly by this kind, and also by the document-set
                                    // case below when its data asks for it.
                                    GetItemReferencesXPathDynamic(EventStyleData, myFieldParts, xfp);

                                    break;


                                case "SmartObjectItemDynamic":
                                    GetSmartObjectItemDynamic(EventStyleData, SmartObjectServer, myFieldParts,CurrentEnvironment);
                                    
                                    break;
                                case "SharePointDocumentSetDynamic":
                                    // Segment 4 holds a '|'-separated list, so this case needs at
                                    // least five '~' segments. When that list has a fifth entry
                                    // equal to "ItemReferencesXPathDynamic", the span goes to the
                                    // item-references handler instead. Example:
                                    // "a|b|c|d|ItemReferencesXPathDynamic" reroutes; "a|b|c|d"
                                    // does not.
                                    string[] EventStyleDataSets = EventStyleData[4].Split('|');
                                    if (EventStyleDataSets.Length > 4 && EventStyleDataSets[4] == "ItemReferencesXPathDynamic")
                                    {
                                        GetItemReferencesXPathDynamic(EventStyleData, myFieldParts, xfp);
                                        break;
                                    }
                                    GetSharePointDocumentSetDynamic(EventStyleData, SmartObjectServer, myFieldParts);
                                    break;
                                case "ClientContext":
                                    // The only kind handed the caller's style and font arguments,
                                    // so its parts can carry formatting.
                                    GetClientContext(EventStyleData, SmartObjectServer, myFieldParts, Html, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                    break;

                                case "Favorites":
                                    // Keeps only the text in segment 2; neither the part nor the
                                    // field gets a ValueType here, unlike default.
                                    ValueTypePart vtpFav = new ValueTypePart();
                                    vtpFav.Value = EventStyleData[2];
                                    myFieldParts.Parts.Add(vtpFav);
                                    break;

                                default:
                                    ValueTypePart vtp = new ValueTypePart();
                                    vtp.Value = EventStyleData[2];
                                    // Type.GetType with throwOnError false and ignoreCase true
                                    // returns null for an unknown name instead of throwing, and
                                    // "system.int32" still finds Int32.
                                    vtp.ValueType = Type.GetType(EventStyleData[0], false, true);
                                    // The field's type is overwritten by every default-kind span,
                                    // so with several such spans the last one decides.
                                    myFieldParts.ValueType = Type.GetType(EventStyleData[0], false, true);
                                    myFieldParts.Parts.Add(vtp);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Text between spans is kept as a literal part, in order.
                        ValueTypePart vtp = new ValueTypePart();
                        vtp.Value = Part;
                        myFieldParts.Parts.Add(vtp);
                    }
                }
                // Unlike the expression path, this path does not reconcile part types, so the
                // field keeps whatever type the spans set.
                return myFieldParts;
            }
            else if ((Data.ToUpper().Contains("EXPRESSIONFIELD TYPE=\"")) ||
                     (Data.ToUpper().Contains("<EXPRESSION SIMPLE")) ||
                     (Data.ToUpper().Contains("<EXPRESSION RETURNTYPE")) ||
                     (Data.ToUpper().Contains("<FIELDS>")) ||
                     (Data.ToUpper().Contains("<ATTRIBS>")))
            {
                // Any of five upper-case markers selects this branch; it covers both split markup
                // and a single Expression document.
                K2Field myFieldParts = new K2Field();



                // Markup with fields or attributes is split into pieces first; otherwise all of
                // Data is parsed as one Expression element.
                if ((Data.ToUpper().Contains("<FIELDS>")) || (Data.ToUpper().Contains("<ATTRIBS>")))
                {

                    // Pieces are processed in order, and each Expression piece appends its parts
                    // straight after the literals before it.
                    foreach (string Part in SplitXAMLInto(Data))
                    {
                        // Only pieces that open an Expression element are parsed; they must be
                        // well-formed XML on their own.
                        if (Part.ToUpper().Contains("<EXPRESSION SIMPLE="))
                        {

                            XmlDocument xDecoratorDoc = new XmlDocument();
                            xDecoratorDoc.XmlResolver = null;

                            xDecoratorDoc.LoadXml(Part);

                            //Simple
                            XmlNode xxmlExpressionNodeList = xDecoratorDoc.SelectSingleNode("Expression[@Simple='True']");
                            // The relative XPath selects the root element only when it is named
                            // Expression with these attributes. A root has one value per
                            // attribute, so at most one of the three shapes below matches a piece.
                            Type FieldType = null;

                            // ReturnType is read only when the node exists and the attribute is
                            // non-empty; an unknown type name yields null and leaves the field's
                            // type as it was.
                            if ((xxmlExpressionNodeList != null) && (xxmlExpressionNodeList.Attributes["ReturnType"] != null) && (xxmlExpressionNodeList.Attributes["ReturnType"].Value != ""))
                                FieldType = Type.GetType(xxmlExpressionNodeList.Attributes["ReturnType"].Value, false, true);

                            // With several Expression pieces, each typed piece overwrites the
                            // field's type, so the last one wins.
                            if (FieldType != null) myFieldParts.ValueType = FieldType;

                            if (xxmlExpressionNodeList != null)
                            {
                                foreach (XmlNode xxmlNode in xxmlExpressionNodeList.ChildNodes)
                                {
                                    // Text children become literals; all other children except
                                    // ExpressionField are ignored.
                                    if (xxmlNode.Name.Equals("Text")) myFieldParts.Parts.Add(new ValueTypePart(xxmlNode.InnerText));
                                    // In this split path the simple shape passes true for the
                                    // first flag, while the matching call for a whole document
                                    // passes false.
                                    if (xxmlNode.Name.Equals("ExpressionField")) GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, true, CurrentEnvironment, false, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                }
                            }

                            //Plain
                            XmlNode xxmlExpressionNodeListPlain = xDecoratorDoc.SelectSingleNode("Expression[@Simple='False'][@RichText='False']");

                            // Plain expressions are read like simple ones, with their own
                            // ReturnType.
                            if (xxmlExpressionNodeListPlain != null)
                            {
                                Type FieldTypeExpression = null;

                                if ((xxmlExpressionNodeListPlain.Attributes["ReturnType"] != null) && (xxmlExpressionNodeListPlain.Attributes["ReturnType"].Value != ""))
                                    FieldTypeExpression = Type.GetType(xxmlExpressionNodeListPlain.Attributes["ReturnType"].Value, false, true);

                                if (FieldTypeExpression != null) myFieldParts.ValueType = FieldTypeExpression;

                                foreach (XmlNode xxmlNode in xxmlExpressionNodeListPlain.ChildNodes)
                                {
                                    if (xxmlNode.Name.Equals("Text")) myFieldParts.Parts.Add(new ValueTypePart(xxmlNode.InnerText));
                                    // Both flags here are false, the reverse of the whole-document
                                    // plain call.
                                    if (xxmlNode.Name.Equals("ExpressionField")) GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, false, CurrentEnvironment, false, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                }
                            }

                            //RichText
                            XmlNode xxmlExpressionNodeListRichText = xDecoratorDoc.SelectSingleNode("Expression[@Simple='False'][@RichText='True']");

                            // Rich text has three outputs. If Html is set and the element is a
                            // mail template, the text is passed through as HTML. If Html is set
                            // and it is not, HTML and styled spans are built here. If Html is not
                            // set, the content is flattened.
                            if (xxmlExpressionNodeListRichText != null)
                            {
                                // True only for the exact value "True" on MailTemplate; "true" or
                                // a missing attribute leaves it false.
                                bool HTML = false;
                                if (xxmlExpressionNodeListRichText.Attributes["MailTemplate"] != null)
                                {
                                    if (xxmlExpressionNodeListRichText.Attributes["MailTemplate"].Value == "True")
                                    {
                                        HTML = true;
                                    }
                                }

                                if (Html)
                                {
                                    if (HTML)
                                    {
                                        // Template output is always typed String here, whatever
                                        // ReturnType says, unlike the whole-document path.
                                        myFieldParts.ValueType = typeof(String);
                                        foreach (XmlNode xxmlNode in xxmlExpressionNodeListRichText.ChildNodes)
                                        {
                                            // Whitespace-only Text nodes are dropped, so
                                            // formatting gaps between template fields add no
                                            // parts.
                                            if (xxmlNode.Name.Equals("Text"))
                                                if (xxmlNode.InnerText.Trim() != "")
                                                {
                                                    // Removes CRLF pairs only. Example: "Hi\r\nthere"
                                                    // becomes "Hithere", and a lone "\n" stays.
                                                    string Blah = xxmlNode.InnerText.Replace("\r\n","");
                                                    myFieldParts.Parts.Add(new ValueTypePart(Blah));
                                                }
                                            if (xxmlNode.Name.Equals("ExpressionField"))
                                                GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, true, CurrentEnvironment, true, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                        }
                                    }
                                    else
                                    {                                          
                                        // Opening tags; the matching closing tags are appended
                                        // after the loop in the reverse order.
                                        myFieldParts.Parts.Add(new ValueTypePart("<HTML>"));
                                        myFieldParts.Parts.Add(new ValueTypePart("<HEAD>"));
                                        myFieldParts.Parts.Add(new ValueTypePart("<BODY>"));
                                        // Placeholders are filled with String.Replace, not
                                        // String.Format: {0} family, {1} size in points, {2}
                                        // weight, {3} style, {4} colour, {5} decoration, {6}
                                        // background. Here the attribute value is double-quoted.
                                        string horrible = "style=\"font-family:{0};font-size:{1}pt;font-weight:{2};font-style:{3};font-stretch:Normal;color:{4};text-align:Left;text-decoration:{5};background-color:{6};\"";
                                        string fontNameDefault = "Verdana";
                                        string fontSizeDefault = "11";
                                        string fontWeightDefault = "Normal";
                                        string fontStyleDefault = "Normal";
                                        string fontColor = "0,0,0";
                                        // Parses "r,g,b" into a Color and renders it as HTML;
                                        // "0,0,0" comes out as "#000000".
                                        fontColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(Int32.Parse(fontColor.Split(Convert.ToChar(","))[0]),
                                                                              Int32.Parse(fontColor.Split(Convert.ToChar(","))[1]),
                                                                              Int32.Parse(fontColor.Split(Convert.ToChar(","))[2])));
                                        string backGroundColor = "";
                                        
                                            // An empty background falls back to white, so the
                                            // default paragraph gets "#FFFFFF".
                                            if (backGroundColor == "")
                                            {
                                                backGroundColor = "255,255,255";
                                            }
                                            backGroundColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(Int32.Parse(backGroundColor.Split(Convert.ToChar(","))[0]),
                                                                                  Int32.Parse(backGroundColor.Split(Convert.ToChar(","))[1]),
                                                                                  Int32.Parse(backGroundColor.Split(Convert.ToChar(","))[2])));
                                        // The default paragraph gets no decoration, which leaves
                                        // "text-decoration:;" in its style.
                                        string fontDecoration = "false";
                                        if (fontDecoration == "false")
                                        {
                                            fontDecoration = "";
                                        }
                                        else
                                        {
                                            fontDecoration = "underline";
                                        }

                                        // With the defaults this yields font-family Verdana, 11pt,
                                        // weight and style Normal, color #000000, no decoration
                                        // and background #FFFFFF.
                                        string rtf = horrible.Replace("{0}", fontNameDefault);
                                        rtf = rtf.Replace("{1}", fontSizeDefault);
                                        rtf = rtf.Replace("{2}", fontWeightDefault);
                                        rtf = rtf.Replace("{3}", fontStyleDefault);
                                        rtf = rtf.Replace("{4}", fontColor);
                                        rtf = rtf.Replace("{5}", fontDecoration);
                                        rtf = rtf.Replace("{6}", backGroundColor);                                           
                                        // default PARA start
                                        int i = 0;
                                        // Every span from the loop sits inside this default
                                        // paragraph until "</p>" is appended after the loop.
                                        myFieldParts.Parts.Add(new ValueTypePart("<p " + rtf + ">"));
                                        // These hold the style and font values of the most recent
                                        // Text node. They persist across iterations, so an
                                        // ExpressionField takes the look of the text run before
                                        // it, or an empty style if it comes first.
                                        string Htest = string.Empty;
                                        string font = string.Empty;
                                        string size = string.Empty;
                                        string style2 = string.Empty;
                                        string weight = string.Empty;
                                        string underline = string.Empty;
                                        // Set after a worklist-button expression so that the next
                                        // Text node can drop one leading line break.
                                        bool fudge = false;

                                        // Children are handled in document order; each Text node
                                        // adds three parts: opening span, encoded text, closing
                                        // span.
                                        foreach (XmlNode xxmlNode in xxmlExpressionNodeListRichText.ChildNodes)
                                        {
                                            
                                            if (xxmlNode.Name.Equals("Text"))
                                            {                                                    
                                                // All seven attributes must be present on each Text
                                                // node; a missing one makes the indexer return null
                                                // and .Value throw.
                                                string fRColor = xxmlNode.Attributes["FontColor"].Value;
                                                string bgColor = xxmlNode.Attributes["Background"].Value;
                                                font = xxmlNode.Attributes["FontName"].Value;
                                                size = xxmlNode.Attributes["FontSize"].Value;
                                                style2 = xxmlNode.Attributes["FontStyle"].Value;
                                                weight = xxmlNode.Attributes["FontWeight"].Value;
                                                // Colour must be "r,g,b" with decimal values from 0
                                                // to 255. "255,0,0" renders as "#FF0000"; anything
                                                // else makes Int32.Parse or FromArgb throw.
                                                fRColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(Int32.Parse(fRColor.Split(Convert.ToChar(","))[0]),
                                                                                          Int32.Parse(fRColor.Split(Convert.ToChar(","))[1]),
                                                                                          Int32.Parse(fRColor.Split(Convert.ToChar(","))[2])));

                                                // An empty Background means white, as for the
                                                // default paragraph.
                                                if (bgColor == "")
                                                {
                                                    bgColor = "255,255,255";
                                                }
                                                bgColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(Int32.Parse(bgColor.Split(Convert.ToChar(","))[0]),
                                                                                          Int32.Parse(bgColor.Split(Convert.ToChar(","))[1]),
                                                                                          Int32.Parse(bgColor.Split(Convert.ToChar(","))[2])));
                                                underline = xxmlNode.Attributes["Underline"].Value;
                                                // Only the exact string "false" turns underline off;
                                                // "False" or any other value gives "underline".
                                                if (underline == "false")
                                                {
                                                    underline = "";
                                                }
                                                else
                                                {
                                                    underline = "underline";
                                                }

                                                //first of the text nodes within the por
                                                Htest = horrible.Replace("{0}", font);
                                                // Example: font Arial, size 10, weight Bold, style
                                                // Italic, colour "255,0,0" and empty background give
                                                // "font-family:Arial;font-size:10pt;font-weight:Bold;font-style:Italic;…color:#FF0000;…background-color:#FFFFFF;".
                                                Htest = Htest.Replace("{1}", size);
                                                Htest = Htest.Replace("{2}", weight);
                                                Htest = Htest.Replace("{3}", style2);
                                                Htest = Htest.Replace("{4}", fRColor);
                                                Htest = Htest.Replace("{5}", underline);
                                                Htest = Htest.Replace("{6}", bgColor);

                                                //add the span
                                                myFieldParts.Parts.Add(new ValueTypePart("<span " + Htest + " id='run' >"));

                                            // The flag is consumed by the first Text node after
                                            // the worklist expression, whether or not a break is
                                            // removed.
                                            if(fudge == true)
                                                {
                                                    fudge = false;

                                                    //if the text begins with a carriage return, delete it.
                                                    if (xxmlNode.InnerText.StartsWith("\r\n\r\n"))
                                                    {
                                                        // Keeps one of the two breaks. Example: "\r\n\r\nHi"
                                                        // becomes "\r\nHi" and then renders as "\r<br/>Hi".
                                                        // This writes back into the parsed node, which only
                                                        // this call holds.
                                                        xxmlNode.InnerText = xxmlNode.InnerText.Substring(2, xxmlNode.InnerText.Length - 2);
                                                    }
                                                }
                                                // Encodes before inserting tags so that user text
                                                // cannot add markup. Example: "a<b\nc" becomes
                                                // "a&lt;b<br/>c"; a "\r" before "\n" stays in the
                                                // output.
                                                myFieldParts.Parts.Add(new ValueTypePart(System.Net.WebUtility.HtmlEncode(xxmlNode.InnerText).Replace("\n", "<br/>")));
                                                myFieldParts.Parts.Add(new ValueTypePart("</span>"));



                                            }
                                            // The TemplateName child must exist, or
                                            // SelectSingleNode returns null and reading InnerText
                                            // throws.
                                            if (xxmlNode.Name.Equals("ExpressionField"))
                                            {
                                                //special case - if this ER is worklist buttons, remove the <br/> associated with it
                                                string NameOFER = xxmlNode.SelectSingleNode("TemplateName").InnerText;
                                                // The four button template names are compared
                                                // ignoring case.
                                                if ((NameOFER.Equals("WorklistConfiguredActions", System.StringComparison.OrdinalIgnoreCase)) || (NameOFER.Equals("WorklistConfiguredActionsWithDescriptions", System.StringComparison.OrdinalIgnoreCase)) || (NameOFER.Equals("WorklistStandardActions", System.StringComparison.OrdinalIgnoreCase)) || (NameOFER.Equals("WorklistStandardActionsWithDescriptions", System.StringComparison.OrdinalIgnoreCase)))
                                                {
                                                    fudge = true;
                                                    // After a Text node the last part is "</span>", so
                                                    // the part at Count-2 is that node's encoded text,
                                                    // and any trailing break there came from its last
                                                    // line.
                                                    if (myFieldParts.Parts.Count > 2)
                                                    {
                                                        K2FieldPart partBefore = myFieldParts.Parts[myFieldParts.Parts.Count - 2];
                                                        if (partBefore is ValueTypePart)
                                                        {
                                                            ValueTypePart before = partBefore as ValueTypePart;
                                                            // Trims five characters. Example: "Click
                                                            // below:<br/>" becomes "Click below:".
                                                            if (before.DesignTimeValue.EndsWith("<br/>"))
                                                            {
                                                                myFieldParts.Parts[myFieldParts.Parts.Count - 2] = new ValueTypePart(before.DesignTimeValue.Substring(0, before.DesignTimeValue.Length - 5));
                                                            }
                                                            // Tested on the original value, so at most one of
                                                            // the two trims applies, since no string ends with
                                                            // both forms.
                                                            if (before.DesignTimeValue.EndsWith("<br/> "))
                                                            {
                                                                myFieldParts.Parts[myFieldParts.Parts.Count - 2] = new ValueTypePart(before.DesignTimeValue.Substring(0, before.DesignTimeValue.Length - 6));
                                                            }
                                                        }
                                                    }
                                                }
                                                // This span has no id and reuses the last run's
                                                // style; before any Text node it is "<span >".
                                                myFieldParts.Parts.Add(new ValueTypePart("<span " + Htest + ">"));



                                            // Passes the run's style and font values in place of
                                            // the caller's, so the resolved value is formatted
                                            // like the text around it.
                                            GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, false, CurrentEnvironment, true, Htest, font, size, style2, weight, underline);
                                            myFieldParts.Parts.Add(new ValueTypePart("</span>"));

                                            }
                                            i++;
                                            rtf = Htest;
                                        }
                                        // Closes the default paragraph and then the outer tags,
                                        // opposite to their opening order.
                                        myFieldParts.Parts.Add(new ValueTypePart("</p>"));
                                        myFieldParts.Parts.Add(new ValueTypePart("</BODY>"));
                                        myFieldParts.Parts.Add(new ValueTypePart("</HEAD>"));
                                        myFieldParts.Parts.Add(new ValueTypePart("</HTML>"));
                                    }
                                }
                                else
                                {
                                    // Without Html, rich text is flattened into literals and
                                    // resolved values, with no tags added.
                                    foreach (XmlNode xxmlNode in xxmlExpressionNodeListRichText.ChildNodes)
                                    {
                                        if (xxmlNode.Name.Equals("Text"))
                                            if (HTML)
                                            {
                                                // Mail templates drop blank nodes and CRLF pairs, as
                                                // in the Html case; other rich text keeps Text
                                                // verbatim, line breaks included.
                                                if (xxmlNode.InnerText.Trim() != "")
                                                    myFieldParts.Parts.Add(new ValueTypePart(xxmlNode.InnerText.Replace("\r\n","")));
                                            }
                                            else
                                            {
                                                myFieldParts.Parts.Add(new ValueTypePart(xxmlNode.InnerText));
                                            }
                                        if (xxmlNode.Name.Equals("ExpressionField"))
                                            GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, true, CurrentEnvironment, false, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A split piece that is not an Expression is kept as a literal part.
                            ValueTypePart vtp = new ValueTypePart();
                            vtp.Value = Part;
                            myFieldParts.Parts.Add(vtp);
                        }
                    }
                }
                else
                {
                    // The whole of Data must be one well-formed XML document here, or LoadXml
                    // throws.
                    XmlDocument xDecoratorDoc = new XmlDocument();
                    xDecoratorDoc.XmlResolver = null;
                    xDecoratorDoc.LoadXml(Data);

                    //Simple
                    XmlNode xxmlExpressionNodeList = xDecoratorDoc.SelectSingleNode("Expression[@Simple='True']");

                    // The root is matched against the same three shapes as in the split path, and
                    // at most one applies.
                    if (xxmlExpressionNodeList != null)
                    {
                        Type FieldType = null;

                        // Example: ReturnType "System.Int32" types the field as Int32; an empty or
                        // unknown value leaves the type unset.
                        if ((xxmlExpressionNodeList.Attributes["ReturnType"] != null) && (xxmlExpressionNodeList.Attributes["ReturnType"].Value != ""))
                            FieldType = Type.GetType(xxmlExpressionNodeList.Attributes["ReturnType"].Value, false, true);

                        if (FieldType != null) myFieldParts.ValueType = FieldType;

                        foreach (XmlNode xxmlNode in xxmlExpressionNodeList.ChildNodes)
                        {
                            if (xxmlNode.Name.Equals("Text")) myFieldParts.Parts.Add(new ValueTypePart(xxmlNode.InnerText));
                            // The first flag is false here, while the split path's simple call
                            // passes true.
                            if (xxmlNode.Name.Equals("ExpressionField")) GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, false, CurrentEnvironment, false, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                        }
                    }

                    //Plain
                    XmlNode xxmlExpressionNodeListPlain = xDecoratorDoc.SelectSingleNode("Expression[@Simple='False'][@RichText='False']");

                    if (xxmlExpressionNodeListPlain != null)
                    {
                        Type FieldType = null;

                        if ((xxmlExpressionNodeListPlain.Attributes["ReturnType"] != null) && (xxmlExpressionNodeListPlain.Attributes["ReturnType"].Value != ""))
                            FieldType = Type.GetType(xxmlExpressionNodeListPlain.Attributes["ReturnType"].Value, false, true);

                        if (FieldType != null) myFieldParts.ValueType = FieldType;

                        foreach (XmlNode xxmlNode in xxmlExpressionNodeListPlain.ChildNodes)
                        {
                            if (xxmlNode.Name.Equals("Text")) myFieldParts.Parts.Add(new ValueTypePart(xxmlNode.InnerText));
                            // Both flags are true here, the reverse of the split path's plain
                            // call.
                            if (xxmlNode.Name.Equals("ExpressionField")) GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, true, CurrentEnvironment, true, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                        }
                    }

                    //RichText
                    XmlNode xxmlExpressionNodeListRichText = xDecoratorDoc.SelectSingleNode("Expression[@Simple='False'][@RichText='True']");

                    // The same three rich-text outputs as in the split path; the Html template
                    // case differs in how the type is chosen.
                    if (xxmlExpressionNodeListRichText != null)
                    {
                        bool HTML = false;
                        if (xxmlExpressionNodeListRichText.Attributes["MailTemplate"] != null)
                        {
                            if (xxmlExpressionNodeListRichText.Attributes["MailTemplate"].Value == "True")
                            {
                                HTML = true;
                            }
                        }
                        if (Html)
                        {
                            if (HTML)
                            {
                                // Here ReturnType decides the type, instead of the fixed String
                                // used in the split path.
                                Type FieldType = null;

                                if ((xxmlExpressionNodeListRichText.Attributes["ReturnType"] != null) && (xxmlExpressionNodeListRichText.Attributes["ReturnType"].Value != ""))
                                    FieldType = Type.GetType(xxmlExpressionNodeListRichText.Attributes["ReturnType"].Value, false, true);

                                if (FieldType != null) myFieldParts.ValueType = FieldType;

                                foreach (XmlNode xxmlNode in xxmlExpressionNodeListRichText.ChildNodes)
                                {
                                    // Blank Text nodes are skipped and CRLF pairs removed before
                                    // adding.
                                    if (xxmlNode.Name.Equals("Text"))
                                        if (xxmlNode.InnerText.Trim() != "")
                                            myFieldParts.Parts.Add(new ValueTypePart(xxmlNode.InnerText.Replace("\r\n","")));
                                    if (xxmlNode.Name.Equals("ExpressionField"))
                                        GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, true, CurrentEnvironment, true, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                                }
                            }
                            else
                            {
                                myFieldParts.Parts.Add(new ValueTypePart("<HTML>"));
                                myFieldParts.Parts.Add(new ValueTypePart("<HEAD>"));
                                myFieldParts.Parts.Add(new ValueTypePart("<BODY>"));
                                // Same placeholders as the split path, but the attribute value is
                                // single-quoted.
                                string horrible = "style='font-family:{0};font-size:{1}pt;font-weight:{2};font-style:{3};font-stretch:Normal;color:{4};text-align:Left;text-decoration:{5};background-color:{6};'";

                                string fontNameDefault = "Verdana";
                                string fontSizeDefault = "11";
                                string fontWeightDefault = "Normal";
                                string fontStyleDefault = "Normal";
                                string fontColor = "0,0,0";


                                // "0,0,0" renders as "#000000", and the empty background becomes
                                // "#FFFFFF".
                                fontColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(Int32.Parse(fontColor.Split(Convert.ToChar(","))[0]),
                                                                                  Int32.Parse(fontColor.Split(Convert.ToChar(","))[1]),
                                                                                  Int32.Parse(fontColor.Split(Convert.ToChar(","))[2])));
                                string backGroundColor = "";

                                if (backGroundColor == "")
                                {
                                    backGroundColor = "255,255,255";
                                }
                                backGroundColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(Int32.Parse(backGroundColor.Split(Convert.ToChar(","))[0]),
                                                                                      Int32.Parse(backGroundColor.Split(Convert.ToChar(","))[1]),
                                                                                      Int32.Parse(backGroundColor.Split(Convert.ToChar(","))[2])));
                                string fontDecoration = "false";
                                if (fontDecoration == "false")
                                {
                                    fontDecoration = "";
                                }
                                else
                                {
                                    fontDecoration = "underline";
                                }



                                // Fills the seven placeholders with the defaults to style the
                                // outer paragraph.
                                string rtf = horrible.Replace("{0}", fontNameDefault);
                                rtf = rtf.Replace("{1}", fontSizeDefault);
                                rtf = rtf.Replace("{2}", fontWeightDefault);
                                rtf = rtf.Replace("{3}", fontStyleDefault);
                                rtf = rtf.Replace("{4}", fontColor);
                                rtf = rtf.Replace("{5}", fontDecoration);
                                rtf = rtf.Replace("{6}", backGroundColor);
                                
                                // default PARA start
                                int i = 0;
                                myFieldParts.Parts.Add(new ValueTypePart("<p " + rtf + ">"));

                                // Carry the latest Text node's style and fonts to the expression
                                // fields that follow it.
                                string Htest = string.Empty;
                                string font = string.Empty;
                                string size = string.Empty;
                                string style2 = string.Empty;
                                string weight = string.Empty;
                                string underline = string.Empty;
                                bool fudge = false;

                                foreach (XmlNode xxmlNode in xxmlExpressionNodeListRichText.ChildNodes)
                                {
                    
                                    if (xxmlNode.Name.Equals("Text"))
                                    {                                        
                                        // All seven attributes must be present, or reading .Value
                                        // throws.
                                        string fRColor = xxmlNode.Attributes["FontColor"].Value;
                                        string bgColor = xxmlNode.Attributes["Background"].Value;
                                        font = xxmlNode.Attributes["FontName"].Value;
                                        size = xxmlNode.Attributes["FontSize"].Value;
                                        style2 = xxmlNode.Attributes["FontStyle"].Value;
                                        weight = xxmlNode.Attributes["FontWeight"].Value;
                                        // Underline is read before the colours here, which does
                                        // not change the result.
                                        underline = xxmlNode.Attributes["Underline"].Value;

                                        // Colours use the same "r,g,b" format; empty Background
                                        // means white.
                                        fRColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(Int32.Parse(fRColor.Split(Convert.ToChar(","))[0]),
                                                                                  Int32.Parse(fRColor.Split(Convert.ToChar(","))[1]),
                                                                                  Int32.Parse(fRColor.Split(Convert.ToChar(","))[2])));

                                        if (bgColor == "")
                                        {
                                            bgColor = "255,255,255";
                                        }
                                        bgColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(Int32.Parse(bgColor.Split(Convert.ToChar(","))[0]),
                                                                                  Int32.Parse(bgColor.Split(Convert.ToChar(","))[1]),
                                                                                  Int32.Parse(bgColor.Split(Convert.ToChar(","))[2])));

                                        // Only the exact "false" suppresses underline.
                                        if (underline == "false")
                                        {
                                            underline = "";
                                        }
                                        else
                                        {
                                            underline = "underline";
                                        }

                                        //first of the text nodes within the por
                                        Htest = horrible.Replace("{0}", font);
                                        // Builds this run's style from its own attributes, in the
                                        // same placeholder order as the default paragraph.
                                        Htest = Htest.Replace("{1}", size);
                                        Htest = Htest.Replace("{2}", weight);
                                        Htest = Htest.Replace("{3}", style2);
                                        Htest = Htest.Replace("{4}", fRColor);
                                        Htest = Htest.Replace("{5}", underline);
                                        Htest = Htest.Replace("{6}", bgColor);
                                        //add the span
                                        myFieldParts.Parts.Add(new ValueTypePart("<span " + Htest + " id='run' >"));

                                            // After a worklist-button expression, a leading double
                                            // line break on the next text is cut to one.
                                            if(fudge == true)
                                        {
                                            fudge = false;
                                            
                                            //if the text begins with a carriage return, delete it.
                                            if (xxmlNode.InnerText.StartsWith("\r\n\r\n"))
                                            {
                                                xxmlNode.InnerText = xxmlNode.InnerText.Substring(2, xxmlNode.InnerText.Length - 2);
                                            }
                                            }
                                        // HTML-encodes the text, then turns each "\n" into
                                        // "<br/>".
                                        myFieldParts.Parts.Add(new ValueTypePart(System.Net.WebUtility.HtmlEncode(xxmlNode.InnerText).Replace("\n", "<br/>")));
                                        myFieldParts.Parts.Add(new ValueTypePart("</span>"));

                                    }
                                    if (xxmlNode.Name.Equals("ExpressionField"))
                                    {
                                        //special case - if this ER is worklist buttons, remove the <br/> associated with it
                                        string NameOFER = xxmlNode.SelectSingleNode("TemplateName").InnerText;
                                        // The same four button templates, compared ignoring case;
                                        // TemplateName must be present.
                                        if ((NameOFER.Equals("WorklistConfiguredActions", System.StringComparison.OrdinalIgnoreCase)) || (NameOFER.Equals("WorklistConfiguredActionsWithDescriptions", System.StringComparison.OrdinalIgnoreCase)) || (NameOFER.Equals("WorklistStandardActions", System.StringComparison.OrdinalIgnoreCase)) || (NameOFER.Equals("WorklistStandardActionsWithDescriptions", System.StringComparison.OrdinalIgnoreCase)))
                                        {
                                            fudge = true;
                                            // Count-2 is the text of the preceding run when a Text
                                            // node came last, so only its trailing break is
                                            // removed.
                                            if (myFieldParts.Parts.Count > 2)
                                            {
                                                K2FieldPart partBefore = myFieldParts.Parts[myFieldParts.Parts.Count - 2];
                                                if (partBefore is ValueTypePart)
                                                {
                                                    ValueTypePart before = partBefore as ValueTypePart;
                                                    if (before.DesignTimeValue.EndsWith("<br/>"))
                                                    {
                                                        myFieldParts.Parts[myFieldParts.Parts.Count - 2] = new ValueTypePart(before.DesignTimeValue.Substring(0, before.DesignTimeValue.Length - 5));
                                                    }
                                                    if (before.DesignTimeValue.EndsWith("<br/> "))
                                                    {
                                                        myFieldParts.Parts[myFieldParts.Parts.Count - 2] = new ValueTypePart(before.DesignTimeValue.Substring(0, before.DesignTimeValue.Length - 6));
                                                    }
                                                }
                                            }
                                        }


                                                 // The expression gets its own span with the last
                                                 // run's style, and the resolver is given that style
                                                 // and font.
                                                 myFieldParts.Parts.Add(new ValueTypePart("<span " + Htest + ">"));
                                                 GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, false, CurrentEnvironment, true, Htest, font, size, style2, weight, underline);
                                                 myFieldParts.Parts.Add(new ValueTypePart("</span>"));
                                    }
                                    i++;
                                    rtf = Htest;
                                }
                                // Closing tags are added before the image pass below, so its
                                // backward scan sees the finished list.
                                myFieldParts.Parts.Add(new ValueTypePart("</p>"));
                                myFieldParts.Parts.Add(new ValueTypePart("</BODY>"));
                                myFieldParts.Parts.Add(new ValueTypePart("</HEAD>"));
                                myFieldParts.Parts.Add(new ValueTypePart("</HTML>"));

                                // Walks backwards so that inserting tags at or after the current
                                // index leaves the indices still to visit unchanged.
                                for (int itr = myFieldParts.Parts.Count - 1; itr >= 0; itr--)
                                {
                                    K2FieldPart myPart = myFieldParts.Parts[itr];
                                    if (myPart is DecoratorPart)
                                    {

                                        // Only decorator parts whose option is Image are
                                        // considered; all other parts are left alone.
                                        DecoratorPartOptions myOption = (myPart as DecoratorPart).DecoratorPartOption;
                                        if (myOption.Equals(DecoratorPartOptions.Image))
                                        {
                                            // Two parts back from the image is the part before its
                                            // span, which is the opening span when the image is
                                            // the only resolved part. If that part does not start
                                            // "<p", the image is moved into a paragraph of its
                                            // own. An image at index 0 or 1 makes this lookup
                                            // throw.
                                            if (!myFieldParts.Parts[itr -2].DesignTimeValue.StartsWith("<p"))
                                            {
                                                // Both inserts at itr+2 leave "</p>" then "<p>"
                                                // after the part following the image, closing the
                                                // image's paragraph and reopening one for the rest.
                                                myFieldParts.Parts.Insert(itr + 2, new ValueTypePart("<p>"));
                                                myFieldParts.Parts.Insert(itr + 2, new ValueTypePart("</p>"));

                                                // Both inserts at itr-1 place "</p>" then "<p>"
                                                // before the part preceding the image, ending the
                                                // current paragraph and starting the image's.
                                                myFieldParts.Parts.Insert(itr - 1, new ValueTypePart("<p>"));
                                                myFieldParts.Parts.Insert(itr - 1, new ValueTypePart("</p>"));
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            // Without Html, rich text is flattened as in the split path.
                            foreach (XmlNode xxmlNode in xxmlExpressionNodeListRichText.ChildNodes)
                            {
                                if (xxmlNode.Name.Equals("Text"))
                                    if (HTML)
                                    {
                                        if (xxmlNode.InnerText.Trim() != "")
                                            myFieldParts.Parts.Add(new ValueTypePart(xxmlNode.InnerText.Replace("\r\n","")));
                                    }
                                    else
                                    {
                                        myFieldParts.Parts.Add(new ValueTypePart(xxmlNode.InnerText));
                                    }
                                // Expression fields are resolved with the caller's own style and
                                // font values.
                                if (xxmlNode.Name.Equals("ExpressionField"))
                                    GetResolverValueForExpression(xxmlNode.OuterXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, myFieldParts, true, CurrentEnvironment, false, style, fontFamily, fontSize, fontStyle, fontWeight, fontUnderline);
                            }
                        }
                    }
                }

                //This prevents any problems in reading Inforpath fields (it doesn't allow them to cast into a valuetypepart)
                //if there are more than 1 kapart within the field, make it a string unless all items are the same type
                if (myFieldParts.Parts.Count > 1)
                {
                    // Compares every part's ValueType with the first part's. Example: a "Total: "
                    // literal followed by an Int32 part differ, so the field becomes String; parts
                    // that all share one type keep the field's current type.
                    bool allTypes = myFieldParts.Parts.Cast<K2FieldPart>().All(fieldPart => fieldPart.ValueType == myFieldParts.Parts[0].ValueType);
                    if (!allTypes)
                    {
                         // Same type as typeof(String).
                         myFieldParts.ValueType = Type.GetType("System.String");
                    }   
                }
                // Only this branch reconciles part types before returning.
                return myFieldParts;
            }
            else
            {
                K2Field myFieldParts = new K2Field();

                // SplitInto decides how many pieces there are; zero or one falls through to the
                // single-value handling.
                List<string> Adata = null;
                Adata = SplitInto(Data);
                if (Adata.Count > 1)
                {
                    foreach (string myData in Adata)
                    {
                        ValueTypePart vtp = new ValueTypePart();
                        // Each piece is resolved separately, and the whole field returned by the
                        // resolver becomes that part's Value.
                        vtp.Value = GetResolverValue(myData,newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, CurrentEnvironment);
                        myFieldParts.Parts.Add(vtp);
                    }
                    return myFieldParts;
                }
                else
                {
                    // Text containing the '~' separator used in drop data goes to the resolver;
                    // anything else is a literal.
                    if (Data.Contains("~"))
                    {
                        // Returns the resolver's field directly, with no wrapping.
                        return GetResolverValue(Data,newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), ContextType, CurrentEnvironment);
                    }
                    else
                    {
                        // Wraps the raw text, including an empty string, as a single literal part.
                        return new K2Field(new ValueTypePart(Data));
                    }
                }
            }
        }

    } // End of DynamicEvents Class
