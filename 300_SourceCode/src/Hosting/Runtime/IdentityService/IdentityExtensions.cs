/*
 * Helpers on ICachedIdentity that merge a property dictionary into the identity's own Properties
 * and write those properties out as XML. Identity's cloning calls the two merge methods one after
 * the other. Both merge methods store null values as empty strings.
 */
namespace SourceCode.Hosting.Runtime.IdentityService
{
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Xml;
  using SourceCode.Hosting.Server.Interfaces;

  public static class IdentityExtensions
  {
    public static void IntersectProperties(this ICachedIdentity identity, IDictionary<string, object> result)
    {
      // Every key of result ends up in the identity: keys it already had take result's value, and
      // keys it lacked are added with an empty string. Keys found only in the identity are left
      // alone.
      foreach (KeyValuePair<string, object> kvPair in result)
      {
        if (identity.Properties.ContainsKey(kvPair.Key))
        {
          identity.Properties[kvPair.Key] = kvPair.Value == null ? string.Empty : kvPair.Value;
        }
        else
        {
          identity.Properties[kvPair.Key] = string.Empty;
        }
      }
    }

    public static void CopyProperties(this ICachedIdentity identity, IDictionary<string, object> properties)
    {
      // Only keys already present are touched, and only when the stored object is a different
      // reference. ToList enumerates a snapshot, so writes into identity.Properties cannot disturb
      // the loop even when both dictionaries are the same object.
      foreach (var kvPair in properties.ToList())
      {
        if (identity.Properties.ContainsKey(kvPair.Key) && identity.Properties[kvPair.Key] != kvPair.Value)
        {
          identity.Properties[kvPair.Key] = kvPair.Value == null ? string.Empty : kvPair.Value;
        }
      }
    }

    public static bool GetPropertiesAsXml(this ICachedIdentity identity, out string value)
    {
      // With no properties the method returns false and value stays null. Otherwise value holds
      // the XML even when the method returns false. The result is true only if at least one value
      // has a non-empty string form; for example, {A: null, B: ""} writes two items and returns
      // false.
      value = null;
      if (identity.Properties.Count == 0)
      {
        return false;
      }

      bool emptystring = true;
      System.Text.StringBuilder provider = new System.Text.StringBuilder();
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.OmitXmlDeclaration = true;
      settings.Encoding = System.Text.Encoding.UTF8;
      using (XmlWriter writer = XmlWriter.Create(provider, settings))
      {
        writer.WriteStartElement("properties", "http://schemas.k2.com/identity/customProperties.xsd");
        foreach (KeyValuePair<string, object> dei in identity.Properties)
        {
          // Entries with a null or empty key are left out of the XML.
          if (string.IsNullOrEmpty(dei.Key))
          {
            continue;
          }

          writer.WriteStartElement("item");
          writer.WriteAttributeString("name", dei.Key);
          // A null value is written as a fixed marker string so it can be told apart from an empty
          // string.
          writer.WriteAttributeString("value", dei.Value != null ? dei.Value.ToString() : "_scnull_");
          writer.WriteEndElement();

          if (dei.Value != null && !string.IsNullOrEmpty(dei.Value.ToString()))
          {
            emptystring = false;
          }
        }

        writer.WriteEndElement();
      }

      value = provider.Length == 0 ? null : provider.ToString();
      return !emptystring;
    }
  }
}
