/*
 * Builds a SmartObjectDefinition from an XML string and exposes a collection of method
 * definitions.
 */
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.WebDesigner.ServerProvider
{
    public interface ISmartObjectDefinition
    {
        SmartObjectDefinition Create(string XmlString);
        SmartMethodDefinitionCollection Methods { get; }
    }
}
