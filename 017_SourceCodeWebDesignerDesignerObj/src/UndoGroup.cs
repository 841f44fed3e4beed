/*
 * Bundles the UndoUnits of one user operation so they are undone and redone together. Units are
 * pushed onto a stack, so UndoAll reverts them newest first, moving each onto the redo stack. That
 * reverses the order again, so RedoAll reapplies them oldest first and moves them back.
 * LastUndoObjectParent reports the object of the last unit processed.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    public class UndoGroup : IDisposable
    {
        private string _description;
        private Stack<UndoUnit> _undoUnits;
        private Stack<UndoUnit> _redoUnits;
        private MVCBaseObject _lastParent;

        public UndoGroup(string description)
        {
            _description = description;
            _undoUnits = new Stack<UndoUnit>();
            _redoUnits = new Stack<UndoUnit>();
        }

        /// <summary>
        /// Records a property change holding its old and new values.
        /// </summary>
        internal void AddUndoUnit(string description, MVCBaseObject @object, string propertyName, object oldValue, object newValue)
        {
            UndoUnit undoUnit = new UndoUnit(description, @object, propertyName, oldValue, newValue);
            _undoUnits.Push(undoUnit);
        }

        /// <summary>
        /// Records a list change with its key, value, index and action.
        /// </summary>
        internal void AddUndoUnit(string description, MVCBaseObject @object, string propertyName, object listObjectKey, object listObjectValue, int listObjectValueIndex, UndoUnitActions action)
        {
            UndoUnit undoUnit = new UndoUnit(description, @object, propertyName, listObjectKey, listObjectValue, listObjectValueIndex, action);
            _undoUnits.Push(undoUnit);
        }

        public int UndoUnitCount
        {
            get { return _undoUnits.Count; }
        }

        /// <summary>
        /// Null until UndoAll or RedoAll runs. With units A, B, C recorded in that order, UndoAll
        /// ends on A and RedoAll ends on C.
        /// </summary>
        public MVCBaseObject LastUndoObjectParent
        {
            get { return _lastParent; }
        }

        public void UndoAll()
        {
            while (_undoUnits.Count > 0)
            {
                UndoUnit undoUnit = _undoUnits.Pop();
                _lastParent = undoUnit.Object;

                // Property units restore OldValue. Every other action passes the key, value, index
                // and action on to the object's list-undo overload.
                if (undoUnit.Action == UndoUnitActions.PropertyWasModified)
                {
                    undoUnit.Object.Undo(undoUnit.PropertyName, undoUnit.OldValue);
                }
                else
                {
                    undoUnit.Object.Undo(undoUnit.PropertyName, undoUnit.ListObjectKey, undoUnit.ListObjectValue, undoUnit.ListObjectValueIndex, undoUnit.Action);
                }

                _redoUnits.Push(undoUnit);
            }
        }

        public void RedoAll()
        {
            while (_redoUnits.Count > 0)
            {
                UndoUnit undoUnit = _redoUnits.Pop();
                _lastParent = undoUnit.Object;

                if (undoUnit.Action == UndoUnitActions.PropertyWasModified)
                {
                    undoUnit.Object.Redo(undoUnit.PropertyName, undoUnit.NewValue);
                }
                else
                {
                    // The list-redo overload takes no index, unlike the undo call.
                    undoUnit.Object.Redo(undoUnit.PropertyName, undoUnit.ListObjectKey, undoUnit.ListObjectValue, undoUnit.Action);
                }

                _undoUnits.Push(undoUnit);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes every unit on both stacks and nulls them, so the group must not be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            _description = null;
            while (_undoUnits.Count > 0)
            {
                _undoUnits.Pop().Dispose();
            }
            _undoUnits = null;

            while (_redoUnits.Count > 0)
            {
                _redoUnits.Pop().Dispose();
            }
            _redoUnits = null;
        }

        #endregion
    }
}
