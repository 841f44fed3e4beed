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
  public class AggregationRow
  {

    /// <summary>
    /// SortDoAggregation orders rows by these members' numeric values: None, Count, Sum, Avg, Min,
    /// Max. Reordering the members changes the sort result.
    /// </summary>
    public enum AggregationTypes
    {
      None,
      Count,
      Sum,
      Avg,
      Min,
      Max
    }

    public AggregationTypes DoAggregation
    {
      get { return _aggregationOption; }
      set { _aggregationOption = value; }
    }
    private AggregationTypes _aggregationOption = AggregationTypes.None;

    public AggregationRow()
    {

    }

    public AggregationRow(AggregationTypes doAggregation)
    {
      this.DoAggregation = doAggregation;
    }
  }


  public class AggregationRowCollection : CollectionBase
  {

    public AggregationRowCollection()
    {

    }

    public AggregationRow this[int index]
    {
      get
      {
        return (AggregationRow)List[index];
      }
      set
      {
        List[index] = value;
      }
    }

    public int Add(AggregationRow value)
    {
      return List.Add(value);
    }

    public int IndexOf(AggregationRow value)
    {
      return List.IndexOf(value);
    }

    public void Insert(int index, AggregationRow value)
    {
      List.Insert(index, value);
    }

    /// <summary>
    /// This uses List.Remove, so a row that is not in the collection raises ArgumentException,
    /// unlike the other collections here.
    /// </summary>
    public void Remove(AggregationRow value)
    {
      List.Remove(value);
    }

    public bool Contains(AggregationRow value)
    {
      return List.Contains(value);
    }

    /// <summary>
    /// Sorts InnerList in place. ArrayList.Sort is unstable, so rows with the same aggregation type
    /// may change relative order.
    /// </summary>
    public void SortDoAggregation()
    {
      IComparer aggComp = new SortAggregation();
      InnerList.Sort(aggComp);
    }

    #region SortAggregation

    private class SortAggregation : IComparer
    {
      public int Compare(Object x, Object y)
      {
        // Any item that is not an AggregationRow throws InvalidCastException during the sort.
        AggregationRow ax = (AggregationRow)x;
        AggregationRow ay = (AggregationRow)y;

        return (ax.DoAggregation.CompareTo(ay.DoAggregation));
      }
    }

    #endregion
  }
}
