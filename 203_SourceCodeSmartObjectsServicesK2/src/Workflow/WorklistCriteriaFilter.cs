/*
 * Builds worklist criteria filters for the workflow management API from instance IDs. The release
 * filter matches one worklist entry by process instance, activity instance, activity instance
 * destination, event and activity IDs. The task filter matches by process instance, activity
 * instance and destination name. Each ID filter names a qualified column and a named parameter
 * carrying the value as DbType.Int32, and the filters are added in a fixed order.
 */
using System.Data;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using Criteria = SourceCode.Workflow.Management.Criteria;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow
{
  internal class WorklistCriteriaFilter
  {
    /// <summary>
    /// All five IDs are compared with Comparison.Equals and passed through unchanged, so zero or
    /// negative IDs go into the parameters as given.
    /// </summary>
    internal static Criteria.WorklistCriteriaFilter BuildReleaseWorklistFilter(int procInstID, int actInstID, int actInstDestID, int eventID, int actId)
    {
      Criteria.WorklistCriteriaFilter wlFilter = new Criteria.WorklistCriteriaFilter();

      //From Process Instane
      RegularFilter procInstFilter = new RegularFilter();
      // The column is given with its query alias, and the value is sent as the @ProcInstID
      // parameter typed DbType.Int32, matching the int argument.
      procInstFilter.ColumnName = "[PI].ID";
      procInstFilter.Condition = RegularFilter.FilterCondition.AND;
      procInstFilter.Comparison = Comparison.Equals;
      procInstFilter.ParameterValue = procInstID;
      procInstFilter.ParameterName = "@ProcInstID";
      procInstFilter.TableName = "procInstId";
      procInstFilter.DbType = DbType.Int32;

      // Matches the activity instance. Unlike the process instance filter, it is marked
      // FilterCondition.None, as are the destination and event filters that follow.
      RegularFilter actInstFilter = new RegularFilter();
      actInstFilter.ColumnName = "[WLH].[ActInstID]";
      actInstFilter.Condition = RegularFilter.FilterCondition.None;
      actInstFilter.Comparison = Comparison.Equals;
      actInstFilter.ParameterName = "@ActInstID";
      actInstFilter.ParameterValue = actInstID;
      actInstFilter.TableName = "actInstId";
      actInstFilter.DbType = DbType.Int32;

      RegularFilter actInstDestFilter = new RegularFilter();
      actInstDestFilter.ColumnName = "[WLH].[ActInstDestID]";
      actInstDestFilter.Condition = RegularFilter.FilterCondition.None;
      actInstDestFilter.Comparison = Comparison.Equals;
      actInstDestFilter.ParameterName = "@ActInstDestID";
      actInstDestFilter.ParameterValue = actInstDestID;
      actInstDestFilter.TableName = "actInstDestId";
      actInstDestFilter.DbType = DbType.Int32;

      RegularFilter eventIDFilter = new RegularFilter();
      eventIDFilter.ColumnName = "[E].[ID]";
      eventIDFilter.Condition = RegularFilter.FilterCondition.None;
      eventIDFilter.Comparison = Comparison.Equals;
      eventIDFilter.ParameterName = "@EventID";
      eventIDFilter.ParameterValue = eventID;
      eventIDFilter.TableName = "eventId";
      eventIDFilter.DbType = DbType.Int32;

      // The activity filter is the second one marked FilterCondition.AND, alongside the process
      // instance filter.
      RegularFilter actIDFilter = new RegularFilter();
      actIDFilter.ColumnName = "[A].[ID]";
      actIDFilter.Condition = RegularFilter.FilterCondition.AND;
      actIDFilter.Comparison = Comparison.Equals;
      actIDFilter.ParameterName = "@ActID";
      actIDFilter.ParameterValue = actId;
      actIDFilter.TableName = "actId";
      actIDFilter.DbType = DbType.Int32;

      // The filters take effect only once added to wlFilter, and they are added in the same order
      // they were built.
      wlFilter.AddRegularFilter(procInstFilter);
      wlFilter.AddRegularFilter(actInstFilter);
      wlFilter.AddRegularFilter(actInstDestFilter);
      wlFilter.AddRegularFilter(eventIDFilter);
      wlFilter.AddRegularFilter(actIDFilter);

      return wlFilter;
    }

    /// <summary>
    /// Builds the first two filters exactly as in the release filter, then adds the destination
    /// match.
    /// </summary>
    internal static Criteria.WorklistCriteriaFilter BuildTaskWorklistFilter(int procInstID, int actInstID, string destination)
    {
      Criteria.WorklistCriteriaFilter wlFilter = new Criteria.WorklistCriteriaFilter();

      //From Process Instane
      RegularFilter procInstFilter = new RegularFilter();
      procInstFilter.ColumnName = "[PI].ID";
      procInstFilter.Condition = RegularFilter.FilterCondition.AND;
      procInstFilter.Comparison = Comparison.Equals;
      procInstFilter.ParameterValue = procInstID;
      procInstFilter.ParameterName = "@ProcInstID";
      procInstFilter.TableName = "procInstId";
      procInstFilter.DbType = DbType.Int32;

      RegularFilter actInstFilter = new RegularFilter();
      actInstFilter.ColumnName = "[WLH].[ActInstID]";
      actInstFilter.Condition = RegularFilter.FilterCondition.None;
      actInstFilter.Comparison = Comparison.Equals;
      actInstFilter.ParameterName = "@ActInstID";
      actInstFilter.ParameterValue = actInstID;
      actInstFilter.TableName = "actInstId";
      actInstFilter.DbType = DbType.Int32;

      wlFilter.AddRegularFilter(procInstFilter);
      wlFilter.AddRegularFilter(actInstFilter);

      // The destination uses the AddRegularFilter overload that takes a WorklistFields column,
      // comparison, value and condition instead of a built RegularFilter, so no parameter name or
      // DbType is set here. The destination is passed as given, including null.
      wlFilter.AddRegularFilter(WorklistFields.DestName, Comparison.Equals, destination, RegularFilter.FilterCondition.AND);

      return wlFilter;
    }
  }
}
