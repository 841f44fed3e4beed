/*
 * Filters, sorts and pages a client worklist in memory against a set of criteria. ValidateFilters
 * first converts each filter value to the type its field compares with. CheckCriteria then drops
 * the items that fail CheckFilters, sorts the rest with K2WCComparer, and trims the list to the
 * requested start index and count. Filters and sort keys on process or activity data and XML
 * fields read values that may not be loaded yet, so CheckDataField and CheckXmlField fetch them
 * through K2SqlWorklist before any comparison. Process holds a process's naming details with
 * case-insensitive dictionaries of its data and XML fields.
 */
using Microsoft.VisualC;
using SourceCode.Logging;
using SourceCode.Workflow;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using System.Runtime.InteropServices;

namespace SourceCode.Workflow.Runtime.Worklist
{
    internal partial class K2WorklistCriteria
    {
        // Methods
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckStringFilter(WCCompare comp, string val1, string val2)
        {
            // Applies one comparison operator to two strings, returning true when val1 relates to
            // val2 as the operator says. Ordering is case-insensitive, and the two Includes
            // operators hand both strings to WildcardSearch unchanged, with val1 as the item value
            // and val2 as the filter value.
            switch (comp)
            {
                case WCCompare.Equal:
                    {
                        // The third argument makes the comparison ignore case, so "Approved" and
                        // "APPROVED" compare as 0 and Equal returns true.
                        return (string.Compare(val1, val2, true) == 0);
                    }
                case WCCompare.NotEqual:
                    {
                        return (string.Compare(val1, val2, true) != 0);
                    }
                case WCCompare.Less:
                    {
                        return (string.Compare(val1, val2, true) < 0);
                    }
                case WCCompare.LessEqual:
                    {
                        return (string.Compare(val1, val2, true) <= 0);
                    }
                case WCCompare.More:
                    {
                        return (string.Compare(val1, val2, true) > 0);
                    }
                case WCCompare.MoreEqual:
                    {
                        return (string.Compare(val1, val2, true) >= 0);
                    }
                case WCCompare.Includes:
                    {
                        return WildcardSearch(val1, val2);
                    }
                case WCCompare.NotIncludes:
                    {
                        // NotIncludes is the exact negation of Includes, so both share whatever
                        // WildcardSearch does with empty or null input.
                        return !WildcardSearch(val1, val2);
                    }
            }
            // An operator not listed above makes the filter pass rather than fail.
            return true;
        }

        /// <summary>
        /// Same operator table as CheckStringFilter, but for integers. The six ordering operators
        /// compare the numbers directly, so 9 is Less than 10 here even though the text "9" sorts
        /// after "10".
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckInt32Filter(WCCompare comp, int val1, int val2)
        {
            switch (comp)
            {
                case WCCompare.Equal:
                    {
                        return (val1 == val2);
                    }
                case WCCompare.NotEqual:
                    {
                        return (val1 != val2);
                    }
                case WCCompare.Less:
                    {
                        return (val1 < val2);
                    }
                case WCCompare.LessEqual:
                    {
                        return (val1 <= val2);
                    }
                case WCCompare.More:
                    {
                        return (val1 > val2);
                    }
                case WCCompare.MoreEqual:
                    {
                        return (val1 >= val2);
                    }
                case WCCompare.Includes:
                    {
                        // For Includes both numbers are first turned into text, e.g. 1205 and 20
                        // become "1205" and "20", and the match runs on those digits.
                        return WildcardSearch(Convert.ToString(val1), Convert.ToString(val2));
                    }
                case WCCompare.NotIncludes:
                    {
                        return !WildcardSearch(Convert.ToString(val1), Convert.ToString(val2));
                    }
            }
            return true;
        }

