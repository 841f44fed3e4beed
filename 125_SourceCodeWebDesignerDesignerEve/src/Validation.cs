/*
 * Checks a property value against rules read from the property's XML definition and returns any
 * error messages as one string. An optional regex can apply to each splitter-separated item of
 * every Text element, or to the whole first Text element, and an optional Required flag rejects an
 * empty value. An empty result means the value passed.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory
{
  public class Validation
  {
    public Validation(XElement el, string valueToValidate, string requiredFieldMessge)
    {
      validateProperties(el, valueToValidate, requiredFieldMessge);
    }

    public Validation()
    { }
    public string validateProperties(XElement el, string valueToValidate, string requiredFieldMessage)
    {

      StringBuilder sb = new StringBuilder();

      if (MainApplication.SelectSingleNode(el, "/Property/Validation") != null)
      {
        Regex rgx = new Regex(MainApplication.SelectSingleNode(el, "/Property/Validation/RegEx").Value);
        if (MainApplication.SelectSingleNode(el, "/Property/Splitter") != null)
        {
          // Convert.ToChar throws unless the Splitter value is exactly one character.
          char splitter = Convert.ToChar(MainApplication.SelectSingleNode(el, "/Property/Splitter").Value);
          bool boolfalse = false;

          foreach (var e in XDocument.Parse(valueToValidate).Element("Expression").Elements("Text"))
          {
            string[] items = e.Value.Split(splitter);
            for (int i = 0; i < items.Count(); i++)
            {
              // Whitespace-only items are skipped. The regex is not anchored unless the pattern
              // is, so "a1" matches \d. With splitter ',' and pattern ^\d+$, "12, ,ab" fails on
              // "ab".
              if (!rgx.Match(items[i]).Success && items[i].Trim() != string.Empty)
              {
                sb.Append(MainApplication.SelectSingleNode(el, "/Property/Validation/Message").Value + Environment.NewLine);
                boolfalse = true;
                break;
              }
            }
            // Stops at the first failing item so the message is added at most once.
            if (boolfalse)
            {
              break;
            }
          }


        }
        else
        {
          //just validate everything
          if (!rgx.Match(XDocument.Parse(valueToValidate).Element("Expression").Element("Text").Value).Success)
          {
            sb.Append(MainApplication.SelectSingleNode(el, "/Property/Validation/Message").Value + Environment.NewLine);
          }
        }
      }

      if (MainApplication.SelectSingleNode(el, "/Property/Required") != null)
      {
        string val = string.Empty;
        try
        {
          // Value joins the text of all descendants. Input that is not XML falls back to the raw
          // string.
          val = XDocument.Parse(valueToValidate).Element("Expression").Value;
        }
        catch
        {
          val = valueToValidate;
        }

        // Only the exact text "true" makes the field required.
        if (val == string.Empty && MainApplication.SelectSingleNode(el, "/Property/Required").Value == "true")
        {
          sb.Append(requiredFieldMessage + Environment.NewLine);
        }
      }
      // Each message ends with a newline.
      return sb.ToString();
    }
  }
}
