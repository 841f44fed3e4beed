/*
 * Fills a pair of integer IDs from the ActInstID and EvtInstID attributes of the current XML
 * element and skips any other attribute.
 */
using System;
using System.Xml;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
  public class Link
  {
    private const string CONST_ACTINSTID = "ActInstID";
    private const string CONST_EVENTINSTID = "EvtInstID";

    public int ActInstID { get; set; }
    public int EvtInstID { get; set; }

    internal void CreateLink(XmlReader reader)
    {
      reader.MoveToFirstAttribute();
      do
      {
        if (reader.HasAttributes)
        {
          switch (reader.Name)
          {
            case CONST_ACTINSTID:
              // Convert.ToInt32 throws on non-numeric or out-of-range text; a missing attribute
              // leaves the ID at 0.
              ActInstID = Convert.ToInt32(reader.Value);
              break;
            case CONST_EVENTINSTID:
              EvtInstID = Convert.ToInt32(reader.Value);
              break;
          }
        }
      } while (reader.MoveToNextAttribute());
    }
  }
}