        /// <summary>
        /// Same operator table for dates and times, with ordering taken from DateTime.Compare.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckDateTimeFilter(WCCompare comp, DateTime val1, DateTime val2)
        {
            switch (comp)
            {
                case WCCompare.Equal:
                    {
                        // DateTime.Compare compares ticks only, so Equal needs the same instant
                        // down to the tick, and two values differing only in DateTimeKind count as
                        // equal.
                        return (DateTime.Compare(val1, val2) == 0);
                    }
                case WCCompare.NotEqual:
                    {
                        return (DateTime.Compare(val1, val2) != 0);
                    }
                case WCCompare.Less:
                    {
                        return (DateTime.Compare(val1, val2) < 0);
                    }
                case WCCompare.LessEqual:
                    {
                        return (DateTime.Compare(val1, val2) <= 0);
                    }
                case WCCompare.More:
                    {
                        return (DateTime.Compare(val1, val2) > 0);
                    }
                case WCCompare.MoreEqual:
                    {
                        return (DateTime.Compare(val1, val2) >= 0);
                    }
                case WCCompare.Includes:
                    {
                        // Convert.ToString formats a DateTime with the current culture, so whether
                        // Includes matches depends on the culture's date layout.
                        return WildcardSearch(Convert.ToString(val1), Convert.ToString(val2));
                    }
                case WCCompare.NotIncludes:
                    {
                        return !WildcardSearch(Convert.ToString(val1), Convert.ToString(val2));
                    }
            }
            return true;
        }

        /// <summary>
        /// Compares a client data field with a filter value, letting the field's own Compare decide
        /// ordering for its type. Any exception from that path is swallowed, and the code then
        /// retries the same operator as a case-insensitive string comparison of the field's text
        /// against the value's text.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckDataFilter(WCCompare comp, SourceCode.Workflow.Client.DataField df, object val)
        {
            // An operator missing from this switch also leaves the try block normally and reaches
            // the string fallback, where CheckStringFilter passes it as true.
            try
            {
                switch (comp)
                {
                    case WCCompare.Equal:
                        {
                            return (df.Compare(val) == 0);
                        }
                    case WCCompare.NotEqual:
                        {
                            return (df.Compare(val) != 0);
                        }
                    case WCCompare.Less:
                        {
                            return (df.Compare(val) < 0);
                        }
                    case WCCompare.LessEqual:
                        {
                            return (df.Compare(val) <= 0);
                        }
                    case WCCompare.More:
                        {
                            return (df.Compare(val) > 0);
                        }
                    case WCCompare.MoreEqual:
                        {
                            return (df.Compare(val) >= 0);
                        }
                    case WCCompare.Includes:
                        {
                            // The cast requires val to be a string or null. For any other type it
                            // throws, and the catch sends the check down the string fallback
                            // instead.
                            return WildcardSearch(df.GetValueAsString(), (string)val);
                        }
                    case WCCompare.NotIncludes:
                        {
                            return !WildcardSearch(df.GetValueAsString(), (string)val);
                        }
                }
            }
            catch (Exception)
            {
            }
            // A null filter value is compared as the empty string rather than failing the filter.
            string val2 = "";
            if (val != null)
            {
                val2 = val.ToString();
            }
            // Example: Includes with val = 5 (an int) makes the cast above throw, so the field's
            // text is matched against "5" here instead.
            return K2WorklistCriteria.CheckStringFilter(comp, df.GetValueAsString(), val2);
        }

        /// <summary>
        /// Evaluates one filter against one worklist item. Only process-instance and
        /// activity-destination data and XML fields are evaluated here. The subfield name picks the
        /// field, which is loaded on demand before its value is compared.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckFilter(WorklistItem wi, WCFilter filter)
        {
            switch (filter.m_Field)
            {
                case WCField.PInst_DataField:
                    {
                        SourceCode.Workflow.Client.DataField item = wi.ProcessInstance.DataFields.GetItem(filter.m_SubField);
                        // A named field that the item does not have makes the filter fail rather
                        // than pass.
                        if (item == null)
                        {
                            return false;
                        }
                        // Loading has to happen before the comparison, because an unloaded field
                        // may not hold its value yet.
                        CheckDataField(item);
                        return CheckDataFilter(filter.m_Compare, item, filter.m_Value);
                    }
                case WCField.PInst_XmlField:
                    {
                        SourceCode.Workflow.Client.XmlField field2 = wi.ProcessInstance.XmlFields.GetItem(filter.m_SubField);
                        if (field2 == null)
                        {
                            return false;
                        }
                        CheckXmlField(field2);
                        // XML fields are always compared as strings. The cast needs m_Value to be
                        // a string or null, which ValidateFilters arranges for XML field filters.
                        return CheckStringFilter(filter.m_Compare, field2.m_Value, (string)filter.m_Value);
                    }
                case WCField.Activity_Dest_DataField:
                    {
                        SourceCode.Workflow.Client.DataField field3 = wi.ActivityInstanceDestination.DataFields.GetItem(filter.m_SubField);
                        if (field3 == null)
                        {
                            return false;
                        }
                        CheckDataField(field3);
                        return CheckDataFilter(filter.m_Compare, field3, filter.m_Value);
                    }
                case WCField.Activity_Dest_XmlField:
                    {
                        SourceCode.Workflow.Client.XmlField field4 = wi.ActivityInstanceDestination.XmlFields.GetItem(filter.m_SubField);
                        if (field4 == null)
                        {
                            return false;
                        }
                        CheckXmlField(field4);
                        return CheckStringFilter(filter.m_Compare, field4.m_Value, (string)filter.m_Value);
                    }
            }
            // Every other field kind passes here, so this method decides only the field-based
            // filters.
            return true;
        }

