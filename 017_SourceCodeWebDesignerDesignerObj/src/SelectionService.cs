/*
 * Keeps an ordered list of selected objects with no duplicates. SelectionChanged is raised only
 * when Add, Remove or Clear actually changes the list. Selection returns a fresh array each time,
 * so a caller looping over it is not disturbed when the list changes during the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    /// <summary>
    /// Stores the selected objects and raises an event when 
    /// the selection changed.
    /// </summary>
    public class SelectionService : ISelectionService
    {
        private List<object> _selection;

        /// <summary>
        /// constructor
        /// </summary>
        public SelectionService()
        {
            _selection = new List<object>();
        }

        public void Add(object o)
        {
            // Contains relies on the object's Equals, so adding an equal object again changes
            // nothing and raises no event.
            if (!_selection.Contains(o))
            {
                _selection.Add(o);
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
        }

        public void Clear()
        {
            // Clearing an already empty selection raises no event.
            if (_selection.Count > 0)
            {
                _selection.Clear();
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
        }

        public void Remove(object o)
        {
            if (_selection.Contains(o))
            {
                _selection.Remove(o);
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// returns currently selected objects
        /// </summary>
        public object[] Selection
        {
            // A snapshot copy: later Add or Remove calls do not alter arrays already returned.
            get { return _selection.ToArray(); }
        }

        #region ISelectionService Members

        public event EventHandler SelectionChanged;

        #endregion
    }
}
