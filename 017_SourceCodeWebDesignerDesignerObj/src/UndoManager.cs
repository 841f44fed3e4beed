/*
 * An undo/redo history made of UndoGroups. After StartUndoGroup, changes reported through
 * AddUndoUnit collect in the open group until FinishUndoGroup pushes it. With no open group, each
 * change becomes its own one-unit group. Any new change clears the redo history. Undo and Redo
 * move a whole group between the two stacks and raise Undone or Redone with that group's
 * LastUndoObjectParent. Lock pins the current top group so that Undo stops there.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    /// <summary>
    /// Holds information about wich object is undone.
    /// </summary>
    public class UndoneEventArgs : EventArgs
    {
        private MVCBaseObject _parentObject;

        /// <summary>
        /// UndoManager.Undo passes the group's LastUndoObjectParent, which after UndoAll is the
        /// object of the oldest unit in that group.
        /// </summary>
        public UndoneEventArgs(MVCBaseObject parentObject)
        {
            _parentObject = parentObject;
        }

        public MVCBaseObject ParentObject
        {
            get { return _parentObject; }
        }
    }

    /// <summary>
    /// Holds information about wich object is redone.
    /// </summary>
    public class RedoneEventArgs : EventArgs
    {
        private MVCBaseObject _parentObject;

        /// <summary>
        /// UndoManager.Redo passes the group's LastUndoObjectParent, which after RedoAll is the
        /// object of the newest unit.
        /// </summary>
        public RedoneEventArgs(MVCBaseObject parentObject)
        {
            _parentObject = parentObject;
        }

        public MVCBaseObject ParentObject
        {
            get { return _parentObject; }
        }
    }

    /// <summary>
    /// Undo and redo queued model changes. Use method StartUndoGroup and
    /// FinishUndoGroup to group individual changes and operations. For
    /// example, creating a new activity, moving it to another position
    /// and changing its name can be wrapped into an undo group and an
    /// user can undo all three operations in one step.
    /// </summary>
    public class UndoManager : IDisposable
    {
        // queued changes
        private Stack<UndoGroup> _undoGroups;
        /// <summary>
        /// Groups that can be redone; emptied whenever a new unit is recorded.
        /// </summary>
        private Stack<UndoGroup> _redoGroups;

        // the undo group currently queued, if any
        private UndoGroup _currentUndoGroup;

        private bool _isEnabled;

        /// <summary>
        /// Undo groups that Undo may not go past; the most recent Lock is on top.
        /// </summary>
        private Stack<UndoGroup> _locks;

        public UndoManager()
        {
            _undoGroups = new Stack<UndoGroup>();
            _redoGroups = new Stack<UndoGroup>();
            _currentUndoGroup = null;
            _isEnabled = true;
            _locks = new Stack<UndoGroup>();
        }

        /// <summary>
        /// Pins the current top undo group. Stack.Peek throws InvalidOperationException on an empty
        /// stack, so at least one group must exist first.
        /// </summary>
        public void Lock()
        {
            _locks.Push(_undoGroups.Peek());
        }

        /// <summary>
        /// Must be paired with an earlier Lock, since Pop throws on an empty stack.
        /// </summary>
        public void Unlock()
        {
            _locks.Pop();
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }


        public event EventHandler<UndoneEventArgs> Undone;
        public event EventHandler<RedoneEventArgs> Redone;

        public void StartUndoGroup(string description)
        {
            // Groups do not nest: a second call before FinishUndoGroup replaces the open group,
            // and its units are never pushed.
            _currentUndoGroup = new UndoGroup(description);
        }

        internal void AddUndoUnit(string description, MVCBaseObject @object, string propertyName, object oldValue, object newValue)
        {
            // Routes the unit into the open group, or wraps it in a new single-unit group that can
            // be undone at once.
            if (_currentUndoGroup != null)
            {
                _currentUndoGroup.AddUndoUnit(description, @object, propertyName, oldValue, newValue);
            }
            else
            {
                UndoGroup undoGroup = new UndoGroup(description);
                undoGroup.AddUndoUnit(description, @object, propertyName, oldValue, newValue);
                _undoGroups.Push(undoGroup);
            }
            // A new change makes the previous redo history invalid.
            _redoGroups.Clear();
        }

        internal void AddUndoUnit(string description, MVCBaseObject @object, string propertyName, object listObjectKey, object listObjectValue, int listObjectValueIndex, UndoUnitActions action)
        {
            if (_currentUndoGroup != null)
            {
                _currentUndoGroup.AddUndoUnit(description, @object, propertyName, listObjectKey, listObjectValue, listObjectValueIndex, action);
            }
            else
            {
                UndoGroup undoGroup = new UndoGroup(description);
                undoGroup.AddUndoUnit(description, @object, propertyName, listObjectKey, listObjectValue, listObjectValueIndex, action);
                _undoGroups.Push(undoGroup);
            }
            _redoGroups.Clear();
        }

        public void FinishUndoGroup()
        {
            // Requires an earlier StartUndoGroup, because this dereferences the open group. A
            // group with no units is dropped, so Undo never pops an empty step.
            if (_currentUndoGroup.UndoUnitCount > 0)
            {
                _undoGroups.Push(_currentUndoGroup);
            }
            _currentUndoGroup = null;
        }

        public void Undo()
        {
            if (_currentUndoGroup != null)
            {
                // you cannot call undo until you close and finish the current undo group
                throw new Exception("Can not undo while an open undo group is created. Call \"FinishUndoGroup\" first.");
            }

            // With groups G1 and G2 and G2 locked, Undo does nothing. After a new G3 is added,
            // Undo reverts G3 and then stops again at G2.
            if (_locks.Count > 0 && _locks.Peek() == _undoGroups.Peek())
            {
                return;
            }

            // With no history, Undo does nothing and raises no event.
            if (_undoGroups.Count > 0)
            {
                UndoGroup undoGroup = _undoGroups.Pop();
                undoGroup.UndoAll();
                _redoGroups.Push(undoGroup);

                if (Undone != null)
                    Undone(this, new UndoneEventArgs(undoGroup.LastUndoObjectParent));
            }
        }

        public void Redo()
        {
            if (_currentUndoGroup != null)
            {
                // you cannot call redo until you close and finish the current undo group
                throw new Exception("Can not redo while an open undo group is created. Call \"FinishUndoGroup\" first.");
            }

            // Redo does not check locks.
            if (_redoGroups.Count > 0)
            {
                UndoGroup undoGroup = _redoGroups.Pop();
                undoGroup.RedoAll();
                _undoGroups.Push(undoGroup);

                if (Redone != null)
                    Redone(this, new RedoneEventArgs(undoGroup.LastUndoObjectParent));
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes every group on both stacks and any open group, and leaves the manager unusable.
        /// </summary>
        public void Dispose()
        {
            while (_undoGroups.Count > 0)
            {
                _undoGroups.Pop().Dispose();
            }
            _undoGroups = null;

            while (_redoGroups.Count > 0)
            {
                _redoGroups.Pop().Dispose();
            }
            _redoGroups = null;

            if (_currentUndoGroup != null)
                _currentUndoGroup.Dispose();
            _currentUndoGroup = null;
        }

        #endregion
    }
}
