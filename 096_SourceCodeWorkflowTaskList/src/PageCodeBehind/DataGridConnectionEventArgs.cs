/*
 * Two plain data carriers for grid rows. RowSelectionArgs is read-only event data holding a
 * selected row's cell texts with its row and page indexes. RowConnectionState is a mutable,
 * serializable record of whether a row on a page is connected, and to which SourceField.
 */
using System;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class RowSelectionArgs : EventArgs
    {
     
        private string[] _rowData;
        private int _pageNumber;
        private int _rowNumber;
       

        /// <summary>
        /// The row index comes before the page index here, the reverse of RowConnectionState's
        /// constructor; RaisePostBackEvent passes them in this order.
        /// </summary>
        public RowSelectionArgs(string[] rowData, int rowIndex, int pageIndex)
        {
            _rowData = rowData;
            _pageNumber = pageIndex;
            _rowNumber = rowIndex;
        }

        #region Properties
        public string[] RowData
        {
            // Returns the same array given to the constructor, so changes to its elements are seen
            // by every holder of this object.
            get { return _rowData; }
        }

        public int PageIndex
        {
            get { return _pageNumber; }
        }

        public int RowIndex
        {
            get { return _rowNumber; }
        }
        #endregion
        
      
    }

    /// <summary>
    /// For the runtime serializer to persist an instance, the SourceField it holds must also be
    /// serializable.
    /// </summary>
    [Serializable()]
    public class RowConnectionState
    {

        private bool _IsConnected;
        private SourceField _sourceField;
        private int _pageNumber;
        private int _rowNumber;

        public RowConnectionState(int pageIndex, int rowIndex, bool isConnected, SourceField field)
        {
            _IsConnected = isConnected;
            _pageNumber = pageIndex;
            _rowNumber = rowIndex;
            _sourceField = field;
        }

        #region Properties

        public bool IsConnected
        {
            get { return _IsConnected; }
            set { _IsConnected = value; }
        }

        public SourceField SourceField
        {
            get { return _sourceField; }
            set { _sourceField = value; }
        }

        public int PageIndex
        {
            get { return _pageNumber; }
            set { _pageNumber = value; }
        }

        public int RowIndex
        {
            get { return _rowNumber; }
            set { _rowNumber = value; }
        }
        #endregion
    }
}
