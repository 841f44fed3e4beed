/*
 * Splits a flat list of handler items into contiguous groups that share one root handler, records
 * index bounds inside each group, and moves a whole group within the list. CreateGroups must run
 * before GetGroup, GetGroupByHandlerId or GetMovableGroup, because these only search the groups it
 * built last. ActivityName should be set beforehand, since it decides which group is movable. Each
 * Group gets a back-reference to this handler, and an optional cloned snapshot of the groups is
 * kept for later comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Workflow.Wizards.Forms.Controls;
using SourceCode.Workflow.Wizards.Forms.ViewModels;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    internal class GroupHandler
    {
        //Definations
        private List<Group> _groups;
        /// <summary>
        /// Holds clones taken by CreateGroups only when it is asked to clone; otherwise it keeps
        /// its earlier contents.
        /// </summary>
        private List<Group> _originalGroups;

        //Constructors
        public GroupHandler()
        {
            _groups = new List<Group>();
            _originalGroups = new List<Group>();
        }


        //Properties
        public List<Group> Groups
        {
            get { return _groups; }
        }

        public List<Group> OriginalGroups
        {
            get { return _originalGroups; }
        }

        public string ActivityName { get; set; }

        public string ActionName { get; set; }
        //Methods

        /// <summary>
        /// This method finds the root handler
        /// </summary>
        /// <param name="handlerItem">The object to find the the root handler for</param>
        /// <returns>The root handler</returns>
        private Handler GetRootHandler(IHandlerItem handlerItem)
        {
            var temphandler = handlerItem.Handler;
            if (temphandler == null)
                throw new NullReferenceException(Resources.Strings.errHandlerNull);

            // Climbs from the item's handler through each owning action's handler until it reaches
            // a handler with no action, which is the root. A null handler on the item throws
            // instead.
            while (temphandler.Action != null)
                temphandler = temphandler.Action.Handler;

            return temphandler;
        }

        public void CreateGroups(IList items, bool clone = false)
        {
            // Groups are rebuilt from scratch on every call.
            _groups.Clear();

            Group group = null;
            Handler currentHandler = null;
            int i = 0;
            foreach (IHandlerItem item in items)
            {
                Handler root = GetRootHandler(item);
                if (group == null)
                {
                    group = new Group();
                    group.Handler = root;
                    group.GroupHandler = this;
                    group.Items.Add(item);
                    // StartIndex and EndIndex are the list positions of the group's first item and
                    // one past its last.
                    group.StartIndex = i;

                    currentHandler = root;
                    i++;
                }
                else
                {
                    // An Else handler resets the current root to its own, so it stays in the
                    // running group instead of opening a new one.
                    if (item is HandlerModel && item.Handler.HandlerType == HandlerType.Else)
                        currentHandler = root;

                    // Example: roots A, A, B, B give one group spanning 0 to 2 and one spanning 2
                    // to 4.
                    if (root != currentHandler)
                    {
                        group.EndIndex = i;
                        _groups.Add(group);
                        group = new Group();
                        group.Handler = root;
                        group.GroupHandler = this;
                        group.StartIndex = i;
                        currentHandler = root;

                    }

                    group.Items.Add(item);

                    // Reaching the last item closes the final group; i tracks the item's position
                    // in the list.
                    if (i == items.Count - 1)
                    {
                        group.EndIndex = i + 1;
                        _groups.Add(group);
                        break;
                    }

                    i++;
                }

            }

            foreach (var currentGroup in _groups)
            {
                i = 0;
                for (; i < currentGroup.Items.Count; i++)
                {
                    IHandlerItem item = currentGroup.Items[i];

                    // ActionStart takes the first ActionModel in the group, set only while it
                    // still holds -1, and the scan stops at the first Else handler, which is
                    // recorded as ElseIndex.
                    if (item is ActionModel && currentGroup.ActionStart == -1)
                        currentGroup.ActionStart = i;
                    else if (item is HandlerModel && item.Handler.HandlerType == HandlerType.Else)
                    {
                        currentGroup.ElseIndex = i;
                        break;
                    }
                }
            }

            group = null;
            bool actionIsFound = false;
            foreach (var currentGroup in _groups)
            {
                if (!actionIsFound)
                {
                    // At most one group becomes movable: the first in which both a worklist action
                    // and a worklist condition for ActivityName are found.
                    if (currentGroup.GetWorklistAction(ActivityName) != null  && currentGroup.GetWorklistCondition(ActivityName) != null)
                    {
                        actionIsFound = true;
                        currentGroup.IsMoveable = true;
                    }
                }
            }

            // Clones are taken after the indices and the movable flag are set, so the snapshot
            // carries them too.
            if (clone)
            {
                _originalGroups.Clear();
                foreach (var currentGroup in _groups)
                    _originalGroups.Add(currentGroup.Clone());
            }

        }

        /// <summary>
        /// Gets the group based upon a specific item inside of a group
        /// </summary>
        /// <param name="item">The item to find the group for</param>
        /// <returns>A group based upon the item</returns>
        public Group GetGroup(IHandlerItem item)
        {
            foreach (var group in _groups)
            {
                foreach (var currentItem in group.Items)
                {
                    // Matches on the handler reference, so any item that shares that handler finds
                    // the group, not only the item itself.
                    if (item.Handler == currentItem.Handler)
                        return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the group based upon a a specific handler id
        /// </summary>
        /// <param name="id">The id to find the group for</param>
        /// <returns>A group based upon the id</returns>
        public Group GetGroupByHandlerId(Guid id)
        {
            foreach (var group in _groups)
            {
                foreach (var currentItem in group.Items)
                {
                    if (id == currentItem.Handler.DefinitionGuid)
                        return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the specified group to the specified index in the list.
        /// </summary>
        /// <param name="index">The index to move to in the list</param>
        /// <param name="group">The group/handler to move</param>
        /// <param name="list">The complete list of items</param>
        public void MoveGroup(int index, Group group, HandlerItemCollection list)
        {
            // When moving down, every removed item sat before the target, so the index drops by
            // one per item. Example: a two-item group starting at 0 that is moved to 5 is
            // reinserted at 3.
            bool movingDown = index > group.StartIndex;
            foreach (var handler in group.Items)
            {
                list.Remove(handler);
                if (movingDown)
                    index--;
            }
            // Inserting back to front at one fixed index keeps the group's original order.
            for (int i = group.Items.Count - 1; i >= 0; i--)
                list.Insert(index, group.Items[i]);

        }

        public Group GetMovableGroup()
        {
            foreach (var group in _groups)
            {
                if (group.IsMoveable)
                    return group;
            }
            return null;
        }

    }


}
