/*
 * Read-only event data carrying a layout choice as three strings: the group-by column, the column
 * set name and the custom column list, all fixed at construction.
 */
using System;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class LayoutEventArgs : EventArgs
    {

        private string _groupBy;
        private string _columnSet;
        private string _customColumns;

        #region Constructors
        /// <summary>
        /// Values are stored exactly as passed; null or empty strings are kept and not replaced.
        /// </summary>
        public LayoutEventArgs(string GroupBy, string ColumnSet, string CustomColumns)
        {
            _groupBy = GroupBy;
            _columnSet = ColumnSet;
            _customColumns = CustomColumns;
        }
        #endregion
        #region Properties
        public string GroupBy
    {
        get { return _groupBy; }
    }
        public string ColumnSet
    {
        get { return _columnSet; }
    }
        public string CustomColumns
    {
        get { return _customColumns; }
    }
        #endregion
    }
}
