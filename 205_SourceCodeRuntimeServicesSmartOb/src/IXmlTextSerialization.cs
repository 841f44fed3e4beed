/*
 * Contract for types that read themselves from XML text and write themselves back to it.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
  public interface IXmlTextSerialization
  {
    void ReadXml(XmlTextReader reader);

    string ToXml();

    void WriteXml(XmlTextWriter writer);
  }
}
