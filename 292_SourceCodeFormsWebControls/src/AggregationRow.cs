/*
 * Holds one AggregationTypes setting for a row, read and written through DoAggregation; the
 * parameterless constructor leaves it at its field default, and the other constructor sets it
 * through the property.
 */
namespace SourceCode.Forms.Web.Controls
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Web;
  using System.Web.SessionState;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.Script.Serialization;


  [ToolboxData("<{0}:AggregationRow runat=server></{0}:AggregationRow>")]
  public partial class AggregationRow
  {

    public AggregationTypes DoAggregation
    {
      get { return _aggregationOption; }
      set { _aggregationOption = value; }
    }

    public AggregationRow()
    {

    }

    public AggregationRow(AggregationTypes doAggregation)
    {
      this.DoAggregation = doAggregation;
    }
  }
}
