/*
 * Represents one metadata rule as a left field template, a comparison operator, and a right side
 * that is either a literal value or a second template. All of its state lives in the base class's
 * named properties through SetProperty and GetPropertyAs calls. A rule is built either empty from
 * an id or by parsing a Rule XML element. GetXml writes that same element layout back, so the
 * parsing constructor and GetXml must change together. Copy, IsValid and IsTheSameAs then clone,
 * check and compare rules built either way.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Browser;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
   public class ContextRule : Rule
   {

      /// <summary>
      /// Seeds each backing property with a starting value: the templates and plugin data start
      /// null, and Operator and Value start as empty strings. Copy relies on these defaults and
      /// then overwrites every property.
      /// </summary>
      public ContextRule(long id) : base()
      {
         Id = id;
         // Base defaults
         SetProperty("FieldTemplate", (string)null);
         SetProperty("FieldPluginData", (string)null);
         SetProperty("ValueTemplate", (string)null);
         SetProperty("ValuePluginData", (string)null);
         SetProperty("Operator", string.Empty);
         SetProperty("Value", string.Empty);
      }

      /// <summary>
      /// Parses a Rule element in the layout GetXml writes. It chains to the id constructor for the
      /// defaults and then overwrites Id. BoolOp, LeftField, LeftFieldName and FieldOperator are
      /// read with Single and must each appear exactly once, and so must RightField; otherwise
      /// InvalidOperationException is thrown.
      /// </summary>
      public ContextRule(XElement el) : this(0)
      {

         long ruleId = 0;

         // A missing ruleid attribute leaves the id at 0, while a non-numeric one makes long.Parse
         // throw.
         if (el.Attributes().Where(tmp => tmp.Name == "ruleid").Count() > 0)
         {
            ruleId = long.Parse(el.Attributes().Where(tmp => tmp.Name == "ruleid").Single().Value);
         }
         Id = ruleId;
         var bool_operator = el.Elements().Where(tmp => tmp.Name == "BoolOp").Single();

         PreceedingOperator = 0;

         if (!string.IsNullOrEmpty(bool_operator.Value))
         {
            // Maps the text to the codes GetBoolOp writes back: "And" gives 1, any other non-empty
            // text such as "Or" gives 2, and an empty BoolOp keeps 0.
            this.PreceedingOperator = bool_operator.Value == "And" ? 1 : 2;
         }

         // Field XML for ContextRuleTemplate to parse. The placeholders are filled by plain string
         // replacement, so each inserted value is HTML-encoded to keep the result well-formed.
         var xmlDef = "<Field><Name>{NAME}</Name><Title>{TITLE}</Title><Type>{TYPE}</Type><ExtraData>{EXTRA}</ExtraData>{LOOKUP}</Field>";

         // Set the left field up.
         var leftField = el.Elements().Where(tmp => tmp.Name == "LeftField").Single().Value.Split('~');
         // LeftField holds Type~ResolverClass~Name~Title~ExtraData. For "a~b~c~d~e" the type is a,
         // the resolver b, the title d and the extra data e, while the name comes from
         // LeftFieldName rather than part 2. Fewer than five parts throw IndexOutOfRangeException.
         var fieldName = el.Elements().Where(tmp => tmp.Name == "LeftFieldName").Single().Value;

         // Replace all the properties with the correct ones.
         xmlDef = xmlDef.Replace("{NAME}", HttpUtility.HtmlEncode(fieldName))
                        .Replace("{TITLE}", HttpUtility.HtmlEncode(leftField[3]))
                        .Replace("{TYPE}", HttpUtility.HtmlEncode(leftField[0]))
                        .Replace("{EXTRA}", HttpUtility.HtmlEncode(leftField[4]));



         string image;

         // GetXml writes FieldTemplate.Lookups under RightFieldLookup, so they are rebuilt here
         // inside the left field's XML. Without that element the placeholder is removed so the XML
         // still parses.
         if (el.Elements().Where(tmp => tmp.Name == "RightFieldLookup").Count() > 0)
         {
            StringBuilder lookup_Xml = new StringBuilder();

            lookup_Xml.Append("<Lookup>");

            foreach (var lookup_item in el.Elements().Where(tmp => tmp.Name == "RightFieldLookup").Single().Elements())
            {
               lookup_Xml.Append("<Item>");
               lookup_Xml.Append("<Value>" + HttpUtility.HtmlEncode(lookup_item.Elements().Where(tmp => tmp.Name == "Value").Single().Value) + "</Value>");
               lookup_Xml.Append("<Text>" + HttpUtility.HtmlEncode(lookup_item.Elements().Where(tmp => tmp.Name == "Text").Single().Value) + "</Text>");
               lookup_Xml.Append("</Item>");
            }

            lookup_Xml.Append("</Lookup>");

            xmlDef = xmlDef.Replace("{LOOKUP}", lookup_Xml.ToString());
         }
         else
         {
            xmlDef = xmlDef.Replace("{LOOKUP}", "");
         }

         // Check for image node
         if (el.Elements().Where(tmp => tmp.Name == "LeftFieldImage").Count() > 0)
         {
            image = el.Element("LeftFieldImage").Value;
         }
         else
         {
            image = string.Empty;
         }

         var newField = new ObjectModel.ContextRuleTemplate(leftField[1],
                                                  image,
                                                  xmlDef);
         FieldTemplate = newField;

         Operator = el.Elements().Where(tmp => tmp.Name == "FieldOperator").Single().Value;

         // If Right field is of type drop.
         if (el.Elements().Where(tmp => tmp.Name == "RightField").Single().Attributes().Where(tmp => tmp.Name == "type").Single().Value == "drop")
         {
            // A "drop" RightField carries a second template in the same tilde format as LeftField,
            // with no lookup part. For any other type, ValueTemplate stays null and the right side
            // is only the literal Value.
            xmlDef = "<Field><Name>{NAME}</Name><Title>{TITLE}</Title><Type>{TYPE}</Type><ExtraData>{EXTRA}</ExtraData></Field>";

            var rightField = el.Elements().Where(tmp => tmp.Name == "RightField").Single().Value.Split('~');
            var valueName = el.Elements().Where(tmp => tmp.Name == "RightFieldName").Single().Value;

            // Replace all the properties with the correct ones.
            xmlDef = xmlDef.Replace("{NAME}", HttpUtility.HtmlEncode(valueName))
                           .Replace("{TITLE}", HttpUtility.HtmlEncode(rightField[3]))
                           .Replace("{TYPE}", HttpUtility.HtmlEncode(rightField[0]))
                           .Replace("{EXTRA}", HttpUtility.HtmlEncode(rightField[4]));
            // Check for image node
            if (el.Elements().Where(tmp => tmp.Name == "RightFieldImage").Count() > 0)
            {
               image = el.Element("RightFieldImage").Value;
            }
            else
            {
               image = string.Empty;
            }
            var newValue = new ObjectModel.ContextRuleTemplate(rightField[1],
                                                           image,
                                                           xmlDef);
            ValueTemplate = newValue;
         }

         // Load the FieldPluginData ONLY if its there.
         if (el.Elements().Where(tmp => tmp.Name == "LeftFieldPluginData").Count() > 0)
         {
            // Keeps the first child element as XML text. Its ImageName child, which must occur
            // exactly once, replaces the image taken from LeftFieldImage.
            FieldPluginData = el.Elements().Where(tmp => tmp.Name == "LeftFieldPluginData").Single().Elements().First().ToString();
            if (FieldTemplate != null)
            {
               FieldTemplate.ImageName = XDocument.Parse(FieldPluginData).Root.Elements().Where(tmp => tmp.Name == "ImageName").Single().Value;
            }
         }
         else
         {
            // An empty string marks absent plugin data, and GetXml then leaves the element out.
            FieldPluginData = string.Empty;
         }

         if (el.Elements().Where(tmp => tmp.Name == "RightFieldPluginData").Count() > 0)
         {
            ValuePluginData = el.Elements().Where(tmp => tmp.Name == "RightFieldPluginData").Single().Elements().First().ToString();

            if (ValueTemplate != null)
            {
               ValueTemplate.ImageName = XDocument.Parse(ValuePluginData).Root.Elements().Where(tmp => tmp.Name == "ImageName").Single().Value;
            }
         }
         else
         {
            ValuePluginData = string.Empty;
         }
         // This is the raw RightField text even for a drop rule, where it is the tilde-joined
         // template string.
         Value = el.Elements().Where(tmp => tmp.Name == "RightField").Single().Value;
      }

      #region public properties

      public string Operator
      {
         get { return GetPropertyAsString("Operator"); }
         set { SetProperty("Operator", value); }
      }

      public string Value
      {
         get { return GetPropertyAsString("Value"); }
         set { SetProperty("Value", value); }
      }

      public string FieldPluginData
      {
         get { return GetPropertyAsString("FieldPluginData"); }
         set { SetProperty("FieldPluginData", value); }
      }

      public string ValuePluginData
      {
         get { return GetPropertyAsString("ValuePluginData"); }
         set { SetProperty("ValuePluginData", value); }
      }

      public ContextRuleTemplate FieldTemplate
      {
         get { return GetPropertyAsObject("FieldTemplate") as ContextRuleTemplate; }
         set { SetProperty("FieldTemplate", (object)value); }
      }

      public ContextRuleTemplate ValueTemplate
      {
         get { return GetPropertyAsObject("ValueTemplate") as ContextRuleTemplate; }
         set { SetProperty("ValueTemplate", (object)value); }
      }
      #endregion


      /// <summary>
      /// 1 writes And, 2 writes Or, and any other code writes an empty BoolOp, which the
      /// constructor reads back as 0.
      /// </summary>
      private string GetBoolOp()
      {
         switch (PreceedingOperator)
         {
            case 1:
               return "And";
            case 2:
               return "Or";
            default:
               return "";
         }
      }

      /// <summary>
      /// Names, template strings, lookups and the literal value go into CDATA sections. Image
      /// names, the operator and the plugin data are appended as they are; plugin data is XML text,
      /// so it becomes child elements.
      /// </summary>
      internal override string GetXml()
      {
         var sb = new StringBuilder();

         sb.Append("<Rule ruleid=\"" + Id + "\" type=\"metadata\">");
         sb.Append("<BoolOp>" + GetBoolOp() + "</BoolOp>");
         sb.Append("<LeftFieldName><![CDATA[" + (FieldTemplate != null ? FieldTemplate.Name : "") + "]]></LeftFieldName>");
         sb.Append("<LeftField><![CDATA[" + (FieldTemplate != null ? FieldTemplate.Type + "~" + FieldTemplate.ResolverClass + "~" + FieldTemplate.Name + "~" + FieldTemplate.Title + "~" + FieldTemplate.ExtraData : "") + "]]></LeftField>");
         sb.Append("<LeftFieldImage>" + (FieldTemplate != null ? FieldTemplate.ImageName : string.Empty) + "</LeftFieldImage>");
         sb.Append("<FieldOperator>" + GetOperator() + "</FieldOperator>");
         sb.Append("<RightFieldName><![CDATA[" + (ValueTemplate != null ? ValueTemplate.Name : "") + "]]></RightFieldName>");
         // The constructor tests this attribute: "drop" when a value template exists, so the
         // template is rebuilt on load; otherwise "value" with the literal Value as content.
         sb.Append("<RightField type=\"" + (ValueTemplate != null ? "drop" : "value") + "\"><![CDATA[" + (ValueTemplate != null ? ValueTemplate.Type + "~" + ValueTemplate.ResolverClass + "~" + ValueTemplate.Name + "~" + ValueTemplate.Title + "~" + ValueTemplate.ExtraData : Value) + "]]></RightField>");
         sb.Append("<RightFieldImage>" + (ValueTemplate != null ? ValueTemplate.ImageName : string.Empty) + "</RightFieldImage>");

         if (FieldTemplate != null)
         {
            if (FieldTemplate.Lookups.Count > 0)
            {
               // Add the Lookup
               sb.Append("<RightFieldLookup>");

               foreach (var item in FieldTemplate.Lookups)
               {
                  sb.Append("<Item><Value><![CDATA[" + item.Key + "]]></Value><Text><![CDATA[" + item.Value + "]]></Text></Item>");
               }

               sb.Append("</RightFieldLookup>");
            }
         }
         if (!string.IsNullOrEmpty(FieldPluginData))
         {
            sb.Append("<LeftFieldPluginData>" + FieldPluginData + "</LeftFieldPluginData>");
         }
         if (!string.IsNullOrEmpty(ValuePluginData))
         {
            sb.Append("<RightFieldPluginData>" + ValuePluginData + "</RightFieldPluginData>");
         }

         sb.Append("</Rule>");

         return sb.ToString();
      }

      private string GetOperator()
      {


         return Operator;
      }

      /// <summary>
      /// Creates the copy through the id constructor and then copies every property. With deepClone
      /// false both rules share the same template objects, so setting Title or ImageName on one
      /// shows in the other; with true each template is cloned.
      /// </summary>
      public override Rule Copy(bool deepClone)
      {
         var rule = new ContextRule(Id);

         rule.PreceedingOperator = PreceedingOperator;

         if (deepClone)
         {
            rule.FieldTemplate = (FieldTemplate != null) ? (FieldTemplate.Clone()) as ContextRuleTemplate : null;
            rule.ValueTemplate = (ValueTemplate != null) ? (ValueTemplate.Clone()) as ContextRuleTemplate : null;
         }
         else
         {
            rule.FieldTemplate = FieldTemplate;
            rule.ValueTemplate = ValueTemplate;
         }

         rule.FieldPluginData = FieldPluginData;
         rule.ValuePluginData = ValuePluginData;
         rule.Operator = Operator;
         rule.Value = Value;

         return rule;
      }

      /// <summary>
      /// Complete means a left field template, a non-empty operator, and either a value template or
      /// a non-empty literal value.
      /// </summary>
      public bool IsValid()
      {
         if (FieldTemplate == null)
            return false;
         if (string.IsNullOrEmpty(Operator))
            return false;
         if (ValueTemplate == null && string.IsNullOrEmpty(Value))
            return false;

         return true;
      }

      /// <summary>
      /// True only for another ContextRule with the same Id and PreceedingOperator, templates that
      /// match per ContextRuleTemplate.IsTheSameAs, and Operator and Value equal ignoring case
      /// under the current culture.
      /// </summary>
      internal override bool IsTheSameAs(Rule rule)
      {
         if (rule is ContextRule)
         {
            var r = rule as ContextRule;

            // A template present on one side and missing on the other is a difference. After these
            // checks both sides are null or both are set, so the null tests below only pass the
            // both-null case.
            if (FieldTemplate != null && r.FieldTemplate == null)
               return false;
            if (ValueTemplate != null && r.ValueTemplate == null)
               return false;
            if (FieldTemplate == null && r.FieldTemplate != null)
               return false;
            if (ValueTemplate == null && r.ValueTemplate != null)
               return false;

            if (Id == r.Id &&
               PreceedingOperator == r.PreceedingOperator)
            {
               if (FieldTemplate == null || r.FieldTemplate == null || FieldTemplate.IsTheSameAs(r.FieldTemplate))
               {
                  if (string.Compare(Operator, r.Operator, StringComparison.CurrentCultureIgnoreCase) == 0 &&
                     string.Compare(Value, r.Value, StringComparison.CurrentCultureIgnoreCase) == 0)
                  {
                     if (ValueTemplate == null || r.ValueTemplate == null || ValueTemplate.IsTheSameAs(r.ValueTemplate))
                     {
                        return true;
                     }
                  }
               }
            }

            return false;
         }
         else
            return false;
      }
   }
}
