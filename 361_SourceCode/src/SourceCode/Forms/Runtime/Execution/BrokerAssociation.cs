/*
 * Holds one association definition read from a JSON object: the context and control it belongs to,
 * the objects, methods and properties used to look up and display associated values, and join
 * properties for related items. The JSON constructor hands the reader to ReadJson, while the
 * parameterless constructor leaves every string null and IsComposite false.
 */
using System;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerAssociation
  {
    internal string ContextType { get; set; }
    internal string ContextID { get; set; }
    internal string AssociationSO { get; set; }
    internal string OriginalProperty { get; set; }
    internal string AssociationMethod { get; set; }
    internal string ValueProperty { get; set; }
    internal string DisplaySO { get; set; }
    internal string AssociatedJoinProperty { get; set; }
    internal string DisplayMethod { get; set; }
    internal string DisplayJoinProperty { get; set; }
    internal string SourceControlID { get; set; }
    internal bool IsComposite { get; set; }
    internal string DisplayTemplate { get; set; }
    internal string ControlID { get; set; }
    internal string OriginalContextID { get; set; }
    internal string OriginalContextType { get; set; }

    //related items
    internal string ParentJoinProperty { get; set; }
    internal string ChildJoinProperty { get; set; }
    internal string ParentControlID { get; set; }
    internal string ControlDisplayTemplate { get; set; }

    internal BrokerAssociation()
    {
    }

    internal BrokerAssociation(JsonReader reader)
    {
      ReadJson(reader);
    }

    /// <summary>
    /// Expects the reader at the start of an object and leaves it just past the matching end. Names
    /// are upper-cased with the invariant culture before matching, so contextId, ContextID and
    /// CONTEXTID all fill ContextID, and a repeated name overwrites the earlier value.
    /// </summary>
    protected void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));

      reader.ReadStartObject();
      // Each pass reads one name and its string value; an empty object leaves every property
      // untouched.
      while (reader.JsonType != JsonReaderTypes.EndObject)
      {
        string name = reader.ReadName();
        switch (name.ToUpperInvariant())
        {
          case "CONTEXTTYPE":
            this.ContextType = reader.ReadString();
            break;
          case "CONTEXTID":
            this.ContextID = reader.ReadString();
            break;
          case "ASSOCIATIONSO":
            this.AssociationSO = reader.ReadString();
            break;
          case "ORIGINALPROPERTY":
            this.OriginalProperty = reader.ReadString();
            break;
          case "ASSOCIATIONMETHOD":
            this.AssociationMethod = reader.ReadString();
            break;
          case "VALUEPROPERTY":
            this.ValueProperty = reader.ReadString();
            break;
          case "DISPLAYSO":
            this.DisplaySO = reader.ReadString();
            break;
          case "ASSOCIATEDJOINPROPERTY":
            this.AssociatedJoinProperty = reader.ReadString();
            break;
          case "DISPLAYMETHOD":
            this.DisplayMethod = reader.ReadString();
            break;
          case "DISPLAYJOINPROPERTY":
            this.DisplayJoinProperty = reader.ReadString();
            break;
          case "SOURCECONTROLID":
            this.SourceControlID = reader.ReadString();
            break;
          case "ISCOMPOSITE":
            // Only a case-insensitive match of true sets the flag: "True" gives true, while "1" or
            // "yes" give false.
            this.IsComposite = string.Equals("true", reader.ReadString(), StringComparison.OrdinalIgnoreCase);
            break;
          case "DISPLAYTEMPLATE":
            this.DisplayTemplate = reader.ReadString();
            break;
          case "CONTROLID":
            this.ControlID = reader.ReadString();
            break;
          case "ORIGINALCONTEXTID":
            this.OriginalContextID = reader.ReadString();
            break;
          case "ORIGINALCONTEXTTYPE":
            this.OriginalContextType = reader.ReadString();
            break;
          case "PARENTCONTROL":
            this.OriginalContextType = reader.ReadString();
            break;
          case "PARENTJOINPROPERTY":
          this.ParentJoinProperty = reader.ReadString();
            break;
          case "CHILDJOINPROPERTY":
            this.ChildJoinProperty = reader.ReadString();
            break;
          case "PARENTCONTROLID":
            this.ParentControlID = reader.ReadString();
            break;
          case "CONTROLDISPLAYTEMPLATE":
            this.ControlDisplayTemplate = reader.ReadString();
            break;
          // Any name not listed aborts the whole read with NotSupportedException naming this type
          // and the property; unknown data is never skipped.
          default:
            throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", (object) this.GetType().FullName, (object) name));
        }
      }
      reader.ReadEndObject();
    }

    /// <summary>
    /// Every property is a string or a bool, so the member-wise copy can be changed without
    /// affecting this instance.
    /// </summary>
    internal BrokerAssociation Clone()
    {
      return this.MemberwiseClone() as BrokerAssociation;
    }
  }
}
