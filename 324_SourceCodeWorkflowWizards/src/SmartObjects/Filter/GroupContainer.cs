/*
 * Keeps a tree of Group nodes under a root with range -1..-1. It decides whether a run of selected
 * filter rows may be grouped or ungrouped, and then changes the tree to match. Each public
 * grouping entry first sorts the selection by position in the full filter list, so the first and
 * last selected positions become Start and End. CanGroup and CanUnGroup are the checks that pair
 * with GroupFilters and UnGroupFilters. ItemRemoved and ItemInserted keep the tree in step when
 * rows leave or enter the list: they edit the groups' item lists and then recompute the ranges of
 * the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    internal class GroupContainer
    {
        /// <summary>
        /// Root of the tree; it holds no items of its own. CanGroup can replace it with one of its
        /// children.
        /// </summary>
        private Group _group;
        /// <summary>
        /// Mark written by RemoveFilterGroupFromGroup for a leaf that should be dropped. It is only
        /// read right after the nested call that wrote it.
        /// </summary>
        private Group _remove;

        public GroupContainer()
        {
            _group = new Group(-1, -1);
        }

        /// <summary>
        /// Searches group and its descendants depth-first for a node whose Start and End match
        /// testGroup, and stops at the first match.
        /// </summary>
        Boolean AreGroupsEqual(Group group, Group testGroup)
        {
            if (testGroup.Equals(group))
                return true;

            var hasAMatch = false;
            if (group.Groups.Count > 0)
            {
                foreach (var item in group.Groups)
                {
                    hasAMatch = AreGroupsEqual(item, testGroup);
                    if (hasAMatch)
                        break;
                }
            }

            if (hasAMatch)
                return true;

            return false;
        }

        Boolean TestForPartialGroup(Group parentGroup, Group inGroup)
        {
            if (parentGroup.IsPartial(inGroup))
                return true;
            if (inGroup.Groups.Count > 0)
            {
                var hasAMatch = false;
                foreach (var item in inGroup.Groups)
                {
                    hasAMatch = TestForPartialGroup(parentGroup, item);
                }

                if (hasAMatch)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects containerGroup and its direct children that hold any selected item, each at
        /// most once. Grandchildren are not searched.
        /// </summary>
        List<Group> GetSelectedGroups(Group containerGroup, List<FilterItem> selectedFilters)
        {
            List<Group> filteredGroups = new List<Group>();
            foreach (var item in selectedFilters)
            {
                if (containerGroup.ContainsFilter(item) && !filteredGroups.Contains(containerGroup))
                    filteredGroups.Add(containerGroup);

                foreach (var subgroup in containerGroup.Groups)
                {
                    if (containerGroup.Groups.Count > 0 && subgroup.ContainsFilter(item) && !filteredGroups.Contains(subgroup))
                        filteredGroups.Add(subgroup);
                }
            }

            return filteredGroups;
        }

        /// <summary>
        /// Walks innerGroup and all its descendants and returns each one whose range lies inside
        /// containerGroup's range, with a parent listed before its children.
        /// </summary>
        List<Group> GetSelectedGroups(Group containerGroup, Group innerGroup)
        {
            List<Group> filteredGroups = new List<Group>();

            if (containerGroup.Contains(innerGroup))
                filteredGroups.Add(innerGroup);

            if (innerGroup.Groups.Count > 0)
            {
                foreach (var item in innerGroup.Groups)
                {
                    filteredGroups.AddRange(GetSelectedGroups(containerGroup, item));
                }
            }
            return filteredGroups;
        }

        /// <summary>
        /// Maps each selected item to its position in the full list, sorts the positions and reads
        /// the items back. For example, selection [C, A] over [A, B, C] gives positions 2 and 0,
        /// which sort to 0 and 2 and yield [A, C].
        /// </summary>
        public List<FilterItem> SortSelectedFilters(ObservableCollection<FilterItem> filters, List<FilterItem> selectedFilters)
        {
            List<FilterItem> list = new List<FilterItem>();
            List<Int32> sortIndexs = new List<Int32>();
            foreach (var item in selectedFilters)
            {
                sortIndexs.Add(filters.IndexOf(selectedFilters[selectedFilters.IndexOf(item)]));
            }

            sortIndexs.Sort();
            foreach (var item in sortIndexs)
            {
                list.Add(filters[item]);
            }

            return list;
        }

        /// <summary>
        /// Sorts the selection, then walks it expecting each position to be one more than the
        /// previous one. Positions 3, 4, 5 pass, while 3, 5 fails at 5. An empty selection throws
        /// when its first item is read.
        /// </summary>
        public Boolean IsConsecquetive(ObservableCollection<FilterItem> filters, List<FilterItem> selectedFilters)
        {
            Int32 start = -1;

            selectedFilters = this.SortSelectedFilters(filters, selectedFilters);
            start = filters.IndexOf(selectedFilters[0]);
            foreach (var item in selectedFilters)
            {
                if (start.Equals(filters.IndexOf(item)))
                {
                    start += 1;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only a consecutive selection can be grouped. With no existing groups, any such run is
        /// allowed. Otherwise, every group touched by the selection must be covered cleanly.
        /// </summary>
        public Boolean CanGroup(ObservableCollection<FilterItem> filters, List<FilterItem> selectedFilters)
        {
            if (IsConsecquetive(filters, selectedFilters))
            {
                // A child that still has the empty -1..-1 shape becomes the root for this call and
                // for all later calls.
                foreach (var item in this._group.Groups)
                {
                    if (item.FilterCount == 0 && item.Start == -1 && item.End == -1)//Default Constructor Values created by re-initializer
                        this._group = item;
                }
                if (this._group.Groups.Count == 0)
                {
                    return true;
                }
                else if (this._group.Groups.Count > 0)
                {

                    selectedFilters = SortSelectedFilters(filters, selectedFilters);
                    // Only the root and its direct children that hold a selected item are checked
                    // below.
                    List<Group> filteredGroups = GetSelectedGroups(this._group, selectedFilters);


                    int validGroups = 0;


                    // No group holds a selected item, so the new group would touch none and is
                    // allowed.
                    if (filteredGroups.Count == 0)
                    {
                        return true;
                    }

                    int start = filters.IndexOf(selectedFilters[0]);
                    int end = filters.IndexOf(selectedFilters[selectedFilters.Count - 1]);
                    // Candidate group, built only so its range and item count can be compared with
                    // existing groups.
                    Group required = new Group(start, end, selectedFilters);

                    foreach (var item in filteredGroups)
                    {
                        int inGroup = 0;
                        int alreadyGrouped = 0;
                        // An item whose own range, or a descendant's range, matches the candidate
                        // is never counted as valid. That leaves validGroups short, and CanGroup
                        // returns false.
                        if (!AreGroupsEqual(item, required))
                        {
                            if (item.Groups.Count > 0)
                            {
                                // Counts the child groups that the selection leaves intact. A
                                // child that is also in filteredGroups must have every one of its
                                // items selected; for any other child, GetInnerFullGroup decides.
                                foreach (var subitem in item.Groups)
                                {
                                    if (filteredGroups.Contains(subitem))
                                    {
                                        inGroup = 0;
                                        foreach (var innerItem in selectedFilters)
                                        {
                                            if (subitem.ContainsFilter(innerItem))
                                                inGroup++;
                                        }

                                        if (inGroup == subitem.FilterCount)
                                            alreadyGrouped++;
                                    }
                                    else
                                    {
                                        if (this.GetInnerFullGroup(subitem, selectedFilters))
                                            alreadyGrouped++;
                                    }
                                }
                            }

                            // Counts how many selected items this group holds, to compare with its
                            // own size and with the candidate's size.
                            inGroup = 0;
                            foreach (var subitem in selectedFilters)
                            {
                                if (item.ContainsFilter(subitem))
                                    inGroup++;
                            }

                            // Equal case where the selecten group covers a group completely
                            if (inGroup == item.FilterCount && item.Groups.Count == alreadyGrouped)
                            {
                                validGroups++;
                            }
                            // If group filters more than the required, but subgroups are grouped
                            else if (inGroup < item.FilterCount && item.Groups.Count == alreadyGrouped && inGroup == required.FilterCount)
                            {
                                validGroups++;
                            }
                        }
                    }

                    // Allowed only when every touched group passed one of the two checks. For
                    // example, take a group at 2..4 with three items and no children, and a
                    // selection of rows 1..4: inGroup 3 equals FilterCount 3 and alreadyGrouped 0
                    // equals 0 children, so the group is valid and the result is true.
                    if (filteredGroups.Count == validGroups)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Every child must pass. At a leaf it is true when the leaf holds
        /// the whole selection, none of it, or all of its own rows.
        /// </summary>
        public Boolean GetInnerFullGroup(Group parent, List<FilterItem> selectedFilters)
        {
            var alreadyGrouped = false;

            if (parent.Groups.Count > 0)
            {
                foreach (var item in parent.Groups)
                {
                    alreadyGrouped = this.GetInnerFullGroup(item, selectedFilters);
                    if (!alreadyGrouped)
                        break;
                }
            }
            else if (parent.Groups.Count == 0)
            {
                var foundFilters = 0;
                foreach (var item in selectedFilters)
                {
                    if (parent.ContainsFilter(item))
                        foundFilters++;
                }

                if (foundFilters >= 0 && foundFilters <= parent.FilterCount && foundFilters == selectedFilters.Count)
                    alreadyGrouped = true;
                else if (foundFilters == 0 || foundFilters == parent.FilterCount)
                    alreadyGrouped = true;
            }

            return alreadyGrouped;
        }

        /// <summary>
        /// Builds a group from the sorted selection and places it in the tree in one of three ways,
        /// depending on which existing groups overlap it.
        /// </summary>
        public void GroupFilters(ObservableCollection<FilterItem> filters, List<FilterItem> selectedFilters)
        {
            selectedFilters = this.SortSelectedFilters(filters, selectedFilters);

            int start = filters.IndexOf(selectedFilters[0]);
            int end = filters.IndexOf(selectedFilters[selectedFilters.Count - 1]);

            // With an empty tree, the new group simply becomes a child of the root.
            if (_group.Groups.Count == 0)
            {
                //Create requried new group
                Group newGroup = new Group(start, end, selectedFilters);
                newGroup.Parent = this._group;
                this._group.Groups.Add(newGroup);
            }
            else
            {
                //Create requried new group
                Group newGroup = new Group(start, end, selectedFilters);

                //Check if the new group will be in an existing group
                List<Group> limitingGroups = GetGroupsFromSelection(start, end, this._group);
                // Groups come back from a parent-before-child walk, so a later entry is never an
                // ancestor of an earlier one.
                Group limitingGroup = null;

                if (limitingGroups.Count == 1)
                {
                    //new group partial overlaps one subgroup only
                    limitingGroup = limitingGroups[0];
                    newGroup.Parent = limitingGroup;
                    limitingGroup.Groups.Add(newGroup);
                }
                else if (limitingGroups.Count > 1)
                {
                    //new group partial over laps multiple subgroups, we use the most inner group as the parent
                    limitingGroup = limitingGroups[limitingGroups.Count - 1];
                    newGroup.Parent = limitingGroup;
                    limitingGroup.Groups.Add(newGroup);
                }
                else
                {
                    //New group is clear of existing groups (that will be on the same level) so we need to check if its
                    //parent group (the group.Parent) contains the grouped items and assign them

                    //check if we have any groups that are in the same place as the new one
                    //afterwards we can use these groups as children
                    List<Group> children = new List<Group>();
                    // Gathers existing groups at any depth whose range lies inside the new group's
                    // range; these become its children.
                    foreach (var item in this._group.Groups)
                    {
                        children.AddRange(GetSelectedGroups(newGroup, item));
                    }

                    //We don't have any children, so lets assign the top group as the new groups parent and add it to the group
                    if (children.Count == 0)
                    {
                        newGroup.Parent = this._group;
                        this._group.Groups.Add(newGroup);
                    }
                    else
                    {
                        //loop all the children, alert there parent they they are no longer there child, 
                        //place their new parent as the newly created group and add them to the groups children
                        //lastly add the newly created group as a child of the main group
                        newGroup.Parent = this._group;
                        // Entries whose parent was also collected are skipped, so only the topmost
                        // collected groups move and carry their own subtrees with them. Each moved
                        // group is detached from its old parent before it is re-parented.
                        for (int i = 0; i < children.Count; i++)
                        {
                            Group item = children[i];
                            if (children.Contains(item.Parent))
                                continue;
                            Group parent = item.Parent;
                            if (item.Parent != null)
                                parent.Groups.Remove(item);

                            item.Parent = newGroup;
                            newGroup.Groups.Add(item);

                        }

                        // The new group is hung on the root even when its children came from
                        // deeper levels.
                        this._group.Groups.Add(newGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every group in the subtree whose open interior, ends excluded, holds the
        /// selection's start or end. For example, a group at 2..6 is returned for selection 4..9
        /// but not for 6..9. The -1..-1 root never matches.
        /// </summary>
        List<Group> GetGroupsFromSelection(Int32 start, Int32 end, Group group)
        {
            var list = new List<Group>();
            if (group.ContainsIndex(start, false) || group.ContainsIndex(end, false))
                list.Add(group);

            foreach (var item in group.Groups)
            {
                list.AddRange(GetGroupsFromSelection(start, end, item));
            }

            return list;
        }

        /// <summary>
        /// Depth-first search like AreGroupsEqual, but it returns the matching node, or null when
        /// no node has the same range.
        /// </summary>
        Group GetGroupThatIsEqual(Group group, Group testGroup)
        {
            Group retVal = null;
            if (testGroup.Equals(group))
                return group;

            if (group.Groups.Count > 0)
            {
                foreach (var item in group.Groups)
                {
                    retVal = GetGroupThatIsEqual(item, testGroup);
                    if (retVal != null)
                        break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Ungrouping needs a consecutive selection whose range exactly matches an existing group
        /// that lies within the selection.
        /// </summary>
        public Boolean CanUnGroup(ObservableCollection<FilterItem> filters, List<FilterItem> selectedFilters)
        {
            var consecutive = IsConsecquetive(filters, selectedFilters);
            if (!consecutive.Equals(true))
                return false;

            if (this._group.Groups.Count == 0)
                return false;
            else if (this._group.Groups.Count > 0)
            {
                selectedFilters = SortSelectedFilters(filters, selectedFilters);
                int start = filters.IndexOf(selectedFilters[0]);
                int end = filters.IndexOf(selectedFilters[selectedFilters.Count - 1]);

                Group selection = new Group(start, end, selectedFilters);

                List<Group> filteredGroups = GetSelectedGroups(selection, this._group);

                var equal = false;
                foreach (var item in filteredGroups)
                {
                    equal = this.AreGroupsEqual(item, selection);
                    if (equal)
                        return true;
                }
            }

            return false;
        }

        public void UnGroupFilters(ObservableCollection<FilterItem> filters, List<FilterItem> selectedFilters)
        {
            // Finds the group whose range equals the sorted selection and removes it from its
            // parent, lifting any children up to that parent so they stay grouped.
            selectedFilters = this.SortSelectedFilters(filters, selectedFilters);

            int start = filters.IndexOf(selectedFilters[0]);
            int end = filters.IndexOf(selectedFilters[selectedFilters.Count - 1]);

            Group selection = new Group(start, end, selectedFilters);

            List<Group> filteredGroups = GetSelectedGroups(selection, this._group);
            for (Int32 i = 0; i < filteredGroups.Count; i++)
            {
                Group group = filteredGroups[i];
                Group groupToBeRemoved = GetGroupThatIsEqual(group, selection);
                if (groupToBeRemoved != null)
                {
                    if (groupToBeRemoved.Groups.Count > 0)
                    {
                        List<Group> subGroups = new List<Group>(groupToBeRemoved.Groups);
                        Int32 groupIndex = groupToBeRemoved.Parent.Groups.IndexOf(groupToBeRemoved);

                        if (groupToBeRemoved.Parent != null)
                        {
                            groupToBeRemoved.Parent.Groups.Remove(groupToBeRemoved);
                        }

                        // Lifted children are appended to the end of the parent's list, not placed
                        // at the removed group's old position.
                        foreach (var item in subGroups)
                        {
                            item.Parent = groupToBeRemoved.Parent;
                            groupToBeRemoved.Parent.Groups.Add(item);
                        }
                    }

                    if (groupToBeRemoved.Parent != null)
                    {
                        groupToBeRemoved.Parent.Groups.Remove(groupToBeRemoved);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the item from containerGroup and from every group below it that holds the item,
        /// handling children before the parent.
        /// </summary>
        public void RemoveFilterFromGroup(Group containerGroup, ObservableCollection<FilterItem> filters, FilterItem item)
        {
            if (containerGroup.Groups.Count > 0)
            {
                foreach (var subGroup in containerGroup.Groups)
                {
                    RemoveFilterFromGroup(subGroup, filters, item);
                }

                if (containerGroup.ContainsFilter(item))
                {
                    containerGroup.RemoveFilter(item);
                }
            }
            else if (containerGroup.Groups.Count == 0 && containerGroup.ContainsFilter(item))
            {
                containerGroup.RemoveFilter(item);
            }
        }

        /// <summary>
        /// Drops every child left with at most one row and any child with the same row count as this
        /// group, which would mark the same rows twice. The field is reset on each call, so each
        /// child's mark is read right after its own nested call.
        /// </summary>
        public void RemoveFilterGroupFromGroup(Group containerGroup)
        {
            this._remove = null;
            if (containerGroup.Groups.Count > 0)
            {
                List<Group> marked = new List<Group>();
                foreach (var subGroup in containerGroup.Groups)
                {
                    RemoveFilterGroupFromGroup(subGroup);

                    if (this._remove == subGroup || subGroup.FilterCount == containerGroup.FilterCount)
                    {
                        marked.Add(subGroup);
                    }
                }

                foreach (var subGroup in marked)
                {
                    containerGroup.Groups.Remove(subGroup);
                }
            }
            else if (containerGroup.Groups.Count == 0 && containerGroup.FilterCount <= 1)
            {
                this._remove = containerGroup;
            }
        }

        /// <summary>
        /// Handles a row leaving the filter list. Groups holding the item lose it, leftover
        /// children are pruned, and ranges are recomputed against a copy of the list without the
        /// item. Because of that copy, the result is the same whether or not filters still holds
        /// the item.
        /// </summary>
        public void ItemRemoved(ObservableCollection<FilterItem> filters, FilterItem item)
        {
            ObservableCollection<FilterItem> oldFilters = new ObservableCollection<FilterItem>(filters);
            oldFilters.Remove(item);
            List<FilterItem> select = new List<FilterItem>();
            select.Add(item);
            // Only the root and its direct children are searched for the item, but the removal
            // below then recurses into each of them.
            List<Group> groupsInSelection = GetSelectedGroups(this._group, select);

            foreach (Group group in groupsInSelection)
            {
                RemoveFilterFromGroup(group, filters, item);
                RemoveFilterGroupFromGroup(group);
            }

            ReCalculateAll(this._group, filters, oldFilters);
        }

        /// <summary>
        /// Handles a row entering the list at index. A copy of filters with the item inserted there
        /// is used both to place the item into a covering group and to recompute ranges.
        /// </summary>
        public void ItemInserted(ObservableCollection<FilterItem> filters, FilterItem item, Int32 index)
        {
            ObservableCollection<FilterItem> oldFilters = new ObservableCollection<FilterItem>(filters);
            oldFilters.Insert(index, item);
            foreach (var group in this._group.Groups)
            {
                InsertFilterFromGroup(group, oldFilters, item, index);
            }
            ReCalculateAll(this._group, filters, oldFilters);
        }

        /// <summary>
        /// Visits children first, then adds the item to the group found by GetGroupFromIndex,
        /// unless that group already holds it. For example, with a group at 2..4 and an insert at
        /// 3, the group's items now sit at 2, 4 and 5, so InsertFilter puts the item at slot 3 - 2
        /// = 1.
        /// </summary>
        public void InsertFilterFromGroup(Group containerGroup, ObservableCollection<FilterItem> filters, FilterItem item, Int32 index)
        {
            if (containerGroup.Groups.Count > 0)
            {
                foreach (var subGroup in containerGroup.Groups)
                {
                    InsertFilterFromGroup(subGroup, filters, item, index);
                }

                Group sub = GetGroupFromIndex(containerGroup, index);
                if (sub != null && !sub.ContainsFilter(item))
                {
                    sub.InsertFilter(item, filters);
                }
            }
            else if (containerGroup.Groups.Count == 0)
            {

                Group sub = GetGroupFromIndex(containerGroup, index); 
                if (sub != null && !sub.ContainsFilter(item))
                {
                    sub.InsertFilter(item, filters);
                }
            }

        }

        /// <summary>
        /// Recomputes each node's range from its own first and last items, parents before children,
        /// using the third argument. Both callers pass the list after the change there.
        /// </summary>
        void ReCalculateAll(Group group, ObservableCollection<FilterItem> oldfilters, ObservableCollection<FilterItem> filters)
        {
            group.CalculateStartAndEnd(filters);

            foreach (var item in group.Groups)
            {
                ReCalculateAll(item, oldfilters, filters);
            }
        }

        /// <summary>
        /// Returns group itself when its inclusive range holds index, otherwise the first match
        /// from a depth-first search of its children, or null.
        /// </summary>
        Group GetGroupFromIndex(Group group, Int32 index)
        {
            if (group.ContainsIndex(index))
                return group;

            Group retVal = null;
            foreach (var item in group.Groups)
            {
                retVal = GetGroupFromIndex(item, index);
                if (retVal != null)
                    return retVal;
            }

            return null;
        }

        Group GetGroupFromFilterItem(Group group, FilterItem item)
        {
            if (group.ContainsFilter(item))
                return group;

            foreach (var subGroup in group.Groups)
            {
                return GetGroupFromFilterItem(subGroup, item);
            }

            return null;
        }

        /// <summary>
        /// Current root, which CanGroup may have replaced.
        /// </summary>
        public Group Group
        {
            get { return this._group; }
        }
    }
}
