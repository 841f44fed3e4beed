/*
 * Adds service elements to a MetaData object at most once per name, storing the value as parsed
 * XML or escaped text depending on its form. Copy moves the display name, description and each
 * service key of a Metadata object across through that same method, so the same formatting and
 * first-name-wins rule apply.
 */
namespace SourceCode.SmartObjects.Runtime.Extensions
{
  using System;
  using System.Xml.Linq;
  using Client;
  using ServiceBrokerStore.Model;

  public static class MetaDataExtensions
  {
    public static void AddServiceElementWithValueFormat(this MetaData metadata, string name, string value)
    {
      if (metadata == null)
      {
        throw new ArgumentNullException(nameof(metadata));
      }

      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentException(nameof(name));
      }

      // An element whose name is already present is left as it is, so when keys repeat the first
      // value added for a name is kept.
      if (metadata.ServiceElements.GetIndexByName(name) != -1)
      {
        return;
      }

      if (string.IsNullOrEmpty(value))
      {
        metadata.AddServiceElement(name, string.Empty);
        return;
      }

      // Values that begin with "<object" are parsed as XML and stored in re-serialized form, and
      // XElement.Parse throws on malformed input. All other text goes through XText, whose
      // ToString escapes XML special characters, so "a<b" is stored as "a&lt;b".
      if (value.StartsWith("<object", StringComparison.Ordinal))
      {
        var xml = XElement.Parse(value);

        metadata.AddServiceElement(name, xml.ToString(SaveOptions.None));
        return;
      }

      var xtext = new XText(value);

      metadata.AddServiceElement(name, xtext.ToString());
    }

    public static void Copy(this MetaData value, Metadata metadata)
    {
      if (value == null)
      {
        throw new ArgumentNullException(nameof(value));
      }

      if (metadata == null)
      {
        throw new ArgumentNullException(nameof(metadata));
      }

      value.DisplayName = metadata.DisplayName;
      value.Description = metadata.Description;

      // A null ServiceKeyCollection becomes an empty sequence, so only the name and description
      // are copied.
      foreach (var item in metadata.ServiceKeyCollection.EmptyIfNull())
      {
        value.AddServiceElementWithValueFormat(item.Name, item.Value);
      }
    }
  }
}
