/*
 * Wraps SmartObjectDefinition behind ISmartObjectDefinition. Methods reads from an empty
 * definition built in the constructor, while Create parses XML into a fresh definition that the
 * wrapper does not keep.
 */
namespace SourceCode.WebDesigner.ServerProvider
{
  using SmartObjects.Authoring;

  public class SmartObjectDefinitionWrapper : ISmartObjectDefinition
  {
    private readonly SmartObjectDefinition _smartObjectDefinition;

    public SmartObjectDefinitionWrapper()
    {
      if (_smartObjectDefinition == null)
      {
        this._smartObjectDefinition = new SmartObjectDefinition();
      }
    }

    public SmartMethodDefinitionCollection Methods
    {
      get
      {
        return _smartObjectDefinition.Methods;
      }
    }

    public SmartObjectDefinition Create(string XmlString)
    {
      return SmartObjectDefinition.Create(XmlString);
    }
  }
}
