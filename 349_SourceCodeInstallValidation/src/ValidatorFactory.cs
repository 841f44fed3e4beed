/*
 * Converts between XML elements and validator objects with XmlSerializer. The element name chooses
 * the concrete type from a table of the IValidator implementations that reflection finds, keyed by
 * the class's short name. Serialize writes elements under that class name, so Deserialize can read
 * them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Install.Logging;
using SourceCode.Install.Reflection;

namespace SourceCode.Install.Validation
{
  public static class ValidatorFactory
  {
    private static Dictionary<string, Type> _allValidatorTypes;

    /// <summary>
    /// Gets the allvalidatortypes.
    /// </summary>
    /// <value>The allvalidatortypes.</value>
    public static Dictionary<string, Type> AllValidatorTypes
    {
      get
      {
        // Built once, on first access; later calls return the same dictionary.
        if (_allValidatorTypes == null)
				{
          _allValidatorTypes = new Dictionary<string, Type>();
          foreach (Type type in ReflectionHelper.GetAllTypes(typeof(IValidator)))
          {
            Log.Write(string.Format("Loaded validator: {0}", type.Name));
            // Keyed by short name only, so two validator classes with the same Name in different
            // namespaces make Add throw.
            _allValidatorTypes.Add(type.Name, type);
          }
        }

        return _allValidatorTypes;
      }
    }


    /// <summary>
    /// Deserializes the specified xml node.
    /// </summary>
    /// <param name="node">The xml node.</param>
    public static IValidator Deserialize(XmlNode node)
    {
      IValidator result;
      using (MemoryStream stream = new MemoryStream())
      {
        using (StreamWriter writer = new StreamWriter(stream))
        {
          writer.Write(node.OuterXml);
          writer.Flush();
          stream.Position = 0;

          // The element name must match a class name; for example, <DirectoryValidation> selects
          // DirectoryValidation. An unknown name throws KeyNotFoundException.
          XmlSerializer serializer = new XmlSerializer(AllValidatorTypes[node.Name]);
          result = serializer.Deserialize(stream) as IValidator;
        }
      }

      return result;
    }

    /// <summary>
    /// Serializes the specified validator.
    /// </summary>
    /// <param name="validator">The validator.</param>
    public static XmlNode Serialize(IValidator validator)
    {
			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			// Mapping an empty prefix to an empty namespace stops XmlSerializer from adding xsi
			// and xsd declarations to the root element.
			ns.Add("", "");
      XmlSerializer serializer = new XmlSerializer(validator.GetType());
      StringWriter writer = new StringWriter();
			serializer.Serialize(writer, validator, ns);

      XmlDocument doc = new XmlDocument();
      doc.LoadXml(writer.ToString());

      return doc.DocumentElement;
    }
  }
}
