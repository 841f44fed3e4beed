/*
 * Pairs an element name with its display name; the constructor sets both public fields.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.ProcessRights
{
  internal class Rights
  {
    public string el;
    public string displayName;

    public Rights(string element, string displayname)
    {
      displayName = displayname;
      el = element;
    }
  }
}
