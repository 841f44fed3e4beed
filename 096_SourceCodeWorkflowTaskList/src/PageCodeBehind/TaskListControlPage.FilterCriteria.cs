/*
 * Turns a saved, named filter into worklist query criteria and sets the paging window on the same
 * criteria object. ApplyFilter walks the entries of the filter field and picks the first one whose
 * name matches or, when asked, that is flagged as default. For each of that entry's criterion
 * items it adds one or two AddFilterField rows to CurrentConfiguration.Criteria. Date criteria
 * (Type 3) become pairs of bound rows, built from preset range names or from a comparison, using
 * the Resolver helpers; other criteria pass through with their own comparison. When nothing
 * matches, a fixed set of four rows is added instead. ApplyFilter resets Count to -1, so
 * ApplyPaging, which sets Count and StartIndex, must be called after it for its values to hold.
 */
using System;
using System.Web;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.DirectoryServices;
using System.Data;
using System.Data.SqlClient;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security;

using System.Security.Principal;
using System.Configuration;
using System.Runtime;
using System.Reflection.Emit;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;

using SOMO=SourceCode.SmartObjects.Client;

using System.Web.Configuration;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;
using SourceCode.Workflow.TaskList.K2Factory;
using Resolver = SourceCode.Workflow.TaskList.Configuration.Resolver;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class TaskListControlPage : CompositeControl, ICallbackEventHandler, IPostBackEventHandler, IDisposable
    {
        /// <summary>
        /// Builds the criteria rows for SelectedFilter directly on CurrentConfiguration.Criteria
        /// and returns nothing. It only calls AddFilterField and never clears Criteria, so rows
        /// added earlier stay. When UseDefault is true, an item flagged DefaultFilter also
        /// qualifies even if its name differs from SelectedFilter.
        /// </summary>
        private void ApplyFilter(string SelectedFilter, bool UseDefault)
        {
            // Stays false when filter is null or no item qualifies; it decides whether the
            // fallback rows at the end are added.
            bool SelectedFilterMatched = false;
            // Reset on every call. ApplyPaging overwrites it with a page-based count, so calling
            // ApplyPaging before this method would lose that value.
            CurrentConfiguration.Criteria.Count = -1;
            CurrentConfiguration.Criteria.Platform = "ASP";

            // A null filter skips the search and goes straight to the fallback rows.
            if (filter != null)
            {
                foreach (SerializableFilterItem item in filter.Filter)
                {
                    // Items are checked in list order and the loop stops at the first hit. So with
                    // UseDefault true, a default item listed earlier wins over a later item whose
                    // name equals SelectedFilter. The name test uses string ==, which is ordinal
                    // and case-sensitive.
                    if (item.FilterName == SelectedFilter || (UseDefault && item.DefaultFilter))
                    {
                        // Set before any rows are added. A matched item with no criterion items
                        // therefore adds no rows and still suppresses the fallback.
                        SelectedFilterMatched = true;

                        // Only the first criterion item of the matched filter gets a forced
                        // logical operator.
                        bool firstRow = true;
                        foreach (SerializableFilterCriteriaItem filteritem in item.FilterCriteria.CriteriaItem)
                        {
                            WCLogical Logical;

                            // The first item's own Logical value is ignored and AndBracket is used
                            // instead, so a filter whose first item says Or still starts with
                            // AndBracket.
                            if (firstRow)
                            {
                                Logical = WCLogical.AndBracket;
                            }
                            else
                            {
                                // Later items have their stored logical text mapped to a WCLogical
                                // by the resolver.
                                Logical = Resolver.Resolver.ResolveLogical(filteritem.Logical);
                            }

                            // Type 3 items get date handling. FieldValue is either a preset range
                            // name handled by the named cases below, or, for any other text, a
                            // value read according to Compare in the manual-entry block.
                            if (filteritem.Type == 3)
                            {
                                // Holds the preset name here; the default branch later reuses this
                                // same variable for the Compare text.
                                string Value = filteritem.FieldValue.ToString();

                                switch (Value)
                                {
                                    // Each preset adds two rows on the same field, both with the
                                    // same Logical. The lower bound uses Greater And Equal and the
                                    // upper bound uses Smaller And Equal. Both bounds come from
                                    // DateTypes markers, not from FieldValue.
                                    case "Today":
                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginToday));

                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndToday));
                                        break;

                                    // Same two-row pattern, with both bounds taken from the
                                    // yesterday markers.
                                    case "Yesterday":
                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginYesterday));

                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndYesterday));

                                        break;

                                    // Bounds are the begin and end markers of the current week.
                                    case "This Week":
                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginThisWeek));

                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndThisWeek));
                                        break;

                                    // Bounds are the begin and end markers of the previous week.
                                    case "Last Week":
                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginLastWeek));

                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndLastWeek));
                                        break;

                                    // Bounds are the begin and end markers of the current month.
                                    case "This Month":
                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginThisMonth));

                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndThisMonth));
                                        break;

                                    // Bounds are the begin and end markers of the previous month.
                                    case "Last Month":
                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginLastMonth));

                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndLastMonth));
                                        break;

                                    // Rolling-day presets compute their lower bound here.
                                    // DateTime.Today.AddDays(-120) is midnight 120 days back;
                                    // ToShortDateString turns it into text using the current
                                    // culture's short date pattern, and it is resolved with
                                    // SmallestForDate. The upper bound is the EndYesterday marker,
                                    // not EndToday as in the Today case.
                                    case "Last 120 Days":
                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", DateTime.Today.AddDays(-120).ToShortDateString()));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndYesterday));
                                        break;

                                    // Like Last 120 Days but 30 days back. For example, on day 100
                                    // of a year the lower bound text is day 70, and the upper
                                    // bound is still EndYesterday.
                                    case "Last 30 Days":
                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", DateTime.Today.AddDays(-30).ToShortDateString()));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndYesterday));
                                        break;

                                    // Same rolling pattern with a 60-day offset.
                                    case "Last 60 Days":
                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", DateTime.Today.AddDays(-60).ToShortDateString()));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndYesterday));
                                        break;

                                    // Same rolling pattern with a 7-day offset; on day 10 of a
                                    // year the lower bound text is day 3.
                                    case "Last 7 Days":
                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", DateTime.Today.AddDays(-7).ToShortDateString()));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndYesterday));
                                        break;

                                    // Same rolling pattern with a 90-day offset.
                                    case "Last 90 Days":
                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", DateTime.Today.AddDays(-90).ToShortDateString()));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndYesterday));
                                        break;

                                    // Bounds are the begin and end markers of the previous year.
                                    case "Last Year":
                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginLastYear));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndLastYear));
                                        break;

                                    // Bounds are the begin and end markers of the current year.
                                    case "This Year":
                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginThisYear));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndThisYear));
                                        break;
                                    // Two-period presets combine markers: the lower bound is the
                                    // start of the earlier period and the upper bound is the end
                                    // of the current one. Here that is BeginLastYear to
                                    // EndThisYear.
                                    case "Previous and Current Year":
                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginLastYear));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndThisYear));
                                        break;

                                    // From BeginLastWeek to EndThisWeek.
                                    case "Previous and Current Week":
                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginLastWeek));

                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndThisWeek));
                                        break;

                                    // From BeginLastMonth to EndThisMonth.
                                    case "Previous and Current Month":
                                        CurrentConfiguration.Criteria.AddFilterField(Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginLastMonth));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndThisMonth));
                                        break;

                                    // From BeginYesterday to EndToday.
                                    case "Today and Yesterday":
                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "GreaterOrEqual", Resolver.DateTypes.BeginYesterday));

                                        CurrentConfiguration.Criteria.AddFilterField(
                                            Logical,
                                            Resolver.Resolver.ResolveField(filteritem.Field),
                                            Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                            Resolver.Resolver.ResolveValue(filteritem.Field, "LessOrEqual", Resolver.DateTypes.EndToday));
                                        break;

                                    #region Manual entries
                                    // Any FieldValue that is not a preset name falls here. The
                                    // comparison text in Compare now picks the row shape, and
                                    // FieldValue itself is the value passed to the resolver.
                                    default:
                                        Value = filteritem.Compare;
                                        switch (Value)
                                        {
                                            // Equals becomes a range on one value. The field must
                                            // be at least the SmallestForDate form and at most the
                                            // BiggestForDate form of FieldValue, both rows
                                            // carrying Logical.
                                            case "Equals":
                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    Logical,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", filteritem.FieldValue));

                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    Logical,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "BiggestForDate", filteritem.FieldValue));
                                                break;

                                            // Not Equal is the opposite of Equals: the field must
                                            // lie below the smallest form or above the biggest
                                            // form.
                                            case "Not Equal":

                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    Logical,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", filteritem.FieldValue));

                                                // This row always uses Or, whatever Logical is, so
                                                // the pair reads: field < smallest form Or field >
                                                // biggest form. Only the first row carries the
                                                // item's Logical.
                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    WCLogical.Or,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "BiggestForDate", filteritem.FieldValue));

                                                break;

                                            // A strict Greater compares against the BiggestForDate
                                            // form, so the field must exceed the top end resolved
                                            // for FieldValue.
                                            case "Greater":
                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    Logical,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "BiggestForDate", filteritem.FieldValue));
                                                break;

                                            // Greater And Equal pairs with the SmallestForDate
                                            // form, so the field must be at or above the bottom
                                            // end resolved for FieldValue.
                                            case "Greater And Equal":
                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    Logical,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", filteritem.FieldValue));
                                                break;

                                            // A strict Smaller compares against the
                                            // SmallestForDate form, so the field must be below the
                                            // bottom end.
                                            case "Smaller":
                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    Logical,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", filteritem.FieldValue));
                                                break;

                                            // Smaller And Equal pairs with the BiggestForDate
                                            // form, so the field must be at or below the top end.
                                            case "Smaller And Equal":
                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    Logical,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "BiggestForDate", filteritem.FieldValue));
                                                break;

                                            // Between expects FieldValue text of the form
                                            // low^high. The part before the first '^' becomes the
                                            // lower bound, resolved with SmallestForDate.
                                            case "Between":
                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    Logical,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Greater And Equal"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "SmallestForDate", filteritem.FieldValue.ToString().Split(new char[] { '^' })[0]));

                                                // The part after the first '^' becomes the upper
                                                // bound, resolved with BiggestForDate; any further
                                                // '^' parts are ignored. With no '^' in the text,
                                                // Split returns one element and index 1 throws
                                                // IndexOutOfRangeException.
                                                CurrentConfiguration.Criteria.AddFilterField(
                                                    Logical,
                                                    Resolver.Resolver.ResolveField(filteritem.Field),
                                                    Resolver.Resolver.ResolveCompare(filteritem.Field, "Smaller And Equal"),
                                                    Resolver.Resolver.ResolveValue(filteritem.Field, "BiggestForDate", filteritem.FieldValue.ToString().Split(new char[] { '^' })[1]));
                                                break;

                                            // An unrecognised Compare adds no rows. firstRow is
                                            // still cleared afterwards, so the next item uses its
                                            // own Logical rather than AndBracket.
                                            default:
                                                break;
                                        }
                                        break;
                                    #endregion Manual entries
                                }
                            }
                            else
                            {
                                // Items that are not Type 3 skip date handling and use their own
                                // Compare directly, rather than the fixed comparison names used in
                                // the date cases.
                                if (Resolver.Resolver.CheckSubField(filteritem.Field))
                                {
                                    // For sub-field items, the AddFilterField overload with an
                                    // extra string argument is used. FieldValue's text goes in
                                    // that string slot and a boxed 0 goes in the value slot.
                                    CurrentConfiguration.Criteria.AddFilterField(Logical,
                                        Resolver.Resolver.ResolveField(filteritem.Field),
                                        filteritem.FieldValue.ToString(),
                                        Resolver.Resolver.ResolveCompare(filteritem.Field, filteritem.Compare),
                                        (object)0);
                                }
                                else
                                {
                                    // Plain fields resolve the value with the item's own Compare
                                    // text, so the comparison and the value come from the same
                                    // setting.
                                    CurrentConfiguration.Criteria.AddFilterField(Logical,
                                        Resolver.Resolver.ResolveField(filteritem.Field),
                                        Resolver.Resolver.ResolveCompare(filteritem.Field, filteritem.Compare),
                                        Resolver.Resolver.ResolveValue(filteritem.Field, filteritem.Compare, filteritem.FieldValue));
                                }
                            }

                            // Cleared after every item, including ones that added no rows, so only
                            // the very first item is forced to AndBracket.
                            firstRow = false;
                        }

                        // Stops scanning after the first qualifying item; later matching or
                        // default items are never applied.
                        break;
                    }
                }
            }

            // Runs when filter is null, when no item matched by name, and when UseDefault found no
            // default. An empty matched item does not reach here.
            if (!SelectedFilterMatched)
            {
                // The fallback adds four fixed rows: two on WCField.None with values 0 and 1, and
                // two on WorklistItemOwner with the text of WCWorklistItemOwner.Me and value 0.
                CurrentConfiguration.Criteria.AddFilterField(WCLogical.AndBracket, WCField.None, WCCompare.Equal, 0);

                CurrentConfiguration.Criteria.AddFilterField(WCLogical.Or, WCField.None, WCCompare.Equal, 1);

                // The owner rows use the overload with an extra string argument, here
                // WCWorklistItemOwner.Me.ToString(), followed by the comparison and a value of 0.
                CurrentConfiguration.Criteria.AddFilterField(WCLogical.And, WCField.WorklistItemOwner, WCWorklistItemOwner.Me.ToString(), WCCompare.Equal, 0);

                CurrentConfiguration.Criteria.AddFilterField(WCLogical.Or, WCField.WorklistItemOwner, WCWorklistItemOwner.Me.ToString(), WCCompare.Equal, 0);
            }
        }

        /// <summary>
        /// Sets the query window from the current start row and the page size. It must run after
        /// ApplyFilter, which resets Count to -1.
        /// </summary>
        private void ApplyPaging()
        {
            // Treats _startRow as one-based and StartIndex as zero-based: _startRow 1 gives
            // StartIndex 0, and _startRow 21 gives 20.
            CurrentConfiguration.Criteria.StartIndex = (this._startRow - 1);
            // Requests one row more than a page holds; with ItemsPerPage 20, Count becomes 21.
            CurrentConfiguration.Criteria.Count = CurrentConfiguration.ItemsPerPage + 1;
        }

        private void RenderErrorArea(HtmlTextWriter writer)
        {
        }

    }
}