        /// <summary>
        /// Combines the filters in list order into one pass or fail result. And filters narrow the
        /// running result. On reaching an Or filter, a true running result means the group before
        /// it has matched, so the item passes at once; otherwise the Or filter starts a new group
        /// with its own result. Example, filters A(And), B(Or), C(And) with A false, B true, C
        /// false: flag goes false, then true at B, then false at C, giving (A) OR (B AND C) =
        /// false. An empty list passes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckFilters(WorklistItem wi, ArrayList filters)
        {
            bool flag = true;
            int num = 0;
            if (0 < filters.Count)
            {
                do
                {
                    WCFilter filter = (WCFilter)filters[num];
                    // Once an And group has failed, its remaining And filters are skipped, so
                    // their fields are not loaded.
                    if ((filter.m_Logical != WCLogical.And) || flag)
                    {
                        bool flag2 = CheckFilter(wi, filter);
                        if (filter.m_Logical == WCLogical.And)
                        {
                            if (flag2 == false)
                            {
                                flag = false;
                            }
                        }
                        else
                        {
                            // The Or filter's own result is evaluated but not used when the
                            // earlier group already holds, because the answer is already true.
                            if (flag)
                            {
                                return true;
                            }
                            flag = flag2;
                        }
                    }
                    num += 1;
                }
                while (num < filters.Count);
            }
            // Reaching the end, the result is that of the last group.
            return flag;
        }

