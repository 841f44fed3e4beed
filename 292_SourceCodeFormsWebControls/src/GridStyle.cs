/*
 * Copies the DisplayCell style entries into a CssStyleCollection, replacing whatever it held; keys
 * that are HtmlTextWriterStyle values go through the enum indexer, and all other keys are cast to
 * string.
 */
namespace SourceCode.Forms.Web.Controls
{
  using System;
  using System.Collections.Generic;
  using System.Web;
  using System.Web.SessionState;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.Script.Serialization;



  public partial class GridStyle
  {
    public void populateDisplayCell(CssStyleCollection collectionToPopulate)
    {
      // When DisplayCell is null, the target collection is left as it was and is not cleared.
      if (DisplayCell != null)
      {
        collectionToPopulate.Clear();

        foreach (KeyValuePair<object, string> keyValPair in DisplayCell)
        {
          if (keyValPair.Key is HtmlTextWriterStyle)
          {
            var key = (HtmlTextWriterStyle)keyValPair.Key;
            collectionToPopulate[key] = DisplayCell[keyValPair.Key];
          }
          else
          {
            var key = (string)keyValPair.Key;
            collectionToPopulate[key] = DisplayCell[keyValPair.Key];
          }
        }
      }
    }
  }
}
