/*
 * Holds one token of a designer expression: plain text, an operator, or a field bound to a
 * ContextRuleTemplate, with every value kept by name through the base class's SetProperty and
 * GetProperty calls. Objects come from three direct constructors or from an XElement in the shape
 * GetXml writes, so the two must agree on element names and on the tilde-joined template string.
 * GetEvalText yields a fixed sample literal for each operator or template type.
 * GetDefaultDesigntimeValue yields the starting DesigntimeValue, which for date and time types
 * depends on the current clock. Both choose their result from Operator first and Template second,
 * so those must be set before either is called.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows.Browser;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    public class ExpressionField : MVCBaseObject
    {
        public ExpressionField(string text)
        {
            // Operator and Template are set before GetDefaultDesigntimeValue runs, so a text field
            // starts with an empty designtime value.
            this.Text = text;
            this.Operator = ExpressionOperators.None;
            this.ExpressionType = ExpressionFieldTypes.Text;
            this.Template = null;
            this.TemplatePluginData = string.Empty;
            this.DesigntimeValue = this.GetDefaultDesigntimeValue();
            this.Tooltip = String.Empty;
        }

        public ExpressionField(ExpressionOperators @operator, string text)
        {
            this.Text = text;
            this.Operator = @operator;
            this.Template = null;
            this.TemplatePluginData = string.Empty;
            this.ExpressionType = ExpressionFieldTypes.Operator;
            // The default here is the operator's own symbol; for example, GreaterThanEqual gives
            // ">=".
            this.DesigntimeValue = this.GetDefaultDesigntimeValue();
            this.Tooltip = String.Empty;
        }

        public ExpressionField(ContextRuleTemplate template, string text)
        {
            this.Template = template;
            this.Text = text;
            this.ExpressionType = ExpressionFieldTypes.Template;
            this.TemplatePluginData = string.Empty;
            // Operator is reset to None first so that the template's type, not a leftover
            // operator, decides the default; a non-empty template.DefaultValue takes precedence.
            this.Operator = ExpressionOperators.None;
            this.DesigntimeValue = String.IsNullOrEmpty(template.DefaultValue) ? this.GetDefaultDesigntimeValue() : template.DefaultValue;

            // A FieldTitle child replaces the text argument. If parsing fails, only Tooltip is
            // cleared, and Text keeps the argument.
            if (!String.IsNullOrEmpty(template.Xml))
            {
                try
                {
                    XElement xml = XElement.Parse(template.Xml);
                    if (xml.Element("FieldTooltip") != null)
                        this.Tooltip = xml.Element("FieldTooltip").Value;
                    else
                        this.Tooltip = string.Empty;

                    if (xml.Element("FieldTitle") != null)
                        this.Text = xml.Element("FieldTitle").Value;
                }
                catch (Exception) { this.Tooltip = string.Empty; }
            }
        }

        public ExpressionField(XElement element)
        {
            // Single throws unless exactly one Type attribute exists; parsing ignores case, so the
            // lower-case names GetXml writes, such as "operator", are accepted.
            this.ExpressionType = (ExpressionFieldTypes)Enum.Parse(typeof(ExpressionFieldTypes), (from tmp in element.Attributes() where tmp.Name == "Type" select tmp).Single().Value, true);
            this.Text = (from tmp in element.Elements() where tmp.Name == "Text" select tmp).Single().Value;
            // Operator is optional and falls back to None.
            if (((from tmp in element.Elements() where tmp.Name == "Operator" select tmp).Count()) > 0)
                this.Operator = (ExpressionOperators)Enum.Parse(typeof(ExpressionOperators), (from tmp in element.Elements() where tmp.Name == "Operator" select tmp).Single().Value, true);
            else
                this.Operator = ExpressionOperators.None;

            if (((from tmp in element.Elements() where tmp.Name == "Template" select tmp).Count()) > 0)
            {
                // The placeholders are filled below with HTML-encoded values, so characters such
                // as < or & in names and titles cannot break the markup.
                string xml = "<Field><Name>{NAME}</Name><Title>{TITLE}</Title><Type>{TYPE}</Type><ExtraData>{EXTRA}</ExtraData>{LOOKUP}</Field>";
                // The string is Type~ResolverClass~Name~Title~ExtraData, as GetXml joins it. For
                // example, "number~R~Amt~Amount~x" gives parts[0] "number" for TYPE, parts[1] "R"
                // for the resolver, parts[3] "Amount" for TITLE and parts[4] "x" for EXTRA. The
                // name comes from TemplateName instead of parts[2], and fewer than five parts
                // throws IndexOutOfRangeException.
                string[] parts = (from tmp in element.Elements() where tmp.Name == "Template" select tmp).Single().Value.Split(new char[] { '~' });
                string name = (from tmp in element.Elements() where tmp.Name == "TemplateName" select tmp).Single().Value;
                
                xml = xml.Replace("{NAME}", HttpUtility.HtmlEncode(name)).Replace("{TITLE}", HttpUtility.HtmlEncode(parts[3])).Replace("{TYPE}", HttpUtility.HtmlEncode(parts[0])).Replace("{EXTRA}", HttpUtility.HtmlEncode(parts[4]));
                
                // The lookup block is built only when TemplateLookup is present, but its items are
                // read from the RightFieldLookup child. That child must then occur exactly once,
                // and each item under it needs one Value and one Text.
                if (((from tmp in element.Elements() where tmp.Name == "TemplateLookup" select tmp).Count()) > 0)
                {
                    StringBuilder lookup = new StringBuilder();
                    lookup.Append("<Lookup>");
                    XElement lookupNode = (from tmp in element.Elements() where tmp.Name == "RightFieldLookup" select tmp).Single();
                    foreach (XElement lookupItem in lookupNode.Elements())
                    {
                        lookup.Append("<Item>");
                        lookup.Append("<Value>" + HttpUtility.HtmlEncode((from tmp in lookupItem.Elements() where tmp.Name == "Value" select tmp).Single().Value) + "</Value>");
                        lookup.Append("<Text>" + HttpUtility.HtmlEncode((from tmp in lookupItem.Elements() where tmp.Name == "Text" select tmp).Single().Value) + "</Text>");
                        lookup.Append("</Item>");
                    }

                    lookup.Append("</Lookup>");

                    xml = xml.Replace("{LOOKUP}", lookup.ToString());
                }
                else
                {
                    // With no lookup, the placeholder is removed so the Field markup stays closed.
                    xml = xml.Replace("{LOOKUP}", "");
                }
                this.Template = new ContextRuleTemplate(parts[1], string.Empty, xml);
                // Plugin data is kept as the outer XML of the first child element under
                // TemplatePluginData, matching GetXml, which writes it unescaped; without that
                // element it is empty.
                this.TemplatePluginData = (from tmp in element.Elements() where tmp.Name == "TemplatePluginData" select tmp).Count() > 0 ? (from tmp in (from tmp in element.Elements() where tmp.Name == "TemplatePluginData" select tmp).Single().Elements() select tmp).First().ToString() : string.Empty;
                this.Template.ImageName = (from tmp in element.Elements() where tmp.Name == "ImageName" select tmp).Count() > 0 ? (from tmp in element.Elements() where tmp.Name == "ImageName" select tmp).Single().Value : string.Empty;
            }
            else
            {
                this.Template = null;
            }

            // Both elements are optional. A missing DesigntimeValue is recomputed from the
            // Operator and Template set above, so this line must stay after them.
            this.DesigntimeValue = element.Element("DesigntimeValue") != null ? element.Element("DesigntimeValue").Value : this.GetDefaultDesigntimeValue();
            this.Tooltip = element.Element("Tooltip") != null ? element.Element("Tooltip").Value : String.Empty;
        }

        /// <summary>
        /// The getters cast the stored object straight to the enum, so ExpressionType and Operator
        /// must be set before they are read; every constructor here sets both.
        /// </summary>
        public ExpressionFieldTypes ExpressionType { get { return (ExpressionFieldTypes)GetPropertyAsObject("ExpressionType"); } set { this.SetProperty("ExpressionType", value); } }
        public string TemplatePluginData { get { return GetPropertyAsString("TemplatePluginData"); } set { this.SetProperty("TemplatePluginData", value); } }
        public ExpressionOperators Operator { get { return (ExpressionOperators)GetPropertyAsObject("Operator"); } set { this.SetProperty("Operator", value); } }
        public string Text { get { return GetPropertyAsString("Text"); } set { this.SetProperty("Text", value); } }
        public ContextRuleTemplate Template { get { return (ContextRuleTemplate)GetPropertyAsObject("Template"); } set { this.SetProperty("Template", value); } }

        public string GetXml()
        {
            StringBuilder result = new StringBuilder();

            // A whitespace-only text with no operator and no template writes nothing; for example,
            // Text "  " returns an empty string.
            if (string.IsNullOrEmpty(Text.Trim()) && Operator == ExpressionOperators.None && Template == null)
                return string.Empty;

            // Enum names are lower-cased here and parsed back ignoring case by the XElement
            // constructor.
            result.Append("<ExpressionField Type=\"" + ExpressionType.ToString().ToLower() + "\">");
            if (Operator != ExpressionOperators.None)
                result.Append("<Operator>" + Operator.ToString().ToLower() + "</Operator>");

            // CDATA with xml:space="preserve" keeps markup characters and surrounding whitespace
            // in the text as written.
            result.Append("<Text xml:space=\"preserve\"><![CDATA[" + Text + "]]></Text>");
            if (Template != null)
            {
                result.Append("<TemplateName><![CDATA[" + (Template != null ? Template.Name : "") + "]]></TemplateName>");
                // The field order must match the split indexes used in the XElement constructor.
                result.Append("<Template><![CDATA[" + (Template != null ? Template.Type + "~" + Template.ResolverClass + "~" + Template.Name + "~" + Template.Title + "~" + Template.ExtraData : "") + "]]></Template>");
                // ImageName and TemplatePluginData are appended without CDATA, so
                // TemplatePluginData must already be well-formed XML for the output to parse.
                result.Append("<ImageName>" + (Template.ImageName) + "</ImageName>");

                if (!String.IsNullOrEmpty(TemplatePluginData))
                    result.Append("<TemplatePluginData>" + TemplatePluginData + "</TemplatePluginData>");
            }
            result.Append("<DesigntimeValue><![CDATA[" + DesigntimeValue + "]]></DesigntimeValue>");
            result.Append("<Tooltip><![CDATA[" + Tooltip + "]]></Tooltip>");
            result.Append("</ExpressionField>");

            return result.ToString();
        }

        public string GetEvalText()
        {
            // Operators missing from the switch fall through to the final empty string.
            if (Operator != ExpressionOperators.None)
            {
                switch (this.Operator)
                {
                    case ExpressionOperators.LessThan:
                        return "<";
                    case ExpressionOperators.LessThanEqual:
                        return "<=";
                    case ExpressionOperators.Equal:
                        return "==";
                    case ExpressionOperators.GreaterThan:
                        return ">";
                    case ExpressionOperators.GreaterThanEqual:
                        return ">=";
                    case ExpressionOperators.NotEqual:
                        return "!=";
                    case ExpressionOperators.Mod:
                        return "%";
                    case ExpressionOperators.Multiply:
                        return "*";
                    case ExpressionOperators.Divide:
                        return "/";
                    case ExpressionOperators.Add:
                        return "+";
                    case ExpressionOperators.Subtract:
                        return "-";
                    case ExpressionOperators.And:
                        return "&&";
                    case ExpressionOperators.Or:
                        return "||";
                    case ExpressionOperators.Ampersand:
                        return "&";
                    case ExpressionOperators.Xor:
                        return "|";
                    case ExpressionOperators.Not:
                        return "!";

                    case ExpressionOperators.OpenBracket:
                        return "(";
                    case ExpressionOperators.CloseBracket:
                        return ")";
                }
            }
            else if (this.Template == null)
            {
                return "";
            }
            else if (Utilities.IsNumeric(this.Template.Type.ToLower()))
            {
                return "1";
            }
            else if (Utilities.IsBoolean(this.Template.Type.ToLower()))
            {
                return "False";
            }
            else if (Utilities.IsDateTime(this.Template.Type.ToLower()))
            {
                return "1/1/2000";
            }
            else if (Utilities.IsTime(this.Template.Type.ToLower()))
            {
                return "12:00 AM";
            }
            else if (Utilities.IsString(this.Template.Type.ToLower()))
            {
                return "TestString";
            }
            return "";
        }

        /// <summary>
        /// Operators map to the same symbols as in GetEvalText. Template defaults differ: "0" for
        /// numeric, today's short date in the current culture for dates, and the current time of
        /// day as a TimeSpan string for times, for example "14:05:09.1234567".
        /// </summary>
        private string GetDefaultDesigntimeValue()
        {
            if (Operator != ExpressionOperators.None)
            {
                switch (this.Operator)
                {
                    case ExpressionOperators.LessThan:
                        return "<";
                    case ExpressionOperators.LessThanEqual:
                        return "<=";
                    case ExpressionOperators.Equal:
                        return "==";
                    case ExpressionOperators.GreaterThan:
                        return ">";
                    case ExpressionOperators.GreaterThanEqual:
                        return ">=";
                    case ExpressionOperators.NotEqual:
                        return "!=";
                    case ExpressionOperators.Mod:
                        return "%";
                    case ExpressionOperators.Multiply:
                        return "*";
                    case ExpressionOperators.Divide:
                        return "/";
                    case ExpressionOperators.Add:
                        return "+";
                    case ExpressionOperators.Subtract:
                        return "-";
                    case ExpressionOperators.And:
                        return "&&";
                    case ExpressionOperators.Or:
                        return "||";
                    case ExpressionOperators.Ampersand:
                        return "&";
                    case ExpressionOperators.Xor:
                        return "|";
                    case ExpressionOperators.Not:
                        return "!";

                    case ExpressionOperators.OpenBracket:
                        return "(";
                    case ExpressionOperators.CloseBracket:
                        return ")";
                }
            }
            else
                if (this.Template == null)
                {
                    return string.Empty;
                }
                else if (Utilities.IsNumeric(this.Template.Type.ToLower()))
                {
                    return "0";
                }
                else if (Utilities.IsBoolean(this.Template.Type.ToLower()))
                {
                    return "False";
                }
                else if (Utilities.IsDateTime(this.Template.Type.ToLower()))
                {
                    return DateTime.Now.ToShortDateString();
                }
                else if (Utilities.IsTime(this.Template.Type.ToLower()))
                {
                    return DateTime.Now.TimeOfDay.ToString();
                }
                else if (Utilities.IsString(this.Template.Type.ToLower()))
                {
                    return string.Empty;
                }
            return string.Empty;
        }

        public string DesigntimeValue { get { return GetPropertyAsString("DesigntimeValue"); } set { this.SetProperty("DesigntimeValue", value); } }

        public string Tooltip { get { return GetPropertyAsString("Tooltip"); } set { SetProperty("Tooltip", value); } }
    }

}
