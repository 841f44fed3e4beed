/*
 * Represents one node in a tree of filter-row ranges. Start and End are positions in the full
 * filter list, and the node also keeps its own list of the filter items it covers. The range tests
 * (ContainsIndex, Contains, IsPartial, Equals) compare only Start and End. ContainsFilter,
 * RemoveFilter and InsertFilter act on the item list. CalculateStartAndEnd brings the range back
 * in line with the item list after the full list changes, so it has to run after items are removed
 * or inserted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    internal class Group
    {
        /// <summary>
        /// Items covered by this group; CalculateStartAndEnd and InsertFilter read the first and
        /// last entries as the group's ends.
        /// </summary>
        private List<FilterItem> _filters;

        public Group(Int32 start, Int32 end)
            : this(start, end, null)
        {

        }

        public Group(Int32 start, Int32 end, List<FilterItem> filters)
        {
            Start = start;
            End = end;
            Groups = new List<Group>();
            // A list passed in is kept by reference, so later adds and removes here also change
            // the caller's list.
            if (filters != null)
                this._filters = filters;
            else
                this._filters = new List<FilterItem>();
        }

        public void UpdateFilters(ObservableCollection<FilterItem> filters)
        {

            // Copies the items whose positions fall in Start..End inclusive. For example, Start 2
            // and End 4 over six items adds items 2, 3 and 4. Items are appended and are not
            // checked for duplicates.
            for (int i = 0; i < filters.Count; i++)
            {
                if (i >= Start && i <= End)
                {
                    this._filters.Add(filters[i]);
                }
            }
        }

        public Boolean ContainsIndex(Int32 index)
        {
            return this.ContainsIndex(index, true);
        }

        /// <summary>
        /// When inclusive is false, both ends are excluded. For Start 2 and End 5, the indexes 2
        /// and 5 fail and only 3 and 4 pass.
        /// </summary>
        public Boolean ContainsIndex(Int32 index, Boolean inclusive)
        {
            if (inclusive)
            {
                if (index >= Start && index <= End)
                    return true;
            }
            else
            {
                if (index > Start && index < End)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when the other range lies within this one with ends included, so an equal range
        /// also counts as contained.
        /// </summary>
        public Boolean Contains(Group group)
        {

            if (group.Start >= Start && group.End <= End)
                return true;

            return false;
        }

        /// <summary>
        /// Compares the ranges only, not the item lists or the child groups.
        /// </summary>
        public Boolean Equals(Group group)
        {
            if (Start == group.Start && End == group.End)
                return true;
            return false;
        }

        /// <summary>
        /// True when either end of the other group falls inside this range but that group is not
        /// wholly inside. For example, with this group at 2..5, a group at 4..8 is partial and a
        /// group at 3..4 is not.
        /// </summary>
        public Boolean IsPartial(Group group)
        {
            if (group.Start >= Start && group.Start <= End)
                if (Contains(group))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            if (group.End >= Start && group.End <= End)
                if (Contains(group))
                {
                    return false;
                }
                else
                {
                    return true;
                }

            return false;
        }

        public void CalculateStartAndEnd(ObservableCollection<FilterItem> filters)
        {
            // With an empty item list the old range is kept. Otherwise the new range comes from
            // where the first and last items now sit in the given list.
            if (_filters != null && _filters.Count > 0)
            {
                this.Start = filters.IndexOf(this._filters[0]);
                this.End = filters.IndexOf(this._filters[this._filters.Count - 1]);
            }
        }

        public Boolean ContainsFilter(FilterItem filter)
        {
            foreach (FilterItem item in this._filters)
            {
                if (item.Equals(filter))
                {
                    return true;
                }
            }

            return false;
        }

        public void RemoveFilter(FilterItem item)
        {
            this._filters.Remove(item);
        }

        public void InsertFilter(FilterItem item, ObservableCollection<FilterItem> filters)
        {
            // All three positions come from the same full list. The group's own list must hold at
            // least one item, because its first and last entries are read.
            var newIndex = filters.IndexOf(item);
            var firstIndex = filters.IndexOf(this._filters[0]);
            var lastIndex = filters.IndexOf(this._filters[this._filters.Count - 1]);
            // When the new item sits between the group's ends, its distance from firstIndex gives
            // its slot in the item list. For example, firstIndex 3 and newIndex 5 inserts at slot
            // 2.
            if (newIndex == firstIndex)
                this._filters.Insert(newIndex, item);
            else if (newIndex == lastIndex)
                this._filters.Add(item);
            else if (newIndex > firstIndex)
                this._filters.Insert(newIndex - firstIndex, item);
            else
                this._filters.Insert(0, item);
        }

        public Int32 Start { get; set; }

        public Int32 End { get; set; }

        /// <summary>
        /// Child groups nested inside this one. GroupContainer sets each child's Parent whenever it
        /// adds or moves a child.
        /// </summary>
        public List<Group> Groups { get; set; }

        public Group Parent { get; set; }

        /// <summary>
        /// Counts the item list rather than End - Start + 1, and the two can differ until the range
        /// is recalculated.
        /// </summary>
        public int FilterCount
        {
            get { return _filters.Count; }
        }
    }
}
