/*
 * Adds XML handling to a process data field: XmlValue parses the field's string value into an
 * XmlDocument once and caches it, and when the security provider asks for it, the method names
 * inside matching item references are replaced by encrypted text. WriteJson writes the field as
 * one name/value pair.
 */
using System;
using System.Xml;
using SourceCode.Forms.AppFramework;
using SourceCode.Json;
using SourceCode.Xml;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerProcessXmlField : BrokerProcessDataField
  { 
    private XmlDocument _xmlValue;
    private IRuntimeSecurityProvider _securityProvider;

    internal BrokerProcessXmlField()
    {
    }

    internal BrokerProcessXmlField(JsonReader reader) : base(reader)
    {
    }

    internal override void WriteJson(JsonWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException(nameof(writer));

      writer.WriteName(Name);
      // A field named ItemReferences, in any letter case, is written as the processed XML; any
      // other field writes its raw string value.
      if (string.Equals(Name, "ItemReferences", StringComparison.OrdinalIgnoreCase))
        writer.WriteValue(XmlValue.OuterXml);
      else writer.WriteValue(Value.Value);
    }

    /// <summary>
    /// Falls back to a new FormRuntime when none has been assigned.
    /// </summary>
    internal IRuntimeSecurityProvider SecurityProvider
    {
      get
      {
        if (_securityProvider == null)
          _securityProvider = new FormRuntime();
        return _securityProvider;
      }
      set { _securityProvider = value; }
    }

    internal XmlDocument XmlValue
    {
      get
      {
        if (_xmlValue == null)
        {
          // Parsed only on first access; once cached, later changes to Value are not seen here.
          _xmlValue = Value.Value.CreateXmlDocument(true);
        }

        if (SecurityProvider.ObfuscateMethodNames)
        {
          const string XPath = "itemReferences/itemReference[@type='SmartObjectItem']/settings/method";
          XmlNodeList list = _xmlValue.SelectNodes(XPath);
          if (list != null)
          {
            foreach (XmlNode methodNode in list)
            {
              XmlNode methodName = methodNode.SelectSingleNode("methodName");
              XmlNode objectName = methodNode.SelectSingleNode("objectName");
              if (methodName != null && objectName != null)
              {
                var so = objectName.InnerText;
                var method = methodName.InnerText;
                // The objectName and methodName texts are joined with a comma and encrypted, e.g.
                // object Orders and method Load become the encryption of "Orders,Load"; nodes
                // missing either child are left as they are.
                methodName.InnerText = MachineKeyUtility.Encrypt(so + "," + method, true, "SMOMethodExecAuth");
              }
            }
          }
        }

        return _xmlValue;
      }
    }
  }
}
