/*
 * Collects XML process fields read from a JSON object or loaded from workflow client XmlFields,
 * and writes them back as one JSON object. LookupValue finds a field by name and returns either
 * its raw string value or the inner XML of a node chosen by XPath.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Json;
using SourceCode.Workflow.Client;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerProcessXmlFieldCollection : Collection<BrokerProcessXmlField>
  {
    internal BrokerProcessXmlFieldCollection()
    {
    }

    internal BrokerProcessXmlFieldCollection(IList<BrokerProcessXmlField> list)
      : base(list)
    {
    }

    internal BrokerProcessXmlFieldCollection(JsonReader reader)
    {
      ReadJson(reader);
    }

    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      reader.ReadStartObject();
      while (reader.JsonType != JsonReaderTypes.EndObject)
      {
        BrokerProcessXmlField field = new BrokerProcessXmlField(reader);
        Add(field);
      }
      reader.ReadEndObject();
    }

    internal BrokerProcessXmlFieldCollection Clone()
    {
      var list = new List<BrokerProcessXmlField>(Count);
      foreach (var field in this)
      {
        list.Add(field.Clone() as BrokerProcessXmlField);
      }
      return new BrokerProcessXmlFieldCollection(list);
    }

    internal string LookupValue(string name)
    {
      return LookupValue(name, null);
    }

    /// <summary>
    /// Returns the first match in collection order. With no XPath and a non-null Value the raw
    /// string comes back; otherwise the XPath runs against the field's XmlValue, and when it finds
    /// nothing the search moves on to later fields with the same name before returning null.
    /// </summary>
    internal string LookupValue(string name, string valueXpath)
    {
      foreach (var field in this)
      {
        // Names are compared with ==, so matching is case-sensitive.
        if (field.Name == name)
        {
          if (string.IsNullOrEmpty(valueXpath) && field.Value != null)
            return field.Value.Value;
          var node =  field.XmlValue.SelectSingleNode(valueXpath);
          if (node != null)
            return node.InnerXml;
        }
      }
      return null;
    }

    #region Workflow Client

    internal void LoadFromWorkflowClient(XmlFields xmlFields)
    {
      foreach (XmlField field in xmlFields)
      {
        BrokerProcessXmlField brokerField = new BrokerProcessXmlField();
        brokerField.Name = field.Name;
        // The workflow string is wrapped in a collection whose Value is that string and which
        // holds no items.
        brokerField.Value = new BrokerComplexItemCollection(field.Value);
        Add(brokerField);
      }
    }

    #endregion

    internal void WriteJson(JsonWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof (writer));

      // Each field writes its own name and value inside this one object.
      writer.WriteStartObject();
      foreach (BrokerProcessXmlField field in this)
      {
        field.WriteJson(writer);
      }
      writer.WriteEndObject();
    }
  }
}
