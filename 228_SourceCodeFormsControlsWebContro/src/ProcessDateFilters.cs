/*
 * Rewrites date criteria in place before they are turned into shared SQL filters. Equal and
 * NotEqual date filters are each replaced by two bound filters around a whole day. Other date
 * comparisons keep one filter but get a new value. That value comes from the relative start or end
 * date, or has an end-of-day suffix added. Non-date filters pass through untouched.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Service.Filter;
using System;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Class handles parsing different filters into SQL shared filters.
    /// </summary>
    class ProcessDateFilters
    {
        /// <summary>
        /// Mutates and returns the same collection instance, so callers holding the argument see
        /// the rewritten filters too.
        /// </summary>
        public static CriteriaFilterCollection Process(CriteriaFilterCollection filters)
        {
            for (int i = 0; i < filters.Count; i++)
            {
                CriteriaFilter filter = filters[i];

                //Range filters
                if (filter.ValueType == Service.Filter.ValueType.Date)
                {
                    if (filter.Comparison == CriteriaComparison.Equal || filter.Comparison == CriteriaComparison.NotEqual)
                    {
                        string dateFrom, dateTo;

                        //Handle relative dates
                        if (filter.DateType == "relative")
                        {
                            dateFrom = filter.StartDate;
                            // Relative filters take their range from StartDate and EndDate,
                            // ignoring Value; the end bound gets T23:59:59 so the whole last day
                            // is included, and a null EndDate gives just the suffix.
                            dateTo = filter.EndDate + "T23:59:59";
                        }
                        else
                        {
                            dateFrom = filter.Value;
                            dateTo = filter.Value + "T23:59:59";
                        }

                        //Create 2 new criteria filters
                        CriteriaFilter criteria1 = new CriteriaFilter();
                        CriteriaFilter criteria2 = new CriteriaFilter();
                        // Only Field, ValueType, Value, Logical and Comparison are set on the
                        // replacements; criteria1 inherits the original Logical so it joins the
                        // preceding filter the same way.
                        criteria1.Field = criteria2.Field = filter.Field;
                        criteria1.ValueType = criteria2.ValueType = filter.ValueType;
                        criteria1.Value = dateFrom;
                        criteria2.Value = dateTo;
                        criteria1.Logical = filter.Logical;

                        // For Equal, the value D becomes D >= D And <= D + "T23:59:59". For
                        // NotEqual it becomes < D Or > D + "T23:59:59", which is everything
                        // outside that day.
                        if (filter.Comparison == CriteriaComparison.Equal)
                        {
                            //Dates are in between start date to end of day
                            criteria2.Logical = CriteriaLogical.And;
                            criteria1.Comparison = CriteriaComparison.GreaterOrEqual;
                            criteria2.Comparison = CriteriaComparison.LessOrEqual;
                        }
                        else
                        {
                            //Dates are not in between start date to end of day
                            criteria2.Logical = CriteriaLogical.Or;
                            criteria1.Comparison = CriteriaComparison.Less;
                            criteria2.Comparison = CriteriaComparison.Greater;
                        }

                        //Update originl filter into the new criteria
                        filters.RemoveAt(i);
                        // Replacing at the same index keeps the two halves where the original was.
                        // The extra i++ plus the loop's own increment skip both new filters. For
                        // example, [A, B] with A a date Equal becomes [c1, c2, B], and the next
                        // pass examines B at index 2.
                        filters.Insert(i, criteria1);
                        i++;
                        filters.Insert(i, criteria2);
                    }
                    else
                    {
                        //Handle relative date logic
                        if (filter.DateType == "relative")
                        {
                            // Greater compares against the end of the relative range's last day,
                            // GreaterOrEqual against EndDate as given. Less uses StartDate as
                            // given, and LessOrEqual uses the end of StartDate's day. Any other
                            // comparison leaves Value unchanged.
                            switch (filter.Comparison)
                            {
                                case CriteriaComparison.Greater:
                                    filter.Value = filter.EndDate + "T23:59:59";
                                    break;
                                case CriteriaComparison.GreaterOrEqual:
                                    filter.Value = filter.EndDate;
                                    break;
                                case CriteriaComparison.Less:
                                    filter.Value = filter.StartDate;
                                    break;
                                case CriteriaComparison.LessOrEqual:
                                    filter.Value = filter.StartDate + "T23:59:59";
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // Only Greater and LessOrEqual need the end-of-day suffix. "After D"
                            // must skip all of D and "on or before D" must include all of D, while
                            // GreaterOrEqual and Less keep the bare value as the day's start.
                            if (filter.Comparison == CriteriaComparison.Greater || filter.Comparison == CriteriaComparison.LessOrEqual)
                            {
                                filter.Value = filter.Value + "T23:59:59";
                            }
                        }

                    }
                }
            }

            return filters;
        }

    }
}
