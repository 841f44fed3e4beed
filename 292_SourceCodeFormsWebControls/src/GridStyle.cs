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

  using Log = SourceCode.Forms.Utilities.Logging.Log;


  /// <summary>
  /// Keys must be either HtmlTextWriterStyle values or strings. Any other key type makes the
  /// populate methods throw InvalidCastException.
  /// </summary>
  public class GridStyle
  {
    public GridStyle()
    {
      HeadingCell =  new System.Collections.Generic.Dictionary<object, string>();
      DisplayCell = new System.Collections.Generic.Dictionary<object, string>();
      EditCell = new System.Collections.Generic.Dictionary<object, string>();
    }

    public System.Collections.Generic.Dictionary<object, string> HeadingCell { get; set; }
    public System.Collections.Generic.Dictionary<object, string> DisplayCell { get; set; }
    public System.Collections.Generic.Dictionary<object, string> EditCell { get; set; }

    /// <summary>
    /// The target is cleared first so styles from a previous cell do not carry over. If the map is
    /// null, the target is left untouched rather than cleared.
    /// </summary>
    public void populateDisplayCell(CssStyleCollection collectionToPopulate)
    {
      if (DisplayCell != null)
      {
        collectionToPopulate.Clear();

        foreach (KeyValuePair<object, string> keyValPair in DisplayCell)
        {
          if (keyValPair.Key is HtmlTextWriterStyle)
          {
            var key = (HtmlTextWriterStyle)keyValPair.Key;
            // Display and edit values are copied unchanged; only heading values are cleaned.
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

    public void populateEditCell(CssStyleCollection collectionToPopulate)
    {
      if (EditCell != null)
      {
        collectionToPopulate.Clear();

        foreach (KeyValuePair<object, string> keyValPair in EditCell)
        {
          if (keyValPair.Key is HtmlTextWriterStyle)
          {
            var key = (HtmlTextWriterStyle)keyValPair.Key;
            collectionToPopulate[key] = EditCell[keyValPair.Key];
          }
          else
          {
            var key = (string)keyValPair.Key;
            collectionToPopulate[key] = EditCell[keyValPair.Key];
          }
        }
      }
    }

    public void populateHeadingCell(CssStyleCollection collectionToPopulate)
    {
      if (HeadingCell != null)
      {
        // clearing collection as some style attributes are common to all columns
        collectionToPopulate.Clear();

        foreach (KeyValuePair<object, string> keyValPair in HeadingCell)
        {
            if (keyValPair.Key is HtmlTextWriterStyle)
            {
              var key = (HtmlTextWriterStyle)keyValPair.Key;
              // Semicolons are removed and the value is attribute-encoded. For example, "red;"
              // becomes "red" and "a;b" becomes "ab". A null value skips Replace.
              collectionToPopulate[key] = HttpUtility.HtmlAttributeEncode(HeadingCell[keyValPair.Key]?.Replace(";", string.Empty));
            }
            else
            {
              var key = (string)keyValPair.Key;
              collectionToPopulate[key] = HttpUtility.HtmlAttributeEncode(HeadingCell[keyValPair.Key]?.Replace(";", string.Empty));
            }

        }
      }
    }

  }
}