        /// <summary>
        /// Converts each filter's m_Value in place to the type its field is compared with: integers
        /// for status, priority, duration and id fields, strings for names, descriptions, metadata,
        /// folio, user and XML fields, and DateTime for start dates. Data field filters are left as
        /// given, because the data field's own Compare handles the value's type.
        /// </summary>
        public static void ValidateFilters(ArrayList filters)
        {
            if (filters.Count != 0)
            {
                // One try covers the whole loop, so the first conversion that throws stops the
                // loop with no error. That filter and every later one keep their value as given.
                try
                {
                    WCFilter filter;
                    for (int i = 0; i < filters.Count; i = i + 1)
                    {
                        filter = (WCFilter)filters[i];
                        switch (filter.m_Field)
                        {
                            case WCField.Status:
                            case WCField.ProcessPriority:
                            case WCField.ProcessDuration:
                            case WCField.ActivityInstancePriority:
                            case WCField.ActivityInstanceDuration:
                            case WCField.EventInstancePriority:
                            case WCField.EventInstanceDuration:
                            case WCField.PInstId:
                            case WCField.PInstStatus:
                                {
                                    // Convert.ToInt32 accepts numeric text or any convertible
                                    // number, e.g. "3" becomes 3.
                                    filter.m_Value = Convert.ToInt32((object)filter.m_Value);
                                    break;
                                }
                            case WCField.ProcessInstanceName:
                            case WCField.ProcessFullName:
                            case WCField.ProcessFolder:
                            case WCField.ProcessDescr:
                            case WCField.ProcessMetaData:
                            case WCField.ProcessFolio:
                            case WCField.PInst_XmlField:
                            case WCField.ActivityInstanceName:
                            case WCField.ActivityInstanceDescr:
                            case WCField.ActivityInstanceMetaData:
                            case WCField.Activity_Dest_XmlField:
                            case WCField.EventInstanceName:
                            case WCField.EventInstanceDescr:
                            case WCField.EventInstanceMetaData:
                            case WCField.AllocatedUser:
                            case WCField.ActivityInstanceDisplayName:
                                {
                                    filter.m_Value = Convert.ToString((object)filter.m_Value);
                                    break;
                                }
                            case WCField.ProcessStartDate:
                            case WCField.ActivityInstanceStartDate:
                            case WCField.EventInstanceStartDate:
                                {
                                    // Text is parsed as a date by Convert.ToDateTime under the
                                    // current culture.
                                    DateTime time = Convert.ToDateTime((object)filter.m_Value);
                                    filter.m_Value = time;
                                    break;
                                }
                            case WCField.Owner:
                                {
                                    // For Owner filters the subfield holds a WCWorklistItemOwner
                                    // name, which Enum.Parse turns into its numeric value. Values
                                    // 1 and 2 take an integer filter value and 4 takes a string,
                                    // while 0, 3 and anything above 4 leave the value untouched.
                                    int num2 = (int)Enum.Parse(typeof(WCWorklistItemOwner), filter.SubField);
                                    if (num2 > 0)
                                    {
                                        if (num2 <= 2)
                                        {
                                            filter.m_Value = Convert.ToInt32((object)filter.m_Value);
                                        }
                                        else if (num2 == 4)
                                        {
                                            filter.m_Value = Convert.ToString((object)filter.m_Value);
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Strips the list in place down to filters on process or activity data and XML fields,
        /// dropping every other kind.
        /// </summary>
        public static void KeepOnlyFieldFilters(ArrayList filters)
        {
            if (filters.Count != 0)
            {
                // Walking from the end means RemoveAt only shifts entries that have already been
                // visited, so no filter is skipped.
                for (int i = filters.Count - 1; i >= 0; i = i - 1)
                {
                    switch (((WCFilter)filters[i]).m_Field)
                    {
                        case WCField.PInst_DataField:
                        case WCField.PInst_XmlField:
                        case WCField.Activity_Dest_DataField:
                        case WCField.Activity_Dest_XmlField:
                            {
                                // Inside the switch, continue moves on to the next index of the
                                // for loop, so the removal below is reached only for other field
                                // kinds.
                                continue;
                            }
                    }
                    filters.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Applies criteria to a fetched worklist in place, in this order: filter, sort, skip the
        /// first m_StartIndex items, then cap the count. Sorting has to come before the skip and
        /// the cap so that paging sees items in the requested order.
        /// </summary>
        public static void CheckCriteria(SourceCode.Workflow.Client.Worklist wl, WorklistCriteria wc)
        {
            if (wc.m_Filters.Count > 0)
            {
                // Items are tested from the end so that removing one does not shift the items
                // still to be tested.
                for (int i = wl.Count - 1; i >= 0; i = i - 1)
                {
                    if (!K2WorklistCriteria.CheckFilters(wl[i], wc.m_Filters))
                    {
                        wl.RemoveIndex(i);
                    }
                }
                // The total is recorded after filtering but before paging, so it counts every item
                // that matched and not just those on the returned page. Without filters it is left
                // as it was.
                wl.m_TotalCount = wl.Count;
            }
            // An empty list needs no sorting or paging.
            if (wl.Count <= 0)
            {
                return;
            }
            if (wc.m_Sort.Count > 0)
            {
                K2WCComparer comparer = new K2WCComparer();
                comparer.m_SortFields = wc.m_Sort;
                wl.m_Items.Sort(comparer);
            }
            // Removes items from the front until m_StartIndex of them are gone or the list is
            // empty. Example: 10 items with a start index of 3 leaves the 7 items that were at
            // positions 3 to 9.
            int num4 = wc.m_StartIndex;
            if (num4 > 0)
            {
                int num3 = 0;
                if (0 < num4)
                {
                    while (true)
                    {
                        wl.RemoveIndex(0);
                        if (wl.Count == 0)
                        {
                            break;
                        }
                        num3 += 1;
                        if (num3 >= wc.m_StartIndex)
                        {
                            break;
                        }
                    }
                }
            }
            // A count of -1 means no limit. Otherwise every item from position m_Count onward is
            // removed, so 7 items with a count of 5 lose positions 6 and 5, and a count of 0
            // empties the list.
            if (wc.m_Count > -1)
            {
                for (int i = wl.Count - 1; i >= wc.m_Count; i = i - 1)
                {
                    wl.RemoveIndex(i);
                }
            }
        }

        /// <summary>
        /// Tells whether any filter targets a process or activity data or XML field. It stops at
        /// the first one found and returns false for an empty list.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool HasFieldFilters(ArrayList filters)
        {
            if (filters.Count == 0)
            {
                return false;
            }
            int num = 0;
            if (0 < filters.Count)
            {
                do
                {
                    switch (((WCFilter)filters[num]).m_Field)
                    {
                        case WCField.PInst_DataField:
                        case WCField.PInst_XmlField:
                        case WCField.Activity_Dest_DataField:
                        case WCField.Activity_Dest_XmlField:
                            {
                                return true;
                            }
                    }
                    num += 1;
                }
                while (num < filters.Count);
            }
            return false;
        }

        /// <summary>
        /// Like HasFieldFilters, but true only when such a field filter is joined with Or. Field
        /// filters joined with And, and Or filters on other fields, do not count.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool HasOrFieldFilters(ArrayList filters)
        {
            if (filters.Count == 0)
            {
                return false;
            }
            int num = 0;
            if (0 < filters.Count)
            {
                do
                {
                    WCFilter filter = (WCFilter)filters[num];
                    switch (filter.m_Field)
                    {
                        case WCField.PInst_DataField:
                        case WCField.PInst_XmlField:
                        case WCField.Activity_Dest_DataField:
                        case WCField.Activity_Dest_XmlField:
                            {
                                if (filter.m_Logical == WCLogical.Or)
                                {
                                    return true;
                                }
                                break;
                            }
                    }
                    num += 1;
                }
                while (num < filters.Count);
            }
            return false;
        }

        /// <summary>
        /// Sorts the worklist items in place with the same comparer CheckCriteria uses, with
        /// sortfields being the list of WCSort entries it reads.
        /// </summary>
        public static void DoSorting(SourceCode.Workflow.Client.Worklist wl, ArrayList sortfields)
        {
            K2WCComparer comparer = new K2WCComparer();
            comparer.m_SortFields = sortfields;
            wl.m_Items.Sort(comparer);
        }

        /// <summary>
        /// Loads a data field's value on demand when it has not been loaded yet, keyed by its
        /// process instance ID and field ID. A null field is ignored.
        /// </summary>
        public static void CheckDataField(SourceCode.Workflow.Client.DataField df)
        {
            if ((df != null) && (df.m_Loaded == false))
            {
                if (df.m_Type == DataType.String)
                {
                    // String fields come back as text and are stored directly.
                    df.m_Value = K2SqlWorklist.LoadStringFieldOnDemand(df.m_ProcInst.ID, df.m_ID);
                }
                else
                {
                    // Every other type comes back as raw bytes, and the switch below decodes them
                    // with K2Bytes according to the field's declared type.
                    byte[] byteValue = K2SqlWorklist.LoadBinaryFieldOnDemand(df.m_ProcInst.ID, df.m_ID);
                    // A type not listed here leaves m_Value unchanged, even though its bytes were
                    // fetched.
                    switch (df.m_Type)
                    {
                        case DataType.Double:
                            {
                                df.m_Value = K2Bytes.GetDouble(byteValue);
                                return;
                            }
                        case DataType.Integer:
                            {
                                df.m_Value = K2Bytes.GetInt32(byteValue);
                                return;
                            }
                        case DataType.DateTime:
                            {
                                DateTime time = K2Bytes.GetDateTime(byteValue);
                                df.m_Value = time;
                                return;
                            }
                        case DataType.Money:
                            {
                                decimal num = K2Bytes.GetDecimal(byteValue);
                                df.m_Value = num;
                                return;
                            }
                        case DataType.Bool:
                            {
                                df.m_Value = K2Bytes.GetBool(byteValue);
                                return;
                            }
                        case DataType.Long:
                            {
                                df.m_Value = K2Bytes.GetInt64(byteValue);
                                return;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Loads an XML field's value on demand, the same way as a string data field, keyed by its
        /// process instance ID and field ID. A null or already loaded field is left alone.
        /// </summary>
        public static void CheckXmlField(SourceCode.Workflow.Client.XmlField df)
        {
            if ((df != null) && !df.m_Loaded)
            {
                df.m_Value = K2SqlWorklist.LoadStringFieldOnDemand(df.m_ProcInst.ID, df.m_ID);
            }
        }

        /// <summary>
        /// Takes the Owner filters whose subfield parses to owner value 1 or 2 out of the list and
        /// reports them as a bit mask: bit 1 for value 1 and bit 2 for value 2. Example: one filter
        /// of each kind returns 3 and leaves neither in the list, while a list without them returns
        /// 0 and is unchanged. Enum.Parse is not guarded here, so a subfield that is not an owner
        /// name throws to the caller.
        /// </summary>
        public static int HasWorklistSharing(ArrayList filters)
        {
            if (filters.Count == 0)
            {
                return 0;
            }
            int num3 = 0;
            // The list is walked from the end because matching filters are removed as they are
            // found.
            for (int i = filters.Count - 1; i >= 0; i = i - 1)
            {
                WCFilter filter = (WCFilter)filters[i];
                if (filter.m_Field == WCField.Owner)
                {
                    int num2 = (int)Enum.Parse(typeof(WCWorklistItemOwner), filter.SubField);
                    if (num2 != 1)
                    {
                        if (num2 != 2)
                        {
                            // Owner filters with any other value stay in the list and add no bit.
                            continue;
                        }
                        num3 |= 2;
                    }
                    else
                    {
                        num3 |= 1;
                    }
                    filters.RemoveAt(i);
                }
            }
            return num3;
        }
    }

    internal partial class K2WCComparer : IComparer
    {
        // Fields
        public ArrayList m_SortFields;

        // Methods
        public virtual int Compare(object x, object y)
        {
            // Orders two worklist items by the sort fields in list order, like ORDER BY: the first
            // field whose values differ decides, and only that field's sort order is applied.
            // Example, sorting by process priority ascending then start date descending: equal
            // priorities give 0, so the dates decide, and an earlier date's -1 becomes 1, putting
            // the later item first.
            if (x == y)
            {
                return 0;
            }
            WorklistItem item = x as WorklistItem;
            WorklistItem item2 = y as WorklistItem;
            // An object that is not a WorklistItem sorts before a real item, and two such objects
            // that are the same reference were already treated as equal.
            if (item == null)
            {
                return -1;
            }
            if (item2 == null)
            {
                return 1;
            }
            int num = 0;
            WCSort sort = null;
            int num2 = 0;
            // num is always 0 when a new sort field is tried, so a field kind not handled in the
            // switch counts as a tie and the next field decides.
            while (num2 < this.m_SortFields.Count)
            {
                sort = (WCSort)this.m_SortFields[num2];
                switch (sort.m_Field)
                {
                    case WCField.Status:
                        {
                            // Integer keys are ordered by subtraction, where only the sign of the
                            // result matters to the sort.
                            num = item.m_Status - item2.m_Status;
                            break;
                        }
                    case WCField.ProcessInstanceName:
                        {
                            // Text keys compare without regard to case, matching
                            // CheckStringFilter.
                            num = string.Compare(item.ProcessInstance.m_Name, item2.ProcessInstance.m_Name, true);
                            break;
                        }
                    case WCField.ProcessFullName:
                        {
                            num = string.Compare(item.ProcessInstance.m_FullName, item2.ProcessInstance.m_FullName, true);
                            break;
                        }
                    case WCField.ProcessFolder:
                        {
                            num = string.Compare(item.ProcessInstance.m_Folder, item2.ProcessInstance.m_Folder, true);
                            break;
                        }
                    case WCField.ProcessDescr:
                        {
                            num = string.Compare(item.ProcessInstance.m_Description, item2.ProcessInstance.m_Description, true);
                            break;
                        }
                    case WCField.ProcessMetaData:
                        {
                            num = string.Compare(item.ProcessInstance.m_MetaData, item2.ProcessInstance.m_MetaData, true);
                            break;
                        }
                    case WCField.ProcessPriority:
                        {
                            num = item.ProcessInstance.m_Priority - item2.ProcessInstance.m_Priority;
                            break;
                        }
                    case WCField.ProcessDuration:
                        {
                            num = item.ProcessInstance.m_ExpectedDuration - item2.ProcessInstance.m_ExpectedDuration;
                            break;
                        }
                    case WCField.ProcessFolio:
                        {
                            num = string.Compare(item.ProcessInstance.m_Folio, item2.ProcessInstance.m_Folio, true);
                            break;
                        }
                    case WCField.ProcessStartDate:
                        {
                            num = DateTime.Compare(item.ProcessInstance.m_StartDate, item2.ProcessInstance.m_StartDate);
                            break;
                        }
                    case WCField.PInst_DataField:
                        {
                            SourceCode.Workflow.Client.DataField item3 = item.ProcessInstance.DataFields.GetItem(sort.m_SubField);
                            SourceCode.Workflow.Client.DataField field2 = item2.ProcessInstance.DataFields.GetItem(sort.m_SubField);
                            // Both fields are loaded on demand before comparing, so sorting by a
                            // field can query the store for every comparison that touches an
                            // unloaded field.
                            K2WorklistCriteria.CheckDataField(item3);
                            K2WorklistCriteria.CheckDataField(field2);
                            num = this.CompareDataFields(item3, field2);
                            break;
                        }
                    case WCField.PInst_XmlField:
                        {
                            SourceCode.Workflow.Client.XmlField field3 = item.ProcessInstance.XmlFields.GetItem(sort.m_SubField);
                            SourceCode.Workflow.Client.XmlField field4 = item2.ProcessInstance.XmlFields.GetItem(sort.m_SubField);
                            K2WorklistCriteria.CheckXmlField(field3);
                            K2WorklistCriteria.CheckXmlField(field4);
                            num = this.CompareXmlFields(field3, field4);
                            break;
                        }
                    case WCField.ActivityInstanceName:
                        {
                            num = string.Compare(item.ActivityInstanceDestination.m_Name, item2.ActivityInstanceDestination.m_Name, true);
                            break;
                        }
                    case WCField.ActivityInstanceDescr:
                        {
                            num = string.Compare(item.ActivityInstanceDestination.m_Description, item2.ActivityInstanceDestination.m_Description, true);
                            break;
                        }
                    case WCField.ActivityInstanceMetaData:
                        {
                            num = string.Compare(item.ActivityInstanceDestination.m_MetaData, item2.ActivityInstanceDestination.m_MetaData, true);
                            break;
                        }
                    case WCField.ActivityInstancePriority:
                        {
                            num = item.ActivityInstanceDestination.m_Priority - item2.ActivityInstanceDestination.m_Priority;
                            break;
                        }
                    case WCField.ActivityInstanceDuration:
                        {
                            num = item.ActivityInstanceDestination.m_ExpectedDuration - item2.ActivityInstanceDestination.m_ExpectedDuration;
                            break;
                        }
                    case WCField.ActivityInstanceStartDate:
                        {
                            num = DateTime.Compare(item.ActivityInstanceDestination.m_StartDate, item2.ActivityInstanceDestination.m_StartDate);
                            break;
                        }
                    case WCField.Activity_Dest_DataField:
                        {
                            SourceCode.Workflow.Client.DataField field5 = item.ActivityInstanceDestination.DataFields.GetItem(sort.m_SubField);
                            SourceCode.Workflow.Client.DataField field6 = item2.ActivityInstanceDestination.DataFields.GetItem(sort.m_SubField);
                            K2WorklistCriteria.CheckDataField(field5);
                            K2WorklistCriteria.CheckDataField(field6);
                            num = this.CompareDataFields(field5, field6);
                            break;
                        }
                    case WCField.Activity_Dest_XmlField:
                        {
                            SourceCode.Workflow.Client.XmlField field7 = item.ActivityInstanceDestination.XmlFields.GetItem(sort.m_SubField);
                            SourceCode.Workflow.Client.XmlField field8 = item2.ActivityInstanceDestination.XmlFields.GetItem(sort.m_SubField);
                            K2WorklistCriteria.CheckXmlField(field7);
                            K2WorklistCriteria.CheckXmlField(field8);
                            num = this.CompareXmlFields(field7, field8);
                            break;
                        }
                    case WCField.EventInstanceName:
                        {
                            num = string.Compare(item.EventInstance.m_Name, item2.EventInstance.m_Name, true);
                            break;
                        }
                    case WCField.EventInstanceDescr:
                        {
                            num = string.Compare(item.EventInstance.m_Description, item2.EventInstance.m_Description, true);
                            break;
                        }
                    case WCField.EventInstanceMetaData:
                        {
                            num = string.Compare(item.EventInstance.m_MetaData, item2.EventInstance.m_MetaData, true);
                            break;
                        }
                    case WCField.EventInstancePriority:
                        {
                            num = item.EventInstance.m_Priority - item2.EventInstance.m_Priority;
                            break;
                        }
                    case WCField.EventInstanceStartDate:
                        {
                            num = DateTime.Compare(item.EventInstance.m_StartDate, item2.EventInstance.m_StartDate);
                            break;
                        }
                    case WCField.PInstId:
                        {
                            num = item.ProcessInstance.m_ID - item2.ProcessInstance.m_ID;
                            break;
                        }
                    case WCField.PInstStatus:
                        {
                            num = item.ProcessInstance.m_Status - item2.ProcessInstance.m_Status;
                            break;
                        }
                    case WCField.Owner:
                        {
                            // Sorting by Owner orders items by the allocated user's name without
                            // regard to case.
                            num = string.Compare(item.AllocatedUser, item2.AllocatedUser, true);
                            break;
                        }
                    case WCField.ActivityInstanceDisplayName:
                        {
                            num = string.Compare(item.ActivityInstanceDestination.m_DisplayName, item2.ActivityInstanceDestination.m_DisplayName, true);
                            break;
                        }
                }
                // Stopping at the first difference keeps sort pointing at the deciding field for
                // the direction step below.
                if (num != 0)
                {
                    break;
                }
                num2 += 1;
            }
            // A tie on every field returns 0 without applying any direction. Otherwise a
            // descending field negates the result.
            if (num != 0)
            {
                int num3 = 0;
                if (sort.m_SortOrder == WCSortOrder.Ascending)
                {
                    num3 = num;
                }
                else
                {
                    num3 = -num;
                }
                num = num3;
            }
            return num;
        }

        /// <summary>
        /// Orders two XML fields by their values without regard to case. A missing field sorts
        /// before a present one, and two missing fields are equal.
        /// </summary>
        public int CompareXmlFields(SourceCode.Workflow.Client.XmlField xf1, SourceCode.Workflow.Client.XmlField xf2)
        {
            if (xf1 == null)
            {
                int num = -1;
                if (xf2 == null)
                {
                    // Bitwise complement turns -1 into 0, so a null on both sides compares as
                    // equal.
                    num = ~num;
                }
                return num;
            }
            if (xf2 == null)
            {
                return 1;
            }
            return string.Compare(xf1.m_Value, xf2.m_Value, true);
        }
    }

    /// <summary>
    /// Holds a process's naming details together with its data and XML fields, each looked up by
    /// field name.
    /// </summary>
    internal class Process
    {
        // Fields
        public Dictionary<string, DataField> m_DataFields;
        public string m_Descr;
        public int m_ID;
        public string m_Folder;
        public string m_FullName;
        public string m_MetaData;
        public string m_Name;
        public bool m_OldProcDef;
        public Dictionary<string, XmlField> m_XmlFields;
        public int m_Version;

        // Methods
        public Process()
        {
            // Both dictionaries ignore case under the current culture, so "Amount" and "amount"
            // are the same key.
            this.m_DataFields = new Dictionary<string, DataField>(StringComparer.CurrentCultureIgnoreCase);
            this.m_XmlFields = new Dictionary<string, XmlField>(StringComparer.CurrentCultureIgnoreCase);
        }
    }
}
